/*
 * Runs the page that schedules snipes on the channel chosen in the channel selector. Page_Load
 * checks access and the serial's feature flags on every request, but sets up the pickers only on
 * the first load. Choosing a channel rebinds the resource list, and choosing a resource loads its
 * tags into the tag editor and Session. The add button validates the form, builds a ScheduleItem
 * and inserts it through ScheduleDAO. Most handlers finish with ProvideBestDateAndSetCalendars so
 * the small preview scheduler follows the chosen date and time.
 */
using System;
using Telerik.Web.UI;
using Flow.FlowCode;
using Flow.FlowCode.Tag;
using Flow.Common;
using System.Collections.Generic;
using Flow.Controls.Tags;
using Flow.Controls;

namespace Flow
{
    public partial class Lower3rdV2 : System.Web.UI.Page
    {
        #region Global variables
        /// <summary>
        /// Tags to attach to the next schedule item. As a page field it starts null on every
        /// request and is filled only by LoadDynamicTags or TagEditor_OnTagsChanged during that
        /// request.
        /// </summary>
        public List<TagEditorItem> TagValueList;
        /// <summary>
        /// The channel's lower-third segment delay, replaced from ChannelDAO when a channel is
        /// chosen; it stays 9 until then.
        /// </summary>
        public int SegmentDelay = 9;
        private int hubId;
        private bool supportsTimedSnipe;
        private bool supportsSnipe;
        /// <summary>
        /// Fixed to the snipe table. Its name serves both as the tag editor module and as part of
        /// the Session key, e.g. "Add_Snipe_NewTags".
        /// </summary>
        private TagValueDAO.SupportedTable sTable = TagValueDAO.SupportedTable.Snipe;
        #endregion

        #region Page Control Events
        protected void Page_Load(object sender, EventArgs e)
        {
            UserAuthenticationHelper.CheckLoginAndSecurityAccess("default.aspx?msg=13", "INFADM");
            TalmeviaHelper.SetTitle("Snipe Scheduling", Page);

            Serial serial = new Serial();
            // Set on every request, since page fields start fresh each time. A feature listed as
            // disabled in the serial turns the matching flag off.
            supportsTimedSnipe = !serial.DisabledFeatures.Contains(SerialEnum.TalmeviaFeatures.TimedSnipe);
            supportsSnipe = !serial.DisabledFeatures.Contains(SerialEnum.TalmeviaFeatures.Snipe);

            // Subscribed on every request, because handlers attached in code are not kept across
            // postbacks. Any change to the preview schedule re-syncs the preview to the form.
            schd_preview.ScheduleChanged += SchdPreviewScheduleChanged;

            // Adds the client script that clears the recurrence editor's Saturday check box on the
            // first load, and on any postback where Saturday is not checked.
            if (!IsPostBack || !cal_recur.IsSaturdayChecked())
            {
                this.RadAjaxManager1.ResponseScripts.Add(TelerikExtend.ClearSatCheckBoxScript(cal_recur.ClientID));
            }

            if (!this.IsPostBack)
            {
                dte_startDate.SelectedDate = DateTime.Now;

                // Setup the end snipe time picker
                tme_endTime.TimeView.StartTime = new TimeSpan(0, 30, 0);
                // The list starts at 0:30 and steps by 30 minutes. Ending one second past 24 hours
                // lets the steps run 0:30, 1:00 ... up to 24:00.
                tme_endTime.TimeView.EndTime = new TimeSpan(24, 0, 1);
                tme_endTime.TimeView.Interval = new TimeSpan(0, 30, 0);

                schd_preview.InitialView = SchedulerViewType.TimelineView;
                ProvideBestDateAndSetCalendars();

                imgTimedSnipe.Visible = supportsTimedSnipe;
                imgSnipe.Visible = supportsSnipe;

                lblDateFormat.Text = dte_startDate.DateInput.DateFormat;

                RadNumericTextBox rangeOccurrences = (RadNumericTextBox)cal_recur.FindControl("RangeOccurrences");
                // Caps the recurrence occurrence count a user can enter at the limit ScheduleItem
                // defines.
                rangeOccurrences.MaxValue = ScheduleItem.MaxRecurCount;

                // Timed is preselected when the preference is on and timed snipes are available,
                // and forced when plain snipes are disabled. The button can only be changed when
                // both kinds are available. Example: with snipe disabled, Checked is true and
                // Enabled is false.
                btnTimed.Checked = (TalmeviaPreferencesStatic.PreferenceBool("SnipeIsTimed") && supportsTimedSnipe) || !supportsSnipe;
                btnTimed.Enabled = supportsSnipe && supportsTimedSnipe;
            }
        }

        private void SchdPreviewScheduleChanged(object sender, EventArgs e)
        {
            this.ProvideBestDateAndSetCalendars();
        }
        #endregion

        #region Events
        protected void LoadResourceList()
        {
            resourceList.Rebind();
        }

        protected void SetupNextTags(bool hasNextTags)
        {
            // Tag time only applies to resources with next tags. Disabling the picker also clears
            // any earlier pick, so btn_ADD does not store a stale TagTime.
            this.tme_tagTime.Enabled = hasNextTags;
            if (!this.tme_tagTime.Enabled)
            {
                this.tme_tagTime.Clear();
            }
        }

        protected void LoadDynamicTags(int resourceId, bool fromSession)
        {
            this.TagEditor1.Module = this.sTable.ToString();
            if (!fromSession)
            {
                // With fromSession false, the resource's tags are fetched and cached in Session
                // under the table-specific key. With fromSession true, that cache is reused if
                // present; otherwise TagValueList is left as it was.
                using (TagValueDAO tDAO = new TagValueDAO(this.sTable, resourceId, 0))
                {
                    TagValueList = tDAO.GetEditorResourceTags(TagDAO.UseDisplayNames, this.hubId, "", "", false);
                    Session[String.Format("Add_{0}_NewTags", sTable)] = TagValueList;
                }
            }

            if (fromSession && Session[String.Format("Add_{0}_NewTags", sTable)] != null)
            {
                TagValueList = Session[String.Format("Add_{0}_NewTags", sTable)] as List<TagEditorItem>;
            }

            TagEditor1.DataSource = TagValueList;
            TagEditor1.DataBind();

            // The editor is hidden for a null or empty list, so resources without tags show no
            // editor.
            this.TagEditor1.Visible = TagValueList != null && TagValueList.Count > 0;
        }

        protected void TagEditor_OnTagsChanged(object sender, TagsChangedEventArgs e)
        {
            // Replaces the list wholesale with the edited items, which btn_ADD then copies onto
            // the schedule item.
            this.TagValueList = e.NewItems;
        }

        protected void btn_ADD_Click(object sender, EventArgs e)
        {
            string errMsg = "";
            // Checks run in this order: start time, start date, tag time against start time,
            // selected snipe, then a complete recurrence rule. The first failure shows an alert
            // and nothing is inserted.
            try
            {
                if (this.tme_startTime.SelectedDate == null)
                {
                    this.ShowErrorMessage("please add a start time");
                }
                else if (dte_startDate.SelectedDate == null)
                {
                    this.ShowErrorMessage("please add a start date");
                }
                else
                {
                    if (tme_tagTime.SelectedTime != null)
                    {
                        if (tme_tagTime.SelectedTime.Value < tme_startTime.SelectedTime.Value)
                        {
                            this.ShowErrorMessage("the tag time must be after the start time");
                            // This return skips the preview refresh at the end of the method,
                            // unlike the other validation failures.
                            return;
                        }
                    }

                    if (resourceList.SelectedItem == null)
                    {
                        this.ShowErrorMessage("please select a snipe");
                    }
                    else if (!TalmeviaHelper.IsRecurrenceRuleComplete(cal_recur, ref errMsg))
                    {
                        this.ShowErrorMessage(errMsg);
                    }
                    else
                    {
                        string oId = resourceList.SelectedItem.Text;
                        int resId = Convert.ToInt32(resourceList.SelectedItem.Value);
                        bool isTimed = btnTimed.Checked;

                        // The date part of the picked date plus the picked time of day: picking
                        // 14:15 gives 14:15 on that date, and the item then ends at 14:45.
                        DateTime startTime = (dte_startDate.SelectedDate.Value.Date + tme_startTime.SelectedTime.Value);
                        DateTime endTime = startTime.AddMinutes(30);
                        // The channel comes from Session, and a missing value converts to 0. Timed
                        // snipes are scheduled as Lower3rds and untimed ones as Lower3rdTails, and
                        // the item is the master of its recurrence.
                        ScheduleItem sitem = new ScheduleItem(oId, startTime, endTime, Convert.ToInt32(Session["currentChannel"]), resId, (isTimed ? TalmeviaType.Lower3rds : TalmeviaType.Lower3rdTails)
                            , cal_recur.RecurrenceRule, RecurrenceState.Master, true);
                        if (this.tme_endTime.SelectedTime != null)
                        {
                            // if it ends at midnight, this should mean it ends at the last possible second of the day, not
                            // .. the first possible instant on the next day
                            if (this.tme_endTime.SelectedTime.Value.Hours == 0 && this.tme_endTime.SelectedTime.Value.Minutes == 0)
                                sitem.Expiry = dte_startDate.SelectedDate.Value.Date + new TimeSpan(23, 59, 59);
                            else
                                sitem.Expiry = dte_startDate.SelectedDate.Value.Date + tme_endTime.SelectedTime.Value;
                        }

                        if (this.TagValueList != null)
                        {
                            foreach (TagEditorItem tagValue in this.TagValueList)
                            {
                                sitem.AddTag(tagValue);
                            }
                        }
                        sitem.TagTime = this.tme_tagTime.SelectedTime;

                        // The sponsor is set only for a positive client id; otherwise the item
                        // keeps its default.
                        if (this.clientList.SelectedClientId > 0)
                        {
                            sitem.SponsorId = this.clientList.SelectedClientId;
                        }

                        sitem.SanityCheck();

                        ScheduleDAO ska = new ScheduleDAO();

                        try
                        {
                            ska.Insert(ref sitem);
                        }
                        catch (Exception ex)
                        {
                            // Errors that ShowInsertErrorMessage does not handle are rethrown to
                            // the outer catch, which alerts and reports them.
                            if (!ska.ShowInsertErrorMessage(ex, this.RadAjaxManager1))
                            {
                                throw;
                            }
                        }

                        lbl_addFeedback.Text = "snipe schedule added" + sitem.AdditionalFeedback;

                        cleanForm();
                    }
                }
            }
            catch (Exception ex)
            {
                this.ShowErrorMessage(ex.Message);

                // Exceptions already marked with RecordedException.RecordedKey are alerted but not
                // reported again.
                if (!ex.Data.Contains(RecordedException.RecordedKey))
                {
                    ErrorHelper.ReportError(ex, "Error during snipe schedule addition.");
                }
            }

            this.ProvideBestDateAndSetCalendars();
        } 

        protected void cleanForm()
        {
            // Moves the start time one minute forward so the form is ready for another item. The
            // add path calls this only after the start time has been validated as set.
            tme_startTime.SelectedDate = Convert.ToDateTime(tme_startTime.SelectedDate).AddMinutes(1);
        } 

        protected void FCS1_OnChannelChanged(object sender, ChannelChangedEventArgs e)
        {
            if (e.ChannelId > 0)
            {
                ChannelDAO cDAO = new ChannelDAO();
                // Reads the channel's delay into SegmentDelay before rebinding the resource list.
                this.SegmentDelay = cDAO.GetChannel(e.ChannelId).Lower3rdSegmentDelay;
                this.LoadResourceList();

                fld_scheduleControls.Visible = true;
                legendEditSchedule.InnerHtml = "Snipe Scheduling for " + e.ChannelName;
                lbl_addFeedback.Text = string.Empty;

                ProvideBestDateAndSetCalendars();
                // Runs after the preview is refreshed, so it looks for a program using the
                // preview's updated date plus its start time.
                SetDefaultEndTime(schd_preview.SelectedDate.Date + schd_preview.StartTime);
            }
            else
            {
                this.fld_scheduleControls.Visible = false;
            }

        }

        protected void CheckForProgram(object sender, Telerik.Web.UI.Calendar.SelectedDateChangedEventArgs e)
        {
            this.ProvideBestDateAndSetCalendars();
            if (e.NewDate != null)
            {
                //now, we want to see if we need to update the end time

                SetDefaultEndTime(e.NewDate.Value);
            }
        }

        protected void SetDefaultEndTime(DateTime startTime)
        {
            // Looks for a program starting within the 59 minutes after the given time. When one is
            // found, its end time is offered on btnProgramEndTime.
            ScheduleItem existing = schd_preview.FindInSchedule(startTime, startTime.AddMinutes(59), TalmeviaType.Programs);
            if (existing != null)
            {
                btnProgramEndTime.Text = existing.EndTime.ToShortTimeString();
                btnProgramEndTime.ToolTip = "End time for " + existing.Title;
                btnProgramEndTime.Attributes.Remove("jTime");
                // jTime holds the end time as milliseconds since the Unix epoch in UTC, the value
                // JavaScript dates use; an end one second after the epoch gives "1000". The
                // previous attribute is removed just before this.
                btnProgramEndTime.Attributes.Add("jTime", existing.EndTime.ToUniversalTime().Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds.ToString());
                btnProgramEndTime.Enabled = true;
            }
            else
            {
                // With no program found, the button is blanked and disabled and its jTime removed.
                btnProgramEndTime.Text = "";
                btnProgramEndTime.ToolTip = "";
                btnProgramEndTime.Attributes.Remove("jTime");
                btnProgramEndTime.Enabled = false;
            }
        }

        private void ShowErrorMessage(string message)
        {
            // The cleaned message is placed inside a double-quoted JavaScript string passed to
            // radalert.
            message = TalmeviaHelper.CleanErrorTextForUserAlert(message);
            this.RadAjaxManager1.ResponseScripts.Add(String.Format("window.radalert(\"{0}\")", message));
        }

        protected void ResourceListIndexChanged(object sender, ResourceChangedEventArgs e)
        {
            // Order: enable or clear the tag time, load the new resource's tags, clear the sponsor
            // and feedback, then refresh the preview.
            this.SetupNextTags(e.HasNextTags);
            this.LoadDynamicTags(e.ResourceId, false);
            this.clientList.ClearSelection();
            this.lbl_addFeedback.Text = "";
            this.ProvideBestDateAndSetCalendars();
        }
        #endregion

        #region Helper Functions
        protected void ProvideBestDateAndSetCalendars()
        {
            // Uses the date plus the picked time when both are set, otherwise the date with the
            // current time of day. With no date the preview is left untouched.
            if (dte_startDate.SelectedDate != null &&
                tme_startTime.SelectedDate != null)
            {
                this.SetCalendars(dte_startDate.SelectedDate.Value.Date + tme_startTime.SelectedDate.Value.TimeOfDay);
            }
            else if (dte_startDate.SelectedDate != null)
            {
                this.SetCalendars(dte_startDate.SelectedDate.Value.Date + DateTime.Now.TimeOfDay);
            }
        }

        private void SetCalendars(DateTime StartDateTimeIn)
        {
            // TinySchedulePreview derives the preview's date and viewing window from the start.
            // Both are set before LoadCalendar so it loads that range.
            TinySchedulePreview preView = new TinySchedulePreview(StartDateTimeIn);
            schd_preview.SelectedDate = preView.StartDate;
            schd_preview.SetViewingTime(preView.StartTime, preView.EndTime);
            schd_preview.LoadCalendar();
            lbl_currentDate.Text = preView.StartDate.ToShortDateString();
        }

        protected void btn_loadFullDay_Click(object sender, EventArgs e)
        {
            // Widens the preview to the whole of the currently selected day, 0:00 to 23:59:59.
            schd_preview.SetViewingTime(new TimeSpan(0, 0, 0), new TimeSpan(23, 59, 59));
            schd_preview.LoadCalendar();
        }
        #endregion

    }
}
