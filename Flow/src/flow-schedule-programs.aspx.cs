/*
 * Schedules a program on the channel held in session, first creating the rating and the program
 * when the typed text matches no existing item. Page_Load primes the start date, the recurrence
 * occurrence cap and the Saturday checkbox script, and takes the numeric spinner buttons out of
 * the tab order. Saving runs IsDataValid, then adds the rating, the program and the schedule item
 * in turn, with the end time taken from the program's duration. The preview next to the form
 * follows the start date through ProvideBestDateAndSetCalendars.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using System.Globalization;
using Telerik.Web.UI;
using Flow.FlowCode;
using Flow.Controls;

namespace Flow
{
    public partial class flow_schedule_programs : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Flow.Common.UserAuthenticationHelper.CheckLoginAndSecurityAccess("default.aspx?msg=13", "INFADM");

            FlowCode.TalmeviaHelper.SetTitle("Program Scheduling", Page);
            schd_preview.ScheduleChanged += new Controls.Talmevia_StandardScheduleView_V2.ScheduleChangedEventHandler(SchdPreviewScheduleChanged);

                        
            if (!IsPostBack)
            {
                dte_startDate.SelectedDate = DateTime.Now;
                ProvideBestDateAndSetCalendars();

                //set the date format label
                lblDateFormat.Text = dte_startDate.DateInput.DateFormat;                

                var RangeOccurrences = (RadNumericTextBox)cal_recur.FindControl("RangeOccurrences");
                // Caps the recurrence editor's occurrence count at ScheduleItem.MaxRecurCount.
                RangeOccurrences.MaxValue = FlowCode.ScheduleItem.MaxRecurCount;

            }

            // Clears the recurrence editor's Saturday box on first load, and on postbacks where
            // that box is not checked.
            if (!IsPostBack || !Common.TelerikExtend.IsSaturdayChecked(cal_recur))
                RadAjaxManager1.ResponseScripts.Add(
                    Common.TelerikExtend.ClearSatCheckBoxScript(cal_recur.ClientID));            


            //don't allow TABs to click the up/down spinner buttons
            txt_duration.ButtonDownContainer.Attributes["tabindex"] = "-1";
            txt_duration.ButtonUpContainer.Attributes["tabindex"] = "-1";

            // Clears the tab stop on the spin buttons of each numeric box inside the recurrence
            // editor, however deeply it is nested.
            _disableUpDownSpinTabStops(cal_recur.Controls);


            //hide success message by default
            lbl_scheduleSuccess.Visible = false;


        }

        private void SchdPreviewScheduleChanged(object sender, EventArgs e)
        {
            ProvideBestDateAndSetCalendars();
        }

        /// <summary>
        /// Walks the control tree depth first. Once a RadNumericTextBox is found, its own children
        /// are not searched; any other control is entered only when it has children.
        /// </summary>
        private void _disableUpDownSpinTabStops(ControlCollection c)
        {
            foreach (Control control in c)
            {
                if (control is RadNumericTextBox)
                {
                    (control as RadNumericTextBox).ButtonDownContainer.Attributes["tabindex"] = "-1";
                    (control as RadNumericTextBox).ButtonUpContainer.Attributes["tabindex"] = "-1";
                }
                else if (control.Controls.Count > 0)//recurse (font>font>font)
                    _disableUpDownSpinTabStops(control.Controls);
            }
        }

        /// <summary>
        /// A channel id above zero shows the form and the preview, focuses the program list and
        /// queues DisableAddButton with true when no program is selected, false otherwise. Zero or
        /// below hides both panels.
        /// </summary>
        protected void FCS1_OnChannelChanged(object sender, Flow.Controls.ChannelChangedEventArgs e)
        {
            if (e.ChannelId > 0)
            {
                panel_scheduleControls.Visible = true;
                fld_scheduleCalendar.Visible = true;
                list_programs.Focus();
                // With no start date chosen, Convert.ToDateTime of null gives DateTime.MinValue,
                // and that date is what the legend shows.
                legendSchedule.Text = "Schedule for " + e.ChannelName + " | " +
                    Convert.ToDateTime(dte_startDate.SelectedDate).ToShortDateString();
                legendEditSchedule.InnerHtml = "Program Scheduling for " + e.ChannelName;
                ProvideBestDateAndSetCalendars();

                if (list_programs.SelectedItem == null)
                    RadAjaxManager1.ResponseScripts.Add("DisableAddButton(true);");
                else
                    RadAjaxManager1.ResponseScripts.Add("DisableAddButton(false);");
            }
            else
            {
                panel_scheduleControls.Visible = false;
                fld_scheduleCalendar.Visible = false;
            }
        }

        /// <summary>
        /// Each program row gives the item its value from id and its text from name; duration and
        /// rating become attributes on the rendered item.
        /// </summary>
        protected void list_programs_ItemDataBound(object sender, Telerik.Web.UI.RadComboBoxItemEventArgs e)
        {
            e.Item.Value = ((System.Data.DataRowView)(e.Item.DataItem))["id"].ToString();
            e.Item.Text = ((System.Data.DataRowView)(e.Item.DataItem))["name"].ToString();
            e.Item.Attributes.Add("duration", ((System.Data.DataRowView)(e.Item.DataItem))["duration"].ToString());
            e.Item.Attributes.Add("rating", ((System.Data.DataRowView)(e.Item.DataItem))["rating"].ToString());
        }
        /// <summary>
        /// Runs after the ratings bind and inserts at index 0 an item with empty text and the value
        /// "N/A". That value is not empty, so choosing this item skips the new-rating branch of the
        /// save and leaves the rating text blank.
        /// </summary>
        protected void list_ratingsDataBound(object sender, EventArgs e)
        {
            RadComboBox list_ratings = (RadComboBox)sender;
            list_ratings.Items.Insert(0, new RadComboBoxItem("", "N/A"));
        }
        /// <summary>
        /// The order matters: the rating, then the programme, then the schedule item. Later steps
        /// use the earlier rating text and programme id; a failed rating add only alerts and does not
        /// stop them, while a failed programme add alerts and stops the save.
        /// </summary>
        protected void btn_savePrograms_OnClick(object sender, EventArgs e)
        {
            if (!IsDataValid())
                return;

            //first add the program if we have to (with the selected rating value)
            if (list_ratings.SelectedValue == string.Empty)
            {
                //create a new rating
                ProgramRatingsDAO ard = new ProgramRatingsDAO();
                // An empty SelectedValue means the typed text matched no item, so that text
                // becomes the new rating's Code. After AddRating, the list is rebound and selected
                // by that code.
                ProgramRating pr = new ProgramRating();
                pr.Code = list_ratings.Text;
                try
                {
                    ard.AddRating(pr);
                    list_ratings.DataBind();
                    list_ratings.SelectedValue = Convert.ToString(pr.Code);
                }
                catch (Exception sqle)
                {
                    ShowErrorMessage(sqle.InnerException != null ? sqle.InnerException.Message : sqle.Message);
                }
            }

            //now add the program
            Program p = new Program();
            ProgramDAO pd = new ProgramDAO();
            // The program is filled from the form whether it is new or not; its Name, Duration and
            // Rating feed the schedule item below.
            p.Name = list_programs.Text;
            // Convert.ToInt32 rounds the double to the nearest whole number, with halves going to
            // the even one: 30.4 gives 30, 30.5 gives 30 and 31.5 gives 32.
            p.Duration = Convert.ToInt32(txt_duration.Value);
            p.Rating = list_ratings.Text;
            if (list_programs.SelectedValue == string.Empty) //check NEW
            {
                try
                {
                    // AddProgram returns the new id, which both selects the rebound list item and
                    // becomes the schedule item's resource id.
                    p.Id = pd.AddProgram(p);
                    list_programs.DataBind();
                    list_programs.SelectedValue = Convert.ToString(p.Id);
                }
                catch (Exception sqle)
                {
                    ShowErrorMessage(sqle.InnerException != null ? sqle.InnerException.Message : sqle.Message);
                    return;
                }
            }
            else //not new so use the existing program id instead (DONT ADD A NEW program)
                p.Id = Convert.ToInt32(list_programs.SelectedValue);

            //now add the schedule item tying them together
            try
            {
                // The date comes from the date picker and the time of day from the time picker;
                // IsDataValid has already required both.
                DateTime StartDate = dte_startDate.SelectedDate.Value.Date + tme_startTime.SelectedDate.Value.TimeOfDay;
                // The end is the start plus the duration in minutes and may pass midnight: a 23:30
                // start with 90 minutes ends at 01:00 the next day.
                DateTime EndDate = StartDate.AddMinutes(Convert.ToInt32(p.Duration));
                
                //build the schedule item
                ScheduleItem si = new ScheduleItem(p.Name, StartDate, EndDate, Convert.ToInt32(Session["currentChannel"]), p.Id,
                            TalmeviaType.Programs, list_ratings.Text, cal_recur.RecurrenceRule, RecurrenceState.Master);
                si.IsLive = chk_isLive.Checked;

                //insert the schedule item
                var Dao = new ScheduleDAO();
                try
                {
                    // Passed by ref, so the success text reads AdditionalFeedback from the item
                    // Insert leaves in si. A failure that ShowInsertErrorMessage does not handle
                    // is rethrown to the catch below.
                    Dao.Insert(ref si);                    
                }
                catch (Exception exception)
                {
                    //try to handle the exception and show a nice message; otherwise, pump it back up
                    if (!Dao.ShowInsertErrorMessage(exception, RadAjaxManager1))
                        throw;
                }
                lbl_scheduleSuccess.Visible = true;
                // For a program named News starting at 18:00, this reads "News added at 18:00. "
                // followed by any feedback; the time format follows the current culture.
                lbl_scheduleSuccess.Text = string.Format("{0} added at {1}. {2}", p.Name, StartDate.ToShortTimeString(), si.AdditionalFeedback);
                ProvideBestDateAndSetCalendars();
                cleanForm();
            }
            catch (Exception exceptionLast)
            {
                // Shows the inner exception's message when there is one, and reports the outer
                // exception unless its Data holds RecordedKey.
                ShowErrorMessage(exceptionLast.InnerException != null ? exceptionLast.InnerException.Message : exceptionLast.Message);
                if (!exceptionLast.Data.Contains(Common.RecordedException.RecordedKey))
                    Common.ErrorHelper.ReportError(exceptionLast, "Error during program schedule addition.");
            }
        }
        /// <summary>
        /// Checks the name, duration, start date, start time and recurrence rule in that order. The
        /// first failure shows one alert and returns false, so the save does nothing.
        /// </summary>
        protected bool IsDataValid()
        {
            // Text is checked, not SelectedValue, so a typed name that matches no program passes
            // and is created on save.
            if (String.IsNullOrEmpty(list_programs.Text))
            {
                ShowErrorMessage("The program name must be selectected/entered.");
                return false;//short-circuit
            }

            // A missing, zero or negative duration fails.
            if (!txt_duration.Value.HasValue || txt_duration.Value <= 0)
            {
                ShowErrorMessage("The program duration must be specified.");
                return false;//short-circuit
            }

            if (!dte_startDate.SelectedDate.HasValue)
            {
                ShowErrorMessage("The program start date must be selected.");
                return false;//short-circuit
            }
            if (!tme_startTime.SelectedDate.HasValue)
            {
                ShowErrorMessage("The program start time must be selected.");
                return false;//short-circuit
            }

            string recurError = "";
            if (!FlowCode.TalmeviaHelper.IsRecurrenceRuleComplete(cal_recur, ref recurError))
            {
                ShowErrorMessage(recurError);
                return false;//short-circuit
            }

            return true;
        }
        
        protected void cleanForm()
        {
        }

        private void ShowErrorMessage(string message)
        {
            // Cleans the text, then queues it as a radalert call in the AJAX response.
            message = FlowCode.TalmeviaHelper.CleanErrorTextForUserAlert(message);
            RadAjaxManager1.ResponseScripts.Add(string.Format("window.radalert(\"{0}\")", message));
        }

        #region schd_preview

        /// <summary>
        /// Chooses the start the same way as the bug page: date plus start time, else date plus the
        /// current time of day, else nothing. Here only the date reaches the preview.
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
        /// Only tsp.StartDate is applied before LoadCalendar; the legend's date comes from the date
        /// picker, not from tsp.
        /// </summary>
        private void SetCalendars(DateTime StartDateTimeIn)
        {
            var tsp = new FlowCode.TinySchedulePreview(StartDateTimeIn);
            schd_preview.SetViewingDate(tsp.StartDate);
            schd_preview.LoadCalendar();
            legendSchedule.Text = "Schedule for " + Flow_ChannelSelector1.CurrentChannelName + " | " +
                    Convert.ToDateTime(dte_startDate.SelectedDate).ToShortDateString();

        }

        /// <summary>
        /// Handles a picker's date change by refreshing the preview and the legend.
        /// </summary>
        protected void DateChanged(object sender, Telerik.Web.UI.Calendar.SelectedDateChangedEventArgs e)
        {
            ProvideBestDateAndSetCalendars();
        }
        #endregion schd_preview

    }
}
