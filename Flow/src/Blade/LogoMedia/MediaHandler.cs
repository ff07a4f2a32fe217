using System;
using System.Drawing.Imaging;
using System.Web;
using Flow.Blade.Common;
using Flow.Common;
using Flow.FlowCode.Logos;
namespace Flow.Blade.LogoMedia {
  /// <summary>
  /// Starting point for the API handler requests that start
  /// with /image/i/
  /// </summary>
  public class MediaHandler : IHttpHandler {

    public MediaHandler() { }

    /// <summary>
    /// Any failure during generation becomes a bare 500 with no body.
    /// </summary>
    public void ProcessRequest(HttpContext context) {
      try {
        var generator = new Generator();
        generator.Generate(context, new Generator.ParameterValues(context));
      } catch(Exception) {
        context.Response.StatusCode = 500;
        context.Response.End();
      }
    }


    // this handler does not have state
    public bool IsReusable {
      get { return false; }
    }
  }
}
