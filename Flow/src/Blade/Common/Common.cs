/*
 * Names the output formats a format parameter may select and the query-string keys that several
 * endpoints share.
 */
namespace Flow.Blade.Common
{
    /// <summary>
    /// Backing for the format request parameter.
    /// </summary>
    public enum FormatType
    {
        Xml,
        Jsonp,
        Rss,
        Csv,
        IconText,
        ICal,
    }

    /// <summary>
    /// URI parameters that apply to more than one endpoint.
    /// </summary>
    public static class Parameters
    {
        /// <summary>
        /// Each value is the literal key read from the request URI, so changing a value changes
        /// what every endpoint using it expects; all keys here are lowercase.
        /// </summary>
        public const string StartDate ="startdate";
        public const string EndDate = "enddate";
        public const string Channel = "channel";
        public const string Format = "format";
        public const string PlaylistName = "listname";
        public const string Extras = "extras";
        public const string PrettyPrint = "pretty";
        public const string Timestamp = "timestamp";
        public const string NoNewline = "nonewline";
        public const string CsvHeader = "header";
        public const string OdbcDates = "odbc-dates";
        public const string CsvSeparator = "separator";
        public const string Callback = "callback";
        public const string Limit = "limit";
    }
}
