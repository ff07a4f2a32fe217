/*
 * Asks a product information web service about a named product and reads fields from the JSON
 * object it returns. Each public method downloads the reply again through GetDownloadString,
 * parses it with JObject and uses it only when its ProductName equals the requested name. Any
 * network error, parse error or name mismatch produces false or an empty string rather than an
 * exception.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;

namespace MineRia
{
    public class CheckForUpdates
    {
        private const string URL = "http://api.product-updates.example/productinfo/{0}";

        /// <summary>
        /// Address of the product information service, {0} being the product name.
        /// </summary>
        public static string UpdateURL { get; set; } = URL;

        private static string GetDownloadString(string product)
        {
            // The product name is escaped before it fills the {0} slot of UpdateURL, so "My App"
            // is sent as "My%20App" and a slash in a name cannot change the path.
            var WebReq = WebRequest.Create(string.Format(UpdateURL, Uri.EscapeDataString(product)));
            // The timeout is in milliseconds: if no response arrives within 8 seconds, the call
            // throws, and the public callers swallow that.
            WebReq.Timeout = 8000;
            WebResponse webresponse = WebReq.GetResponse();
            using (Stream stream = webresponse.GetResponseStream())
            {
                // The body is decoded as UTF-8 whatever charset the response declares.
                StreamReader sRead = new StreamReader(stream, System.Text.Encoding.UTF8);
                return sRead.ReadToEnd();
            }
        }

        public static bool IsUpToDate(string product, string version)
        {
            try
            {
                JObject obj  = JObject.Parse(GetDownloadString(product));
                // A reply describing a different product is treated as no answer.
                if ((string)obj["ProductName"] == product)
                {
                    // Versions are compared as exact strings, so "1.2" and "1.2.0" differ, and any
                    // difference, older or newer, returns false.
                    return (version == (string)obj["Version"]);
                }
            }
            catch {}
            return false;
        }

        public static string GetCurrentVersion(string product)
        {
            try
            {
                JObject obj = JObject.Parse(GetDownloadString(product));
                if ((string)obj["ProductName"] == product)
                {
                    return (string)obj["Version"];
                }
            }
            catch {}
            return string.Empty;
        }

        public static string GetInstallerURL(string product)
        {
            try
            {
                JObject obj = JObject.Parse(GetDownloadString(product));
                if ((string)obj["ProductName"] == product)
                {
                    return (string)obj["ProductInstallUri"];
                }
            }
            catch { }
            return string.Empty;
        }

        public static string GetReleaseNotesURL(string product)
        {
            try
            {
                JObject obj = JObject.Parse(GetDownloadString(product));
                if ((string)obj["ProductName"] == product)
                {
                    return (string)obj["ReleaseNotesUri"];
                }
            }
            catch { }
            return string.Empty;
        }
    }
}
