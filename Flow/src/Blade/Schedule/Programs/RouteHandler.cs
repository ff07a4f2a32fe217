/*
 * Copies every route value into HttpContext.Items and sets IsPlaylist when the request path
 * contains "playlist", matched case-sensitively. It then returns a new ProgramsHandler.
 */
using System.Web;
using System.Web.Routing;

namespace Flow.Blade.Schedule.Programs {
  public class RouteHandler : IRouteHandler {
    public RouteHandler() { }

    public IHttpHandler GetHttpHandler(
        System.Web.Routing.RequestContext requestContext) {
      foreach(var pair in requestContext.RouteData.Values) {
        requestContext.HttpContext.Items[pair.Key] = pair.Value;
      }
      requestContext.HttpContext.Items["IsPlaylist"] = requestContext.HttpContext.Request.Path.Contains( "playlist" );

      return new ProgramsHandler();
    }
  }
}
