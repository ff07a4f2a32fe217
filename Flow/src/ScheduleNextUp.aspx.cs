/*
 * Adds a recurring next-up schedule to the current channel beside a preview of that part of the
 * schedule. On first load Page_Load checks access and primes the date and end-time pickers; a
 * channel change rebinds the resource list, and a resource change enables or clears the tag time
 * and fetches that resource's tags into TagValueList, mirrored in Session. btn_ADD_Click checks
 * the form, assembles a ScheduleItem of type Nexts with tags and an optional sponsor, and saves it
 * via ScheduleDAO, after which the preview is refreshed.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Flow.Common;
using Flow.Controls;
using Flow.Controls.Tags;
using Flow.FlowCode;
using Flow.FlowCode.Tag;

namespace Flow
{
    public partial class ScheduleNextUp : Page
    {
        /// <summary>
        /// The Next table's name is the TagEditor module and part of the session key, giving
        /// "Add_Next_NewTags", which keeps it apart from the bumper page's key.
        /// </summary>
        TagValueDAO.SupportedTable sTable = TagValueDAO.SupportedTable.Next;
        
        /// <summary>
        /// Not kept between requests; btn_ADD_Click sees tags when TagEditor_OnTagsChanged or
        /// LoadDynamicTags set this list earlier in the same postback.
        /// </summary>
        public List<TagEditorItem> TagValueList;
        int hubId;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Checked on each request before any control event handler can run.
            UserAuthenticationHelper.CheckLoginAndSecurityAccess("default.aspx?msg=13", "INFADM");

            TalmeviaHelper.SetTitle("Next Up Scheduling", Page);
            schd_preview.ScheduleChanged += SchdPreviewScheduleChanged;

            // Skips the clear-Saturday script only when a postback arrives with Saturday checked.
            if (!IsPostBack || !cal_recur.IsSaturdayChecked())
            {
                RadAjaxManager1.ResponseScripts.Add(TelerikExtend.ClearSatCheckBoxScript(cal_recur.ClientID));
            }

            if (!IsPostBack)
            {
                dte_startDate.SelectedDate = DateTime.Now;


                // With a 30-minute interval, the list runs 00:30, 01:00 and on up to 24:00; the
                // extra second on the end bound keeps 24:00 in range.
                tme_endTime.TimeView.StartTime = new TimeSpan(0, 30, 0);
                tme_endTime.TimeView.EndTime = new TimeSpan(24, 0, 1);
                tme_endTime.TimeView.Interval = new TimeSpan(0, 30, 0);

                ProvideBestDateAndSetCalendars();
                lblDateFormat.Text = dte_startDate.DateInput.DateFormat;

                //add limit to repeat values
                var rangeOccurrences = (Telerik.Web.UI.RadNumericTextBox)cal_recur.FindControl("RangeOccurrences");
                rangeOccurrences.MaxValue = ScheduleItem.MaxRecurCount;
            }
        }
        /// <summary>
        /// Re-anchors the preview whenever the preview control raises ScheduleChanged.
        /// </summary>
        private void SchdPreviewScheduleChanged(object sender, EventArgs e)
        {
            ProvideBestDateAndSetCalendars();
        }
        /// <summary>
        /// Clears what the previously chosen resource left behind, namely tag time, tags, sponsor
        /// and feedback, before re-anchoring the preview.
        /// </summary>
        protected void ResourceListIndexChanged(object sender, ResourceChangedEventArgs e)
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
        /// Only fromSession false queries TagValueDAO and overwrites the Session copy; true reuses
        /// that copy and, if it is missing, keeps the current TagValueList.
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
            // Hidden when there are no tags, including when the fetch or session read produced
            // null.
            TagEditor1.Visible = TagValueList != null && TagValueList.Count > 0;
        }
        protected void TagEditor_OnTagsChanged(object sender, TagsChangedEventArgs e)
        {
            TagValueList = e.NewItems;
        }
        protected void btn_ADD_Click(object sender, EventArgs e)
        {
            string recurIssues = "";
            try
            {
                // Start and end time share one check and one message; later checks run only once
                // both are set.
                if (!tme_startTime.SelectedDate.HasValue || !tme_endTime.SelectedDate.HasValue)
                {
                    ShowErrorMessage("please add both a start time and an end time");
                }
                else if (!dte_startDate.SelectedDate.HasValue)
                {
                    ShowErrorMessage("please add a start date");
                }
                else if (resourceList.SelectedItem == null)
                {
                    ShowErrorMessage("please select a next up");
                }
                else if (!TalmeviaHelper.IsRecurrenceRuleComplete(cal_recur, ref recurIssues))
                {
                    ShowErrorMessage(recurIssues);
                }
                else
                {
                    // The end time lands on the start date too, so 22:00 to 01:00 gives an end
                    // three hours before the start, while 09:00 to 09:30 gives a 30-minute item.
                    DateTime startDateTime = dte_startDate.SelectedDate.Value.Date + tme_startTime.SelectedDate.Value.TimeOfDay;
                    DateTime endDateTime = dte_startDate.SelectedDate.Value.Date + tme_endTime.SelectedDate.Value.TimeOfDay;
                    string resourceName = resourceList.SelectedItem.Text;

                    // A missing currentChannel session value converts to 0; a non-numeric resource
                    // value throws FormatException, handled by the outer catch.
                    ScheduleItem schd = new ScheduleItem(resourceName, startDateTime, endDateTime,
                                                            Convert.ToInt32(Session["currentChannel"]),
                                                            Convert.ToInt32(resourceList.SelectedItem.Value),
                                                            TalmeviaType.Nexts,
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
                    // Sponsor is attached only for a selected client id above 0.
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
                        // True means the message was shown and the exception swallowed, so the
                        // success text below still runs; false rethrows to the outer catch.
                        if (!sDAO.ShowInsertErrorMessage(x, RadAjaxManager1))
                            throw;
                    }

                    lbl_addFeedback.Text = "next up schedule added" + schd.AdditionalFeedback;
                    cleanForm();
                }
            } 
            catch (Exception x)
            {
                ShowErrorMessage(x.Message);
                // Exceptions whose Data holds RecordedException.RecordedKey are alerted but not
                // reported again.
                if (!x.Data.Contains(RecordedException.RecordedKey))
                {
                    ErrorHelper.ReportError(x, "Error during next up schedule addition.");
                }
            }

            // Reached on every path, so the preview refreshes even after a validation alert.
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
                legendEditSchedule.InnerHtml = "Next Up Scheduling for " + e.ChannelName;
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
        /// Each call appends a script, and the cleaned message sits between double quotes in that
        /// script.
        /// </summary>
        private void ShowErrorMessage(string message)
        {
            message = TalmeviaHelper.CleanErrorTextForUserAlert(message);
            RadAjaxManager1.ResponseScripts.Add(String.Format("window.radalert(\"{0}\")", message));
        }
        /// <summary>
        /// Anchor example: a chosen date with start time 18:00 gives that date at 18:00; no start
        /// time uses the clock's current time; no date leaves the preview untouched.
        /// </summary>
        protected void ProvideBestDateAndSetCalendars()
        {
            if (dte_startDate.SelectedDate != null && tme_startTime.SelectedDate != null)
            {
                SetCalendars( Convert.ToDateTime(dte_startDate.SelectedDate).Date + Convert.ToDateTime(tme_startTime.SelectedDate).TimeOfDay);

            }
            else if (dte_startDate.SelectedDate != null)
            {
                SetCalendars(Convert.ToDateTime(dte_startDate.SelectedDate).Date + DateTime.Now.TimeOfDay);
            }
        }
        /// <summary>
        /// TinySchedulePreview turns the anchor into a date and time window that the preview loads;
        /// the label shows the date in the culture's short format.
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
        /// Shows the whole viewing day; later re-anchoring restores the narrower window.
        /// </summary>
        protected void btn_loadFullDay_Click(object sender, EventArgs e)
        {
            schd_preview.SetViewingTime(new TimeSpan(0, 0, 0), new TimeSpan(23, 59, 59));
            schd_preview.LoadCalendar();
        }
    }
}
