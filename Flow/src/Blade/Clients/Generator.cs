/*
 * Answers a client-list request. The state route value chooses which clients ClientDAO loads, and
 * a failure is kept instead of thrown. The list or the error text is then written as XML, JSON(P)
 * or CSV by the Common.Generator helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;
using Flow.Blade.Common;
using Flow.Common;
using Flow.FlowCode;

namespace Flow.Blade.Clients {
  /// <summary>
  /// The client list (name, code, active) for the state "active", "inactive" or "all", as XML,
  /// JSON(P) or CSV.
  /// </summary>
  public class Generator : Common.Generator {
    public void GenerateClients(HttpContext context, ParameterValues pv) {
      context.Response.ContentType = "text/plain";
      List<Client> clients = null;
      Exception exception = null;
      try {
        switch(pv.State) {
        case "active": clients = new ClientDAO().GetClients(false); break;
        // The inactive list is the one "all" returns, filtered to clients whose Active is false.
        case "inactive": clients = new ClientDAO().GetClients(true).Where(c => !c.Active).ToList(); break;
        case "all": clients = new ClientDAO().GetClients(true); break;
        // Any other state, including an empty one, ends up as the error in the chosen format.
        default: throw new Exception("Unknown client state: " + pv.State);
        }
      } catch(Exception e) {
        exception = e;
      }

      switch(pv.Format) {
      case FormatType.Xml:
        using(var writer = StartXml(context, pv, exception, "Clients")) {
          // Null means the error document has been written instead.
          if(writer == null) return;
          foreach(var c in clients) {
            writer.WriteStartElement("Client");
            writer.WriteElementString("Name", c.Name);
            writer.WriteElementString("Code", c.Code);
            writer.WriteElement("Active", c.Active);
            writer.WriteEndElement();
          }
          writer.WriteEndElement();
          writer.WriteEndDocument();
        }
        break;

      case FormatType.Jsonp:
        // Deferred through a lambda, so clients is never read when an exception was kept.
        WriteJsonp(context, pv, exception, () => new { clients = clients.Select(c => new { name = c.Name, code = c.Code, active = c.Active }) });
        break;

      case FormatType.Csv:
        if(!StartCsv(context, pv, exception, "talmevia_clients.csv", "Name", "Code", "Active")) return;
        var response = context.Response;
        var csv = new CsvValue(pv.CsvSeparator);
        foreach(var c in clients) {
          response.Write(csv.PrepareCsvValue(c.Name, false));
          response.Write(csv.PrepareCsvValue(c.Code, true));
          response.Write(csv.PrepareCsvValue(c.Active, true));
          response.Write(Environment.NewLine);
        }
        break;

      default:
        context.Response.Write("invalid request");
        break;
      }
    }

    public class ParameterValues : Common.ParameterValues {
      public string State;

      public ParameterValues(HttpContext context) : base(context) {
        // Convert.ToString turns a missing route value into an empty string, and ToLower lets
        // "Active" match the cases above.
        State = Convert.ToString(context.Items[Parameters.ClientState]).ToLower();
      }
    }
  }
}
