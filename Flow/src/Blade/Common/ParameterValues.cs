/*
 * Turns the route values and query string of a Blade request into typed settings. The start value
 * is read first because the default end and the record count depend on it. The format and then the
 * /-separated extras follow. A callback from the query string is read last, so it overrides one
 * given in the extras.
 */
using System;
using System.Web;

namespace Flow.Blade.Common
{
    /// <summary>
    /// The request values shared by the Blade endpoints: the route values the RouteHandlers copy
    /// into HttpContext.Items (channel, startdate, enddate, format and the /-separated extras) and
    /// the callback query value.
    /// </summary>
    public class ParameterValues
    {
        /// <summary>
        /// These defaults hold for the parameterless constructor: a one-day window from midnight
        /// today, as XML.
        /// </summary>
        public string ChannelName = "";
        public DateTime StartDate = DateTime.Today;
        public DateTime EndDate = DateTime.Today.AddDays(1);
        /// <summary>A number of programs asked for instead of an end date.</summary>
        public int? MaxRecords;
        /// <summary>Items to skip first: 1 for "next", which skips what is on air now.</summary>
        public int SkipCount;
        public FormatType Format = FormatType.Xml;
        public string Callback;
        public string CsvSeparator = ",";
        public bool CsvHeaders;
        public bool Timestamp;
        public bool PrettyPrinting;
        public bool NoNewline;
        public bool OdbcDates;

        public ParameterValues()
        {
        }

        public ParameterValues(HttpContext context)
        {
            ChannelName = InputHelper.DecodeInput(Item(context, Parameters.Channel)) ?? "";

            string start = Item(context, Parameters.StartDate);
            // An absent start or the today keyword means midnight today, and an unreadable date
            // also falls back to it.
            switch ((start ?? "").ToLower())
            {
                case "":
                case InputHelper.StartTimeToday:
                    StartDate = DateTime.Today;
                    break;
                case InputHelper.StartTimeNow:
                    StartDate = DateTime.Now;
                    break;
                case InputHelper.StartTimeNext:
                    StartDate = DateTime.Now;
                    SkipCount = 1;
                    break;
                default:
                    StartDate = InputHelper.DecodeDateOrTime(start) ?? DateTime.Today;
                    break;
            }

            string end = Item(context, Parameters.EndDate);
            int count;
            // The end defaults to one day after the start, so a start of now at 14:00 ends at
            // 14:00 the next day.
            EndDate = StartDate.AddDays(1);
            // A plain number such as 5 is a record count, not a date: MaxRecords becomes 5 and
            // EndDate keeps its one-day default.
            if (int.TryParse(end, out count))
                MaxRecords = count;
            else if (!string.IsNullOrEmpty(end) && end.ToLower() != InputHelper.EndTime1Day)
                EndDate = InputHelper.DecodeDateOrTime(end) ?? EndDate;

            string format = (Item(context, Parameters.Format) ?? "").ToLower();
            FormatType parsed;
            // "json" is accepted as another name for Jsonp. IsDefined rejects numeric text that
            // parses to no member.
            if (format == "json")
                Format = FormatType.Jsonp;
            else if (Enum.TryParse(format, true, out parsed) && Enum.IsDefined(typeof(FormatType), parsed))
                Format = parsed;
            else
                Format = (FormatType)(-1); // answered as an invalid request

            foreach (string part in (Item(context, Parameters.Extras) ?? "").Split('/'))
            {
                // Splitting at the first = keeps any further = inside the value. A segment without
                // = gets an empty value, and unknown keys are ignored.
                string[] pair = part.Split(new[] { '=' }, 2);
                string value = pair.Length > 1 ? pair[1] : "";
                switch (pair[0].ToLower())
                {
                    case Parameters.CsvHeader: CsvHeaders = true; break;
                    case Parameters.Timestamp: Timestamp = true; break;
                    case Parameters.PrettyPrint: PrettyPrinting = true; break;
                    case Parameters.NoNewline: NoNewline = true; break;
                    case Parameters.OdbcDates: OdbcDates = true; break;
                    case Parameters.Callback: Callback = value; break;
                    case Parameters.Limit:
                        // Extras are read after the end segment, so a valid limit overrides a
                        // count given there.
                        if (int.TryParse(value, out count)) MaxRecords = count;
                        break;
                    case Parameters.CsvSeparator:
                        // bar stands for | and tab for a tab character. Any other value, even an
                        // empty one, is used as given.
                        CsvSeparator = value.ToLower() == "bar" ? "|" : value.ToLower() == "tab" ? "\t" : value;
                        break;
                }
            }

            string callback = context.Request.QueryString[Parameters.Callback];
            if (!string.IsNullOrEmpty(callback))
                Callback = callback;
        }

        private static string Item(HttpContext context, string key)
        {
            object value = context.Items[key];
            // Missing keys give null, which callers map to their defaults.
            return value == null ? null : value.ToString();
        }
    }
}
