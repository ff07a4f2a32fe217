// Stand-in for the commercial Telerik.Web.UI library (not available here): written from the callers only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    /// <summary>The page's ScriptManager; also brings the small client helpers the callers' scripts use.</summary>
    public class RadScriptManager : ScriptManager
    {
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            ClientScripts.Register(Page);
        }
    }

    public class RadStyleSheetManager : Control
    {
    }

    public enum AjaxLoadingPanelBackgroundPosition { None, Center, Top, Bottom, Left, Right, TopLeft, TopRight, BottomLeft, BottomRight }

    /// <summary>No partial updates here: the manager runs its ResponseScripts when the page loads.</summary>
    [ParseChildren(true), PersistChildren(false)]
    public class RadAjaxManager : Control
    {
        readonly List<string> scripts = new List<string>();
        public List<string> ResponseScripts { get { return scripts; } }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public List<AjaxSetting> AjaxSettings { get; } = new List<AjaxSetting>();
        public bool EnableAJAX { get; set; }
        public string DefaultLoadingPanelID { get; set; }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ClientEvents ClientEvents { get; } = new ClientEvents();

        public static RadAjaxManager GetCurrent(Page page)
        {
            if (page == null) return null;
            return page.Items[typeof(RadAjaxManager)] as RadAjaxManager ?? Find(page);
        }

        static RadAjaxManager Find(Control c)
        {
            foreach (Control child in c.Controls)
            {
                var m = child as RadAjaxManager ?? Find(child);
                if (m != null) return m;
            }
            return null;
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // A second manager on the same page is accepted, and only the first one is registered,
            // whereas Telerik throws when a page holds more than one RadAjaxManager.
            if (Page != null && Page.Items[typeof(RadAjaxManager)] == null) Page.Items[typeof(RadAjaxManager)] = this;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            ClientScripts.Register(Page);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (scripts.Count == 0) return;
            writer.Write("<script type=\"text/javascript\">\n(function(){var run=function(){\n");
            foreach (string s in scripts) writer.Write(s + "\n");
            writer.Write("};if(document.readyState==='complete')run();else window.addEventListener('load',run);})();\n</script>");
        }
    }

    public class ClientEvents
    {
        public string OnRequestStart { get; set; }
        public string OnResponseEnd { get; set; }
    }

    [ParseChildren(true), PersistChildren(false)]
    public class AjaxSetting
    {
        public string AjaxControlID { get; set; }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public List<AjaxUpdatedControl> UpdatedControls { get; } = new List<AjaxUpdatedControl>();
    }

    public class AjaxUpdatedControl
    {
        public string ControlID { get; set; }
        public string LoadingPanelID { get; set; }
    }

    /// <summary>Lets a user control declare ajax settings; they are accepted and not used.</summary>
    [ParseChildren(true), PersistChildren(false)]
    public class RadAjaxManagerProxy : Control
    {
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public List<AjaxSetting> AjaxSettings { get; } = new List<AjaxSetting>();
    }

    /// <summary>Renders its content as a plain panel.</summary>
    public class RadAjaxPanel : Panel
    {
        public string LoadingPanelID { get; set; }
        public bool EnableAJAX { get; set; }
    }

    /// <summary>Renders nothing: there is no asynchronous request to wait for.</summary>
    public class RadAjaxLoadingPanel : Panel
    {
        public AjaxLoadingPanelBackgroundPosition BackgroundPosition { get; set; }
        public int Transparency { get; set; }
        public string Skin { get; set; }
        public bool IsSticky { get; set; }
        protected override void Render(HtmlTextWriter writer) { }
    }

    /// <summary>A container whose content (code blocks included) renders as it is.</summary>
    public class RadCodeBlock : PlaceHolder
    {
    }

    public class RadScriptBlock : PlaceHolder
    {
    }

    /// <summary>Client helpers written into every page that has a manager: radalert and $telerik.$.</summary>
    internal static class ClientScripts
    {
        /// <summary>
        /// This radalert draws a plain fixed div with an OK button, using the width but ignoring
        /// the height and title; Telerik's radalert opens a RadWindow dialog.
        /// </summary>
        const string Script =
            "window.$telerik=window.$telerik||{};$telerik.$=$telerik.$||function(s){if(window.jQuery)return jQuery.apply(this,arguments);" +
            "var e=document.querySelectorAll(s);return{attr:function(n,v){for(var i=0;i<e.length;i++)e[i][n]=v;return this;}};};\n" +
            "document.addEventListener('DOMContentLoaded',function(){var f=window.$find;if(!f||f.tk)return;window.$find=function(id,p){" +
            "return f.apply(this,arguments)||(function(e){return e&&e.show?e:null;})(document.getElementById(id));};window.$find.tk=1;});\n" +
            "window.radalert=window.radalert||function(t,w,h,title){var d=document.createElement('div');" +
            "d.className='radalert';d.style.cssText='position:fixed;left:50%;top:30%;transform:translateX(-50%);z-index:10000;background:#fff;border:1px solid #888;padding:12px;box-shadow:0 2px 8px #888;max-width:'+(w||400)+'px';" +
            "d.innerHTML='<div>'+t+'</div><div style=\"text-align:right;margin-top:8px\"><button type=\"button\">OK</button></div>';" +
            "d.querySelector('button').onclick=function(){d.parentNode.removeChild(d);};document.body.appendChild(d);};\n";

        public static void Register(Page page)
        {
            if (page == null) return;
            page.ClientScript.RegisterClientScriptBlock(typeof(ClientScripts), "telerik", Script, true);
        }
    }
}
