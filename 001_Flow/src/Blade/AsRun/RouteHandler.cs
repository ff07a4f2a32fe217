using System.Web;
using System.Web.Routing;
using Flow.FlowCode;

namespace Flow.Blade.AsRun
{
    /// <summary>
    /// blade/reports/asrun/{startdate}/{enddate}/{format}/{*extras}: the job of GetAsRun.ashx, which gets the
    /// route values, the extras and the query filters under the query names it reads.
    /// </summary>
    public class RouteHandler : IRouteHandler
    {
        public IHttpHandler GetHttpHandler(RequestContext requestContext)
        {
            var context = requestContext.HttpContext;
            foreach (var pair in requestContext.RouteData.Values)
                context.Items[pair.Key] = pair.Value;
            var pv = new Common.ParameterValues(HttpContext.Current);
            var q = context.Request.QueryString;
            var query = HttpUtility.ParseQueryString("");
            query["startDate"] = context.Items[Common.Parameters.StartDate] as string;
            query["endDate"] = context.Items[Common.Parameters.EndDate] as string;
            query["format"] = context.Items[Common.Parameters.Format] as string;
            query["timestamp"] = pv.Timestamp ? "true" : "false";
            query["pretty"] = pv.PrettyPrinting ? "true" : "false";
            query["csv_headers"] = pv.CsvHeaders ? "true" : "false";
            query["csv_separator"] = pv.CsvSeparator;
            query["callback"] = pv.Callback;
            query["channel"] = q[Common.Parameters.Channel];
            query["program"] = q[Parameters.ProgramId];
            query["clip"] = q[Parameters.ClipName];
            if (!string.IsNullOrEmpty(q[Parameters.ClientCode]))
            {
                // The route names a client by its code; GetAsRun.ashx takes its id (0: not found).
                Client client = new ClientDAO().GetClient(q[Parameters.ClientCode]);
                query["client"] = client == null ? "0" : client.Id.ToString();
            }
            context.RewritePath(context.Request.Path, "", query.ToString());
            return new GetAsRun_ashx();
        }
    }
}
