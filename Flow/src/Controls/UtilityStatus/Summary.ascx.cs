/*
 * Shows counts of good and error utility statuses. It registers client script that sets up
 * periodic refreshing of those counts and starts it when AutoUpdate is true. It also attaches
 * tooltips to the two status icons. On a tooltip ajax request, a Details control is loaded for the
 * code stored with the hovered icon.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Telerik.Web.UI;
using Flow.Common;
using Flow.Data;

namespace Flow.Controls.UtilityStatus
{
    public partial class Summary : System.Web.UI.UserControl
    {
        #region Global Variables
        private bool _autoUpdate = true;
        #endregion

        protected HtmlTable uteSumTable;
        protected System.Web.UI.WebControls.Image imgGood;
        protected Label lblGood;
        protected System.Web.UI.WebControls.Image imgError;
        protected Label lblError;
        protected RadToolTipManager RadToolTipStatus;

        #region Public Properties
        public bool AutoUpdate
        {
            get { return _autoUpdate; }
            set { _autoUpdate = value; }
        }
        #endregion

        #region Page Handlers
        protected void Page_Load(object sender, EventArgs e)
        {
            // A hidden control skips the database counts, the script and the tooltip setup.
            if (!this.Visible)
            {
                return;
            }

            this.Refresh();

            FlowPreferences fp = new FlowPreferences(false);
            // The preference value is multiplied by 1000, so 30 becomes 30000.
            int refreshRate = fp.PreferenceKeyInt("UtilityStatusRefresh") * 1000;

            string script = string.Format("GalbeVik.UtilityStatus.Init(\"{0}\",\"{1}\",{2},\"{3}\");", lblGood.ClientID, 
                                            lblError.ClientID, refreshRate, FlowFunctions.GetBaseURL);

            if (this.AutoUpdate)
            {
                script += " GalbeVik.UtilityStatus.Start();";
            }            
            
            // The key "UtilityStatus" on the Page type lets the script be registered only once per
            // page.
            this.Page.ClientScript.RegisterStartupScript(typeof(System.Web.UI.Page), "UtilityStatus", script, true);            
            
            
            
            // Setup the Tool Tips
            RadToolTipStatus.TargetControls.Clear();
            // "R" and "G" come back as args.Value and become the Details StatusCode.
            RadToolTipStatus.TargetControls.Add(imgError.ClientID, "R", true);
            RadToolTipStatus.TargetControls.Add(imgGood.ClientID, "G", true);                        
        }
        #endregion

        #region Local Helping Method
        protected void Refresh()
        {
            UtilityStatusDAO objDao = new UtilityStatusDAO();
            // The counts come from the DAO after RefreshCounts, so that call must run before they
            // are read.
            objDao.RefreshCounts();

            this.lblError.Text = objDao.ErrorCount.ToString();
            this.lblGood.Text = objDao.GoodCount.ToString();
        }
        #endregion

        #region External Event Handlers
        public void ToolTipStatus_AjaxUpdate(object sender, ToolTipUpdateEventArgs args)
        {
            UpdateImageToolTip(args.Value, args.UpdatePanel);
        }

        private void UpdateImageToolTip(string elementID, UpdatePanel panel)
        {
            Control detailsControl = this.Page.LoadControl("Controls/UtilityStatus/Details.ascx");
            // Adding the control to the panel before setting StatusCode lets its Page_Init run
            // first, so IsAdmin is set when the setter loads the details.
            panel.ContentTemplateContainer.Controls.Add(detailsControl);
            (detailsControl as Details).StatusCode = elementID;
        }
        #endregion
    }
}
