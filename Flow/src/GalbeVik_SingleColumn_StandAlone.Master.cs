/*
 * Master page for a single-column standalone layout. On load it posts the form to default.aspx
 * when the request path contains that name, adds versioned stylesheet links through CacheVersions,
 * and sets the logo, title and footer with the Flow version. It also registers the general script
 * with a ?v= query. CacheVersions holds those version strings, so changing one gives the browser a
 * new URL for the file.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Flow;
using Flow.Common;


namespace Flow
{
    public class GalbeVik_SingleColumn_StandAlone : System.Web.UI.MasterPage
    {
        protected System.Web.UI.HtmlControls.HtmlHead flow_head;
        protected Telerik.Web.UI.RadStyleSheetManager SSH1;
        protected System.Web.UI.WebControls.ContentPlaceHolder head;
        protected System.Web.UI.HtmlControls.HtmlForm smc_form;
        protected Telerik.Web.UI.RadScriptManager sman;
        protected System.Web.UI.WebControls.Label lbl_title;
        protected System.Web.UI.WebControls.Label lbl_contextButtons;
        protected System.Web.UI.WebControls.Image GalbeVikHeaderLogo;
        protected System.Web.UI.WebControls.Label lbl_loginDetails;
        protected System.Web.UI.WebControls.ContentPlaceHolder content_mainCol;
        protected System.Web.UI.WebControls.Image GalbeVikFooterLogo;
        protected System.Web.UI.WebControls.Label lbl_leftFooter;
        protected System.Web.UI.WebControls.Label lbl_footerCopy;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Contains is case-sensitive: "Default.aspx" does not match, but a path such as
            // "/x/mydefault.aspx" does.
            string pagename = Request.ServerVariables["Script_Name"].ToString();

            if (pagename.Contains("default.aspx"))
            {
                smc_form.Action = "default.aspx";
            }

            // Each call appends its own Literal to the head, so the links render in this call
            // order.
            CacheVersions.AddCssLink("~/Styles/smc_control_flow.css", "9.3.5.5", Page);
            CacheVersions.AddCssLink("~/Styles/smc_style_flow.css", "9.3.5.5", Page);
            CacheVersions.AddCssLink("~/Styles/smc_extras_flow.css", "9.3.5.5", Page);
            CacheVersions.AddCssLink("~/Styles/SMCV4.css", "9.3.5.5", Page);

            GalbeVikHeaderLogo.ImageUrl = "~/images/shots/brand_configuration.png";

            lbl_title.Text = "Configuring Your Flow";
            // The label renders the <br/> as markup, which puts the version on a second line.
            lbl_leftFooter.Text = string.Format("POWERED BY<br/>FLOW {0}", Flow.Common.VersionHelper.GetFlowVersion);            

            sman.Scripts.Add(new ScriptReference(Page.ResolveUrl("~/Scripts/sr_general.js?v=" + CacheVersions.js_Sr_General)));
        }
    }

    public static class CacheVersions
    {
        public const string js_Sr_General = "9.3.5.6";
        public const string js_WarnCapsLock = "8.8.4.2";
        public const string js_AdvancedForm = "8.3.2.4";

        public const string css_base = "9.3.5.5";
        public const string css_extra = "9.3.5.5";

        /// <summary>
        /// Adds cache-breaking stylesheet reference to style sheet directly.
        /// Necessary since RadStyleSheetManager is unreliable when versionging.
        /// </summary>
        /// <param name="path">Application relative path to stylesheet</param>
        /// <param name="version">Version number to be appended</param>
        /// <param name="page"></param>
        public static void AddCssLink(string path, string version, System.Web.UI.Page page)
        {
            Literal stylesheetLink = new Literal()
                        {
                            Text = "<link href=\"" + page.ResolveUrl(path) + "?v=" + version + "\" type=\"text/css\" rel=\"stylesheet\" />"
                        };

            // Page.Header exists only when the head runs at the server, as flow_head does here.
            page.Header.Controls.Add(stylesheetLink);
        }
    }
}
