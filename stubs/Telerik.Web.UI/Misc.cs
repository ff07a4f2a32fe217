// Stand-in for the commercial Telerik.Web.UI library (not available here): written from the callers only.
// Buttons, tabs, menu items, spell checker, dialog windows and tooltips.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI.GridExcelBuilder
{
    /// <summary>Only imported by a caller; nothing in it is used.</summary>
    public enum CellFormat { General }
}

namespace Telerik.Web.UI
{
    public enum ButtonToggleType { None, CheckBox, Radio, CustomToggle }
    public enum RadButtonType { StandardButton, LinkButton, ToggleButton, SkinnedButton }

    /// <summary>A submit button; with a ToggleType a click flips Checked before Click is raised.</summary>
    public class RadButton : Button
    {
        public ButtonToggleType ToggleType { get; set; }
        public RadButtonType ButtonType { get; set; }
        public bool AutoPostBack { get; set; } = true;
        public string Skin { get; set; }
        public string GroupName { get; set; }
        public string OnClientClicked { get; set; }
        public bool Checked { get { return ViewState["Checked"] != null && (bool)ViewState["Checked"]; } set { ViewState["Checked"] = value; } }

        protected override void OnClick(EventArgs e)
        {
            if (ToggleType != ButtonToggleType.None) Checked = !Checked;
            base.OnClick(e);
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            if (ToggleType != ButtonToggleType.None) writer.AddAttribute("aria-pressed", Checked ? "true" : "false");
            if (!string.IsNullOrEmpty(OnClientClicked) && string.IsNullOrEmpty(OnClientClick)) OnClientClick = OnClientClicked + "(this, {});";
            if (!AutoPostBack) OnClientClick = (OnClientClick ?? "") + ";return false;";
            base.AddAttributesToRender(writer);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            string text = Text;
            if (ToggleType != ButtonToggleType.None) Text = (Checked ? "\u2611 " : "\u2610 ") + text;
            base.Render(writer);
            Text = text;
        }
    }

    public class RadTab
    {
        public string Text { get; set; }
        public string Value { get; set; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public string NavigateUrl { get; set; }
        public string PageViewID { get; set; }
        internal RadTabStrip Owner;
        public bool Selected
        {
            get { return Owner != null && Owner.SelectedIndex >= 0 && Owner.Tabs.IndexOf(this) == Owner.SelectedIndex; }
            set { if (Owner != null && value) Owner.SelectedIndex = Owner.Tabs.IndexOf(this); }
        }
    }

    public class RadTabStripEventArgs : EventArgs
    {
        public RadTabStripEventArgs(RadTab tab) { Tab = tab; }
        public RadTab Tab { get; private set; }
    }

    public delegate void RadTabStripEventHandler(object sender, RadTabStripEventArgs e);

    public class RadTabCollection : List<RadTab>
    {
        readonly RadTabStrip owner;
        internal RadTabCollection(RadTabStrip owner) { this.owner = owner; }
        public new void Add(RadTab tab) { tab.Owner = owner; base.Add(tab); }
    }

    /// <summary>A row of tab links; a click posts back, selects the tab and raises TabClick.</summary>
    [ParseChildren(true), PersistChildren(false)]
    public class RadTabStrip : WebControl, IPostBackEventHandler
    {
        public RadTabStrip() { Tabs = new RadTabCollection(this); }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public RadTabCollection Tabs { get; private set; }
        /// <summary>
        /// MultiPageID and each tab's PageViewID are stored but never read, so selecting a tab here
        /// does not switch the linked RadMultiPage view, as it does in Telerik.
        /// </summary>
        public string MultiPageID { get; set; }
        public string Skin { get; set; }
        public string OnClientTabSelected { get; set; }
        public bool AutoPostBack { get; set; }
        public event RadTabStripEventHandler TabClick;

        public int SelectedIndex { get { return ViewState["i"] == null ? -1 : (int)ViewState["i"]; } set { ViewState["i"] = value; } }
        public RadTab SelectedTab { get { int i = SelectedIndex; return i >= 0 && i < Tabs.Count ? Tabs[i] : null; } }
        public RadTab FindTabByValue(string value) { return Tabs.FirstOrDefault(t => t.Value == value); }
        public RadTab FindTabByText(string text) { return Tabs.FirstOrDefault(t => t.Text == text); }

        protected override object SaveViewState() { return new Pair(base.SaveViewState(), Tabs.Select(t => t.Visible).ToArray()); }
        protected override void LoadViewState(object state)
        {
            var p = (Pair)state;
            base.LoadViewState(p.First);
            var v = (bool[])p.Second;
            for (int i = 0; i < v.Length && i < Tabs.Count; i++) Tabs[i].Visible = v[i];
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            int i;
            if (!int.TryParse(eventArgument, out i) || i < 0 || i >= Tabs.Count) return;
            SelectedIndex = i;
            if (TabClick != null) TabClick(this, new RadTabStripEventArgs(Tabs[i]));
        }

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Div; } }

        protected override void RenderContents(HtmlTextWriter w)
        {
            w.Write("<ul class=\"rtsUL\" style=\"list-style:none;margin:0;padding:0\">");
            for (int i = 0; i < Tabs.Count; i++)
            {
                var t = Tabs[i];
                if (!t.Visible) continue;
                bool post = AutoPostBack || TabClick != null;
                string href = !string.IsNullOrEmpty(t.NavigateUrl) ? ResolveUrl(t.NavigateUrl) : post ? Page.ClientScript.GetPostBackClientHyperlink(this, i.ToString()) : "javascript:void(0)";
                string click = "var a=this,u=a.parentNode.parentNode;for(var k=0;k<u.children.length;k++){u.children[k].className='rtsLI';u.children[k].firstChild.style.fontWeight='';}" +
                    "a.parentNode.className='rtsLI rtsSelected';a.style.fontWeight='bold';var tab={get_value:function(){return a.getAttribute('data-value');},get_text:function(){return a.textContent;}};" +
                    (string.IsNullOrEmpty(OnClientTabSelected) ? "" : "if(window['" + OnClientTabSelected + "'])window['" + OnClientTabSelected + "'](u.parentNode,{get_tab:function(){return tab;}});");
                w.Write("<li class=\"rtsLI{0}\" style=\"display:inline-block;margin-right:4px\"><a class=\"rtsLink\" href=\"{1}\" data-value=\"{2}\" onclick=\"{4}\"{3}>",
                    t.Selected ? " rtsSelected" : "", HttpUtility.HtmlAttributeEncode(href), HttpUtility.HtmlAttributeEncode(t.Value ?? ""), t.Selected ? " style=\"font-weight:bold\"" : "",
                    HttpUtility.HtmlAttributeEncode(click));
                w.WriteEncodedText(t.Text ?? "");
                w.Write("</a></li>");
            }
            w.Write("</ul>");
        }
    }

    public class RadMenuItem
    {
        public RadMenuItem() { Items = new RadMenuItemCollection(); }
        public RadMenuItem(string text) : this() { Text = text; }
        public RadMenuItem(string text, string value) : this(text) { Value = value; }
        public string Text { get; set; }
        public string Value { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public bool IsSeparator { get; set; }
        public string ImageUrl { get; set; }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public RadMenuItemCollection Items { get; private set; }
    }

    public class RadMenuItemCollection : List<RadMenuItem>
    {
        public RadMenuItem FindItemByValue(string value) { return this.FirstOrDefault(i => i.Value == value); }
        public RadMenuItem FindItemByText(string text) { return this.FirstOrDefault(i => i.Text == text); }
    }

    public enum SpellCheckProvider { TelerikProvider, PhoneticProvider, EditDistanceProvider, MicrosoftWordProvider }

    /// <summary>Declared only: without dictionaries it checks nothing and renders nothing.</summary>
    public class RadSpell : WebControl
    {
        public string DictionaryLanguage { get; set; }
        public int EditDistance { get; set; } = 1;
        public SpellCheckProvider SpellCheckProvider { get; set; }
        public bool IsClientID { get; set; }
        public string[] ControlsToCheck { get; set; }
        public string ControlToCheck { get; set; }
        public string ButtonType { get; set; }
        /// <summary>
        /// Renders nothing and reads none of its properties, so no spell check button or dialog
        /// appears, unlike Telerik's RadSpell, which renders a control that checks the named
        /// controls.
        /// </summary>
        protected override void Render(HtmlTextWriter writer) { }
    }

    public enum WindowBehaviors { None = 0, Resize = 1, Minimize = 2, Close = 4, Pin = 8, Maximize = 16, Move = 32, Reload = 64, Default = 127 }

    /// <summary>
    /// A hidden box holding an iframe to NavigateUrl (or the content template); the page can call
    /// show()/hide()/close()/setUrl() on its element, and a click on OpenerElementID shows it.
    /// </summary>
    public class RadWindowBase : WebControl
    {
        public string NavigateUrl { get; set; }
        public string OpenerElementID { get; set; }
        public string OffsetElementID { get; set; }
        public bool VisibleOnPageLoad { get; set; }
        public bool Modal { get; set; }
        public string Title { get; set; }
        public WindowBehaviors Behaviors { get; set; } = WindowBehaviors.Default;
        public bool VisibleStatusbar { get; set; }
        public bool ReloadOnShow { get; set; }
        public bool ShowContentDuringLoad { get; set; }
        public bool DestroyOnClose { get; set; }
        public string Skin { get; set; }
        public string OnClientClose { get; set; }
        public string OnClientShow { get; set; }
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateInstance(TemplateInstance.Single)]
        public ITemplate ContentTemplate { get; set; }

        protected override void CreateChildControls()
        {
            if (ContentTemplate != null) ContentTemplate.InstantiateIn(this);
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            EnsureChildControls();
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            ClientScripts.Register(Page);
        }

        protected override void Render(HtmlTextWriter w)
        {
            string w1 = Width.IsEmpty ? "500px" : Width.ToString(), h = Height.IsEmpty ? "400px" : Height.ToString();
            w.Write("<div id=\"{0}\" class=\"RadWindow\" style=\"display:none;position:fixed;left:50%;top:10%;transform:translateX(-50%);z-index:9000;background:#fff;border:1px solid #888;box-shadow:0 2px 8px #888;width:{1}\">", ClientID, w1);
            w.Write("<div class=\"rwTitlebar\" style=\"background:#eee;padding:4px\"><span>{0}</span><a href=\"javascript:void(0)\" style=\"float:right\" onclick=\"document.getElementById('{1}').close()\">&#x2715;</a></div>",
                HttpUtility.HtmlEncode(Title ?? ""), ClientID);
            if (ContentTemplate != null) { w.Write("<div class=\"rwContent\" style=\"padding:6px\">"); RenderChildren(w); w.Write("</div>"); }
            else w.Write("<iframe name=\"{0}\" style=\"border:0;width:100%;height:{1}\" data-src=\"{2}\"></iframe>", ID, h, string.IsNullOrEmpty(NavigateUrl) ? "" : HttpUtility.HtmlAttributeEncode(ResolveUrl(NavigateUrl)));
            w.Write("</div>");
            w.Write("<script type=\"text/javascript\">(function(){{var d=document.getElementById('{0}'),f=d.querySelector('iframe');" +
                "d.show=function(){{if(f&&!f.src&&f.getAttribute('data-src'))f.src=f.getAttribute('data-src');d.style.display='block';return d;}};" +
                "d.hide=function(){{d.style.display='none';}};d.close=function(a){{d.hide();{3}}};d.setUrl=function(u){{if(f)f.src=u;}};" +
                "d.get_contentFrame=function(){{return f;}};d.isVisible=function(){{return d.style.display!='none';}};" +
                "var o=document.getElementById('{1}');if(o)o.addEventListener('click',function(e){{e.preventDefault();d.show();}});{2}}})();</script>",
                ClientID, OpenerElementID, VisibleOnPageLoad ? "d.show();" : "",
                string.IsNullOrEmpty(OnClientClose) ? "" : "if(window['" + OnClientClose + "'])window['" + OnClientClose + "'](d,{get_argument:function(){return a;}});");
        }
    }

    public class RadWindow : RadWindowBase
    {
    }

    public class RadWindowCollection : List<RadWindow>
    {
        readonly Control owner;
        internal RadWindowCollection(Control owner) { this.owner = owner; }
        public new void Add(RadWindow w) { base.Add(w); owner.Controls.Add(w); }
    }

    /// <summary>Holds the page's windows and brings the client function radalert(text[, width, height]).</summary>
    [ParseChildren(true), PersistChildren(false)]
    public class RadWindowManager : RadWindowBase
    {
        public RadWindowManager() { Windows = new RadWindowCollection(this); }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public RadWindowCollection Windows { get; private set; }
        public bool EnableShadow { get; set; }

        protected override void Render(HtmlTextWriter writer) { RenderChildren(writer); }
    }

    public enum ToolTipPosition { TopLeft, TopCenter, TopRight, MiddleLeft, Center, MiddleRight, BottomLeft, BottomCenter, BottomRight }
    public enum ToolTipRelativeDisplay { Mouse, Element, BrowserWindow }
    public enum ToolTipShowEvent { OnMouseOver, OnClick, OnRightClick, OnFocus, FromCode }

    internal static class ToolTipScript
    {
        /// <summary>Shows the element tipId next to targetId while the pointer is over the target.</summary>
        public static void Write(HtmlTextWriter w, string tipId, string targetId, ToolTipShowEvent show)
        {
            // OnRightClick and FromCode fall through to mouseover here. In Telerik, the first
            // shows the tip on a right click and the second shows it only from client script.
            // Position, RelativeTo, AutoCloseDelay and ManualClose are not read by either tooltip
            // class, so the tip always opens just below the target and hides on mouseout.
            string ev = show == ToolTipShowEvent.OnClick ? "click" : show == ToolTipShowEvent.OnFocus ? "focus" : "mouseover";
            w.Write("<script type=\"text/javascript\">(function(){{var t=document.getElementById('{0}'),p=document.getElementById('{1}');if(!t||!p)return;" +
                "t.addEventListener('{2}',function(){{var r=t.getBoundingClientRect();p.style.left=(r.left+window.scrollX)+'px';p.style.top=(r.bottom+window.scrollY+4)+'px';p.style.display='block';}});" +
                "t.addEventListener('mouseout',function(){{p.style.display='none';}});}})();</script>", targetId, tipId, ev);
        }

        public static void Open(HtmlTextWriter w, string id, Unit width)
        {
            w.Write("<div id=\"{0}\" class=\"RadToolTip\" style=\"display:none;position:absolute;z-index:8000;background:#ffe;border:1px solid #999;padding:6px;{1}\">",
                id, width.IsEmpty ? "" : "width:" + width + ";");
        }
    }

    /// <summary>A static help bubble: its Text or content shows while the pointer is over the target.</summary>
    [ParseChildren(false), PersistChildren(true)]
    public class RadToolTip : WebControl
    {
        public string TargetControlID { get; set; }
        public bool IsClientID { get; set; }
        public string Text { get; set; }
        public ToolTipPosition Position { get; set; }
        public ToolTipRelativeDisplay RelativeTo { get; set; }
        public ToolTipShowEvent ShowEvent { get; set; }
        public int AutoCloseDelay { get; set; }
        public bool ManualClose { get; set; }
        public string Title { get; set; }
        public string Skin { get; set; }

        protected override void Render(HtmlTextWriter w)
        {
            ToolTipScript.Open(w, ClientID, Width);
            if (!string.IsNullOrEmpty(Title)) w.Write("<div style=\"font-weight:bold\">{0}</div>", HttpUtility.HtmlEncode(Title));
            if (!string.IsNullOrEmpty(Text)) w.Write(Text);
            RenderChildren(w);
            w.Write("</div>");
            string target = TargetControlID;
            if (!IsClientID && !string.IsNullOrEmpty(target))
            {
                var c = NamingContainer.FindControl(target);
                if (c != null) target = c.ClientID;
            }
            if (!string.IsNullOrEmpty(target)) ToolTipScript.Write(w, ClientID, target, ShowEvent);
        }
    }

    public class ToolTipTargetControl
    {
        public ToolTipTargetControl() { }
        public ToolTipTargetControl(string targetControlID, string value, bool isClientID) { TargetControlID = targetControlID; Value = value; IsClientID = isClientID; }
        public string TargetControlID { get; set; }
        public string Value { get; set; }
        public bool IsClientID { get; set; }
    }

    public class ToolTipTargetControlCollection : List<ToolTipTargetControl>
    {
        public void Add(string targetControlID, string value, bool isClientID) { Add(new ToolTipTargetControl(targetControlID, value, isClientID)); }
        public void Add(string targetControlID, bool isClientID) { Add(targetControlID, targetControlID, isClientID); }
    }

    public class ToolTipUpdateEventArgs : EventArgs
    {
        public ToolTipUpdateEventArgs(string value, string targetControlID, UpdatePanel panel) { Value = value; TargetControlID = targetControlID; UpdatePanel = panel; }
        public string Value { get; private set; }
        public string TargetControlID { get; private set; }
        public UpdatePanel UpdatePanel { get; private set; }
    }

    public delegate void ToolTipUpdateEventHandler(object sender, ToolTipUpdateEventArgs e);

    /// <summary>
    /// Tooltips for a set of targets. The on-demand content is asked for on the same request: for
    /// each target AjaxUpdate fills an UpdatePanel, rendered hidden and shown over the target.
    /// </summary>
    [ParseChildren(true), PersistChildren(false)]
    public class RadToolTipManager : WebControl
    {
        readonly List<KeyValuePair<ToolTipTargetControl, UpdatePanel>> filled = new List<KeyValuePair<ToolTipTargetControl, UpdatePanel>>();
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ToolTipTargetControlCollection TargetControls { get; } = new ToolTipTargetControlCollection();
        public ToolTipPosition Position { get; set; }
        public ToolTipRelativeDisplay RelativeTo { get; set; }
        public ToolTipShowEvent ShowEvent { get; set; }
        public int AutoCloseDelay { get; set; }
        public bool ManualClose { get; set; }
        public string Skin { get; set; }
        public bool AutoTooltipify { get; set; }
        public event ToolTipUpdateEventHandler AjaxUpdate;

        void Fill()
        {
            // AjaxUpdate is raised for every target during the page's own load, pre-render and
            // render. Telerik raises it on an AJAX callback, and only when one target's tooltip is
            // about to be shown.
            if (AjaxUpdate == null) return;
            foreach (var t in TargetControls.ToList())
            {
                if (filled.Any(f => f.Key == t)) continue;
                var panel = new UpdatePanel { ID = "tt" + filled.Count, UpdateMode = UpdatePanelUpdateMode.Conditional };
                Controls.Add(panel);
                filled.Add(new KeyValuePair<ToolTipTargetControl, UpdatePanel>(t, panel));
                AjaxUpdate(this, new ToolTipUpdateEventArgs(t.Value, t.TargetControlID, panel));
            }
        }

        protected override void OnLoad(EventArgs e) { base.OnLoad(e); Fill(); }
        protected override void OnPreRender(EventArgs e) { Fill(); base.OnPreRender(e); }

        protected override void Render(HtmlTextWriter w)
        {
            Fill();
            foreach (var f in filled)
            {
                if (!TargetControls.Contains(f.Key)) continue;
                string id = f.Value.ClientID + "_tip", target = f.Key.TargetControlID;
                if (!f.Key.IsClientID) { var c = NamingContainer.FindControl(target); if (c != null) target = c.ClientID; }
                ToolTipScript.Open(w, id, Width);
                f.Value.RenderControl(w);
                w.Write("</div>");
                ToolTipScript.Write(w, id, target, ShowEvent);
            }
        }
    }
}
