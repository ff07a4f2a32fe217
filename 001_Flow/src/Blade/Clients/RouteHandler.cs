using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Routing;
using System.Xml;
using Flow.Blade.Common;
using Flow.Common;
using Flow.FlowCode;
using Newtonsoft.Json;

namespace Flow.Blade.Clients
{
    /// <summary>blade/clients/{state}/{format}/{*extras}: the clients (active, inactive or all) as XML, JSON(P) or CSV.</summary>
    public class RouteHandler : IRouteHandler
    {
        public IHttpHandler GetHttpHandler(RequestContext requestContext)
        {
            foreach (var pair in requestContext.RouteData.Values)
                requestContext.HttpContext.Items[pair.Key] = pair.Value;
            return new ClientsHandler();
        }
    }

    public class ClientsHandler : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            new Generator().GenerateClients(context, new ParameterValues(context));
        }

        public bool IsReusable { get { return false; } }
    }

    public class Generator : Common.Generator
    {
        /// <summary>Errors are answered in the requested format, as the other Blade generators do.</summary>
        public void GenerateClients(HttpContext context, ParameterValues pv)
        {
            var response = context.Response;
            string state = (Convert.ToString(context.Items[Parameters.ClientState]) ?? "").ToLower();
            List<Client> clients = null;
            string error = null;
            try
            {
                if (state != "active" && state != "inactive" && state != "all")
                    throw new Exception("Invalid client state: " + state);
                if (pv.Callback != null && !Regex.IsMatch(pv.Callback, @"^[A-Za-z_$][\w$]*(\.[A-Za-z_$][\w$]*)*$"))
                    throw new Exception("Invalid callback name");
                clients = new ClientDAO().GetClients(state != "active").Where(c => state != "inactive" || !c.Active).ToList();
            }
            catch (Exception e)
            {
                error = e.Message;
            }

            switch (pv.Format)
            {
                case FormatType.Xml:
                    response.ContentType = "text/xml";
                    if (error != null) { WriteErrorMessageXml(response.OutputStream, error, pv); return; }
                    using (var w = new XmlTextWriter(response.OutputStream, Encoding.UTF8))
                    {
                        if (pv.PrettyPrinting) w.Formatting = System.Xml.Formatting.Indented;
                        w.WriteStartDocument();
                        WriteTimestampXml(w, pv);
                        w.WriteStartElement("Clients");
                        foreach (var c in clients)
                        {
                            w.WriteStartElement("Client");
                            w.WriteElementString("Name", c.Name);
                            w.WriteElementString("Code", c.Code);
                            w.WriteElementString("Active", c.Active ? "true" : "false");
                            w.WriteEndElement();
                        }
                        w.WriteEndDocument();
                    }
                    break;
                case FormatType.Jsonp:
                    response.ContentType = "application/json";
                    if (pv.Timestamp) response.Write(string.Format("/* Generated: {0:u} */ {1}", DateTime.Now, Environment.NewLine));
                    object body = error != null ? (object)("Error: " + error)
                        : new { clients = clients.Select(c => new { name = c.Name, code = c.Code, active = c.Active }) };
                    string json = JsonConvert.SerializeObject(body, pv.PrettyPrinting ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None);
                    response.Write(string.IsNullOrEmpty(pv.Callback) ? json : pv.Callback + "(" + json + ");");
                    break;
                case FormatType.Csv:
                    response.ContentType = "text/csv";
                    response.AddHeader("Content-Disposition", "attachment; filename=blade_clients.csv");
                    if (pv.Timestamp) response.Write(string.Format("Generated: {0:u}", DateTime.Now) + Environment.NewLine);
                    if (error != null) { response.Write("Error" + Environment.NewLine + error + Environment.NewLine); return; }
                    if (pv.CsvHeaders) response.Write(string.Join(pv.CsvSeparator, "Name", "Code", "Active") + Environment.NewLine);
                    foreach (var c in clients)
                        response.Write(FlowFunctions.PrepareCsvValue(c.Name, pv.CsvSeparator) + FlowFunctions.PrepareCsvValue(c.Code, pv.CsvSeparator)
                            + FlowFunctions.PrepareCsvValue(c.Active, pv.CsvSeparator, false) + Environment.NewLine);
                    break;
                default:
                    response.ContentType = "text/plain";
                    response.Write("invalid request");
                    break;
            }
        }
    }
}
