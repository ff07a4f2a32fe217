/*
 * Shows one utility status type, with its name, description, icon and a repeater of entries from
 * GetStatusList. Assigning a different StatusCode reloads everything. While rows bind, each one
 * adds client timer calls to TimerScripts: a countdown to the next time and a count-up from the
 * last time. AddTimerScripts then sends these through the RadAjaxManager. The delete button is
 * shown only for code "R" to SYSADM members, and a successful delete reloads the list.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;
using Flow.Common;
using Telerik.Web.UI;
using Flow.Data;

namespace Flow.Controls.UtilityStatus
{
    public partial class Details : System.Web.UI.UserControl
    {
        #region Global Variables
        private string _statusCode;
        private StringBuilder TimerScripts;
        private bool IsAdmin;
        #endregion

        protected Panel panelUtilityDetails;
        protected System.Web.UI.WebControls.Image imgStatus;
        protected Button btnClose;
        protected Label lblName;
        protected Label lblDsc;
        protected Repeater repeatItems;

        #region Local Helper Methods
        protected void Page_Init(object sender, EventArgs e)
        {
            // Set at Init, so it must be known before StatusCode is assigned, since the setter
            // binds rows that read it.
            IsAdmin = UserAuthenticationHelper.CheckGroupAccess("SYSADM");
        }

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        protected void LoadDetails()
        {
            UtilityStatusType type = new UtilityStatusType(this.StatusCode);

            lblName.Text = type.Name;
            lblDsc.Text = type.Description;
            imgStatus.ImageUrl = string.Format("~/images/icons/{0}", type.ImageName);

            UtilityStatusDAO objDao = new UtilityStatusDAO();
            DataTable dt = objDao.GetStatusList(this.StatusCode);
            // A fresh builder is created before DataBind because ItemDataBound appends to it;
            // scripts from an earlier load are not sent again.
            TimerScripts = new StringBuilder(dt.Rows.Count);

            repeatItems.DataSource = dt;
            repeatItems.DataBind();

            AddTimerScripts();
        }

        protected void repeatItems_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            DataRowView row = e.Item.DataItem as DataRowView;
            #region Background
            // Only plain item rows get a white background; alternating rows keep their template
            // styling.
            if (e.Item.ItemType == ListItemType.Item && e.Item.ItemType != ListItemType.AlternatingItem)
            {
                (e.Item.FindControl("panelDiv") as Panel).BackColor = System.Drawing.Color.White;
            }
            #endregion

            if ((this.StatusCode != "R") || (!IsAdmin))
            {
                e.Item.FindControl("btnDelete").Visible = false;
            }

            int min = Convert.ToInt32(row["nextTimeMin"]);
            int sec = Convert.ToInt32(row["nextTimeSec"]);
            Label lbl;
            // A countdown is added only when both parts are non-negative and not both zero. For
            // example, 2 min 30 s is added and 0 min 0 s is skipped.
            if (min >= 0 && sec >= 0 && (sec + min > 0))
            {
                lbl = e.Item.FindControl("lblNextTime") as Label;
                TimerScripts.Append(string.Format("GalbeVik.Timers.addDown( \"{0}\", {1}, {2} );", lbl.ClientID, min, sec));
            }

            lbl = e.Item.FindControl("lblLastTime") as Label;
            // Every row adds a count-up timer, using the raw row values.
            TimerScripts.Append(string.Format("GalbeVik.Timers.addUp( \"{0}\", {1}, {2} );", lbl.ClientID, row["lastTimeMin"], row["lastTimeSec"]));
        }

        protected void AddTimerScripts()
        {
            // Because each row adds a count-up, scripts are sent whenever at least one row was
            // bound. Without an ajax manager nothing is sent. The timer object is created before
            // the calls, and start runs after them.
            if (TimerScripts.Length > 0)
            {
                RadAjaxManager thisRadAjaxManager = RadAjaxManager.GetCurrent(this.Page);
                if (thisRadAjaxManager != null && thisRadAjaxManager.ResponseScripts != null)
                {
                    thisRadAjaxManager.ResponseScripts.Add("GalbeVik.Timers = GalbeVik.timerControl();");
                    thisRadAjaxManager.ResponseScripts.Add(TimerScripts.ToString());
                    thisRadAjaxManager.ResponseScripts.Add("GalbeVik.Timers.start();");
                }
            }
        }

        protected void btnDelete_Command(object sender, CommandEventArgs e)
        {
            try
            {
                UtilityStatusDAO objDao = new UtilityStatusDAO();
                // The command argument is read as an integer id and passed with the command name.
                // On any exception, only the message is shown and the list is not reloaded.
                objDao.DeleteStatus(Convert.ToInt32(e.CommandArgument), e.CommandName);
                LoadDetails();
            }
            catch (Exception ex)
            {
                FlowFunctions.ShowErrorMessage(RadAjaxManager.GetCurrent(this.Page), ex.Message, false);
            }
        }
        #endregion

        #region Public Properties
        public string StatusCode
        {
            get { return _statusCode; }
            set
            {
                // Assigning the same code does nothing, so no reload or query happens.
                if (this.StatusCode != value)
                {
                    _statusCode = value;
                    LoadDetails();
                }
            }
        }
        #endregion
    }
}
