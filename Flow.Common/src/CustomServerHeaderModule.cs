/*
 * Removes the Server header from every response just before headers are sent, by hooking the
 * application's PreSendRequestHeaders event when the module is initialised.
 */
using System;
using System.Web;

/// <remarks>See http://support2.microsoft.com/kb/899214</remarks>
namespace Flow.Common
{
    public class CustomServerHeaderModule : IHttpModule
    {
        public void Init(System.Web.HttpApplication context)
        {
            context.PreSendRequestHeaders += new EventHandler(OnPreSendRequestHeaders);
        }

        public void Dispose()
        { }

        private void OnPreSendRequestHeaders(Object sender, EventArgs e)
        {
            HttpContext.Current.Response.Headers.Remove("Server");
        }
    }
}
