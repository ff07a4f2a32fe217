using System;
using System.Globalization;

namespace Flow.Common
{
    public static class DateTimeHelper
    {
        /// <summary>
        /// RFC 822 date, as RSS pubDate and lastBuildDate take it.
        /// </summary>
        public static string ToRfc822(DateTime date)
        {
            return date.ToUniversalTime().ToString("r", CultureInfo.InvariantCulture);
        }
    }
}
