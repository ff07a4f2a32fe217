/*
 * Copies every route value into HttpContext.Items, where ParameterValues reads them, and returns a
 * new MediaHandler.
 */
using System.Web;
using System.Web.Routing;

namespace Flow.Blade.LogoMedia {
  public class RouteHandler : IRouteHandler {
    public RouteHandler() { }

    public IHttpHandler GetHttpHandler(
        System.Web.Routing.RequestContext requestContext) {
      foreach(var pair in requestContext.RouteData.Values) {
        requestContext.HttpContext.Items[pair.Key] = pair.Value;
      }

      return new MediaHandler();
    }
  }
}
