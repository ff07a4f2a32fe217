/*
 * Sets up the shared single-column layout on every page load: it registers the stylesheets and the
 * general script, decides from the request path whether the sign-in check runs, and fills the
 * header and footer. Pages other than the sign-in page get the login check, the login status text
 * and the context buttons. On first load they also get the channel limit check. The serial option
 * then picks the brand image, and it decides whether the branded footer, logo and icon replace the
 * default footer text.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Flow.Common;

using Flow.Data;
using Flow.FlowCode;

namespace Flow
{
    public partial class GalbeVik_SingleColumn : System.Web.UI.MasterPage
    {
        /// <summary>
        /// Read only for the AdditionalFlowDescription preference shown as the header title.
        /// </summary>
        private FlowPreferences fCfg = new FlowPreferences(false);

        protected void Page_Load(object sender, EventArgs e)
        {
            bool b_loginSkip = false;
            // Lower-cased so the page-name checks below match however the URL is cased.
            string scriptName = this.Request.ServerVariables["Script_Name"].ToString().ToLower();

            CacheVersions.AddCssLink("~/Styles/smc_control_flow.css", "9.3.5.5", Page);
            CacheVersions.AddCssLink("~/Styles/smc_style_flow.css", "9.3.5.5", Page);
            CacheVersions.AddCssLink("~/Styles/smc_extras_flow.css", "9.3.5.5", Page);
            CacheVersions.AddCssLink("~/Styles/SMCV4.css", "9.3.5.5", Page);
            // The ?v= query changes the script URL with each version, so browsers do not reuse an
            // old cached copy.
            sman.Scripts.Add(new ScriptReference(Page.ResolveUrl("~/Scripts/sr_general.js?v=9.3.5.6")));
           
            if (scriptName.Contains("flow_home.aspx"))
            {
                b_loginSkip = false;
            }
            else if (scriptName.Contains("default.aspx"))
            {
                // On the sign-in page the form posts back to default.aspx and the login check
                // below is skipped.
                this.smc_form.Action = "default.aspx";
                b_loginSkip = true;
            }

            if (!b_loginSkip)
            {
                // A NullReferenceException here only blanks the login details label; any other
                // exception still propagates.
                try
                {
                    //Check if user is logged in
                    UserAuthenticationHelper.CheckLoginAndSecurityAccess("default.aspx?msg=11", "ALLUSR");
                    lbl_loginDetails.Text = this.Server.HtmlEncode(UserAuthenticationHelper.LoggedInStatus());

                    MiniNav rightPanelStack = new MiniNav();
                    this.lbl_contextButtons.Text = rightPanelStack.ToString();
                }
                catch (NullReferenceException)
                {
                    lbl_loginDetails.Text = "";
                }

                // Runs on the first load of a page only, not on its postbacks.
                if (!IsPostBack)
                {
                    ChannelDAO cDAO = new ChannelDAO();
                    cDAO.EnforceChannelLimit();
                }
            }
            else
            {
                // When the login check is skipped, the status summary is hidden.
                this.uteSummary.Visible = false;
            }

            string FlowVersion, flowTitle;

            // If reading the version or the preference fails, both fall back to empty so the
            // footer and title still render.
            try
            {
                FlowVersion = VersionHelper.GetFlowVersion;
                flowTitle = fCfg.PreferenceKeyString("AdditionalFlowDescription");

            }
            catch
            {
                FlowVersion = string.Empty;
                flowTitle = string.Empty;
            }

            Serial sStat = new Serial();
            // The serial option string is put into the file name, so an option string X loads
            // images/shots/brand_X.png.
            this.img_brandImage.ImageUrl = string.Format("images/shots/brand_{0}.png", sStat.GetOptionString);

            //if brand-it
            if (Convert.ToInt32(sStat.GetOption) == 4)
            {
                GalbeVikFooterLogo.Visible = false;
                CompanyLogo.ImageUrl = "~/images/shots/Gardadex_Logo.png";
                icon_control.Href = "~/images/Brand-It.ico";
                lbl_footerCopy.Text = "visit us online <a href='http://www.vendor.example/' class='flow_footer'>www.vendor.example</a><br />support <a href='http://support.vendor.example' class='flow_footer'>http://support.vendor.example</a>";
                lbl_leftFooter.Text = string.Format("POWERED BY<br/>BRAND-IT {0}", FlowVersion);
            }
            else
            {
                
                lbl_leftFooter.Text = string.Format("POWERED BY<br/>FLOW {0}", FlowVersion);
            }

            lbl_title.Text = flowTitle;
        }
    }
}
