using System;
using System.Web;

namespace Flow.Blade.Clients {
  /// <summary>
  /// Starting point for the API handler requests that start with /clients/
  /// </summary>
  public class ClientsHandler : IHttpHandler {
    public void ProcessRequest(HttpContext context) {
      try {
        new Generator().GenerateClients(context, new Generator.ParameterValues(context));
      } catch(Exception) {
        context.Response.StatusCode = 500;
        context.Response.End();
      }
    }

    public bool IsReusable {
      get { return false; }
    }
  }
}
