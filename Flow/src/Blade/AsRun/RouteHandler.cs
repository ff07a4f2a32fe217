/*
 * Copies each route value into HttpContext.Items, where ParameterValues reads them, and returns a
 * fresh AsRunHandler.
 */
using System.Web;
using System.Web.Routing;

namespace Flow.Blade.AsRun {
  public class RouteHandler : IRouteHandler {
    public IHttpHandler GetHttpHandler(RequestContext requestContext) {
      foreach(var pair in requestContext.RouteData.Values) {
        requestContext.HttpContext.Items[pair.Key] = pair.Value;
      }
      return new AsRunHandler();
    }
  }
}
