using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;
using System.Net;
using System.Net.Sockets;
using MySql.Data.MySqlClient;
using Telerik.Web.UI;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using System.Globalization;
using System.IO;
using System.Drawing;

namespace Flow.Common
{
    /// <summary>
    /// This class contains common methods used throughout the project.
    /// </summary>
    public static class FlowFunctions
    {
        /// <summary>
        /// Gets a value that can potentially be converted to an Integer
        /// Used instead of Convert.ToInt32() when the value type is unknown but can be explictly converted to an int (i.e. object)
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns>An int containing the value passed</returns>
        public static int? GetIntValue(string keyValue)
        {
            if (string.IsNullOrWhiteSpace(keyValue))
            {
                return null;
            }

            int newValue = 0;
            if (!Int32.TryParse(keyValue, out newValue))
            {
                return null;
            }

            return newValue;
        }

        /// <summary>
        /// Gets a value that can potentially be converted to a Bool
        /// </summary>
        /// <param name="keyValue">The value in question</param>
        /// <returns>A bool containing the value passed</returns>
        public static bool? GetBoolValue(string keyValue)
        {
            if (string.IsNullOrWhiteSpace(keyValue))
            {
                return null;
            }

            switch (keyValue.ToLower())
            {
                case "true":
                case "t":
                case "yes":
                case "y":
                case "1":
                    return true;
                case "false":
                case "f":
                case "no":
                case "n":
                case "0":
                    return false;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Gets a value that can potentially be converted to a Bool, and returns a default value if conversion fails.
        /// </summary>
        /// <param name="keyValue">The value in question</param>
        /// <param name="defaultValue">Default value to use if <paramref name="keyValue"/> is null, empty, or not convertible to a Bool.</param>
        /// <returns></returns>
        public static bool GetBoolValue(string keyValue, bool defaultValue)
        {
            return (GetBoolValue(keyValue) ?? defaultValue);
        }

        /// <summary>
        /// Gets a value that can potentially be converted to a TimeSpan
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns>A TimeSpan containing the value passed</returns>
        public static TimeSpan? GetTimeSpanValue(string keyValue)
        {
            if (string.IsNullOrWhiteSpace(keyValue))
            {
                return null;
            }
            
            TimeSpan newValue;
            if (!TimeSpan.TryParse(keyValue, out newValue))
            {
                return null;
            }

            return newValue;
        }

        /// <summary>
        /// Gets a value that can potentially be converted to a DateTime.
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns>A DateTime containing the value passed</returns>
        public static DateTime? GetDateTimeValue(string keyValue)
        {
            if (string.IsNullOrWhiteSpace(keyValue))
            {
                return null;
            }

            DateTime newValue;
            if (!DateTime.TryParse(keyValue, out newValue))
            {
                return null;
            }

            return newValue;
        }

        /// <summary>
        /// Convenience method to quickly translate potentially null (or empty) strings to null (or defaultValue) for assigning nullable values.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static object GetNullableValue(object value, object defaultValue)
        {
            object returnValue;
            if (value == DBNull.Value)
            {
                returnValue = defaultValue;
            }
            else if (value == null)
            {
                returnValue = defaultValue;
            }
            else if (value.ToString().Trim() == string.Empty)
            {
                returnValue = defaultValue;
            }
            else
            {
                returnValue = value;
            }
            return returnValue;
        }
        /// <summary>
        /// Apply bold with HTML encoding
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string ApplyBold(string s)
        {
            return ApplyBold(s, true);
        }

        /// <summary>
        /// Apply bold - not html friendly
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public static string ApplyBold(int i)
        {
            return ApplyBold(Convert.ToString(i), true);
        }

        /// <summary>
        /// Allows calculation of length of strings before/after transform
        /// </summary>
        /// <param name="s"></param>
        /// <param name="doHtmlEncode"></param>
        /// <returns></returns>
        public static string ApplyBold(string s, bool doHtmlEncode)
        {
            s = doHtmlEncode ? HttpUtility.HtmlEncode(s ?? "") : s;

            int maxLen = MaxAuditFieldLength;   // Max length for Audit field

            if (s.Length > maxLen) s = string.Format("{0}...<span class=\"extraAudit\">{1}</span>", s.Substring(0, maxLen), s.Substring(maxLen));

            return "<span style=\"font-weight: bold\">" + s + "</span>";
        }

        public static int MaxAuditFieldLength
        {
            get
            {
                const int minAuditSerializedLength = 60;

                int fieldLength = 0;
                var widthValue = "60";

                int.TryParse(widthValue, out fieldLength);

                return Math.Max(fieldLength, minAuditSerializedLength);
            }
        }

        /// <summary>
        /// Escape newlines, linefeeds, carriage returns, quotes and other special characters of Alert messages for use in a JavaScript string
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public static string CleanErrorTextForUserAlert(this string message)
        {
            return HttpUtility.JavaScriptStringEncode(message);
        }

        /// <summary>
        /// Shows an error message to the ajaxed page via the passed RadAjaxManager object as either a javascript alert,
        /// or using the Telerik RadAlert object.
        /// </summary>
        /// <param name="radAjaxMan">RadAjaxManager to be used to display the alert</param>
        /// <param name="message">Message to be displayed</param>
        /// <param name="useRadAlert">True to use RadAlert, or false to use standard javascript alert</param>
        public static void ShowErrorMessage(RadAjaxManager radAjaxMan, string message, bool useRadAlert)
        {
            message = CleanErrorTextForUserAlert(message);
            radAjaxMan.ResponseScripts.Add(useRadAlert ? string.Format("window.radalert(\"{0}\", 400, 260);", message) : string.Format("alert(\"{0}\");", message));
        }

        /// <summary>
        /// Takes the date passed and returns a string value of the time passed since that date compared to <see cref="DateTime.Now"/>
        /// </summary>
        /// <param name="lastUpdate">Prior date from which to compute the timespan</param>
        /// <param name="mostSignficantSpanOnly">True ti only show most significant time span.  False shows day:hr:min (if applicable).</param>
        /// <returns>String representation of the time passed.</returns>
        public static string GetTimePast(DateTime lastUpdate, bool mostSignficantSpanOnly = true, string suffix = null)
        {
            if (lastUpdate == DateTime.MinValue) return "";

            TimeSpan timeSpanPassed = DateTime.Now - lastUpdate;
            // If we have Max timestamp (future), adjust
            if (lastUpdate > DateTime.Now) timeSpanPassed = lastUpdate - DateTime.Now;

            StringBuilder sb = new StringBuilder(3);

            if (timeSpanPassed.Days != 0)
            {
                sb.Append(string.Format("{0} day{1} ", timeSpanPassed.Days, (timeSpanPassed.Days > 1 ? "s" : "")));

                if (mostSignficantSpanOnly) return sb.ToString() + suffix;
            }

            if (timeSpanPassed.Hours != 0)
            {
                sb.Append(string.Format("{0} hour{1} ", timeSpanPassed.Hours, (timeSpanPassed.Hours > 1 ? "s" : "")));

                if (mostSignficantSpanOnly) return sb.ToString() + suffix;
            }

            if (timeSpanPassed.Minutes != 0)
            {
                sb.Append(string.Format("{0} minute{1} ", timeSpanPassed.Minutes, (timeSpanPassed.Minutes > 1 ? "s" : "")));
                if (mostSignficantSpanOnly) return sb.ToString() + suffix;
            }
            else if (timeSpanPassed.TotalMinutes < 1)
            {
                sb.Append(string.Format("{0} second{1} ", timeSpanPassed.Seconds, (timeSpanPassed.Seconds > 1 ? "s" : "")));
                if (mostSignficantSpanOnly) return sb.ToString() + suffix;
            }

            return sb.ToString() + suffix;
        }

        public static bool FileExists(string fileName,bool forceDiskCheck = false)
        {
            string cacheKey = _GetFileCacheKey(fileName);
            bool returnValue;
            if (forceDiskCheck || (HttpContext.Current.Cache[cacheKey] == null))
            {
               
                returnValue = File.Exists(HttpContext.Current.Server.MapPath(fileName));
               
                HttpRuntime.Cache.Insert(cacheKey, returnValue, null, DateTime.Now.AddMinutes(5), TimeSpan.Zero);
            }
            else
            {
                returnValue = Convert.ToBoolean(HttpContext.Current.Cache[cacheKey]);
            }

            return returnValue;
        }

        private static string _GetFileCacheKey(string fileName) 
        {
            return string.Format("Flow_File_{0}",fileName.Replace("\\","_").Replace("/","_"));
        }

        /// <summary>
        /// Constructs HTML for display of icon image.
        /// </summary>
        /// <param name="enabled">Enabled state of image</param>
        /// <param name="iconSrc">Source URL of image</param>
        /// <param name="altText">Text to have in image alt attribute</param>
        /// <param name="tooltipText">Text to have in image title attribute (tooltip)</param>
        /// <param name="iconWidth">Width of image in pixels</param>
        /// <returns></returns>
        public static string ShowIcon(object enabled, string iconSrc, string altText, string tooltipText, int iconWidth)
        {
            if (Convert.ToInt32(enabled) == 1 && !string.IsNullOrEmpty(iconSrc) && iconWidth > 0)
                return string.Format("<img src=\"{0}\" alt=\"{1}\" title=\"{2}\" width=\"{3}\" />", iconSrc, altText, tooltipText, iconWidth);
            else
                return "&nbsp;";
        }

        #region Functions for generating reduced-length names for Home Page Expanding Panels & Tooltips

        /// <summary>
        /// Generates a shortened string from a given input string.
        /// </summary>
        /// <param name="fullName">The raw string to shorten.</param>
        /// <param name="maxLength">The max length of the resulting string.</param>
        /// <param name="maxDBlength">The maximum length of the database field (will be the strictest value)</param>
        /// <param name="removeThisPrefix">The value (if any) to remove from the front of the string before processing.</param>
        /// <returns></returns>
        public static string GenerateShortName(string fullName, int maxLength, int maxDBlength, string removeThisPrefix)
        {
            StringBuilder shortName = new StringBuilder(5);
            removeThisPrefix = removeThisPrefix ?? "";

            // Get relevant max length parameter value.
            maxLength = Math.Min(maxDBlength, maxLength);

            if (fullName.Length <= maxLength) return fullName;

            int removeLength = removeThisPrefix.Length;

            if (removeLength > 0 && fullName.ToLower().StartsWith(removeThisPrefix))
            {
                fullName = fullName.Substring(removeLength, fullName.Length - removeLength);
                maxLength -= removeLength;
            }

            string[] fullNameParts = Regex.Split(fullName.Trim(), @"\b");
            int numOfParts = fullNameParts.Length;

            int usedParts = 0;
            int usedLength = maxLength;
            for (int i = 0; i < numOfParts; i++)
            {
                if (fullNameParts[i].Length == 0) continue;
                if (fullNameParts[i].Length < usedLength)
                {
                    if (usedParts > 0) fullNameParts[i] = " " + fullNameParts[i];
                    shortName.Append(fullNameParts[i]);
                    usedLength -= fullNameParts[i].Length;
                    usedParts++;
                }
                else
                {
                    if (usedParts != 0) break;
                    shortName.Append(fullNameParts[i].Substring(0, maxLength));
                    break;
                }
            }

            shortName.Append("...");

            return shortName.ToString();
        }

        /// <summary>
        /// Returns plain text from a rich text source.
        /// </summary>
        /// <param name="htmlText">HTML-encoded or straight text</param>
        /// <returns></returns>
        public static string GetPlainText(string htmlText)
        {
            HtmlAgilityPack.HtmlDocument doc = new HtmlAgilityPack.HtmlDocument();
            doc.LoadHtml(htmlText ?? "");

            return doc.DocumentNode.InnerText.Replace("&nbsp;", " ");
        }
        /// <summary>
        /// Generates a web-safe, shortened string from a given input string that's shortened in both length and potential HTML elements.
        /// </summary>
        /// <param name="fullName">The raw input string.</param>
        /// <param name="maxLength">The <para>fullName</para> will be truncated to be no more than this length.</param>
        /// <returns></returns>
        public static string GenerateShortWebName(string fullName, int maxLength)
        {
            if (string.IsNullOrWhiteSpace(fullName)) return fullName;

            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(fullName);

            if (doc.DocumentNode.InnerText.Length > maxLength)
            {
                int totalCount = 0;
                string short_fullName = "";

                // Root-level node traversal
                foreach (HtmlNode node in doc.DocumentNode.SelectNodes("node()[not (@*)] | *"))
                {
                    if ((totalCount + node.InnerText.Length) > (maxLength - 3))
                    {
                        node.InnerHtml = GenerateShortName(node.InnerText, maxLength, maxLength, "");
                    }

                    short_fullName += node.WriteTo();
                    totalCount += node.InnerText.Length;
                    if (totalCount >= maxLength) break;
                }

                return short_fullName;
            }

            return fullName;
        }
        #endregion

        #region Functions for processing Rich Text for display and edit.  Uses HTML Agility Pack.


        /// <summary>
        /// Checks whether current className is a valid Rich Text class
        /// </summary>
        /// <param name="className">class name to test</param>
        /// <returns></returns>
        public static bool IsValidRichTextClassName(string className)
        {
            return !string.IsNullOrWhiteSpace(className);
        }

        /// <summary>
        /// Remove invalid filing chars (such as return chars.)
        /// </summary>
        /// <param name="text">Text to be scrubbed.</param>
        /// <returns>Scrubbed text</returns>
        public static string RemoveInvalidChars(string text)
        {
            System.Text.StringBuilder outputString = new StringBuilder();
            char ch;
            foreach (char item in text)
            {
                ch = item;  // Keep this for easier debugging

                if (char.IsLetterOrDigit(ch) || char.IsWhiteSpace(ch) || char.IsPunctuation(ch) || char.IsSeparator(ch) || char.IsSymbol(ch))
                {
                    outputString.Append(ch);
                }
                else if (!char.IsControl(ch) && CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.Format)
                {
                    outputString.Append(ch);
                }

            }

            return outputString.ToString();

        }

        /// <summary>
        /// Removes extraneous and repeated data from a Rich Text document, so it can be consumed by the Rich Text Editor.
        /// </summary>
        /// <param name="richText">HTML-encoded or straight text</param>
        /// <param name="allowBold">If true, includes &lt;b&gt; and &lt;bold&gt; tags in list of elements to process, if false, <b>excludes</b> them.</param>
        /// <returns>A clean, edit-friendly version of the data.</returns>
        public static string CleanRichEditText(string richText, bool allowBold = false)
        {
            string cleanedHtml = "";

            // Short-circuit if we don't have any text to parse
            if (string.IsNullOrWhiteSpace(richText)) return richText;

            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(richText);

            // Root-level node traversal
            foreach (HtmlNode node in doc.DocumentNode.SelectNodes("node()[not (@*)] | *"))
            {
                cleanedHtml += ProcessRichTextNode(node, allowBold);
            }

            return RemoveInvalidChars(cleanedHtml);
        }

        /*
         *  &lt;;hr/&gt; => hr (no inner anything)
         *  &lt;;br/&gt; => br (no inner anything)
         *  &lt;;span class="susspandesc"&gt;Account is inactive!&lt;;/span&gt; => span class="susspandesc"&gt; (innerText only) Class is processed.
         *  
         * Algorithm:
         *  1 - Only add CDATA items we KNOW about.  Ignore everything else.
         *  2 - &lt span class="susspandesc"&gt; => does not show innerHtml Only, unless it has hrs or brs
         *  2 - Handle &lt;br/&gt; and &lt;;hr/&gt;.
         */

        private static string ProcessRichTextNode(HtmlNode n, bool allowBold = false)
        {
            string processedText = "";
            string classAttribute = "";
            bool isHandled = false;

            // Is this a Class node with no valid css class
            if (n.Name.ToLower() == "span")
            {
                classAttribute = n.GetAttributeValue("class", "");
                isHandled = (n.Attributes.Count == 1 && IsValidRichTextClassName(classAttribute));
            }
            if (isHandled)
            {
                if (n.InnerHtml.Contains("<hr>") || n.InnerHtml.Contains("<br>"))
                {
                    processedText = HandleTags(n);
                }
                else if (n.InnerHtml.Contains("<hr />") || n.InnerHtml.Contains("<br />"))
                {
                    processedText = HandleTags(n, "<hr />", "<br />");
                }
                if (n.InnerHtml.Length > 0)
                {
                    // Just replicate the inner text and let it go.
                    var newNode = n.CloneNode(false);
                    newNode.InnerHtml = n.InnerText;
                    processedText += newNode.WriteTo();
                }
            }
            else if (n.Name.ToLower() == "hr")
            {
                processedText += HtmlNode.CreateNode("<hr />").WriteTo();
            }
            else if (allowBold && n.Name.ToLower() == "strong")
            {
                processedText += string.Format("<span class=\"bold\">{0}</span>", n.InnerText); ;

            }
            else if (n.HasChildNodes)
            {
                // Make recursive calls here
                foreach (HtmlNode node in n.SelectNodes("node()[not (@*)] | *"))
                {
                    processedText += ProcessRichTextNode(node, allowBold);
                }
            }
            else
            {
                processedText += n.InnerText;
            }

            return processedText;
        }

        private static string HandleTags(HtmlNode n, string hrText = "<hr>", string brText = "<br>")
        {
            var newNode = n.CloneNode(false);
            int tagPos = -1;
            int hr_pos = -1;
            string foundTag = "";
            string processedText = "";

            hrText += "\n";
            brText += "\n";

            hr_pos = n.InnerHtml.IndexOf(hrText);
            tagPos = n.InnerHtml.IndexOf(brText);
            while (hr_pos >= 0 || tagPos >= 0)
            {
                if ((hr_pos > -1) && (hr_pos < tagPos || tagPos == -1))
                {
                    foundTag = hrText;
                    tagPos = hr_pos;
                }
                else
                {
                    foundTag = brText;
                }
                if (tagPos > 0)
                {
                    newNode.InnerHtml = n.InnerHtml.Substring(0, tagPos);
                    newNode.InnerHtml = newNode.InnerText;
                    processedText += newNode.WriteTo();
                }
                processedText += foundTag;

                if (tagPos + foundTag.Length < n.InnerHtml.Length)
                {
                    n.InnerHtml = n.InnerHtml.Substring(tagPos + foundTag.Length);
                }
                else
                {
                    n.InnerHtml = "";
                }

                hr_pos = n.InnerHtml.IndexOf(hrText);
                tagPos = n.InnerHtml.IndexOf(brText);
            }
            return processedText;
        }


        #endregion

        #region Functions for converting Plain Text <=> Web Text



        /// <summary>
        /// Converts web text text to Plain Text (no &lt;br />;'s and proper spacing)
        /// </summary>
        /// <param name="text">Input text, usually with &lt;br /&gt; tokens.</param>
        /// <returns>Clean text with extra markup removed</returns>
        public static string GeneratePlainText(string text)
        {
            return text.Replace("<br />", "").Replace("<br>", "").Replace("&nbsp;", " ");
        }

        /// <summary>
        /// Given string object, converts it into a HTML-friendly string
        /// </summary>
        /// <param name="text">Input string</param>
        /// <returns>HTML corrected string</returns>
        public static string GenerateWebText(string text)
        {
            if (text == null) return "";

            if (text == " ") return "&nbsp;";

            return text.Replace("\n", "<br />\n").Replace("  ", " &nbsp;").Replace("<hr><br />\n", "<hr>\n");
        }
        #endregion

        /// <summary>
        /// Compares for equality two arrays of type byte
        /// </summary>
        /// <param name="b1">Array one to compare</param>
        /// <param name="b2">Array two to compare</param>
        /// <returns>True if the two arrays are equal, false otherwise</returns>
        public static bool ByteArraysEqual(byte[] b1, byte[] b2)
        {
            if (b1 == b2) return true;
            if (b1 == null || b2 == null) return false;
            if (b1.Length != b2.Length) return false;

            for (int i = 0; i < b1.Length; i++)
            {
                if (b1[i] != b2[i]) return false;
            }

            return true;
        }

        /// <summary>
        /// Determines if two objects, potentially of unknown type, have the same value
        /// </summary>
        /// <param name="value1">The first object to compare</param>
        /// <param name="value2">The second object to compare</param>
        /// <returns>True if the values are equal, false otherwise</returns>
        public static bool ObjectValueIsEqual(object value1, object value2)
        {
            if (value1.GetType() != value2.GetType()) return false;

            if (typeof(string) == value1.GetType() && value1.ToString() == value2.ToString()) return true;

            if (typeof(bool) == value1.GetType() && Convert.ToBoolean(value1) == Convert.ToBoolean(value2)) return true;

            if (typeof(int) == value1.GetType() && Convert.ToInt32(value1) == Convert.ToInt32(value2)) return true;
            
            if (typeof(double) == value1.GetType() && Convert.ToDouble(value1) == Convert.ToDouble(value2)) return true;

            if (typeof(DateTime) == value1.GetType() && Convert.ToDateTime(value1) == Convert.ToDateTime(value2)) return true;

            if (typeof(TimeSpan) == value1.GetType() && TimeSpan.Equals((TimeSpan)value1, (TimeSpan)value2)) return true;
            
            return false;
        }

        public static byte[] LoadUrlToByteArray(string url, string login = null, string pass = null)
        {
            try
            {
                HttpWebRequest webrequest = WebRequest.Create(url) as HttpWebRequest;
                if (!string.IsNullOrWhiteSpace(login)) webrequest.Credentials = new NetworkCredential(login, pass);
                WebResponse webresponse = webrequest.GetResponse();
                List<byte> list;
                using (Stream stream = webresponse.GetResponseStream())
                {
                    list = new List<byte>();
                    byte[] myBuffer = new byte[1024];
                    int readBytes = -1;
                    while (stream.CanRead && readBytes != 0)
                    {
                        readBytes = stream.Read(myBuffer, 0, myBuffer.Length);
                        list.AddRange(myBuffer.Take(readBytes));
                    }
                    myBuffer = null;
                }

                return list.ToArray();
            }
            catch (Exception x)
            {
                throw new Exception(string.Format("Unable to download image from {0}: {1}",url,x.Message),x);
            }
        }


        public static string SaveImage(string path, bool saveLocal, byte[] imageDat)
        {
            if (saveLocal) path = HttpContext.Current.Server.MapPath(path);
            System.IO.File.WriteAllBytes(path, imageDat);
            return path;
        }

        /// <summary>
        /// Takes a byte array, containing image data, and returns a recommended file extension (supports jpg,png,gif,tiff,bmp & ico).
        /// </summary>
        /// <param name="imageData"></param>
        /// <returns></returns>
        public static string GetImageExt(byte[] imageData)
        {
            if (imageData == null) return "";

            using (System.Drawing.Image img = System.Drawing.Image.FromStream(new MemoryStream(imageData)))
            {
                if (img.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Jpeg)) return "jpg";
                else if (img.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Png)) return "png";
                else if (img.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Gif)) return "gif";
                else if (img.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Tiff)) return "tiff";
                else if (img.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Bmp)) return "bmp";
                else if (img.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Icon)) return "ico";
                else return "img";
            }

        }

        /// <summary>
        /// Takes a file extension (i.e.) 'jpeg' and returns the associated MIME type
        /// </summary>
        /// <param name="extension">Extension to correlate to MimeType</param>
        /// <returns></returns>
        public static string GetMediaMimeType(string @extension)
        {
            string returnValue = string.Empty;
            var ext = @extension.ToLower();
            if (ext.StartsWith(".")) ext = ext.Substring(1);
            switch (ext)
            {
                case "jpg":
                case "jpe":
                case "jpeg":
                    returnValue = "image/jpeg";
                    break;
                case "png":
                    returnValue = "image/png";
                    break;
                case "gif":
                    returnValue = "image/gif";
                    break;
                case "tif":
                case "tiff":
                    returnValue = "image/tiff";
                    break;
                case "bm":
                case "bmp":
                    returnValue = "image/bmp";
                    break;
                case "tga":
                    returnValue = "image/tga";
                    break;
                case "avi":
                    returnValue = "video/avi";
                    break;
                case "mp2":
                case "m1v":
                case "m2v":
                case "mpe":
                case "mpeg":
                case "mpg":
                    returnValue = "video/mpeg";
                    break;
                case "qt":
                case "mov":
                    returnValue = "video/quicktime";
                    break;
                case "mp4":
                case "mp4v":
                case "mpg4":
                    returnValue = "video/mp4";
                    break;
                case "vob":
                    returnValue = "video/dvd";
                    break;
                case "wmv":
                    returnValue = "video/x-ms-wmv";
                    break;
                default:
                    returnValue = string.Empty;
                    break;
            }
            return returnValue;
        }

        public static string PrepareCsvValue(object value, string separator, bool appendSeparator = true)
        {
            string returnValue = GetNullableValue(value, "").ToString();
            if (!string.IsNullOrEmpty(returnValue))
            {
                // Replace single double quotes just as Excel does.
                returnValue = returnValue.Replace("\"", "\"\"");

                if (returnValue.StartsWith("-"))
                {
                    returnValue = " " + returnValue;
                }
                if (returnValue.EndsWith("\n")) returnValue = returnValue.TrimEnd('\n');
                if (returnValue.EndsWith("\r")) returnValue = returnValue.TrimEnd('\r');

                if (returnValue.Contains(separator) || returnValue.Contains("\"") || returnValue.Contains("\r") || returnValue.Contains("\n"))
                {
                    returnValue = "\"" + returnValue + "\"";
                }
                if (returnValue.Contains("\r")) returnValue = returnValue.Replace("\r", " ");
            }

            if (appendSeparator) returnValue += separator;

            return returnValue;
        }

        public static string ParseSeparatorQueryString(string separator)
        {
            if (string.Compare(separator.ToLower(), "tab") == 0) { return "\t"; }
            else { return separator; }
        }

        /// <summary>
        /// Calculates days from or to the Sunday of week the DateTime is in.
        /// Value will be negative if prior to Sunday, positive if after
        /// </summary>
        /// <param name="dateFrom">The date to calculate the difference from</param>
        /// <param name="nextSunday">True to return date to next Sunday (future),
        /// false to return prior</param>
        /// <returns></returns>
        public static int DaysUntilSunday(DateTime dateFrom, bool nextSunday)
        {
            int day1 = 0;
            int day2 = 0;
            switch (dateFrom.DayOfWeek.ToString())
            {
                case "Sunday":
                    day1 = 0; day2 = 7;
                    break;
                case "Monday":
                    day1 = 1; day2 = 6;
                    break;
                case "Tuesday":
                    day1 = 2; day2 = 5;
                    break;
                case "Wednesday":
                    day1 = 3; day2 = 4;
                    break;
                case "Thursday":
                    day1 = 4; day2 = 3;
                    break;
                case "Friday":
                    day1 = 5; day2 = 2;
                    break;
                case "Saturday":
                    day1 = 6; day2 = 1;
                    break;
                default: break;
            }
            return nextSunday ? day2 : day1;
        }


        /// <summary>
        /// Populates a DropDownList's items collection.
        /// </summary>
        /// <param name="drpRefIn">DropDown List to populate</param>
        /// <param name="itemsList">Displayed items</param>
        /// <param name="valuesList">Values associated with items</param>
        /// <param name="defItem">Label for top __[Choose from below] item</param>
        /// <param name="defValue">Value for item</param>
        /// <param name="selectedItem">Item to select when UI loads, matching value.</param>
        public static void PopulateDropDown(ref DropDownList drpRefIn,
            string[] itemsList, string[] valuesList, string defItem, string defValue, string selectedItem)
        {
            // Create the initial default item
            ListItem li = new ListItem(defItem, defValue);
            drpRefIn.Items.Add(li);

            // Loop through the list and add items to the drop down.
            for (int counter = 0; counter < itemsList.Length; counter++)
            {
                li = new ListItem(itemsList[counter], valuesList[counter]);
                drpRefIn.Items.Add(li);
            }

            // Set the selected item if any
            if (selectedItem != "")
                drpRefIn.SelectedValue = selectedItem;
        }

        /// <summary>
        /// Populate a dropDown list with table values.
        /// </summary>
        /// <param name="drpRefIn"></param>
        /// <param name="tableSql"></param>
        /// <param name="field1"></param>
        /// <param name="field2"></param>
        /// <param name="defaultText"></param>
        /// <param name="defaultValue"></param>
        public static void PopulateDropDown(ref DropDownList drpRefIn, string tableSql, string field1, string field2,
            string defaultText, string defaultValue)
        {
            ListItem[] items = PopulateDropDown(tableSql, field1, field2, defaultText, defaultValue);

            foreach (ListItem item in items)
            {
                drpRefIn.Items.Add(item);
            }
        }

        /// <summary>
        /// Perform actual drop down list population
        /// </summary>
        /// <param name="tableSql"></param>
        /// <param name="field1"></param>
        /// <param name="field2"></param>
        /// <param name="defaultText"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static ListItem[] PopulateDropDown(string tableSql, string field1, string field2, string defaultText, string defaultValue)
        {
            ListItemCollection collection = new ListItemCollection();

            using (MySqlConnection myCon = QuickDataHelper.GetMySqlServerDBConnection("FlowConnection"))
            {
                myCon.Open();
                using (MySqlDataReader dr = QuickDataHelper.GetMySqlDataReader(myCon, tableSql, null))
                {
                    if (defaultText == "") collection.Add(new ListItem("[choose from below]", "[choose from below]"));
                    else collection.Add(new ListItem(defaultText, defaultValue));

                    while (dr.Read())
                    {
                        collection.Add(new ListItem(dr[field1].ToString(), dr[field2].ToString()));
                    }
                }
                myCon.Close();
                // Convert our ListItemCollection to ListItem array so it can be added to our
                // Drop down without creating another reference to it.
                ListItem[] itemArray = new ListItem[collection.Count];
                collection.CopyTo(itemArray, 0);

                return itemArray;
            }
        }

        /// <summary>
        /// Gets URL suitable for creating relative URLs and embed JS files and resources that require absolute URLs.
        /// </summary>
        public static string GetBaseURL
        {
            get
            {
                var context = HttpContext.Current;
                return context.Request.Url.Scheme + "://" + context.Request.Url.Authority + context.Request.ApplicationPath.TrimEnd('/');
            }
        }

        /// <summary>
        /// Get the current system's IP address
        /// </summary>
        /// <returns></returns>
        public static string GetSystemIP
        {
            get
            {
                // Get Host entry of machine we're making request on
                IPHostEntry he;
                string systemIp = "?";
                he = Dns.GetHostEntry(Dns.GetHostName());
                foreach (IPAddress address in he.AddressList)
                {
                    if (address.AddressFamily.ToString() == AddressFamily.InterNetwork.ToString())
                    {
                        systemIp = address.ToString();
                    }
                }
                return systemIp;
            }
        }
    }
}
