// Stand-in for the commercial Telerik.Web.UI library (not available here): written from the callers only.
// Text inputs and date/time pickers: plain HTML inputs that post back their values.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI.Calendar
{
    public class SelectedDateChangedEventArgs : EventArgs
    {
        public SelectedDateChangedEventArgs(DateTime? oldDate, DateTime? newDate) { OldDate = oldDate; NewDate = newDate; }
        public DateTime? OldDate { get; private set; }
        public DateTime? NewDate { get; private set; }
    }

    public delegate void SelectedDateChangedEventHandler(object sender, SelectedDateChangedEventArgs e);
}

namespace Telerik.Web.UI
{
    public class RadTextBox : TextBox
    {
        public Unit LabelWidth { get; set; }
        public string Label { get; set; }
        public string EmptyMessage { get; set; }
        public string Skin { get; set; }

        /// <summary>
        /// Writes a plain label element and uses the HTML placeholder attribute for EmptyMessage,
        /// whereas Telerik's RadTextBox renders its own styled wrapper and shows the empty message
        /// through its client script.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(Label))
                writer.Write("<label for=\"{0}\" style=\"display:inline-block{1}\">{2}</label>", ClientID,
                    LabelWidth.IsEmpty ? "" : ";width:" + LabelWidth, HttpUtility.HtmlEncode(Label));
            if (!string.IsNullOrEmpty(EmptyMessage)) Attributes["placeholder"] = EmptyMessage;
            base.Render(writer);
        }
    }

    public class NumberFormat
    {
        public int DecimalDigits { get; set; } = 2;
        public string GroupSeparator { get; set; }
        public bool AllowRounding { get; set; } = true;
    }

    /// <summary>A text box whose Text is read as a number; optional spin buttons step it by IncrementSettings.Step.</summary>
    public class RadNumericTextBox : RadTextBox
    {
        readonly WebControl up = new WebControl(HtmlTextWriterTag.A), down = new WebControl(HtmlTextWriterTag.A);
        public WebControl ButtonUpContainer { get { return up; } }
        public WebControl ButtonDownContainer { get { return down; } }
        /// <summary>
        /// MinValue and MaxValue are checked here only by the spin buttons' script, so typed text
        /// and Value are not held to the range, unlike Telerik, whose input keeps the value inside
        /// it.
        /// </summary>
        public double MinValue { get; set; } = double.MinValue;
        public double MaxValue { get; set; } = double.MaxValue;
        public bool ShowSpinButtons { get; set; }
        public string Type { get; set; }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public NumberFormat NumberFormat { get; } = new NumberFormat();
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public IncrementSettings IncrementSettings { get; } = new IncrementSettings();

        /// <summary>
        /// NumberFormat is never applied in this stub, so the text is not reformatted with
        /// DecimalDigits or GroupSeparator as Telerik's control does.
        /// </summary>
        public double? Value
        {
            get
            {
                double d;
                return double.TryParse(Text, NumberStyles.Any, CultureInfo.CurrentCulture, out d) ? d : (double?)null;
            }
            set { Text = value.HasValue ? value.Value.ToString(CultureInfo.CurrentCulture) : ""; }
        }

        public object DbValue
        {
            get { return Value; }
            set { Value = value == null || value is DBNull ? (double?)null : Convert.ToDouble(value); }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            if (!ShowSpinButtons) return;
            foreach (var b in new[] { up, down })
            {
                double step = b == up ? IncrementSettings.Step : -IncrementSettings.Step;
                b.Attributes["href"] = "javascript:void(0)";
                b.Attributes["onclick"] = string.Format(CultureInfo.InvariantCulture,
                    "var t=document.getElementById('{0}');var v=(parseFloat(t.value)||0)+({1});if(v<={2}&&v>={3})t.value=v;return false;", ClientID, step, MaxValue, MinValue);
                b.Style["text-decoration"] = "none";
                b.Controls.Clear();
                b.Controls.Add(new LiteralControl(b == up ? "&#9650;" : "&#9660;"));
                b.RenderControl(writer);
            }
        }
    }

    public class IncrementSettings
    {
        public double Step { get; set; } = 1;
        /// <summary>
        /// Both intercept flags are stored but ignored here, while Telerik steps the value with the
        /// arrow keys and mouse wheel when they are set.
        /// </summary>
        public bool InterceptArrowKeys { get; set; } = true;
        public bool InterceptMouseWheel { get; set; } = true;
    }

    /// <summary>Declared only: its input rules are not applied.</summary>
    public class RadInputManager : Control
    {
    }

    public class DateInput
    {
        public string DateFormat { get; set; }
        public string DisplayDateFormat { get; set; }
        public string EmptyMessage { get; set; }
        public bool ReadOnly { get; set; }
    }

    public class CalendarFastNavigationSettings
    {
        public string OkButtonCaption { get; set; }
        public string CancelButtonCaption { get; set; }
        public string TodayButtonCaption { get; set; }
    }

    /// <summary>Settings holder for the pickers (they use the browser's own calendar); renders nothing.</summary>
    public class RadCalendar : WebControl
    {
        public bool EnableMultiSelect { get; set; }
        public DateTime RangeMinDate { get; set; } = new DateTime(1900, 1, 1);
        public DateTime RangeMaxDate { get; set; } = new DateTime(2099, 12, 31);
        public bool UseColumnHeadersAsSelectors { get; set; }
        public bool UseRowHeadersAsSelectors { get; set; }
        public bool ShowRowHeaders { get; set; }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public CalendarFastNavigationSettings FastNavigationSettings { get; } = new CalendarFastNavigationSettings();
        /// <summary>
        /// Renders nothing in this stub, unlike Telerik's RadCalendar, which draws a month
        /// calendar.
        /// </summary>
        protected override void Render(HtmlTextWriter writer) { }
    }

    /// <summary>The list of times offered by a time picker: StartTime to EndTime by Interval.</summary>
    public class RadTimeView : WebControl
    {
        public TimeSpan StartTime { get; set; } = TimeSpan.Zero;
        public TimeSpan EndTime { get; set; } = TimeSpan.FromDays(1);
        public TimeSpan Interval { get; set; } = TimeSpan.FromHours(1);
        public int Columns { get; set; }
        public string TimeFormat { get; set; }
        public string HeaderText { get; set; }

        internal IEnumerable<TimeSpan> Times()
        {
            if (Interval <= TimeSpan.Zero) yield break;
            for (var t = StartTime; t < EndTime; t += Interval) yield return t;
        }

        /// <summary>
        /// Renders nothing here, while Telerik draws a table of selectable times; its times only
        /// become datalist options of RadTimePicker.
        /// </summary>
        protected override void Render(HtmlTextWriter writer) { }
    }

    /// <summary>Common part of the pickers: SelectedDate kept in view state, posted back from an input.</summary>
    [ValidationProperty("SelectedDate")]
    public abstract class RadPickerBase : WebControl, IPostBackDataHandler
    {
        DateTime? oldDate;
        RadCalendar calendar;
        RadTimeView timeView;
        public DateInput DateInput { get; } = new DateInput();
        public bool AutoPostBack { get; set; }
        public DateTime MinDate { get; set; } = new DateTime(1900, 1, 1);
        public DateTime MaxDate { get; set; } = new DateTime(2099, 12, 31);
        /// <summary>
        /// SharedCalendarID is never read in this stub, so only a SharedCalendar set in code is
        /// used, whereas Telerik looks up the calendar control by that ID.
        /// </summary>
        public string SharedCalendarID { get; set; }
        public string SharedTimeViewID { get; set; }
        public string Skin { get; set; }
        public event Telerik.Web.UI.Calendar.SelectedDateChangedEventHandler SelectedDateChanged;

        public DateTime? SelectedDate
        {
            get { return (DateTime?)ViewState["d"]; }
            set { ViewState["d"] = value; }
        }

        public object DbSelectedDate
        {
            get { return SelectedDate; }
            set { SelectedDate = value == null || value is DBNull || "".Equals(value) ? (DateTime?)null : Convert.ToDateTime(value); }
        }

        public RadCalendar Calendar { get { return SharedCalendar ?? (calendar ?? (calendar = new RadCalendar())); } }
        public RadCalendar SharedCalendar { get; set; }

        public RadTimeView TimeView
        {
            get
            {
                if (!string.IsNullOrEmpty(SharedTimeViewID) && NamingContainer != null)
                {
                    var shared = NamingContainer.FindControl(SharedTimeViewID) as RadTimeView ?? (Page == null ? null : Page.FindControl(SharedTimeViewID) as RadTimeView);
                    if (shared != null) return shared;
                }
                return timeView ?? (timeView = new RadTimeView());
            }
        }

        public void Clear() { SelectedDate = null; }

        protected abstract string InputType { get; }
        protected abstract string Format(DateTime d);
        protected abstract DateTime? Parse(string s);

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Page != null) Page.RegisterRequiresPostBack(this);
        }

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Span; } }

        /// <summary>
        /// Emits one native browser input instead of Telerik's text input with a popup.
        /// DateInput.DateFormat becomes only a title, not the display format, and MinDate and
        /// MaxDate are not passed to the input, while Telerik's picker does not let a date outside
        /// that range be chosen.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter w)
        {
            w.Write("<input type=\"{0}\" name=\"{1}\" id=\"{2}_dateInput\" value=\"{3}\"", InputType, UniqueID, ClientID,
                SelectedDate.HasValue ? HttpUtility.HtmlAttributeEncode(Format(SelectedDate.Value)) : "");
            if (!string.IsNullOrEmpty(DateInput.DateFormat)) w.Write(" title=\"{0}\"", HttpUtility.HtmlAttributeEncode(DateInput.DateFormat));
            if (!Enabled) w.Write(" disabled=\"disabled\"");
            if (AutoPostBack && Page != null) w.Write(" onchange=\"{0}\"", HttpUtility.HtmlAttributeEncode(Page.ClientScript.GetPostBackEventReference(this, "")));
            RenderInputExtras(w);
            w.Write(" />");
        }

        protected virtual void RenderInputExtras(HtmlTextWriter w) { }

        public bool LoadPostData(string postDataKey, NameValueCollection post)
        {
            string v = post[UniqueID];
            if (v == null) return false;
            oldDate = SelectedDate;
            var d = Parse(v.Trim());
            if (d == SelectedDate) return false;
            SelectedDate = d;
            return true;
        }

        public void RaisePostDataChangedEvent()
        {
            if (SelectedDateChanged != null) SelectedDateChanged(this, new Telerik.Web.UI.Calendar.SelectedDateChangedEventArgs(oldDate, SelectedDate));
        }

        internal static DateTime? ParseIso(string s, string format)
        {
            DateTime d;
            if (s == "") return null;
            if (DateTime.TryParseExact(s, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) return d;
            return DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out d) ? d : (DateTime?)null;
        }
    }

    public class RadDatePicker : RadPickerBase
    {
        protected override string InputType { get { return "date"; } }
        protected override string Format(DateTime d) { return d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture); }
        protected override DateTime? Parse(string s) { return ParseIso(s, "yyyy-MM-dd"); }
    }

    public class RadDateTimePicker : RadPickerBase
    {
        protected override string InputType { get { return "datetime-local"; } }
        protected override string Format(DateTime d) { return d.ToString("yyyy-MM-ddTHH:mm", CultureInfo.InvariantCulture); }
        protected override DateTime? Parse(string s) { return ParseIso(s, "yyyy-MM-ddTHH:mm") ?? ParseIso(s, "yyyy-MM-ddTHH:mm:ss"); }
    }

    /// <summary>A text input offering the times of its TimeView ("24:00" = end of the day).</summary>
    public class RadTimePicker : RadPickerBase
    {
        public TimeSpan? SelectedTime
        {
            get { return SelectedDate.HasValue ? SelectedDate.Value.TimeOfDay : (TimeSpan?)null; }
            set { SelectedDate = value.HasValue ? (SelectedDate ?? DateTime.Today).Date + value.Value : (DateTime?)null; }
        }

        protected override string InputType { get { return "text"; } }
        protected override string Format(DateTime d) { return d.ToString("HH:mm", CultureInfo.InvariantCulture); }

        protected override DateTime? Parse(string s)
        {
            string[] p = s.Split(':');
            int h, m = 0;
            if (p.Length < 1 || !int.TryParse(p[0], out h) || (p.Length > 1 && !int.TryParse(p[1], out m))) return null;
            return (SelectedDate ?? DateTime.Today).Date + new TimeSpan(h, m, 0);
        }

        protected override void RenderInputExtras(HtmlTextWriter w)
        {
            w.Write(" size=\"6\" list=\"{0}_times\" placeholder=\"HH:mm\"", ClientID);
        }

        protected override void RenderContents(HtmlTextWriter w)
        {
            base.RenderContents(w);
            w.Write("<datalist id=\"{0}_times\">", ClientID);
            foreach (var t in TimeView.Times())
                w.Write("<option value=\"{0:00}:{1:00}\"></option>", (int)t.TotalHours, t.Minutes);
            w.Write("</datalist>");
        }
    }
}
