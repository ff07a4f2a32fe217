// Stand-in for the commercial Telerik.Web.UI recurrence types, written from the project's callers only.
// A rule is stored as RFC 5545 text: DTSTART, DTEND, RRULE (FREQ, INTERVAL, BYDAY, BYMONTHDAY, BYMONTH, COUNT, UNTIL), EXDATE.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Telerik.Web.UI
{
    // Two names per value, as the callers spell them; this order makes ToString give Master and Occurrence under Mono.
    public enum RecurrenceState { NotRecurring = 0, RecurrenceMaster = 1, Master = 1, Occurence = 2, Occurrence = 2, Exception = 3 }

    /// <summary>
    /// Hourly is not a value in this stub, unlike Telerik, where rules and the recurrence editor
    /// can also repeat every so many hours.
    /// </summary>
    public enum RecurrenceFrequency { Daily, Weekly, Monthly, Yearly }

    [Flags]
    public enum RecurrenceDay { None = 0, Sunday = 1, Monday = 2, Tuesday = 4, Wednesday = 8, Thursday = 16, Friday = 32, Saturday = 64 }

    /// <summary>How a rule repeats. Two patterns are equal when all their values are.</summary>
    public class RecurrencePattern
    {
        public RecurrenceFrequency Frequency { get; set; }
        public int Interval { get; set; } = 1;
        /// <summary>Weekly: the days; None means the weekday of the range start.</summary>
        public RecurrenceDay DaysOfWeekMask { get; set; }
        /// <summary>Monthly and yearly: 0 means the day (month) of the range start.</summary>
        public int DayOfMonth { get; set; }
        /// <summary>
        /// This stub has no DayOrdinal, unlike Telerik's pattern, which can repeat monthly or
        /// yearly on a numbered weekday such as the second Monday; here only a fixed day of the
        /// month (and month) can be given.
        /// </summary>
        public int Month { get; set; }

        public override bool Equals(object obj)
        {
            RecurrencePattern p = obj as RecurrencePattern;
            return p != null && p.Frequency == Frequency && p.Interval == Interval && p.DaysOfWeekMask == DaysOfWeekMask
                && p.DayOfMonth == DayOfMonth && p.Month == Month;
        }

        public override int GetHashCode() { return ((int)Frequency * 31 + Interval) * 131 + (int)DaysOfWeekMask + DayOfMonth * 7 + Month; }
        public static bool operator ==(RecurrencePattern a, RecurrencePattern b) { return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b); }
        public static bool operator !=(RecurrencePattern a, RecurrencePattern b) { return !(a == b); }
    }

    /// <summary>Where a rule starts and ends. MaxOccurrences int.MaxValue and RecursUntil DateTime.MaxValue mean no limit; RecursUntil is exclusive.</summary>
    public class RecurrenceRange
    {
        public DateTime Start { get; set; }
        public TimeSpan EventDuration { get; set; }
        public int MaxOccurrences { get; set; } = int.MaxValue;
        public DateTime RecursUntil { get; set; } = DateTime.MaxValue;
    }

    public class RecurrenceRule
    {
        private static readonly string[] DayCodes = { "SU", "MO", "TU", "WE", "TH", "FR", "SA" };
        private IList<DateTime> _exceptions = new List<DateTime>();

        public RecurrenceRule(RecurrencePattern pattern, RecurrenceRange range)
        {
            Pattern = pattern;
            Range = range;
        }

        public RecurrencePattern Pattern { get; private set; }
        public RecurrenceRange Range { get; private set; }

        /// <summary>Start times of the occurrences left out.</summary>
        public IList<DateTime> Exceptions
        {
            get { return _exceptions; }
            set { _exceptions = value == null ? new List<DateTime>() : new List<DateTime>(value); }
        }

        /// <summary>Occurrence starts in ascending order from Range.Start, computed lazily (an unbounded rule never ends).</summary>
        public IEnumerable<DateTime> Occurrences
        {
            get
            {
                int count = 0;
                foreach (DateTime d in Candidates())
                {
                    if (d >= Range.RecursUntil || count >= Range.MaxOccurrences) yield break;
                    count++;
                    if (!_exceptions.Contains(d)) yield return d;
                }
            }
        }

        private IEnumerable<DateTime> Candidates()
        {
            DateTime s = Range.Start;
            TimeSpan tod = s.TimeOfDay;
            int iv = Math.Max(1, Pattern.Interval);
            DateTime p = s.Date;
            if (Pattern.Frequency == RecurrenceFrequency.Weekly) p = p.AddDays(-(((int)p.DayOfWeek + 6) % 7));
            if (Pattern.Frequency == RecurrenceFrequency.Monthly) p = p.AddDays(1 - p.Day);
            if (Pattern.Frequency == RecurrenceFrequency.Yearly) p = new DateTime(p.Year, 1, 1, 0, 0, 0, s.Kind);
            RecurrenceDay mask = Pattern.DaysOfWeekMask == RecurrenceDay.None ? DayOf(s.DayOfWeek) : Pattern.DaysOfWeekMask;
            int dom = Pattern.DayOfMonth > 0 ? Pattern.DayOfMonth : s.Day;
            int month = Pattern.Month > 0 ? Pattern.Month : s.Month;
            while ((long)p.Year + iv < 9998)
            {
                switch (Pattern.Frequency)
                {
                    case RecurrenceFrequency.Daily:
                        yield return p + tod;
                        p = p.AddDays(iv);
                        break;
                    case RecurrenceFrequency.Weekly:
                        for (int i = 0; i < 7; i++)
                        {
                            DateTime d = p.AddDays(i);
                            if ((mask & DayOf(d.DayOfWeek)) != 0 && d + tod >= s) yield return d + tod;
                        }
                        p = p.AddDays(7 * iv);
                        break;
                    case RecurrenceFrequency.Monthly:
                        if (dom <= DateTime.DaysInMonth(p.Year, p.Month) && p.AddDays(dom - 1) + tod >= s) yield return p.AddDays(dom - 1) + tod;
                        p = p.AddMonths(iv);
                        break;
                    default:
                        if (dom <= DateTime.DaysInMonth(p.Year, month))
                        {
                            DateTime d = p.AddMonths(month - 1).AddDays(dom - 1) + tod;
                            if (d >= s) yield return d;
                        }
                        p = p.AddYears(iv);
                        break;
                }
            }
        }

        internal static RecurrenceDay DayOf(DayOfWeek d) { return (RecurrenceDay)(1 << (int)d); }

        public override string ToString()
        {
            var r = new List<string> { "FREQ=" + Pattern.Frequency.ToString().ToUpperInvariant() };
            if (Pattern.Interval > 1) r.Add("INTERVAL=" + Pattern.Interval);
            if (Pattern.DaysOfWeekMask != RecurrenceDay.None)
                r.Add("BYDAY=" + string.Join(",", Enumerable.Range(0, 7).Where(i => ((int)Pattern.DaysOfWeekMask & (1 << i)) != 0).Select(i => DayCodes[i])));
            if (Pattern.DayOfMonth > 0) r.Add("BYMONTHDAY=" + Pattern.DayOfMonth);
            if (Pattern.Month > 0) r.Add("BYMONTH=" + Pattern.Month);
            if (Range.MaxOccurrences != int.MaxValue) r.Add("COUNT=" + Range.MaxOccurrences);
            if (Range.RecursUntil != DateTime.MaxValue) r.Add("UNTIL=" + Format(Range.RecursUntil));
            string text = "DTSTART:" + Format(Range.Start) + "\r\nDTEND:" + Format(Range.Start + Range.EventDuration) + "\r\nRRULE:" + string.Join(";", r);
            if (_exceptions.Count > 0) text += "\r\nEXDATE:" + string.Join(",", _exceptions.Select(Format));
            return text;
        }

        private static string Format(DateTime d)
        {
            return d.ToString("yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture) + (d.Kind == DateTimeKind.Utc ? "Z" : "");
        }

        private static bool TryDate(string s, out DateTime d)
        {
            bool utc = s.EndsWith("Z");
            if (utc) s = s.Substring(0, s.Length - 1);
            bool ok = DateTime.TryParseExact(s, new[] { "yyyyMMdd'T'HHmmss", "yyyyMMdd" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out d);
            if (ok && utc) d = DateTime.SpecifyKind(d, DateTimeKind.Utc);
            return ok;
        }

        /// <summary>Reads the text ToString writes; null for empty or unreadable text.</summary>
        public static RecurrenceRule TryParse(string text)
        {
            RecurrenceRule rule;
            TryParse(text, out rule);
            return rule;
        }

        public static bool TryParse(string text, out RecurrenceRule rule)
        {
            rule = null;
            if (string.IsNullOrWhiteSpace(text)) return false;
            DateTime start = DateTime.MinValue, end = DateTime.MinValue, d;
            string rrule = null;
            var exceptions = new List<DateTime>();
            foreach (string line in text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = line.IndexOf(':');
                if (colon < 0) return false;
                string name = line.Substring(0, colon).Split(';')[0].Trim().ToUpperInvariant(), value = line.Substring(colon + 1).Trim();
                if (name == "DTSTART") { if (!TryDate(value, out start)) return false; }
                else if (name == "DTEND") { if (!TryDate(value, out end)) return false; }
                else if (name == "RRULE") rrule = value;
                else if (name == "EXDATE")
                {
                    foreach (string v in value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (!TryDate(v.Trim(), out d)) return false;
                        exceptions.Add(d);
                    }
                }
                else return false;
            }
            if (rrule == null || start == DateTime.MinValue) return false;

            var pattern = new RecurrencePattern();
            var range = new RecurrenceRange { Start = start, EventDuration = end > start ? end - start : TimeSpan.Zero };
            bool hasFreq = false;
            foreach (string part in rrule.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = part.Split('=');
                if (kv.Length != 2) return false;
                string key = kv[0].Trim().ToUpperInvariant(), value = kv[1].Trim().ToUpperInvariant();
                int n = 0;
                bool isNumber = int.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out n) && n > 0;
                switch (key)
                {
                    case "FREQ":
                        RecurrenceFrequency f;
                        if (!Enum.TryParse(value, true, out f) || value.Any(char.IsDigit)) return false;
                        pattern.Frequency = f;
                        hasFreq = true;
                        break;
                    case "INTERVAL": if (!isNumber) return false; pattern.Interval = n; break;
                    case "COUNT": if (!isNumber) return false; range.MaxOccurrences = n; break;
                    case "BYMONTHDAY": if (!isNumber || n > 31) return false; pattern.DayOfMonth = n; break;
                    case "BYMONTH": if (!isNumber || n > 12) return false; pattern.Month = n; break;
                    case "UNTIL": if (!TryDate(value, out d)) return false; range.RecursUntil = d; break;
                    case "WKST": break;
                    case "BYDAY":
                        foreach (string day in value.Split(','))
                        {
                            int i = Array.IndexOf(DayCodes, day.Trim());
                            if (i < 0) return false;
                            pattern.DaysOfWeekMask |= (RecurrenceDay)(1 << i);
                        }
                        break;
                    default: return false;
                }
            }
            if (!hasFreq) return false;
            rule = new RecurrenceRule(pattern, range) { _exceptions = exceptions };
            return true;
        }
    }

    /// <summary>Plain English summary of a stored rule, e.g. "every 2 weeks on Monday, Friday, 10 times". Empty for unreadable text.</summary>
    public class RecurrenceRuleTranslator
    {
        private readonly string _text = string.Empty;

        public RecurrenceRuleTranslator(string rule, bool unused)
        {
            RecurrenceRule r = RecurrenceRule.TryParse(rule);
            if (r == null) return;
            RecurrencePattern p = r.Pattern;
            string unit = p.Frequency == RecurrenceFrequency.Daily ? "day" : p.Frequency.ToString().ToLowerInvariant().Replace("ly", "");
            _text = p.Interval > 1 ? string.Format("every {0} {1}s", p.Interval, unit) : "every " + unit;
            if (p.Frequency == RecurrenceFrequency.Weekly && p.DaysOfWeekMask != RecurrenceDay.None)
                _text += " on " + string.Join(", ", Enum.GetValues(typeof(DayOfWeek)).Cast<DayOfWeek>()
                    .Where(d => (p.DaysOfWeekMask & RecurrenceRule.DayOf(d)) != 0));
            if (p.DayOfMonth > 0) _text += " on day " + p.DayOfMonth;
            if (p.Month > 0) _text += " of " + CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(p.Month);
            if (r.Range.MaxOccurrences != int.MaxValue) _text += ", " + r.Range.MaxOccurrences + " times";
            if (r.Range.RecursUntil != DateTime.MaxValue) _text += ", until " + r.Range.RecursUntil.ToString("d", CultureInfo.CurrentCulture);
        }

        public override string ToString() { return _text; }
    }
}
