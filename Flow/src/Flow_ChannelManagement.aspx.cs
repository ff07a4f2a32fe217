/*
 * Drives a grid page for viewing and editing channels, along with a list of soft-deleted channels
 * that can be restored or permanently removed. Page_Load uses the security check to decide whether
 * the user is view-only. On the first request it also seeds the grid's insert defaults and sets
 * the hub filter on both data sources from the current user's hub. Grid edits go through the
 * data-source controls, and the Item* handlers only turn failures into a client-side alert. The
 * restore and permanent-delete buttons call ChannelDAO directly, then rebind the deleted list and
 * the grid and refresh the enabled-channel count shown by ShowChannelLimits.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Telerik.Web.UI;
using Telerik.Web.UI.Calendar;
using Flow.Common;
using Flow.Common.CssReader;
using Flow.FlowCode;
using Flow.Data;

namespace Flow
{
    public partial class Flow_ChannelManagement : System.Web.UI.Page
    {
        /// <summary>
        /// Status icon paths chosen in RadGrid1_ItemDataBound from the row's Online checkbox.
        /// </summary>
        private static String imgNameOn = "images/icons/on_air_on.png";
        private static String imgNameOff = "images/icons/on_air_off.png";

        /// <summary>
        /// Set again on every request in Page_Load; both button handlers for deleted channels
        /// return early while it is true.
        /// </summary>
        private bool viewOnly = true;               // security default, remains true if admin security check not passed
        /// <summary>
        /// True only when the user's hub id equals HubDAO.AllHubsId. It decides the hub column's
        /// insert default, whether the hub drop-down gets a placeholder row, and which edit field
        /// takes focus.
        /// </summary>
        private bool allHubAccess = false;

        /// <summary>
        /// Text of the placeholder row appended to the hub drop-down for all-hub users; that row's
        /// value is 0, which the hub validator treats as no selection.
        /// </summary>
        public String SelectHub = ChannelDAO.PickHubLocation;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Passing the check for the OUTADM code makes the page editable; otherwise viewOnly
            // stays true.
            viewOnly = !UserAuthenticationHelper.CheckLoginAndSecurityAccess("default.aspx?msg=13", "OUTADM");
            TalmeviaHelper.SetTitle("Channel Management", Page);
            // Sorting is done by the grid instead of being handed to the data-source control.
            RadGrid1.MasterTableView.OverrideDataSourceControlSorting = true;

            RadAjaxLoadingPanel1.BackgroundPosition = Telerik.Web.UI.AjaxLoadingPanelBackgroundPosition.Center;

            allHubAccess = FlowUser.CurrentUserHubId == Flow.Data.HubDAO.AllHubsId;

            // Insert defaults, data-source hub filters and hidden edit controls are set only on
            // the first request.
            if (!IsPostBack)
            {
                // The configured default delay is shown in a label and also pre-fills the delay
                // field of a newly inserted row.
                var defaultDelay = Convert.ToString(ChannelDAO.DefaultLower3rdSegmentDelay);
                lbl_DefaultDelayValue.Text = defaultDelay;
                // Get a reference to the delay column
                GridEditableColumn editColumn = (GridEditableColumn)this.RadGrid1.MasterTableView.Columns.FindByDataField("Lower3rdSegmentDelay");
                editColumn.DefaultInsertValue = defaultDelay;
                
                GridEditableColumn hubColumn = (GridEditableColumn)RadGrid1.MasterTableView.Columns.FindByDataField("HubId");
                // New rows default to the all-hubs id for all-hub users and to the user's own hub
                // for everyone else.
                hubColumn.DefaultInsertValue = Convert.ToString(allHubAccess ? Flow.Data.HubDAO.AllHubsId : FlowUser.CurrentUserHubId);

                // The channel grid and the deleted-channels list are both filtered by the current
                // user's hub id.
                ChannelDataSource.SelectParameters["hubId"].DefaultValue = FlowUser.CurrentUserHubId.ToString();
                delChannelSource.SelectParameters["hubId"].DefaultValue = FlowUser.CurrentUserHubId.ToString();

                // Read-only users lose the edit and delete columns and the add button; the restore
                // and delete buttons are guarded separately in their handlers.
                if (viewOnly)
                {
                    RadGrid1.Columns.FindByUniqueName("EditColumn").Visible = false;
                    RadGrid1.Columns.FindByUniqueName("DeleteColumn").Visible = false;
                    RadGrid1.MasterTableView.CommandItemSettings.ShowAddNewRecordButton = false;
                }
            }

            // Runs on postbacks too, so the counts reflect changes made earlier in the same
            // request cycle.
            ShowChannelLimits();
        }


        /// <summary>
        /// Shows how many channels are enabled beside the configured limit text; called on load and
        /// again after deletes and restores.
        /// </summary>
        protected void ShowChannelLimits()
        {
            ChannelDAO cDAO = new ChannelDAO();
            lblEnabledCount.Text = cDAO.GetChannelCount(true).ToString();
            lblMaxCount.Text = ChannelDAO.ChannelLimitDisplay;
        }

        // For grid display
        protected void RadGrid1_ItemDataBound(object sender, GridItemEventArgs e)
        {
            //get online column   
            if (e.Item is GridDataItem)
            {
                GridDataItem item = e.Item as GridDataItem;
                // Single quotes in the name are backslash-escaped before it goes into the tooltip,
                // so O'Neil becomes O\'Neil.
                String channelDisplay = item["Name"].Text.Replace("'", "\\'");
                System.Web.UI.WebControls.Image statusImage = item["OfflineColumn"].Controls[0] as System.Web.UI.WebControls.Image;
                CheckBox chk_online = item["Online"].Controls[0] as CheckBox;
                // A checked Online box gives the on icon with alt text ON; an unchecked one gives
                // the off icon with alt text off.
                if (chk_online.Checked)
                {
                    statusImage.ImageUrl = imgNameOn;
                    statusImage.AlternateText = "ON";
                    statusImage.ToolTip = String.Format("{0} is ONLINE.", channelDisplay);
                }
                else
                {
                    statusImage.ImageUrl = imgNameOff;
                    statusImage.AlternateText = "off";
                    statusImage.ToolTip = String.Format("{0} is OFFLINE.", channelDisplay);
                }
            }

            // When a row opens for edit or insert, the spin buttons of the delay and port fields
            // get tabindex -1, so Tab skips them.
            if (e.Item is GridEditableItem && e.Item.IsInEditMode)
            {
                GridEditableItem editableItem = (GridEditableItem)e.Item;
                RadNumericTextBox num_delay = (RadNumericTextBox)editableItem.FindControl("txt_delay");
                num_delay.ButtonDownContainer.Attributes["tabindex"] = "-1";
                num_delay.ButtonUpContainer.Attributes["tabindex"] = "-1";
                // The same variable is reused for the port field.
                num_delay = (RadNumericTextBox)editableItem.FindControl("txtPort");
                num_delay.ButtonDownContainer.Attributes["tabindex"] = "-1";
                num_delay.ButtonUpContainer.Attributes["tabindex"] = "-1";
                // All-hub users start on the hub drop-down. Setting InitialValue to 0 makes the
                // placeholder row count as empty, so they must pick a real hub. Other users start
                // on the name field.
                if (allHubAccess)
                {
                    DropDownList drop_hubs = (DropDownList)editableItem.FindControl("listHubs");
                    drop_hubs.Focus();
                    RequiredFieldValidator vldHubRequired = (RequiredFieldValidator)editableItem.FindControl("vld_hubRequired");
                    vldHubRequired.InitialValue = "0";
                }
                else
                {
                    TextBox txtName = (TextBox)editableItem.FindControl("txt_name");
                    txtName.Focus();
                }
            }
        }

        /// <summary>
        /// Fills each hub drop-down from HubDAO when it data-binds, adding the placeholder row only
        /// for all-hub users.
        /// </summary>
        protected void listHubs_DataBinding(object sender, EventArgs e)
        {
            HubDAO hubDAO1 = new HubDAO();
            DropDownList listHubs = (DropDownList)sender;
            // add the option here vs the datasource
            DataTable hubData = hubDAO1.GetHubDropDownList(false);
            if (allHubAccess)
            {
                // The values fill the table's columns by position, so this relies on the id column
                // coming before the name column.
                hubData.Rows.Add(new object[] { 0, SelectHub });

            }

            listHubs.DataSource = hubData;
            listHubs.DataTextField = "hubName";
            listHubs.DataValueField = "hubId";

        }


        /// <summary>
        /// Marking the exception handled stops the grid from rethrowing it; the message is shown in
        /// an alert instead.
        /// </summary>
        protected void RadGrid1_ItemUpdated(object source, GridUpdatedEventArgs e)
        {
            if (e.Exception != null)
            {
                e.ExceptionHandled = true;
                // One level of wrapping is removed: the inner exception's message is used when
                // there is one.
                ShowErrorMessage(e.Exception.InnerException != null ? e.Exception.InnerException.Message : e.Exception.Message);
            }
        }

        protected void RadGrid1_ItemInserted(object source, GridInsertedEventArgs e)
        {
            if (e.Exception != null)
            {
                e.ExceptionHandled = true;
                ShowErrorMessage(e.Exception.InnerException != null ? e.Exception.InnerException.Message : e.Exception.Message);
            }
        }

        /// <summary>
        /// The deleted-channels list is rebound and the counts refreshed after every delete
        /// attempt, including a failed one.
        /// </summary>
        protected void RadGrid1_ItemDeleted(object source, GridDeletedEventArgs e)
        {
            if (e.Exception != null)
            {
                e.ExceptionHandled = true;
                ShowErrorMessage(e.Exception.InnerException != null ? e.Exception.InnerException.Message : e.Exception.Message);
            }

            this.listDeletedChannels.DataBind();
            ShowChannelLimits();
        }


        // Alert for error
        private void ShowErrorMessage(String message)
        {
            // The helper's output is placed between double quotes in a radalert call that runs
            // when the AJAX response arrives.
            message = TalmeviaHelper.CleanErrorTextForUserAlert(message);
            RadAjaxManager1.ResponseScripts.Add(String.Format("window.radalert(\"{0}\")", message));
        }

        /// <summary>
        /// Restores the channel selected in the deleted list by saving a Channel that has only Id,
        /// Name and Deleted=false set. Returns without doing anything for read-only users or when
        /// nothing is selected.
        /// </summary>
        protected void btnUndelete_Click(object sender, EventArgs e)
        {
            if (viewOnly) return;
            if (this.listDeletedChannels.Items.Count == 0) return;
            if (this.listDeletedChannels.SelectedItem == null) return;
            int channelId = Convert.ToInt32(this.listDeletedChannels.SelectedItem.Value);

            ChannelDAO channelDao = new ChannelDAO();

            try
            {
                Channel item2Restore = new Channel();
                item2Restore.Id = channelId;
                item2Restore.Deleted = false;
                // The name is taken from the combo box text, not read back from the database.
                item2Restore.Name = this.listDeletedChannels.Text;
                channelDao.UpdateChannel(item2Restore);
                // Clearing the text and rebinding removes the restored channel from the list; the
                // grid rebind shows it again and the counts are refreshed.
                listDeletedChannels.Text = "";
                listDeletedChannels.DataBind();
                RadGrid1.Rebind();
                ShowChannelLimits();
            }
            catch (Exception ex)
            {
                // Any DAO failure is caught here, so the list, grid and counts are not refreshed.
                ShowErrorMessage("Error restoring the channel: " + ex.Message);
            }
        }

        /// <summary>
        /// Unlike restore, this loads the full channel by id and passes that object to
        /// DeleteChannel; the guards and refresh steps are the same.
        /// </summary>
        protected void btnPermaDelete_Click(object sender, EventArgs e)
        {
            if (viewOnly) return;
            if (this.listDeletedChannels.Items.Count == 0) return;
            if (this.listDeletedChannels.SelectedItem == null) return;
            int channelId = Convert.ToInt32(this.listDeletedChannels.SelectedItem.Value);

            ChannelDAO channelDao = new ChannelDAO();
            try
            {
                Channel item2Delete = new Channel();
                item2Delete = channelDao.GetChannel(channelId);
                channelDao.DeleteChannel(item2Delete);
                listDeletedChannels.Text = "";
                listDeletedChannels.DataBind();
                RadGrid1.Rebind();
                ShowChannelLimits();
            }
            catch (Exception ex)
            {
                ShowErrorMessage("Error permanently removing the channel: " + ex.Message);
            }
        }
    }
}
