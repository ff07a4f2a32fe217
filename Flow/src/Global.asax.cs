using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Compilation;
using System.Threading;
using System.Web.Routing;
using Flow.Blade;
using Flow.FlowCode;
using Flow.Common;

namespace Flow
{
    public class Global : HttpApplication
    {
        #region Exception Handling
        
        protected void Application_Error(object sender, EventArgs e)
        {
            Exception exc = Server.GetLastError();
            if (exc is HttpUnhandledException && exc.InnerException != null)
            {
                exc = exc.InnerException;
            }

            if (exc != null)
            {
                if (exc is StackOverflowException)
                {
                    return;
                }
                if (!HttpContext.Current.Request.FilePath.Contains("hui/ndhui") && !HttpContext.Current.Request.FilePath.Contains("jquery.min.map"))
                {
                    exc.Data.Add("ERROR_PAGE_G", HttpContext.Current.Request.Url.AbsolutePath);
                    exc.Data.Add("ERROR_FILEPATH", HttpContext.Current.Request.FilePath);
                    exc.Data.Add("ERROR_QUERYSTRING", HttpContext.Current.Request.QueryString);
                    if (HttpContext.Current.Request.UrlReferrer != null)
                    {
                        exc.Data.Add("ERROR_PAGE_REFERRER", HttpContext.Current.Request.UrlReferrer.PathAndQuery);
                    }
                    Server.Transfer("~/flow_ErrorHandler.aspx");
                }

            }
        }
        #endregion

        protected void Application_Start(object sender, EventArgs e)
        {       
        	ResourceItemSource.Refresh();
            RegisterRoutes(RouteTable.Routes);
            FlowPreferences flowPreferences = new FlowPreferences(false);
            bool isHttpsRedirectEnabled = flowPreferences.PreferenceKeyBool("HttpsRedirectEnabled");
            int hstsMaxAge = (flowPreferences.PreferenceKeyInt("HstsMaxAge"));

            Application.Lock();
            Application["isHttpsRedirectEnabled"] = isHttpsRedirectEnabled;
            Application["HstsMaxAge"] = hstsMaxAge;
            Application.UnLock();
        }
        
        private void RegisterRoutes(RouteCollection routes)
        {
            routes.Add("LogoThumb", new Route("blade/logo/thumb/{logoID}", new Blade.LogoMedia.RouteHandler()));
            routes.Add("ClientList", new Route("blade/clients/{state}/{format}/{*extras}", new Blade.Clients.RouteHandler()));
            routes.Add("ProgramSchedule", new Route("blade/schedule/programs/{channel}/{startdate}/{enddate}/{format}/{*extras}", new Blade.Schedule.Programs.RouteHandler()));
            routes.Add("Reports-AsRun", new Route("blade/reports/asrun/{startdate}/{enddate}/{format}/{*extras}", new Blade.AsRun.RouteHandler()));
            routes.Add(new Route("{resource}.axd/{*pathInfo}", new StopRoutingHandler()));
        }

        protected void Application_BeginRequest(object sender, EventArgs e)
        {
            bool isHttpsRedirectEnabled = false;
            int hstsMaxAge = -1;

            bool isLocal = HttpContext.Current.Request.IsLocal;

            if (!isLocal)
            {
                if (Application["isHttpsRedirectEnabled"] != null)
                {
                    isHttpsRedirectEnabled = (bool)Application["isHttpsRedirectEnabled"];
                }
                if (Application["HstsMaxAge"] != null)
                {
                    hstsMaxAge = (int)Application["HstsMaxAge"];
                }

                switch (Request.Url.Scheme)
                {
                    case "https":
                        if (hstsMaxAge >= 0)
                        {
                            Response.AddHeader("Strict-Transport-Security", string.Format("max-age={0}", hstsMaxAge));
                        }

                        break;
                    case "http":
                        if (isHttpsRedirectEnabled==true)
                        {
                            string requestedUrl = "https://" + Request.Url.Host + Request.Url.PathAndQuery;
                            Response.Status = "301 Moved Permanently";
                            Response.AddHeader("Location", requestedUrl);
                            CompleteRequest();
                        }
                        break;

                    default:
                        break;
                }
            }
        }
    }
}
