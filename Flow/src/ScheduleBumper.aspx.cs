/*
 * Adds a recurring bumper schedule to the current channel and previews the schedule around it.
 * Page_Load guards access and primes the pickers on first load; choosing a channel rebinds the
 * resource list, and choosing a resource sets the tag time and loads its editable tags into
 * TagValueList and Session. btn_ADD_Click validates the form, builds a ScheduleItem with tags and
 * an optional sponsor, and inserts it through ScheduleDAO. Most handlers finish with
 * ProvideBestDateAndSetCalendars to re-centre the preview.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Flow.Common;
using Flow.Controls;
using Flow.Controls.Tags;
using Flow.FlowCode;
using Flow.FlowCode.Tag;
namespace Flow
{    
    public partial class ScheduleBumper : System.Web.UI.Page
    {
        /// <summary>
        /// Selects the bumper tag table; its name also forms the TagEditor module and the session
        /// key, giving "Add_Bumper_NewTags".
        /// </summary>
        TagValueDAO.SupportedTable sTable = TagValueDAO.SupportedTable.Bumper;
        
        /// <summary>
        /// Each request gets a new page instance, so on a postback this list stays null until a
        /// handler in that same request, such as TagEditor_OnTagsChanged or LoadDynamicTags,
        /// assigns it.
        /// </summary>
        public List<TagEditorItem> TagValueList;
        int hubId;


        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs on every request, postbacks included, and Page_Load precedes control event
            // handlers, so the access check happens before btn_ADD_Click or any other handler.
            UserAuthenticationHelper.CheckLoginAndSecurityAccess("default.aspx?msg=13", "INFADM");

            TalmeviaHelper.SetTitle("Bumper Scheduling", Page);
            schd_preview.ScheduleChanged += SchdPreviewScheduleChanged;

            // True on the first load and on any postback where Saturday is unchecked, so the clear
            // script is skipped only on postbacks with Saturday checked.
            if (!IsPostBack || !cal_recur.IsSaturdayChecked())
            {
                RadAjaxManager1.ResponseScripts.Add(TelerikExtend.ClearSatCheckBoxScript(cal_recur.ClientID));
            }
            if (!IsPostBack)
            {
                dte_startDate.SelectedDate = DateTime.Now;


                // Offers end times from 00:30 in 30-minute steps; the end bound of 24:00:01 keeps
                // the 24:00 step inside the range.
                tme_endTime.TimeView.StartTime = new TimeSpan(0, 30, 0);
                tme_endTime.TimeView.EndTime = new TimeSpan(24, 0, 1);
                tme_endTime.TimeView.Interval = new TimeSpan(0, 30, 0);

                // The start date was just set, so the preview opens on today, using the start time
                // if one is set and the current clock time otherwise.
                ProvideBestDateAndSetCalendars();
                lblDateFormat.Text = dte_startDate.DateInput.DateFormat;

                //add limit to repeat values
                var rangeOccurrences = (Telerik.Web.UI.RadNumericTextBox)cal_recur.FindControl("RangeOccurrences");
                rangeOccurrences.MaxValue = ScheduleItem.MaxRecurCount;
            }
        }
        private void SchdPreviewScheduleChanged(object sender, EventArgs e)
        {
            ProvideBestDateAndSetCalendars();
        }

        protected void btn_ADD_Click(object sender, EventArgs e)
        {
            string recurIssues = string.Empty;
            try
            {
                // Checks run in order and only the first failure is alerted; nothing is saved
                // unless all of them pass.
                if (!tme_startTime.SelectedDate.HasValue)
                {
                    ShowErrorMessage("please add a start time");
                }
                else if (!tme_endTime.SelectedDate.HasValue)
                {
                    ShowErrorMessage("please add an end time");
                }
                else if (!dte_startDate.SelectedDate.HasValue)
                {
                    ShowErrorMessage("please add a start date");
                }
                else if (resourceList.SelectedItem == null)
                {
                    ShowErrorMessage("please select a bumper");
                }
                else if (!TalmeviaHelper.IsRecurrenceRuleComplete(cal_recur, ref recurIssues))
                {
                    ShowErrorMessage(recurIssues);
                }
                else
                {
                    // Both times are placed on the start date, so an end time earlier than the
                    // start, such as 23:00 to 00:30, gives an endDateTime before startDateTime;
                    // 21:30 to 22:00 gives a 30-minute item.
                    DateTime startDateTime = dte_startDate.SelectedDate.Value.Date + tme_startTime.SelectedDate.Value.TimeOfDay;
                    DateTime endDateTime = dte_startDate.SelectedDate.Value.Date + tme_endTime.SelectedDate.Value.TimeOfDay;
                    string resourceName = resourceList.SelectedItem.Text;

                    // Convert.ToInt32 turns a missing currentChannel session value into 0 and
                    // throws on a non-numeric resource value, which lands in the outer catch.
                    ScheduleItem schd = new ScheduleItem(resourceName, startDateTime, endDateTime,
                                                            Convert.ToInt32(Session["currentChannel"]),
                                                            Convert.ToInt32(resourceList.SelectedItem.Value),
                                                            TalmeviaType.Bumpers,
                                                            cal_recur.RecurrenceRule,
                                                            Telerik.Web.UI.RecurrenceState.Master,
                                                            true);
                    schd.TagTime = tme_tagTime.SelectedTime;

                    if (TagValueList != null)
                    {
                        foreach (TagEditorItem item in TagValueList)
                        {
                            schd.AddTag(item);
                        }
                    }
                    // A client id of 0 or less means no sponsor, leaving SponsorId as ScheduleItem
                    // set it.
                    if (clientList.SelectedClientId > 0)
                    {
                        schd.SponsorId = clientList.SelectedClientId;
                    }

                    schd.SanityCheck();
                    ScheduleDAO sDAO = new ScheduleDAO();
                    try
                    {
                        sDAO.Insert(ref schd);
                    }
                    catch (Exception x)
                    {
                        // If ShowInsertErrorMessage returns true the exception is swallowed and
                        // execution continues to the feedback lines below; otherwise it is
                        // rethrown to the outer catch.
                        if (!sDAO.ShowInsertErrorMessage(x, RadAjaxManager1))
                            throw;
                    }

                    lbl_addFeedback.Text = "bumper schedule added" + schd.AdditionalFeedback;
                    cleanForm();
                }
            }
            catch (Exception x)
            {
                ShowErrorMessage(x.Message);
                // Reporting is skipped when the exception's Data already carries
                // RecordedException.RecordedKey, so a marked exception is not reported twice.
                if (!x.Data.Contains(RecordedException.RecordedKey))
                {
                    ErrorHelper.ReportError(x, "Error during bumper schedule addition.");
                }
            }

            ProvideBestDateAndSetCalendars();
        }

        protected void cleanForm()
        {
        }

        protected void FCS1_OnChannelChanged(object sender, ChannelChangedEventArgs e)
        {
            if (e.ChannelId > 0)
            {
                resourceList.Rebind();
                fld_scheduleControls.Visible = true;
                legendEditSchedule.InnerHtml = "Bumper Scheduling for " + e.ChannelName;
                lbl_addFeedback.Text = String.Empty;
                ProvideBestDateAndSetCalendars();
            }
            else
            {
                fld_scheduleControls.Visible = false;
            }

        }
        protected void CheckForProgram(object sender, Telerik.Web.UI.Calendar.SelectedDateChangedEventArgs e)
        {
            ProvideBestDateAndSetCalendars();
        }
        /// <summary>
        /// The cleaned text goes inside a double-quoted radalert call; each call queues another
        /// script, so several errors in one request give several alerts.
        /// </summary>
        private void ShowErrorMessage(string message)
        {
            message = TalmeviaHelper.CleanErrorTextForUserAlert(message);
            RadAjaxManager1.ResponseScripts.Add(String.Format("window.radalert(\"{0}\")", message));
        }

        /// <summary>
        /// Resets everything tied to the previous resource, namely tag-time state, tag list,
        /// sponsor choice and feedback text, then refreshes the preview.
        /// </summary>
        protected void BugListIndexChanged(object sender, ResourceChangedEventArgs e)
        {
            SetupNextTags(e.HasNextTags);
            LoadDynamicTags(e.ResourceId, false);
            clientList.ClearSelection();
            lbl_addFeedback.Text = "";
            ProvideBestDateAndSetCalendars();
        }
        protected void SetupNextTags(bool hasNextTags)
        {

            //this checks if tags are valid
            tme_tagTime.Enabled = hasNextTags;

            //if tags are disabled, clear the tag time
            if (!tme_tagTime.Enabled)
            {
                tme_tagTime.Clear();
            }
        }
        /// <summary>
        /// With fromSession false, tags come from TagValueDAO and are stored in Session; with it
        /// true, the stored list is used if present, otherwise TagValueList stays as it was.
        /// </summary>
        protected void LoadDynamicTags(int resourceId, bool fromSession)
        {
            TagEditor1.Module = sTable.ToString();
            if (!fromSession)
            {
                using (TagValueDAO tDAO = new TagValueDAO(sTable, resourceId, 0))
                {
                    TagValueList = tDAO.GetEditorResourceTags(TagDAO.UseDisplayNames, hubId, "", "", false);
                    Session[String.Format("Add_{0}_NewTags", sTable)] = TagValueList;
                }
            }
            if (fromSession & Session[String.Format("Add_{0}_NewTags", sTable)] != null)
            {
                TagValueList = Session[String.Format("Add_{0}_NewTags", sTable)] as List<TagEditorItem>;
            }
            TagEditor1.DataSource = TagValueList;
            TagEditor1.DataBind();
            TagEditor1.Visible = TagValueList != null && TagValueList.Count > 0;
        }
        /// <summary>
        /// Replaces the working list with the edited items; the Session copy is not updated.
        /// </summary>
        protected void TagEditor_OnTagsChanged(object sender, TagsChangedEventArgs e)
        {
            TagValueList = e.NewItems;
        }


        /// <summary>
        /// With a date and start time the preview anchors on both; with only a date it uses the
        /// current clock time, so 14:05 now gives that date at 14:05; with no date nothing is
        /// refreshed.
        /// </summary>
        protected void ProvideBestDateAndSetCalendars()
        {
            if (dte_startDate.SelectedDate != null && tme_startTime.SelectedDate != null )
            {
                SetCalendars(Convert.ToDateTime(dte_startDate.SelectedDate).Date + Convert.ToDateTime(tme_startTime.SelectedDate).TimeOfDay);

            }
            else if (dte_startDate.SelectedDate != null)
            {
                SetCalendars(Convert.ToDateTime(dte_startDate.SelectedDate).Date + DateTime.Now.TimeOfDay);
            }
        }
        /// <summary>
        /// TinySchedulePreview derives the viewing date and time window from the anchor, and both
        /// are set before LoadCalendar so the load uses them.
        /// </summary>
        private void SetCalendars(DateTime StartDateTimeIn)
        {
            var tinySchedulePreview = new TinySchedulePreview(StartDateTimeIn);

            schd_preview.SetViewingDate(tinySchedulePreview.StartDate);
            schd_preview.SetViewingTime(tinySchedulePreview.StartTime, tinySchedulePreview.EndTime);
            schd_preview.LoadCalendar();

            lbl_currentDate.Text = tinySchedulePreview.StartDate.ToShortDateString();

        }

        /// <summary>
        /// Widens the window to 00:00:00 through 23:59:59 without changing the viewing date; the
        /// next ProvideBestDateAndSetCalendars call narrows it again.
        /// </summary>
        protected void btn_loadFullDay_Click(object sender, EventArgs e)
        {
            schd_preview.SetViewingTime(new TimeSpan(0, 0, 0), new TimeSpan(23, 59, 59));
            schd_preview.LoadCalendar();
        }

    }
}
