using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mime;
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
        case "inactive": clients = new ClientDAO().GetClients(true).Where(c => !c.Active).ToList(); break;
        case "all": clients = new ClientDAO().GetClients(true); break;
        default: throw new Exception("Unknown client state: " + pv.State);
        }
      } catch(Exception e) {
        exception = e;
      }

      switch(pv.Format) {
      case FormatType.Xml:
        context.Response.ContentType = "text/xml";
        context.Response.ContentEncoding = Encoding.UTF8;
        if(exception != null) {
          WriteErrorMessageXml(context.Response.OutputStream, exception.Message, pv);
          return;
        }
        using(var writer = new XmlTextWriter(context.Response.OutputStream, Encoding.UTF8)) {
          if(pv.PrettyPrinting) writer.Formatting = System.Xml.Formatting.Indented;
          writer.WriteStartDocument();
          WriteTimestampXml(writer, pv);
          writer.WriteStartElement("Clients");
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
        WriteJsonp(context, pv, exception, () => new { clients = clients.Select(c => new { name = c.Name, code = c.Code, active = c.Active }) });
        break;

      case FormatType.Csv:
        context.Response.ContentType = "text/csv";
        context.Response.ContentEncoding = Encoding.UTF8;
        context.Response.AddHeader("Content-Disposition", new ContentDisposition { DispositionType = DispositionTypeNames.Attachment, FileName = "talmevia_clients.csv" }.ToString());
        var response = context.Response;
        if(pv.Timestamp) {
          response.Write(String.Format("Generated: {0:u}", DateTime.Now) + Environment.NewLine);
        }
        if(exception != null) {
          response.Write("Error" + Environment.NewLine + exception.Message + Environment.NewLine);
          return;
        }
        var csv = new CsvValue(pv.CsvSeparator);
        if(pv.CsvHeaders) {
          response.Write(String.Format("Name{0}Code{0}Active", pv.CsvSeparator) + Environment.NewLine);
        }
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
        State = Convert.ToString(context.Items[Parameters.ClientState]).ToLower();
      }
    }
  }
}
