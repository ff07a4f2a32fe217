using System.Web;
using System;

namespace Flow.Common
{
    public static class Cookies
    {

        #region READ COOKIE METHODS

        /// <summary>
        /// Returns the cookie with the given key from the current request, or null
        /// if it does not exist.
        /// </summary>
        /// <param name="cookieKey"></param>
        /// <returns></returns>
        public static HttpCookie GetCookie(string cookieKey)
        {
            // HttpContext.Current is null outside a request, so every method here throws when
            // called from background threads.
            HttpCookie cookie = HttpContext.Current.Request.Cookies[cookieKey];
            return cookie;
        }

        /// <summary>
        /// Reads a string value from a cookie.
        /// </summary>
        /// <param name="cookieKey"></param>
        /// <returns></returns>
        public static string GetCookieValue(string cookieKey)
        {
            HttpCookie cookie = HttpContext.Current.Request.Cookies[cookieKey];

            if (cookie != null)
            {
                return cookie.Value;
            }
            else
            {
                // A missing cookie returns an empty string, so callers cannot tell a missing
                // cookie from one with an empty value.
                return "";
            }

        }

        /// <summary>
        /// Returns a boolean value from a cookie. It will return null value in two scenarios: 
        /// 1. The cookie itself does not exist
        /// 2. The cookie's value is an empty string.
        /// </summary>
        /// <param name="cookieKey"></param>
        /// <returns></returns>
        public static bool? GetCookieBool(string cookieKey)
        {
            HttpCookie cookie = HttpContext.Current.Request.Cookies[cookieKey];

            if ((cookie != null) && (cookie.Value != ""))
            {
                // Convert.ToBoolean accepts only "True" or "False" (any case) and throws
                // FormatException for other text such as "1".
                return Convert.ToBoolean(cookie.Value);
            }

            return null;
        }

        #endregion READ COOKIE METHODS





        #region WRITE COOKIE METHODS

        /// <summary>
        /// Writes a cookie value to the response. Use this method when you are 
        /// writing a Cookie with only a Value and no additional key.
        /// </summary>
        /// <param name="cookieKey"></param>
        /// <param name="cookieValue"></param>
        public static void WriteCookie(string cookieKey, string cookieValue)
        {

            // Indexing Response.Cookies adds the cookie when it is absent, so the next line
            // updates that same entry. Each write pushes the expiry forward again.
            HttpContext.Current.Response.Cookies[cookieKey].Value = cookieValue;

            //Set the expirty of the cookie to 6 months
            HttpContext.Current.Response.Cookies[cookieKey].Expires = DateTime.Now.AddMonths(6);

        }
        #endregion WRITE COOKIE METHODS


        /// <summary>
        /// Contains constant values for all Cookie Keys used in the Flow Platform
        /// </summary>
        public static class Keys
        {
            /// <summary>
            /// Used by Sports profile to show and hide sport logos in tournament lists and tournament detail pages.
            /// </summary>
            public static readonly string ShowSportsLogo = "ShowSportsLogos";

            /// <summary>
            /// Used in Sports Player profile letting users keep the add sport form open after a sport has been added
            /// </summary>
            public static readonly string ShowSportsAddPanel = "ShowSportsAddPanel";

            /// <summary>
            /// These strings are the cookie names stored in browsers. Renaming one leaves existing
            /// cookies unread under the old name.
            /// </summary>
            public static readonly string CurrentTheme = "CurrentTheme";
            public static readonly string CurrentPlayer = "CurrentPlayer";
            public static readonly string CurrentChannel = "CurrentChannel";

            /// <summary>
            /// Used in Stories personalization pages keeping the Add form open after a story has been added
            /// </summary>
            public static readonly string ShowStoriesAddPanel = "ShowStoriesAddPanel";

            /// <summary>
            /// Used in Notifications profile keeping the Add Form open after an Alert has been added.
            /// </summary>
            public static readonly string ShowAlertsAddPanel = "ShowAlertsAddPanel";

        }
    }
}
