/*
 * Answers an as-run request in two phases. First the channel name and client code are resolved to
 * ids and the records are loaded, and a failure there is kept rather than thrown. Then the
 * records, or the kept error message, are written in the requested format through the StartXml,
 * WriteJsonp and StartCsv helpers of Common.Generator. Those helpers check the exception before
 * any record is touched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;
using Flow.Blade.Common;
using Flow.Common;
using Flow.Data;
using Flow.FlowCode;

namespace Flow.Blade.AsRun {
  /// <summary>
  /// The as-run records of a range, filtered by channel, client code, program and clip, as XML,
  /// JSON(P) or CSV; the Blade successor of GetAsRun.ashx, over the same FlowReportDAO query.
  /// </summary>
  public class Generator : Common.Generator {
    public void GenerateAsRun(HttpContext context, ParameterValues pv) {
      context.Response.ContentType = "text/plain";
      List<AsRunItem> items = null;
      Exception exception = null;
      try {
        int channelId = 0;
        // An empty channel or "all" leaves the id at 0 and is not looked up.
        if(!String.IsNullOrWhiteSpace(pv.ChannelName) && pv.ChannelName.ToLower() != "all") {
          // A missing channel falls back to a new Channel, and the next line rejects its id of 0.
          channelId = (new ChannelDAO().GetChannel(pv.ChannelName) ?? new Channel()).Id;
          if(channelId == 0) throw new Exception("Channel not found: " + pv.ChannelName);
        }
        int clientId = 0;
        if(!String.IsNullOrWhiteSpace(pv.ClientCode)) {
          clientId = (new ClientDAO().GetClient(pv.ClientCode) ?? new Client()).Id;
          if(clientId == 0) throw new Exception("Client not found: " + pv.ClientCode);
        }
        items = GetAsRun_ashx.GetAsRunItemsList(new FlowReportDAO().getAsRunData(String.Empty, pv.StartDate, pv.EndDate, String.Empty,
          "AsRunData", channelId, clientId, pv.ProgramId, pv.ClipName));
      } catch(Exception e) {
        // Kept so the error is reported in the chosen format instead of ending as a 500 in
        // AsRunHandler.
        exception = e;
      }

      switch(pv.Format) {
      case FormatType.Xml:
        var dateTimePattern = pv.OdbcDates ? OdbcDatetimeFormat : "";
        using(var writer = StartXml(context, pv, exception, "AsRunRecords")) {
          // Null means StartXml has already written the error document.
          if(writer == null) return;
          foreach(var item in items) {
            writer.WriteStartElement("AsRun");
            writer.WriteElementString("ChannelName", item.ChannelName);
            writer.WriteElementDatetime("StartDate", item.StartDate, dateTimePattern);
            writer.WriteElementDatetime("EndDate", item.EndDate, dateTimePattern);
            writer.WriteElement("Duration", item.Duration);
            writer.WriteElementString("Title", item.Title);
            writer.WriteElementString("ClientName", item.ClientName);
            writer.WriteElementString("ClientId", item.ClientId);
            writer.WriteElementString("ProgramName", item.ProgramName);
            writer.WriteEndElement();
          }
          // Closes the root element that StartXml opened.
          writer.WriteEndElement();
          writer.WriteEndDocument();
        }
        break;

      case FormatType.Jsonp:
        // The payload is a lambda, so items is only read after WriteJsonp has ruled out an error.
        // With an error, items stays null and the lambda never runs.
        WriteJsonp(context, pv, exception, () => new {
          asRunRecords = items.Select(i => new { channelName = i.ChannelName, startDate = i.StartDate, endDate = i.EndDate, duration = i.Duration,
            title = i.Title, clientName = i.ClientName, clientId = i.ClientId, programName = i.ProgramName })
        });
        break;

      case FormatType.Csv:
        // False means the error text has been written. The header names must stay in the order of
        // the cell writes below, which leave out Duration.
        if(!StartCsv(context, pv, exception, "talmevia_asrun_report.csv", "ChannelName", "StartDate", "EndDate", "Title", "ClientName", "ClientId", "ProgramName")) return;
        var response = context.Response;
        var csv = new CsvValue(pv.CsvSeparator);
        foreach(var item in items) {
          response.Write(csv.PrepareCsvValue(item.ChannelName, false));
          // The cast gives both branches one type, so without OdbcDates the DateTime itself is
          // handed to PrepareCsvValue.
          response.Write(csv.PrepareCsvValue(pv.OdbcDates ? item.StartDate.ToString(OdbcDatetimeFormat) : (object)item.StartDate, true));
          response.Write(csv.PrepareCsvValue(pv.OdbcDates ? item.EndDate.ToString(OdbcDatetimeFormat) : (object)item.EndDate, true));
          response.Write(csv.PrepareCsvValue(item.Title, true));
          response.Write(csv.PrepareCsvValue(item.ClientName, true));
          response.Write(csv.PrepareCsvValue(item.ClientId, true));
          response.Write(csv.PrepareCsvValue(item.ProgramName, true));
          response.Write(Environment.NewLine);
        }
        break;

      default:
        // Reached by the -1 format that ParameterValues sets for an unrecognised format value.
        context.Response.Write("invalid request");
        break;
      }
    }

    public class ParameterValues : Common.ParameterValues {
      public string ClientCode;
      public int ProgramId;
      public string ClipName;

      public ParameterValues(HttpContext context) : base(context) {
        var q = context.Request.QueryString;
        // Replaces the route channel that the base constructor read, so only the query value
        // counts. When that value is absent it becomes empty, which skips the channel lookup.
        ChannelName = InputHelper.DecodeInput(q[Common.Parameters.Channel]) ?? "";
        ClientCode = InputHelper.DecodeInput(q[Parameters.ClientCode]);
        // A missing or non-numeric value leaves ProgramId at 0.
        Int32.TryParse(q[Parameters.ProgramId], out ProgramId);
        ClipName = InputHelper.DecodeInput(q[Parameters.ClipName]);
      }
    }
  }
}
