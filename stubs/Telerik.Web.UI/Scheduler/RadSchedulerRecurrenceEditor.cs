// Stand-in for the commercial Telerik.Web.UI recurrence editor, written from the project's callers only.
// A plain form: RecurrentAppointment, RepeatFrequency, RepeatInterval, WeeklyWeekDay<Day>, RangeOccurrences, RangeEndDate.
// Monthly and yearly rules repeat on the start's day (and month).
using System;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    /// <summary>
    /// Telerik's editor also lets a monthly or yearly rule fall on an ordinal weekday, such as the
    /// first Monday, which this form cannot express.
    /// </summary>
    public class RadSchedulerRecurrenceEditor : CompositeControl
    {
        private CheckBox _recurrent;
        private DropDownList _frequency;
        private RadNumericTextBox _interval, _occurrences;
        private RadDatePicker _until;
        private readonly CheckBox[] _days = new CheckBox[7];

        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public RadCalendar SharedCalendar { get; set; }
        public CultureInfo Culture { get; set; }

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Div; } }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            CultureInfo culture = Culture ?? CultureInfo.CurrentCulture;
            _recurrent = new CheckBox { ID = "RecurrentAppointment", Text = "Recurring" };
            _frequency = new DropDownList { ID = "RepeatFrequency" };
            foreach (string f in Enum.GetNames(typeof(RecurrenceFrequency))) _frequency.Items.Add(f);
            _interval = new RadNumericTextBox { ID = "RepeatInterval", MinValue = 1, Value = 1 };
            _occurrences = new RadNumericTextBox { ID = "RangeOccurrences", MinValue = 1 };
            _until = new RadDatePicker { ID = "RangeEndDate" };
            Controls.Add(_recurrent);
            Controls.Add(new LiteralControl("<div class=\"rsRecurrenceOptions\">"));
            Controls.Add(_frequency);
            Controls.Add(new LiteralControl(" every "));
            Controls.Add(_interval);
            Controls.Add(new LiteralControl("<br />"));
            for (int i = 0; i < 7; i++)
            {
                DayOfWeek d = (DayOfWeek)(((int)culture.DateTimeFormat.FirstDayOfWeek + i) % 7);
                _days[(int)d] = new CheckBox { ID = "WeeklyWeekDay" + d, Text = culture.DateTimeFormat.GetAbbreviatedDayName(d) };
                Controls.Add(_days[(int)d]);
            }
            Controls.Add(new LiteralControl("<br />End after "));
            Controls.Add(_occurrences);
            Controls.Add(new LiteralControl(" occurrences, or by "));
            Controls.Add(_until);
            Controls.Add(new LiteralControl("</div>"));
        }

        /// <summary>The rule the form describes; null when the box is unchecked or the options are incomplete.</summary>
        public RecurrenceRule RecurrenceRule
        {
            get
            {
                EnsureChildControls();
                if (!_recurrent.Checked || !_interval.Value.HasValue || _interval.Value < 1) return null;
                var pattern = new RecurrencePattern
                {
                    Frequency = (RecurrenceFrequency)Enum.Parse(typeof(RecurrenceFrequency), _frequency.SelectedValue),
                    Interval = (int)_interval.Value.Value
                };
                if (pattern.Frequency == RecurrenceFrequency.Weekly)
                {
                    for (int i = 0; i < 7; i++)
                        if (_days[i].Checked) pattern.DaysOfWeekMask |= RecurrenceRule.DayOf((DayOfWeek)i);
                    if (pattern.DaysOfWeekMask == RecurrenceDay.None) return null;
                }
                var range = new RecurrenceRange { Start = StartDate, EventDuration = EndDate > StartDate ? EndDate - StartDate : TimeSpan.Zero };
                if (_occurrences.Value.HasValue)
                {
                    if (_occurrences.Value < 1) return null;
                    range.MaxOccurrences = (int)_occurrences.Value.Value;
                }
                if (_until.SelectedDate.HasValue) range.RecursUntil = _until.SelectedDate.Value.Date;
                return new RecurrenceRule(pattern, range);
            }
            set
            {
                EnsureChildControls();
                _recurrent.Checked = value != null;
                if (value == null) return;
                _frequency.SelectedValue = value.Pattern.Frequency.ToString();
                _interval.Value = value.Pattern.Interval;
                RecurrenceDay mask = value.Pattern.DaysOfWeekMask == RecurrenceDay.None ? RecurrenceRule.DayOf(value.Range.Start.DayOfWeek) : value.Pattern.DaysOfWeekMask;
                for (int i = 0; i < 7; i++) _days[i].Checked = value.Pattern.Frequency == RecurrenceFrequency.Weekly && (mask & RecurrenceRule.DayOf((DayOfWeek)i)) != 0;
                _occurrences.Value = value.Range.MaxOccurrences == int.MaxValue ? (double?)null : value.Range.MaxOccurrences;
                _until.SelectedDate = value.Range.RecursUntil == DateTime.MaxValue ? (DateTime?)null : value.Range.RecursUntil;
            }
        }
    }
}
