using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Flow.Blade {
  /// <summary>
  /// Static helpers shared by the API handlers for request-value escaping, XML/JSON key cleanup and
  /// the date/time formats used in URLs.
  /// </summary>
  public static class InputHelper {
    /// <summary>
    /// Gets replaced with the begin of the current day.
    /// </summary>
    public const String StartTimeToday = "today";
    /// <summary>
    /// Gets replaced with the current time.
    /// </summary>
    public const String StartTimeNow = "now";
    /// <summary>
    /// Gets replaced with the begin of the next day.
    /// </summary>
    public const String StartTimeNext = "next";
    /// <summary>
    /// Gets replaced with the time exactly one calendar day
    /// after <see cref="DecodeDate(String)">DecodeDate(start)</see>
    /// </summary>
    public const String EndTime1Day = "1day";

    /// <summary>
    /// Hyphens replace the slashes and colons so the value can sit in a URL path segment. It holds
    /// four hyphens, which DecodeDateOrTime relies on to tell it apart from TimePattern.
    /// </summary>
    public const String DatePattern = "MM-dd-yyyy HH-mm-ss";
    /// <summary>
    /// Holds exactly two hyphens, which is how DecodeDateOrTime recognises a time-only value.
    /// </summary>
    public const String TimePattern = "HH-mm-ss";


    //
    // replacement methods to fix silly requirements of talmeviaMedia
    //

    public static String DecodeInput(String arg) {
      if(arg == null) return null;
      // Reverses the markers from EncodeInput, so "a_2F_b" becomes "a/b". A literal "_2F_" in the
      // original input is also turned into "/", so the round trip is not exact for such input.
      return arg
        .Replace("_2F_", "/")
        .Replace("_lt_", "<")
        .Replace("_gt_", ">")
        .Replace("_pct_", "%");
    }
    public static String EncodeInput(String arg) {
      if(arg == null) return null;
      // Characters are swapped for markers before escaping so they never reach the URL as %XX
      // sequences. For example, "a/b" becomes "a_2F_b". "%" is replaced last and none of the
      // earlier markers contain it, so no marker is rewritten.
      return Uri.EscapeDataString(
        arg.Replace("/", "_2F_")
        .Replace("<", "_lt_")
        .Replace(">", "_gt_")
        .Replace("%", "_pct_")
        )
        // talmeviaMedia just doesn't like %23
        .Replace("#", "%23")
        .Replace(":", "%3A")
        .Replace(")", "%29")
        .Replace("(", "%28");
    }

    /// <summary>
    /// Clears up unacceptable tag names by replacing invalid characters with a <c>_</c>.
    /// </summary>
    /// <param name="value">The value to clean up.</param>
    public static String CleanXmlKeyName(String value) {
      const String regexStr = @"[^\w\d_\.\-]";
      const String replacement = "_";

      var stringRexex = new Regex(regexStr);

      // An empty or whitespace-only value makes value[0] below throw, and a null value throws
      // here.
      value = value.Trim();
      // This runs before the regex so that "%" keeps a meaning instead of becoming "_". For
      // example, "50% off" becomes "50pct_off" and then "_50pct_off".
      value = value.Replace("%", "pct");
      value = stringRexex.Replace(value, replacement);

      var firstChar = value[0];
      // XML names may not start with a digit or punctuation, or with "xml" in any case, so these
      // get a leading "_".
      if(Char.IsNumber(firstChar) || Char.IsPunctuation(firstChar) || value.ToLower().StartsWith("xml")) {
        value = '_' + value;
      }

      return value;

    }

    public static String CleanJsonKeyName(String value) {
      const String regexStr = @"[^\w\d_\$]";
      const String replacement = "_";

      var stringRexex = new Regex(regexStr);

      // Same rules as CleanXmlKeyName, but only letters, "_" and "$" may start the name. Empty
      // input throws at value[0].
      value = value.Trim();
      value = value.Replace("%", "pct");
      value = stringRexex.Replace(value, replacement);

      var firstChar = value[0];
      if(!Char.IsLetter(firstChar) && firstChar != '_' && firstChar != '$') {
        value = '_' + value;
      }

      return value;
    }

    //
    // Api handler helpers
    //

    /// <summary>
    /// Converts a DateTime into our date/time url format
    /// </summary>
    /// <param name="d">The DateTime to convert</param>
    /// <param name="defaultValue">The value to return if DateTime is <c>null</c>.</param>
    public static String EncodeDate(DateTime? d, String defaultValue = null) {
      if(!d.HasValue) return defaultValue;
      return d.Value.ToString(DatePattern, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Converts a Date and a Time into one date/time url format
    /// </summary>
    /// <param name="d">The Date to convert</param>
    /// <param name="t">Optional additional DateTime (must only contains the time - use
    /// <see cref="DateTime.TimeOfDay">DateTime.TimeOfDay</see>)</param>
    /// <param name="defaultValue">The value to return if both DateTimes are <c>null</c>.</param>
    /// <returns>A date/time url (see <see cref="EncodeDate(DateTime?,string)"/>) or a time url
    /// (see <see cref="TimePattern"/>)</returns>
    public static String EncodeDate(DateTime? d, TimeSpan? t, String defaultValue = null)
    {
      String result = defaultValue;
      if(d != null) {
        if(t != null)
        {
          // The time is added as an offset from the date. Pass only TimeOfDay; a full DateTime
          // would shift the date as well.
          d = d + t;
        }
        result = EncodeDate(d);
      }
      else if(t != null) {
        // With no date, the time is formatted against today and only the time part is written.
        result = (DateTime.Today + t.Value).ToString(TimePattern, CultureInfo.InvariantCulture);
      }
      
      return result;
    }

    /// <summary>
    /// Converts a date/time url format into a DateTime
    /// </summary>
    /// <param name="s">The String to convert</param>
    public static DateTime? DecodeDate(String s) {
      DateTime? result = null;
      DateTime tmp;
      // Parsing is exact and culture-invariant. Any other layout, or a blank value, yields null
      // instead of throwing.
      if(!String.IsNullOrWhiteSpace(s) && DateTime.TryParseExact(s, DatePattern, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out tmp)) {
        result = tmp;
      }
      return result;
    }

    /// <summary>
    /// Parses a time-only, url string into a DateTime
    /// </summary>
    /// <param name="s">The string to decode</param>
    /// <returns>An instance of DateTime if parsing <paramref name="s"/> was successful,
    /// <c>null</c> otherwise.</returns>
    public static DateTime? DecodeTime(String s) {
      DateTime? result = null;
      DateTime tmp;
      if(!String.IsNullOrWhiteSpace(s) && DateTime.TryParseExact(s, TimePattern, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out tmp)) {
        result = tmp;
      }
      return result;
    }

    /// <summary>
    /// Parses a (date or) a time-only, url string into a DateTime
    /// </summary>
    /// <param name="s">The string to decode</param>
    /// <returns>An instance of DateTime if parsing <paramref name="s"/> was successful,
    /// <c>null</c> otherwise.</returns>
    public static DateTime? DecodeDateOrTime(String s) {
      DateTime? result;

      var i = 0;
      // A null argument throws here, unlike DecodeDate and DecodeTime.
      foreach(var c in s) {
        if(c == '-') i++;
      }
      // Exactly two hyphens means TimePattern. Anything else is treated as a full date and returns
      // null if it does not match.
      if(i == 2) {
        result = DecodeTime(s);
      }
      else {
        result = DecodeDate(s);
      }

      return result;
    }
  }
}
