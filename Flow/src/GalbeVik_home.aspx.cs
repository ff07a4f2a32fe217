/*
 * Drives the sign-in page. It first sends the browser to the configuration page when the database
 * or serial is missing. It then handles logout requests and shows feedback for the msg code in the
 * query string. On a successful login it writes an audit entry and stores the user's hub in
 * session. It then redirects to the preferred feature page when the serial allows it, or to
 * flow_home.aspx otherwise.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using MySql.Data.MySqlClient;
using Flow.Common;
using Flow.Data;

using Telerik.Web.UI;
using Flow.FlowCode;

namespace Flow
{
    public partial class default_home : GalbeVik_Page
    {
        /// <summary>
        /// Page_Init runs before Page_Load, so a missing database redirects before any serial or
        /// session code runs; Response.Redirect ends the response, so SetTitle is reached only when
        /// the database exists.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            // Test for database before potential issue page load is enforced
            if (!(QuickDataHelper.CheckForDatabase()))
            {
                Response.Redirect("Config/default.aspx");
            }
            TalmeviaHelper.SetTitle("Sign In", Page);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // An invalid serial also goes to configuration; a valid one picks
            // images/shots/logo_{option}.png.
            Serial s = new Serial();
            if (s.IsValid)
            {
                img_whitebrand.ImageUrl = string.Format("images/shots/logo_{0}.png", s.GetOptionString);
            }
            else
            {
                Response.Redirect("Config/default.aspx");
            }
            

            //if the flow_single_bumper.master kicks out this flag!
            if (Request.QueryString["logout"] != null)
            {
                // Only the value true, in any casing, logs out; other values are ignored.
                if(Request.QueryString["logout"].ToLower() == "true")
                {
                    LogOutUser();
                }
            }

            //default.aspx has panel to say why you got kicked here
            if(Request.QueryString["msg"] != null && !IsPostBack)
            {
                // Read only on the first request, so a postback such as a failed login keeps its
                // own feedback; for example default.aspx?msg=11, used by the master page's login
                // check, shows the timeout text, and unknown codes show the thank-you line.
                switch (Request.QueryString["msg"].ToString())
                {
                    case "9":
                        lbl_feedback.Text = "incorrect login or password";
                        break;
                    case "11":
                        lbl_feedback.Text = "session timed out, please sign in again";
                        break;
                    case "13":
                        lbl_feedback.Text = "you have timed out or do not have access to that module, please sign in again";
                        break;
                    case "17":
                        //kick by choice
                        lbl_feedback.Text = "you have been signed out";
                        break;
                    case "21":
                        lbl_feedback.Text = "no serial number for this product was found";
                        break;
                    case "22":
                        lbl_feedback.Text = "your product has an invalid or expired serial number";
                        break;
                    default:
                        lbl_feedback.Text = "Thank you for using Flow";
                        break;
                }
            }

            txt_username.Focus();
        }

        private void LogOutUser()
        {
            lbl_feedback.Text = "you have been signed out";

            // The hidden field is set before Session.Clear, because the check reads the login type
            // from the session that Clear erases.
            if (Session["uLoginType"] == "google")
                hdnLogOut.Value = "1";
            
            Session.Clear();
            UserAuthenticationHelper.KillSession();            
        }

        protected void BtnLoginNowClick(object sender, EventArgs e)
        {
            // Success continues to FinishLoginProcess; failure shows the same text as msg=9.
            bool isValidLogin = UserAuthenticationHelper.ValidLoginCredentials(this.txt_username.Text, this.txt_password.Text);
            if (isValidLogin)
            {
                FinishLoginProcess();
            }
            else
            {
                lbl_feedback.Text = "incorrect login or password";
            }
        }

        /// <summary>
        /// Runs after a successful login to populate Session and AUDIT variables during secure login.
        /// </summary>
        private void FinishLoginProcess()
        {
            //leave the logged in IP in the audit log
            string user_IP = Request.ServerVariables["REMOTE_ADDR"].ToString();
            // The user id is read from the session, so it must be set by the time the login
            // validates; a null value converts to 0.
            AuditHelper.AddEntry(AuditHelper.AuditClass.System, AuditHelper.AuditType.LOG, 
                string.Format("signed in on IP {0}", FlowFunctions.ApplyBold(user_IP)), Convert.ToUInt32(Session["uID"]));

            //now that user doesnt have ALL, copy their actual HUBID into session for error messages later!
            Session[HubDAO.CurrentHubIdKey] = FlowUser.CurrentUserHubId;

            //redirect or finish here
            Serial s = new Serial();
            FlowPreferences fPref = new FlowPreferences(false);
            // The DefaultFeature preference names the page to land on; an empty or unknown value
            // keeps flow_home.aspx.
            string defaultApp = fPref.PreferenceKeyString("DefaultFeature");
            string redir = "flow_home.aspx"; //flow_home.aspx is a glorified link farm if there is no redirect!

            SerialEnum.TalmeviaFeatures tryApp;
            // Parsing ignores case, but the switch below compares exactly, so a value such as bug
            // parses yet matches no case and leaves flow_home.aspx.
            bool tryFeature = Enum.TryParse(defaultApp, true, out tryApp);
            // The feature must also be licensed by the serial and not listed as disabled.
            tryFeature = tryFeature && s.HasFeature(tryApp) && !s.DisabledFeatures.Contains(tryApp);

            //you have default and its permissable from Serial
            if (tryFeature && !FlowUser.HasToken(SecurityRules.MICROUSERTOKEN))
            {
                switch (defaultApp)
                {
                    case "Bug":
                        redir = "flow_schedule_bug.aspx";
                        break;
                    case "Bumper":
                        redir = "flow_schedule_bumper.aspx";
                        break;
                    case "Snipe":
                    // Both snipe kinds share one scheduling page.
                    case "TimedSnipe":
                        redir = "flow_schedule_lower3rd_v2.aspx";
                        break;
                    case "NextUp":
                        redir = "flow_schedule_nextup.aspx";
                        break;
                    case "Program":
                        redir = "flow_schedule_programs.aspx";
                        break;
                    case "BLADE":
                        redir = "flow_urlApiAccess.aspx";
                        break;
                }

                //certain users cannot get "the schedule" so they should get a "My Options" page instead
                if (redir.Contains("schedule") && !FlowUser.HasToken(SecurityRules.EDITORSTOKEN))
                {
                    // For example, a user without the editors token whose default is Bug gets
                    // flow_schedule_bug.aspx, which contains schedule, and is sent here instead;
                    // the BLADE page has no schedule in its name and is kept.
                    redir = "flow_schedule_master.aspx";
                }
            }

            // Redirects whether or not a default feature applied.
            Response.Redirect(redir);
        }
    }
}
