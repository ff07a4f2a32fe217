/*
 * Drives the scheduler's advanced insert/edit form for one appointment. Its two-way bindable
 * properties move values between the pickers and the appointment, converting between stored UTC
 * and the scheduler's display time through Owner. Per-resource ResourceOptions are loaded when the
 * resource ID is bound and again on every Page_Load. They decide which extra rows (expiry,
 * duration, tag time, countdown, rating, client, live) are shown, which validators run and how End
 * is worked out. Bound rating and sponsor values are held in fields until OnPreRender, once their
 * lists are bound. A ViewState flag limits some adjustments to the first render.
 */
#region using...

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Flow.FlowCode;
using Flow.FlowCode.Tag;
using Telerik.Web.UI;


#endregion

namespace Flow.Controls.Scheduler
{
    public class AdvancedForm : UserControl
    {
        protected LinkButton AdvancedEditCloseButton;
        protected Panel AdvancedEditOptionsPanel;
        protected Panel BasicControlsPanel;
        protected RadTextBox SubjectText;
        protected RequiredFieldValidator SubjectValidator;
        protected RadDatePicker StartDate;
        protected RadTimePicker StartTime;
        protected RadComboBox TimeZonesDropDown;
        protected CheckBox AllDayEvent;
        protected HtmlGenericControl itemEndTime;
        protected RadDatePicker EndDate;
        protected RadTimePicker EndTime;
        protected RequiredFieldValidator StartDateValidator;
        protected RequiredFieldValidator StartTimeValidator;
        protected RequiredFieldValidator EndDateValidator;
        protected RequiredFieldValidator EndTimeValidator;
        protected CustomValidator DurationValidator;
        protected CustomValidator ExpiryValidator;
        protected CustomValidator TagTimeValidator;
        protected Panel AdvancedControlsPanel;
        protected HtmlGenericControl itemExpires;
        protected RadTimePicker ExpiresTime;
        protected HtmlGenericControl itemDuration;
        protected RadNumericTextBox txtDuration;
        protected HtmlGenericControl itemTagTime;
        protected RadTimePicker TagTime;
        protected HtmlGenericControl itemCountDown;
        protected RadDatePicker CountDownToDate;
        protected RadTimePicker CountDownToTime;
        protected HtmlGenericControl itemClient;
        protected RadComboBox listClients;
        protected HtmlGenericControl itemRating;
        protected RadComboBox listRatings;
        protected HtmlGenericControl itemIsLive;
        protected CheckBox chkIsLive;
        protected HiddenField hdnResourceId;
        protected Flow.Controls.Tags.TagEditor TagEditor1;
        protected RadTextBox DescriptionText;
        protected LinkButton ResetExceptions;
        protected RadSchedulerRecurrenceEditor AppointmentRecurrenceEditor;
        protected HiddenField OriginalRecurrenceRule;
        protected RadCalendar SharedCalendar;
        protected Panel ButtonsPanel;
        protected LinkButton UpdateButton;
        protected LinkButton CancelButton;

        /// <summary>
        /// UTC end value last handed to the End setter; OnPreRender uses it to fill the duration
        /// box, and it stays default when End was not bound during this request.
        /// </summary>
        private DateTime BoundEndTime;

        /// <summary>
        /// Starts as a default ResourceOptions and is replaced only by RefreshOptions when the
        /// resource ID is above zero, so with no resource every optional feature keeps its default.
        /// </summary>
        private ResourceOptions Options = new ResourceOptions();
        private ResourceOptionsDAO roDAO = new ResourceOptionsDAO();
        private bool FormInitialized
        {
            // Kept in ViewState so it survives postbacks; a missing entry reads as false, which
            // marks the first render of the form.
            get { return (bool) (ViewState["FormInitialized"] ?? false); }
            set { ViewState["FormInitialized"] = value; }
        }

        private TalmeviaType ResourceType
        {
            get {
                // Reads the key of the appointment's first resource as an integer, so the
                // appointment must carry at least one resource for option and tag lookups to work.
                return (TalmeviaType)Convert.ToInt32(Appointment.Resources[0].Key);
            }
        }


        protected RadScheduler Owner
        {
            get { return this.Appointment.Owner; }
        }

        protected Appointment Appointment
        {
            get
            {
                // The control must sit inside a SchedulerFormContainer; the cast gives the
                // appointment being edited, and Owner comes from it.
                SchedulerFormContainer formContainer = (SchedulerFormContainer)this.BindingContainer;
                return formContainer.Appointment;
            }
        }

        [Bindable(BindableSupport.Yes, BindingDirection.TwoWay)]
        public string Description
        {
            get { return DescriptionText.Text; }
            set { DescriptionText.Text = value; }
        }
        [Bindable(BindableSupport.Yes, BindingDirection.TwoWay)]
        public string CountDownStr
        {
            get
            {
                // No countdown date means no countdown at all, whatever the time picker holds.
                if (CountDownToDate.SelectedDate == null)
                    return null;

                // The date and the time come from separate pickers. When no time is set, the
                // countdown falls at midnight of the chosen date.
                DateTime tmp = (DateTime)CountDownToDate.SelectedDate;
                tmp = tmp.Date.Add(CountDownToTime.SelectedDate != null ? CountDownToTime.SelectedDate.Value.TimeOfDay : TimeSpan.Zero);
                // DateTime.ToString and DateTime.TryParse in the setter both use the current
                // culture, so the round trip depends on the same culture being in force on load
                // and save.
                return Owner.DisplayToUtc(tmp).ToString();
            }
            set
            {
                this.CountDownToDate.SelectedDate = null;
                this.CountDownToTime.SelectedDate = null;
                DateTime d;
                if (!string.IsNullOrEmpty(value) && DateTime.TryParse(value, out d))
                {
                    // Both pickers get the same display value; the date picker uses its date part
                    // and the time picker its time of day.
                    CountDownToDate.SelectedDate = Owner.UtcToDisplay(d);
                    CountDownToTime.SelectedDate = Owner.UtcToDisplay(d);
                }
            }
        }

        /// <summary>
        /// Expiry always falls on the start date's day: for a start date of a given day and an
        /// expiry time of 18:00, the result is that day at 18:00 in display time, with no UTC
        /// conversion yet.
        /// </summary>
        protected DateTime? Expiry
        {
            get
            {
                if (ExpiresTime.SelectedDate == null)
                    return null;

                var d = (DateTime)StartDate.SelectedDate;
                d = d.Date;
                return d.Add(ExpiresTime.SelectedDate.Value.TimeOfDay);
            }
        }

        [Bindable(BindableSupport.Yes, BindingDirection.TwoWay)]
        public string ExpiresStr
        {
            get
            {
                // Unlike the other string properties, this one gives an empty string, not null,
                // when no expiry time is chosen.
                DateTime? tmp = Expiry;
                if (tmp != null)
                    return Owner.DisplayToUtc((DateTime)Expiry).ToString();
                return "";
            }
            set
            {
                this.ExpiresTime.SelectedDate = null;
                DateTime tmp;
                if (!string.IsNullOrEmpty(value) && DateTime.TryParse(value, out tmp))
                {
                    ExpiresTime.SelectedDate = Owner.UtcToDisplay(tmp);
                }
            }
        }

        [Bindable(BindableSupport.Yes, BindingDirection.TwoWay)]
        public string TagTimeStr
        {
            get
            {
                if (TagTime.SelectedDate == null)
                    return null;

                // The tag time is placed on the start date before conversion so the offset for
                // that day applies; only the UTC time of day is returned, such as 08:15:00 for a
                // display time of 09:15 one hour ahead of UTC.
                DateTime tmp = (DateTime)StartDate.SelectedDate;
                tmp = tmp.Date.Add(TagTime.SelectedDate.Value.TimeOfDay);
                return Owner.DisplayToUtc(tmp).TimeOfDay.ToString();
            }
            set
            {
                this.TagTime.SelectedDate = null;
                TimeSpan t;
                if (!string.IsNullOrEmpty(value) && TimeSpan.TryParse(value, out t))
                {
                    // On load the UTC time is placed on the appointment's start date to convert
                    // it, so it uses the offset in force on that day.
                    TagTime.SelectedDate = Owner.UtcToDisplay(Appointment.Start.Date.Add(t));
                }
            }
        }

        [Bindable(BindableSupport.Yes, BindingDirection.TwoWay)]
        public string ResourceIdStr
        {
            get
            {
                // An empty hidden field reads as "0", which ResourceID turns into zero and
                // RefreshOptions then skips.
                if (string.IsNullOrEmpty(hdnResourceId.Value))
                    return "0";

                return hdnResourceId.Value;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                    hdnResourceId.Value = "0";
                else
                    hdnResourceId.Value = value;
                // Loading options here lets the bound resource decide the form's layout and End
                // logic on the same request it is bound.
                RefreshOptions();
            }
        }

        private void RefreshOptions() {
            // Zero or a missing resource leaves the current Options unchanged instead of querying.
            if (ResourceID > 0)
            {
                Options = roDAO.GetResourceOptions(ResourceType, ResourceID);
            }
        }

        private int ResourceID
        {
            get { return Convert.ToInt32(ResourceIdStr); }
        }



        [Bindable(BindableSupport.Yes, BindingDirection.TwoWay)]
        public string SponsorIdStr
        {
            // With no item selected the getter gives "0"; after OnPreRender the blank first item
            // also carries the value "0".
            get { return listClients.SelectedItem != null ? listClients.SelectedItem.Value : "0"; }
            // The bound value is only stored; it is selected in OnPreRender after the client list
            // is bound, and only if a matching item exists.
            set { this._sponsorId = value; }
        }

        private string _sponsorId = "";

        private int SponsorId
        {
            get { return Convert.ToInt32(SponsorIdStr ?? "0"); }
        }

        [Bindable(BindableSupport.Yes, BindingDirection.TwoWay)]
        public string DynamicTags
        {
            get
            {
                // Reading this bound property saves the current tag values into session as a side
                // effect; the returned string is just the number of tags.
                SaveDynamicTagsInSession();
                int count = 0;
                if (TagValueList != null)
                    count = TagValueList.Count;
                return Convert.ToString(count);
            }
            set
            {
                // The incoming value is ignored; binding triggers a load of the tags from the
                // appointment's master schedule tags.
                LoadDynamicTags();
            }
        }

        [Bindable(BindableSupport.Yes, BindingDirection.TwoWay)]
        public object IsLive
        {
            get { return chkIsLive.Checked.ToString(); }
            set
            {
                bool Live = false;
                // Null, DBNull and text that does not parse as a boolean all leave Live false, so
                // the box ends up unchecked.
                if (value != null & value != DBNull.Value)
                {
                    bool.TryParse(value.ToString(), out Live);
                }
                this.chkIsLive.Checked = Live;
            }
        }

        [Bindable(BindableSupport.Yes, BindingDirection.TwoWay)]
        public string Rating
        {
            get { return listRatings.Text; }
            set
            {
                // An empty bound value keeps the current text and the stored rating; otherwise
                // both the combo text and _Rating get it, so OnPreRender can select it after
                // binding.
                if (!string.IsNullOrEmpty(value))
                {
                    listRatings.Text = _Rating = value;
                }
            }
        }

        /// <summary>
        /// Filled by LoadDynamicTags and replaced by TagEditor_OnTagsChanged whenever the editor
        /// reports changes; null when nothing was loaded.
        /// </summary>
        public List<TagEditorItem> TagValueList;

        private string _Rating = "";

        private AdvancedFormMode FormMode;

        public AdvancedFormMode Mode
        {
            get { return FormMode; }
            set { FormMode = value; }
        }

        [Bindable(BindableSupport.Yes, BindingDirection.TwoWay)]
        public string Subject
        {
            get { return SubjectText.Text; }
            set { SubjectText.Text = value; }
        }

        protected DateTime LocalStart
        {
            get
            {
                // Built only from the start pickers in display time; an all-day event starts at
                // midnight, otherwise the start time's time of day is added to the start date.
                DateTime localStart = ((DateTime)StartDate.SelectedDate).Date;

                if (AllDayEvent.Checked)
                {
                    localStart = localStart.Date;
                }
                else
                {
                    TimeSpan localStartTime = StartTime.SelectedDate.Value.TimeOfDay;
                    localStart = localStart.Add(localStartTime);
                }


                return localStart;
            }
        }

        [Bindable(BindableSupport.Yes, BindingDirection.TwoWay)]
        public DateTime Start
        {
            // The bound start is the local start converted to UTC.
            get { return Owner.DisplayToUtc(LocalStart); }
            set
            {
                // Both pickers get the same display value; one shows the date and the other the
                // time.
                StartDate.SelectedDate = Owner.UtcToDisplay(value);
                StartTime.SelectedDate = Owner.UtcToDisplay(value);
            }
        }

        [Bindable(BindableSupport.Yes, BindingDirection.TwoWay)]
        public DateTime End
        {
            get
            {
                // The end is always built on the start date; the end date picker is not read here.
                DateTime localEnd = ((DateTime)StartDate.SelectedDate).Date;
                if (AllDayEvent.Checked)
                {
                    localEnd = localEnd.Date;
                    // An all-day event ends at the next midnight, so a one-day event runs from
                    // 00:00 to 00:00 of the following day.
                    localEnd = localEnd.AddDays(1);
                }
                else
                {
                    // The end time's time of day on the start date, e.g. start date with end time
                    // 11:00 gives 11:00 on that day.
                    TimeSpan localEndTime = EndTime.SelectedDate.Value.TimeOfDay;
                    localEnd = localEnd.Add(localEndTime);
                    // Expiry takes priority over duration; with either option, a missing value
                    // falls back to start plus 30 minutes.
                    if (Options.HasExpiry)
                    {
                        if (Expiry != null)
                            localEnd = (DateTime) Expiry;
                        else
                            localEnd = LocalStart.AddMinutes(30);
                    }
                    else if (Options.HasDuration)
                    {
                        // The duration is read as minutes: start 10:00 with 45 in the box gives
                        // 10:45.
                        if (txtDuration.Value != null)
                            localEnd = LocalStart.AddMinutes((double)this.txtDuration.Value);
                        else
                            localEnd = LocalStart.AddMinutes(30);
                    }
                }
               

                return Owner.DisplayToUtc(localEnd);
            }
            set
            {
                // Kept so OnPreRender can turn the stored end back into a duration.
                BoundEndTime = value;
                EndDate.SelectedDate = Owner.UtcToDisplay(value);
                EndTime.SelectedDate = Owner.UtcToDisplay(value);
            }
        }

        [Bindable(BindableSupport.Yes, BindingDirection.TwoWay)]
        public string RecurrenceRuleText
        {
            get
            {
                // When the scheduler has no recurrence support, the rule is always empty.
                if (Owner.RecurrenceSupport)
                {
                    bool validStartDate = StartDate.SelectedDate != null && EndDate.SelectedDate != null;
                    bool validEndDate = StartTime.SelectedDate != null && EndTime.SelectedDate != null;

                    // All-day events need both dates; timed events also need both times. Without
                    // them Start and End cannot be computed, so an empty rule is returned.
                    if (AllDayEvent.Checked && !validStartDate || (!AllDayEvent.Checked && (!validStartDate || !validEndDate)))
                    {
                        return string.Empty;
                    }
                    // The editor builds its rule against the UTC start and end taken from the
                    // form, not the appointment's old values.
                    AppointmentRecurrenceEditor.StartDate = Start;
                    AppointmentRecurrenceEditor.EndDate = End;

                    RecurrenceRule rule = AppointmentRecurrenceEditor.RecurrenceRule;
                    if (rule == null)
                    {
                        return string.Empty;
                    }

                    RecurrenceRule originalRule;
                    // Exceptions from the rule loaded with the appointment are copied over so
                    // editing the pattern keeps existing exceptions, unless Reset Exceptions
                    // cleared the stored rule.
                    if (RecurrenceRule.TryParse(this.OriginalRecurrenceRule.Value, out originalRule))
                    {
                        rule.Exceptions = originalRule.Exceptions;
                    }

                    // MaxValue means the rule has no end date, so no conversion is made.
                    if (rule.Range.RecursUntil != DateTime.MaxValue)
                    {
                        rule.Range.RecursUntil = Owner.DisplayToUtc(rule.Range.RecursUntil);
                        //the until is inclusive and we compare exclusive -> we should add one day (or one day from the time slot for non-all day events)
                        if (!AllDayEvent.Checked)
                        {
                            rule.Range.RecursUntil = rule.Range.RecursUntil.AddDays(1);
                        }
                    }

                    return rule.ToString();
                }

                return string.Empty;
            }
            set
            {
                RecurrenceRule rule;
                // An unparsable value leaves rule null and the editor and stored original rule
                // unchanged.
                RecurrenceRule.TryParse(value, out rule);
                if (rule != null)
                {
                    if (rule.Range.RecursUntil != DateTime.MaxValue)
                    {
                        DateTime localRecursUntil = Owner.UtcToDisplay(rule.Range.RecursUntil);
                        // Reverses the save step: a timed event stored with its until date moved
                        // one day later shows one day earlier here, so the user sees the inclusive
                        // last day.
                        if (!this.IsAllDayAppointment(Appointment))
                        {
                            localRecursUntil = localRecursUntil.AddDays(-1);
                        }

                        rule.Range.RecursUntil = localRecursUntil;
                    

                    
                    }

                    AppointmentRecurrenceEditor.RecurrenceRule = rule;
                    // The raw stored rule is kept in a hidden field so its exceptions can be
                    // restored when the rule is saved.
                    OriginalRecurrenceRule.Value = value;
                }
            }
        }

        [Bindable(BindableSupport.Yes, BindingDirection.TwoWay)]
        public string TimeZoneID
        {
            get
            {
                return this.TimeZonesDropDown.SelectedValue;
            }
            set
            {
                // A time zone ID not present in the list leaves the current selection unchanged.
                var timeZoneItem = this.TimeZonesDropDown.Items.FindItemByValue(value);
                if (timeZoneItem != null)
                {
                    timeZoneItem.Selected = true;
                }
            }
        }

        protected void TagEditor_OnTagsChanged(object sender, Flow.Controls.Tags.TagsChangedEventArgs e)
        {
            // The editor's current items replace the list that SaveDynamicTagsInSession later
            // stores.
            TagValueList = e.UpdatedItems;
        }

        private void LoadDynamicTags()
        {
            // Tags load only for resource types that have a supported tag table; other types leave
            // TagValueList as it was.
            if (TagValueDAO.GetTable(ResourceType) != TagValueDAO.SupportedTable.None)
            {
                ScheduleTagDAO dao = new ScheduleTagDAO(ResourceType);
                List<ScheduleTag> masterTags =
                    dao.GetMasterScheduleTags(Convert.ToInt32(Appointment.ID ?? Appointment.RecurrenceParentID));
                if (masterTags != null)
                {
                    TagValueList = TagValueDAO.GetTagEditorValues(masterTags);
                    TagEditor1.DataSource = TagValueList;
                    TagEditor1.DataBind();

                }
            }
            // The editor is hidden when no tags were loaded or the list is empty.
            TagEditor1.Visible = TagValueList != null && TagValueList.Count > 0;
        }
        

        private void SaveDynamicTagsInSession()
        {
            // A new appointment with no ID stores its tags under ID 0, so the session key ends in
            // 0.
            int commandId = Convert.ToInt32(Appointment.ID ?? 0);
            Session[String.Format("AdvancedEditorDynamicTags{0}", commandId)] = TagValueDAO.GetScheduleTagValues(TagValueList, commandId);
        }


        #region Protected methods

        protected void Page_Load(object sender, EventArgs e)
        {
            this.UpdateButton.ValidationGroup = Owner.ValidationGroup;
            // Mode picks the command the scheduler gets when the form is submitted: "Update" for
            // an edit, otherwise "Insert".
            this.UpdateButton.CommandName = Mode == AdvancedFormMode.Edit ? "Update" : "Insert";

            this.SubjectText.LabelWidth = Unit.Empty;
            this.DescriptionText.LabelWidth = Unit.Empty;

            //Hide Timezones Dropdown if necessary
            if (Owner.AdvancedForm.EnableTimeZonesEditing)
            {
                this.PopulateTimeZonesDropDown();
            }
            else
            {
               TimeZonesDropDown.Visible = false;
            }

            if (!Owner.EnableDescriptionField)
            {
                this.DescriptionText.Visible = false;
            }

            this.InitializeStrings();

            this.InitializeRecurrenceEditor();

            // Reset Exceptions visibility is worked out only on the first load; after that it
            // keeps its state across postbacks.
            if (!this.FormInitialized)
            {
                this.UpdateResetExceptionsVisibility();
            }

            // The end-time drop-down starts at half past midnight and steps by 30 minutes.
            this.EndTime.TimeView.StartTime = new TimeSpan(0, 30, 0);
            this.EndTime.TimeView.EndTime = new TimeSpan(24, 0, 1);
            this.EndTime.TimeView.Interval = new TimeSpan(0, 30, 0);
            // The countdown date cannot be set to a day before the current server date.
            CountDownToDate.Calendar.RangeMinDate = System.DateTime.Today;

            // Options are loaded again on each request because the field starts as a default
            // object every time.
            RefreshOptions();
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            if (!this.FormInitialized)
            {
                if (IsAllDayAppointment(Appointment))
                {
                    // On first render an all-day event's end date is moved back one day, so an
                    // event stored as 00:00 to the next 00:00 shows the same day as start and end.
                    this.EndDate.SelectedDate = this.EndDate.SelectedDate.Value.AddDays(-1);
                }

                this.FormInitialized = true;
            }

            // Appointments without their own time zone show the scheduler's operation time zone.
            if (string.IsNullOrEmpty(Appointment.TimeZoneID))
            {
                TimeZoneID = Owner.TimeZonesProvider.OperationTimeZone.TimeZoneId;
            }
            else
            {
                TimeZoneID = Appointment.TimeZoneID;
            }
            // Each validator runs only when its resource option is on, so hidden fields do not
            // block saving.
            ExpiryValidator.Enabled = Options.HasExpiry;
            DurationValidator.Enabled = Options.HasEndTime;
            TagTimeValidator.Enabled = Options.HasTagTime;
            // Rows for options that are off are hidden with a display:none style rather than
            // removed from the page.
            if (!Options.HasCountDown)
                itemCountDown.Attributes.CssStyle.Add("display", "none");
            if (!Options.HasTagTime)
                itemTagTime.Attributes.CssStyle.Add("display", "none");
            if (!Options.HasExpiry)
                itemExpires.Attributes.CssStyle.Add("display", "none");
            if (!Options.HasEndTime)
                itemEndTime.Attributes.CssStyle.Add("display", "none");
            if (!Options.HasRating)
                itemRating.Attributes.CssStyle.Add("display", "none");
            if (!Options.HasLive)
                itemIsLive.Attributes.CssStyle.Add("display", "none");
            if (!Options.HasDuration)
                itemDuration.Attributes.CssStyle.Add("display", "none");

            // The duration is filled only when End was bound in this request; a stored end of
            // 11:15 with a local start of 10:30 gives 45 minutes.
            if (Options.HasDuration && BoundEndTime != default(DateTime))
            {
                txtDuration.Value = (Owner.UtcToDisplay(BoundEndTime) - LocalStart).TotalMinutes;
            }

            if (!Options.HasClient)
                itemClient.Attributes.CssStyle.Add("display", "none");

            if (Options.HasRating)
            {
                ProgramRatingsDAO prDAO = new ProgramRatingsDAO();
                listRatings.DataSource = prDAO.GetProgramRatingsList();
                listRatings.DataTextField = "code";
                listRatings.DataValueField = "code";
                listRatings.DataBind();
                // The stored rating is selected only if the freshly bound list contains it.
                if (listRatings.FindItemByValue(_Rating) != null)
                {
                    listRatings.SelectedValue = _Rating;
                }
                // A blank item with the value "_" is added at the top after binding and selection.
                listRatings.Items.Insert(0, new RadComboBoxItem("", "_"));
            }

            if (Options.HasClient)
            {
                ClientDAO clDAO = new ClientDAO();
                listClients.DataTextField = "Name";
                listClients.DataValueField = "Id";
                listClients.DataSource = clDAO.GetClients(false);
                listClients.DataBind();
                // The stored sponsor ID is selected only if it matches a bound client.
                if (listClients.FindItemByValue(_sponsorId) != null)
                {
                    listClients.SelectedValue = _sponsorId;
                }
                // A blank first item with the value "0" is added, matching the value SponsorIdStr
                // gives when nothing is chosen.
                listClients.Items.Insert(0, new RadComboBoxItem("", "0"));
            }

        }

        private void PopulateTimeZonesDropDown()
        {
            // Sets the time zone list's source and its display and value fields; the list holds
            // the items only once it is data bound.
            TimeZonesDropDown.DataSource = Owner.TimeZonesProvider.GetAllTimeZones();
            TimeZonesDropDown.DataTextField = "DisplayName";
            TimeZonesDropDown.DataValueField = "Id";
        }
        
        protected void BasicControlsPanel_DataBinding(object sender, EventArgs e)
        {
            // Runs when the basic panel binds, so the all-day box reflects whether the stored
            // start and end both fall on display midnight.
            AllDayEvent.Checked = IsAllDayAppointment(Appointment);
        }

        protected void DurationValidator_OnServerValidate(object source, ServerValidateEventArgs args)
        {
            // Uses the computed End, so with expiry or duration options the check is against the
            // derived end, not the end time picker.
            args.IsValid = (End - Start) > TimeSpan.Zero;
        }

        protected void ExpiryValidator_OnServerValidate(object source, ServerValidateEventArgs args)
        {
            args.IsValid = true;
            if (Expiry != null)
            {
                // No expiry is valid; an expiry equal to the start, e.g. both 10:00, fails because
                // it must be strictly later.
                if (((DateTime)Expiry - LocalStart) <= TimeSpan.Zero)
                    args.IsValid = false;
            }
        }

        protected void TagTimeValidator_OnServerValidate(object source, ServerValidateEventArgs args)
        {
            args.IsValid = true;
            if (TagTime.SelectedDate != null)
            {
                // Only times of day are compared: start 10:00 with tag time 09:59 fails, while a
                // tag time equal to the start passes.
                if ((TagTime.SelectedTime.Value - LocalStart.TimeOfDay) < TimeSpan.Zero)
                    args.IsValid = false;
            }
        }

        protected void ResetExceptions_OnClick(object sender, EventArgs e)
        {
            // Clears exceptions on the scheduler, then resets the hidden rule to the appointment's
            // current rule so RecurrenceRuleText stops copying the old exceptions.
            Owner.RemoveRecurrenceExceptions(Appointment);
            this.OriginalRecurrenceRule.Value = Appointment.RecurrenceRule;
            this.ResetExceptions.Text = Owner.Localization.AdvancedDone; 
        }

        #region Helper methods

        private void InitializeStrings()
        {
            // Every validator and the update button share the scheduler's validation group, so
            // they run together when the form is submitted.
            this.SubjectValidator.ErrorMessage = Owner.Localization.AdvancedSubjectRequired;
            this.SubjectValidator.ValidationGroup = Owner.ValidationGroup;

            this.AllDayEvent.Text = Owner.Localization.AdvancedAllDayEvent;

            this.StartDateValidator.ErrorMessage = Owner.Localization.AdvancedStartDateRequired;
            this.StartDateValidator.ValidationGroup = Owner.ValidationGroup;

            this.StartTimeValidator.ErrorMessage = Owner.Localization.AdvancedStartTimeRequired;
            this.StartTimeValidator.ValidationGroup = Owner.ValidationGroup;

            this.EndDateValidator.ErrorMessage = Owner.Localization.AdvancedEndDateRequired;
            this.EndDateValidator.ValidationGroup = Owner.ValidationGroup;

            this.EndTimeValidator.ErrorMessage = Owner.Localization.AdvancedEndTimeRequired;
            this.EndTimeValidator.ValidationGroup = Owner.ValidationGroup;

            this.DurationValidator.ErrorMessage = Owner.Localization.AdvancedStartTimeBeforeEndTime;
            this.DurationValidator.ValidationGroup = Owner.ValidationGroup;

            this.ExpiryValidator.ErrorMessage = "Expiry time must be after the start time.";
            this.ExpiryValidator.ValidationGroup = Owner.ValidationGroup;

            this.TagTimeValidator.ErrorMessage = "Tag time cannot be before the start time.";
            this.TagTimeValidator.ValidationGroup = Owner.ValidationGroup;

            this.ResetExceptions.Text = Owner.Localization.AdvancedReset;

            // Initialize the calendar fast navigation strings
            this.SharedCalendar.FastNavigationSettings.OkButtonCaption = Owner.Localization.AdvancedCalendarOK;
            this.SharedCalendar.FastNavigationSettings.CancelButtonCaption = Owner.Localization.AdvancedCalendarCancel;
            this.SharedCalendar.FastNavigationSettings.TodayButtonCaption = Owner.Localization.AdvancedCalendarToday;
        }

        private void InitializeRecurrenceEditor()
        {
            // The editor gets the appointment's stored start and end here; RecurrenceRuleText
            // later replaces them with the values from the form.
            this.AppointmentRecurrenceEditor.SharedCalendar = SharedCalendar;
            this.AppointmentRecurrenceEditor.Culture = Owner.Culture;
            this.AppointmentRecurrenceEditor.StartDate = Appointment.Start;
            this.AppointmentRecurrenceEditor.EndDate = Appointment.End;

            // If the editor exposes its occurrences box, the number of occurrences is capped at
            // ScheduleItem.MaxRecurCount.
            RadNumericTextBox numericTextBox = (RadNumericTextBox)this.AppointmentRecurrenceEditor.FindControl("RangeOccurrences");
            if (numericTextBox != null)
            {
                numericTextBox.MaxValue = ScheduleItem.MaxRecurCount;
            }
        }

        private void UpdateResetExceptionsVisibility()
        {
            // The button is managed only when no web service path is set; otherwise its visibility
            // stays as set in the markup.
            if (string.IsNullOrEmpty(Owner.WebServiceSettings.Path))
            {
                ResetExceptions.Visible = false;

                RecurrenceRule rule;
                if (RecurrenceRule.TryParse(Appointment.RecurrenceRule, out rule))
                {
                    // Shown only when the appointment's rule parses and already has at least one
                    // exception.
                    ResetExceptions.Visible = rule.Exceptions.Count > 0;
                }
            }
        }


        private bool IsAllDayAppointment(Appointment appointment)
        {
            DateTime start = Owner.UtcToDisplay(appointment.Start);
            DateTime end = Owner.UtcToDisplay(appointment.End);

            // True only when both start and end fall exactly on display midnight: 00:00 to the
            // next 00:00 counts, 00:00 to 23:59 does not.
            return (start.CompareTo(start.Date) == 0) && (end.CompareTo(end.Date) == 0);
        }

        #endregion

        #endregion
    }
}
