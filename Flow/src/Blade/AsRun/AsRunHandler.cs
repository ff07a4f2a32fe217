using System;
using System.Web;

namespace Flow.Blade.AsRun {
  /// <summary>
  /// Starting point for the API handler requests that start with /reports/asrun/
  /// </summary>
  public class AsRunHandler : IHttpHandler {
    public void ProcessRequest(HttpContext context) {
      try {
        new Generator().GenerateAsRun(context, new Generator.ParameterValues(context));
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
