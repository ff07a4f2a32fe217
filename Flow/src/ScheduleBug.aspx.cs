/*
 * Lets a user schedule a bug on the channel held in session, with a start date, start and end
 * times, optional tag and countdown times, dynamic tag values and a recurrence rule. Choosing a
 * channel rebinds the bug list. Choosing a bug enables or clears the tag and countdown pickers
 * from the event's flags and loads that bug's tags into the editor. Many handlers end in
 * ProvideBestDateAndSetCalendars, which points the schedule preview at the chosen start so it
 * follows the form. The add button validates the form, builds a ScheduleItem, attaches whatever
 * TagValueList holds at that point and inserts it.
 */
using System;
using System.Collections.Generic;
using Flow.FlowCode.Tag;
using Telerik.Web.UI;

namespace Flow
{
    public partial class ScheduleBug
        : System.Web.UI.Page
    {
        /// <summary>
        /// The table that tag values are read for; its enum name also forms the session key, so Bug
        /// gives "Add_Bug_NewTags".
        /// </summary>
        private FlowCode.Tag.TagValueDAO.SupportedTable sTable = FlowCode.Tag.TagValueDAO.SupportedTable.Bug;
        /// <summary>
        /// Not kept between requests: it is null on each postback until LoadDynamicTags or
        /// TagEditor_OnTagsChanged sets it in that request, and btn_ADD_Click attaches only what it
        /// holds at that point.
        /// </summary>
        public List<Flow.FlowCode.Tag.TagEditorItem> TagValueList;
        /// <summary>
        /// Passed to GetEditorResourceTags; nothing in this class changes it from 0.
        /// </summary>
        private int hubId = 0;

        protected void Page_Load(object sender, EventArgs e)
        {
            Flow.Common.UserAuthenticationHelper.CheckLoginAndSecurityAccess("default.aspx?msg=13", "INFADM");
            FlowCode.TalmeviaHelper.SetTitle("Bug Scheduling", Page);
            // Subscribed on every request, not only the first, because event handlers attached in
            // code do not persist between requests; a change in the preview reruns the date logic.
            schd_preview.ScheduleChanged += SchdPreviewScheduleChanged;

            // Sends the script that clears the recurrence editor's Saturday box on first load, and
            // on any postback where that box is not checked.
            if (!IsPostBack || !Common.TelerikExtend.IsSaturdayChecked(cal_recur))
                RadAjaxManager1.ResponseScripts.Add(
                    Common.TelerikExtend.ClearSatCheckBoxScript(cal_recur.ClientID));

            if (!IsPostBack)
            {
                dte_startDate.SelectedDate = DateTime.Now;
                // The end-time picker's grid starts at 00:30 and moves in 30-minute steps, with
                // its end one second past 24:00, which keeps 24:00 itself within the range.
                this.tme_endTime.TimeView.StartTime = new TimeSpan(0, 30, 0);
                this.tme_endTime.TimeView.EndTime = new TimeSpan(24, 0, 1);
                this.tme_endTime.TimeView.Interval = new TimeSpan(0, 30, 0);
                // No start time is chosen yet, so the first preview uses today's date plus the
                // current time of day.
                ProvideBestDateAndSetCalendars();

                //set the date format label
                lblDateFormat.Text = dte_startDate.DateInput.DateFormat;

                // Caps the recurrence editor's occurrence count at ScheduleItem.MaxRecurCount.
                var RangeOccurrences = (RadNumericTextBox)cal_recur.FindControl("RangeOccurrences");
                RangeOccurrences.MaxValue = FlowCode.ScheduleItem.MaxRecurCount;
            }
        }

        private void SchdPreviewScheduleChanged(object sender, EventArgs e)
        {
            ProvideBestDateAndSetCalendars();
        }

        /// <summary>
        /// Runs when a bug is picked. The event's flags decide whether the tag and countdown
        /// pickers stay usable, and a disabled picker is also cleared so that no stale value
        /// reaches the new item. The bug's tags are then read fresh from the database and any
        /// earlier feedback is blanked.
        /// </summary>
        protected void BugListIndexChanged(object sender, Flow.Controls.ResourceChangedEventArgs e)
        {
            SetupNextTags(e.HasNextTags);
            SetupCountdown(e.HasCountdown);

            LoadDynamicTags(e.ResourceId, false);

            lbl_addFeedback.Text = "";
            ProvideBestDateAndSetCalendars();
        }
        protected void SetupCountdown(bool hasCountdown)
        {
            this.tme_countTime.Enabled = hasCountdown;
            if (!this.tme_countTime.Enabled)
                this.tme_countTime.Clear();
        }
        protected void SetupNextTags(bool hasNextTags)
        {
            this.tme_tagTime.Enabled = hasNextTags;
            if (!this.tme_tagTime.Enabled)
                this.tme_tagTime.Clear();
        }
        /// <summary>
        /// With fromSession false, reads the resource's editor tags for sTable and hubId and stores
        /// them under the session key. With true, it reads that key back instead, and leaves
        /// TagValueList untouched if the key is empty. The editor is bound either way and shown
        /// only when the list has items, so a null or empty list hides it.
        /// </summary>
        protected void LoadDynamicTags(int resourceId, bool fromSession)
        {
            TagEditor1.Module = sTable.ToString();
            if (!fromSession)//if not from session, read from DB and put into session
            {
                using (var DAO = new FlowCode.Tag.TagValueDAO(sTable, resourceId))
                {
                    TagValueList = DAO.GetEditorResourceTags(
                        FlowCode.Tag.TagDAO.UseDisplayNames, hubId);
                    Session[String.Format("Add_{0}_NewTags", sTable)] = TagValueList;
                }
                
            }
            //if value stored in session then read from that to preserve UI state
            if (fromSession && Session[String.Format("Add_{0}_NewTags", sTable)] != null)
                TagValueList = Session[String.Format("Add_{0}_NewTags", sTable)] as List<Flow.FlowCode.Tag.TagEditorItem>;

            TagEditor1.DataSource = TagValueList;
            TagEditor1.DataBind();
            TagEditor1.Visible = TagValueList != null && TagValueList.Count > 0;
        }

        protected void TagEditor_OnTagsChanged(object sender, Flow.Controls.Tags.TagsChangedEventArgs e)
        {
            // Keeps the edited items, so an add in the same request uses them instead of the
            // values loaded from the database.
            TagValueList = e.NewItems;
        }

        /// <summary>
        /// The checks run in order; the first one that fails shows an alert and nothing is saved.
        /// Exceptions from building, checking or inserting the item reach the outer catch. It shows
        /// the message and reports the exception unless its Data already holds RecordedKey. The
        /// preview is refreshed however the click ends.
        /// </summary>
        protected void btn_ADD_Click(object sender, EventArgs e)
        {
            string recurError = "";

            try
            {
                // Later checks read the start date and start time values, so these checks must
                // come first. The countdown must be strictly after the start: with a 14:00 start,
                // a countdown at 14:00 that day is refused and one at 14:01 passes.
                if (!tme_startTime.SelectedDate.HasValue || !tme_endTime.SelectedDate.HasValue)
                    ShowErrorMessage("please add both a start time and an end time");
                else if (!dte_startDate.SelectedDate.HasValue)
                    ShowErrorMessage("please add a start date");
                else if (tme_countTime.SelectedDate != null && tme_countTime.SelectedDate <= (dte_startDate.SelectedDate.Value.Date + tme_startTime.SelectedTime.Value))
                    ShowErrorMessage("The countdown date should be after the start date");
                else if (resourceList.SelectedItem == null)
                    ShowErrorMessage("please select a bug");
                else if (!FlowCode.TalmeviaHelper.IsRecurrenceRuleComplete(cal_recur, ref recurError))
                    ShowErrorMessage(recurError);
                else
                {
                    //everything's fine
                    DateTime StartDate = dte_startDate.SelectedDate.Value.Date + tme_startTime.SelectedDate.Value.TimeOfDay;
                    // Start and end share the start date, so the end time of day is never moved to
                    // the next day; 22:00 to 23:30 gives a 90-minute slot on a single day.
                    DateTime EndDate = dte_startDate.SelectedDate.Value.Date + tme_endTime.SelectedDate.Value.TimeOfDay;
                    string title = resourceList.SelectedItem.Text;

                    // A missing currentChannel session value converts to channel 0. The item is
                    // created as a recurrence master that carries the editor's rule.
                    FlowCode.ScheduleItem si = new FlowCode.ScheduleItem(title, StartDate, EndDate, Convert.ToInt32(Session["currentChannel"]),
                        Convert.ToInt32(resourceList.SelectedItem.Value), FlowCode.TalmeviaType.Bugs, cal_recur.RecurrenceRule, RecurrenceState.Master);
                    // Both hold null when their pickers were left empty, or were disabled and
                    // cleared.
                    si.TagTime = tme_tagTime.SelectedTime;
                    si.CountdownTo = tme_countTime.SelectedDate;

                    //attach the dynamic tag values
                    if (TagValueList != null)
                    {
                        foreach (Flow.FlowCode.Tag.TagEditorItem value in TagValueList)
                            si.AddTag(value);
                    }

                    //make sure the schedule item is valid before we let it be added
                    //this is to go around any weird validation error and make sure people cannot make
                    // any invalid schedule item
                    si.SanityCheck();

                    //insert the schedule item
                    var Dao = new FlowCode.ScheduleDAO();
                    try
                    {
                        // si is passed by ref, so the feedback below is read from whatever item
                        // Insert leaves in si. A failure that ShowInsertErrorMessage does not
                        // handle is rethrown to the outer catch.
                        Dao.Insert(ref si);
                    }
                    catch (Exception exception)
                    {
                        //try to handle the exception and show a nice message; otherwise, pump it back up
                        if (!Dao.ShowInsertErrorMessage(exception, RadAjaxManager1))
                            throw;
                    }
                    lbl_addFeedback.Text = "bug schedule added" + si.AdditionalFeedback;

                    cleanForm();
                }
            }
            catch (Exception ce)
            {
                ShowErrorMessage(ce.Message);
                if (!ce.Data.Contains(Common.RecordedException.RecordedKey))
                    Common.ErrorHelper.ReportError(ce, "Error during bug schedule addition.");
            }

            ProvideBestDateAndSetCalendars();
        }

        protected void cleanForm()
        {
        }

        /// <summary>
        /// A channel id above zero rebinds the bug list and shows the scheduling fields; zero or
        /// below only hides them.
        /// </summary>
        protected void FCS1_OnChannelChanged(object sender, Flow.Controls.ChannelChangedEventArgs e)
        {
            if (e.ChannelId > 0)
            {
                resourceList.Rebind();
                fld_scheduleControls.Visible = true;
                legendEditSchedule.InnerHtml = "Bug Scheduling for " + e.ChannelName;
                lbl_addFeedback.Text = string.Empty;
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
        /// Runs the message through CleanErrorTextForUserAlert, then queues a radalert call in the
        /// AJAX response, so the alert appears once the response reaches the browser.
        /// </summary>
        private void ShowErrorMessage(string message)
        {
            message = FlowCode.TalmeviaHelper.CleanErrorTextForUserAlert(message);
            RadAjaxManager1.ResponseScripts.Add(string.Format("window.radalert(\"{0}\")", message));
        }

        /// <summary>
        /// Picks the preview start: the chosen date plus the chosen start time, or, with no start
        /// time, the chosen date plus the current time of day. With no date, nothing is refreshed.
        /// For example, a chosen date with a 09:30 start gives that day at 09:30.
        /// </summary>
        protected void ProvideBestDateAndSetCalendars()
        {
            if (dte_startDate.SelectedDate != null && tme_startTime.SelectedDate != null)
                SetCalendars(Convert.ToDateTime(dte_startDate.SelectedDate).Date +
                    Convert.ToDateTime(tme_startTime.SelectedDate).TimeOfDay);
            else if (dte_startDate.SelectedDate != null)
                SetCalendars(Convert.ToDateTime(dte_startDate.SelectedDate).Date + DateTime.Now.TimeOfDay);
        }

        /// <summary>
        /// TinySchedulePreview turns the instant into the preview's date and time window. The
        /// window is set before LoadCalendar, and the label shows the preview's date, not the
        /// picker's.
        /// </summary>
        private void SetCalendars(DateTime StartDateTimeIn)
        {
            var tsp = new FlowCode.TinySchedulePreview(StartDateTimeIn);
            schd_preview.SetViewingDate(tsp.StartDate);
            schd_preview.SetViewingTime(tsp.StartTime, tsp.EndTime);
            schd_preview.LoadCalendar();
            lbl_currentDate.Text = tsp.StartDate.ToShortDateString();

        }

        /// <summary>
        /// Widens the preview to 00:00 through 23:59:59 on the date already set, without touching
        /// the form.
        /// </summary>
        protected void btn_loadFullDay_Click(object sender, EventArgs e)
        {
            schd_preview.SetViewingTime(new TimeSpan(0, 0, 0), new TimeSpan(23, 59, 59));
            schd_preview.LoadCalendar();
        }
    }
}
