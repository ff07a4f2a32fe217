/*
 * Master page for the two-column layout. Page_Load adds versioned stylesheets and a script, checks
 * login for every page except the default login page, and fills the header and footer. The login
 * page gets its form action set and the status summary hidden, without an auth check. Branding
 * follows the licence option read from Serial. The Brand-It edition changes the logo, icon and
 * footer, and all others show the standard footer.
 */
using System;
using System.Web;
using System.Web.UI.HtmlControls;
using Flow.Common;
using Telerik.Web.UI;
using Flow.FlowCode;
using System.Web.UI.WebControls;

namespace Flow
{
    public class GalbeVik_DoubleColumn : System.Web.UI.MasterPage
    {
        protected HtmlHead flow_head;
        protected HtmlLink icon_control;
        protected ContentPlaceHolder head;
        protected HtmlForm smc_form;
        protected RadScriptManager sman;
        protected Label lbl_title;
        protected Label lbl_contextButtons;
        protected Flow.Controls.UtilityStatus.Summary uteSummary;
        protected Image img_brandImage;
        protected Label lbl_loginDetails;
        protected ContentPlaceHolder content_leftCol;
        protected ContentPlaceHolder content_rightCol;
        protected Image GalbeVikFooterLogo;
        protected Label lbl_leftFooter;
        protected Image CompanyLogo;
        protected Label lbl_footerCopy;

        private FlowPreferences fCfg = new FlowPreferences(false);

        protected void Page_Load(object sender, EventArgs e)
        {
            bool bIsLogin = false;
            
            // The script path is lower-cased so the page checks below match regardless of the
            // URL's casing.
            string page = Request.ServerVariables["Script_Name"].ToString().ToLower();

            // <link> object helps it cached

            CacheVersions.AddCssLink("~/Styles/smc_control_flow.css", "9.3.5.5", Page);
            CacheVersions.AddCssLink("~/Styles/smc_style_flow.css", "9.3.5.5", Page);
            CacheVersions.AddCssLink("~/Styles/smc_extras_flow.css", "9.3.5.5", Page);
            CacheVersions.AddCssLink("~/Styles/SMCV4.css", "9.3.5.5", Page);

            // The version query string makes browsers fetch the script again whenever the number
            // changes.
            sman.Scripts.Add(new System.Web.UI.ScriptReference(Page.ResolveUrl("~/Scripts/sr_general.js?v=9.3.5.6")));
            // test what page
            if (page.Contains("flow_home.aspx"))
            {
                bIsLogin = false;
            }
            else if (page.Contains("default.aspx"))
            {
                smc_form.Action = "default.aspx";
                bIsLogin = true;
            }

            if (bIsLogin == false)
            {
                try
                {
                    // On failure this sends the user to default.aspx with msg=11. "ALLUSR" is the
                    // access level checked.
                    UserAuthenticationHelper.CheckLoginAndSecurityAccess("default.aspx?msg=11", "ALLUSR");

                    lbl_loginDetails.Text = Server.HtmlEncode(UserAuthenticationHelper.LoggedInStatus());
                    MiniNav mn = new MiniNav();
                    lbl_contextButtons.Text = mn.ToString();
                }
                catch (NullReferenceException ) { lbl_loginDetails.Text = ""; }
            }
            else
            {
                uteSummary.Visible = false;
            }

            string ver, title;
            try
            {
                ver = Flow.Common.VersionHelper.GetFlowVersion;
                title = fCfg.PreferenceKeyString("AdditionalFlowDescription");
            }
            catch { ver = string.Empty; title = string.Empty; }

            Serial serial = new Serial();
            // The brand image file name is built from the licence option string.
            img_brandImage.ImageUrl = string.Format("images/shots/brand_{0}.png", serial.GetOptionString);

            // The Brand-It edition swaps the logo, icon and footer text. Every other edition keeps
            // the default logos and the FLOW footer.
            if (serial.GetOption == (int)SerialEnum.TalmeviaOptions.XPressionBrandIt)
            {
                GalbeVikFooterLogo.Visible = false;
                CompanyLogo.ImageUrl = "~/images/shots/Gardadex_Logo.png";
                icon_control.Href = "~/images/Brand-It.ico";
                lbl_footerCopy.Text = @"visit us online <a href='http://www.vendor.example/' class='flow_footer'>www.vendor.example</a><br />support <a href='http://support.vendor.example' class='flow_footer'>http://support.vendor.example</a>";
                lbl_leftFooter.Text = string.Format("POWERED BY<br/>BRAND-IT {0}", ver);
            }
            else
            {
                lbl_leftFooter.Text = string.Format("POWERED BY<br/>FLOW {0}", ver);
            }

            lbl_title.Text = title;
        }
    }
}
