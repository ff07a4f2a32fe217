using System.IO;
using System.Web;
using System.Web.SessionState;

namespace Flow.Tests
{
    /// <summary>A request context with a session, as the code behind the pages expects.</summary>
    public static class TestWeb
    {
        public static HttpContext NewContext(string url = "http://127.0.0.1/default.aspx", string query = "")
        {
            var context = new HttpContext(new HttpRequest("default.aspx", url, query), new HttpResponse(new StringWriter()));
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("test",
                new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true,
                HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            HttpContext.Current = context;
            return context;
        }
    }
}
