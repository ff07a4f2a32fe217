/*
 * Adds string helpers for keeping the last characters, splitting camel-case text into spaced
 * title-case words, and cutting text to a word count with a trailing ellipsis.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Flow.Common
{
    public static class StringExtensions
    {
        #region String Extensions

        public static string Right(this string sValue, int maxLength)
        {
            // A null or empty input gives String.Empty. Input no longer than maxLength comes back
            // unchanged, and "ABCDEF".Right(3) gives "DEF".
            if (String.IsNullOrEmpty(sValue))
            {
                sValue = String.Empty;
            }
            else if (sValue.Length > maxLength)
            {
                sValue = sValue.Substring(sValue.Length - maxLength, maxLength);
            }
            return sValue;
        }

        /// <summary>  Test> "ThisIsEnumData".ToSpacedTitleCase()
        /// Result> "This Is Enum Data"
        /// </summary>
        public static string ToSpacedTitleCase(this string s)
        {
            System.Globalization.CultureInfo cultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Globalization.TextInfo textInfo = cultureInfo.TextInfo;

            // A space goes after a lowercase letter that is followed by an uppercase letter or
            // digit, and after an uppercase letter that starts a new capitalised word, so
            // "HTMLPage2" becomes "HTML Page 2".
            return textInfo.ToTitleCase(Regex.Replace(s, @"([a-z](?=[A-Z0-9])|[A-Z](?=[A-Z][a-z]))", "$1 "));
        }

        public static string FirstWords(this string s, int maxWords)
        {
            // Splitting on \b gives alternating word and separator pieces, with empty pieces at
            // the ends.
            string[] words = System.Text.RegularExpressions.Regex.Split(s.Trim(), @"\b");

            int length = words.Length;
            int no = 0;

            // The test counts pieces, not words, and returns the untrimmed input.
            if (length <= maxWords)
                return s;

            StringBuilder sb = new StringBuilder(maxWords);

            int gaps = 0;
            int i;
            for (i = 0; no < maxWords && i < length; i++)
            {
                sb.Append(words[i]);

                // Separator pieces add their length to gaps and count as a word only once more
                // than four such characters build up.
                if (System.Text.RegularExpressions.Regex.IsMatch(words[i], @"\W|^$"))
                {
                    gaps = gaps + words[i].Length;

                    if (gaps > 4)
                    {
                        gaps = 0;
                        no += 1;
                    }
                }
                else
                {
                    gaps = 0;
                    no += 1;
                }
            }

            // The ellipsis is added only if a non-blank remainder was cut off.
            if (i < length && String.Join(String.Empty, words, i, length - i).Trim().Length > 0)
                sb.Append(" ...");

            return sb.ToString();
        }
        #endregion
    }
}
