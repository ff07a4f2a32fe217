using System;
using System.Web;

namespace Flow.Blade.Schedule.Programs {
  /// <summary>
  /// Starting point for the API handler requests that start
  /// with /schedule/programs/
  /// </summary>
  public class ProgramsHandler : IHttpHandler {

    public ProgramsHandler() { }

    /// <summary>
    /// Failures outside GeneratePrograms' own error handling, such as parameter parsing, become a
    /// bare 500.
    /// </summary>
    public void ProcessRequest(HttpContext context) {
      var Response = context.Response;
      try {
        var generator = new Generator();
        generator.GeneratePrograms(context, new Generator.ParameterValues(context));
      } catch(Exception) {
        Response.StatusCode = 500;
        Response.End();
      }
    }

    // This handler has no state
    public bool IsReusable {
      get { return false; }
    }
  }
}
