/*
 * Serves as-run report data over HTTP. Query-string options choose the output format, the date
 * range and the channel, client, program and clip filters, and the data access object returns a
 * table of matching rows. GetAsRunItemsList turns those rows into AsRunItem objects. Any failure
 * while reading options or loading data is caught and kept, and the one format switch then writes
 * either the items or the error message as XML, JSON, JSONP or CSV. Because the format is read
 * first inside the try block, errors come back in the format the caller asked for.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.SessionState;
using System.Xml;
using System.Xml.Serialization;

using Flow.FlowCode;
using Flow.Common;
using Flow.Blade;
using Flow.Data;

namespace Flow
{
    /// <summary>
    /// Request As Run.  Interfaces with clients to produce As Run reports.
    /// </summary>
    public class GetAsRun_ashx : IHttpHandler
    {
        /// <summary>
        /// Built on the first successful XML request and reused afterwards. The framework does not
        /// cache the XmlSerializer constructor that takes attribute overrides, so building one per
        /// request would create a new serializer each time.
        /// </summary>
        private static XmlSerializer asRunSerializer;

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";

            System.Collections.Specialized.NameValueCollection q = context.Request.QueryString;

            // The default range is one day shifted by five hours. For today it runs from 05:00 to
            // 04:59 the next morning, since 1439 minutes is one day less a minute.
            DateTime startDate = DateTime.Today.AddHours(5);
            DateTime endDate = DateTime.Today.AddHours(5).AddMinutes(1439);
            string callback = string.Empty;

            bool csv_header = true;
            string csv_separatorType = ",";

            string format = "xml";
            bool pretty = true;
            bool timestamp = false;
            bool error = false;
            Exception exc = null;
            DataTable asRunData = null;

            try // All throws in the code below are fatal exceptions
            {
                if (!string.IsNullOrWhiteSpace(q["format"]))
                {
                    format = q["format"].ToLower();
                }
                if (!string.IsNullOrWhiteSpace(q["timestamp"]))
                {
                    // Matching is exact and case-sensitive: only "true" or "t" turn the timestamp
                    // on, so "True" or "yes" leave it off.
                    timestamp = q["timestamp"].Equals("true") || q["timestamp"].Equals("t");
                }
                if (!string.IsNullOrWhiteSpace(q["pretty"]))
                {
                    // Pretty-printing is on by default and only the exact values "false" or "f"
                    // turn it off; csv_headers below follows the same rule.
                    if (q["pretty"].Equals("false") || q["pretty"].Equals("f"))
                    {
                        pretty = false;
                    }
                }
                if (!string.IsNullOrWhiteSpace(q["csv_headers"]))
                {
                    if (q["csv_headers"].Equals("false") ||q["csv_headers"].Equals("f"))
                    {
                        csv_header = false;
                    }
                }
                if (!string.IsNullOrWhiteSpace(q["csv_separator"]))
                {
                    csv_separatorType = FlowFunctions.ParseSeparatorQueryString(q["csv_separator"]);
                }
                // A missing callback, or the literal "?", becomes "callback", so callback=? yields
                // callback(...) in JSONP output.
                callback = !string.IsNullOrWhiteSpace(q["callback"]) && q["callback"].ToString() != "?" ? q["callback"].ToString() : "callback";
                // Plain JSON is never wrapped, so its callback is cleared. For JSONP, a rejected
                // name is replaced before the throw, so the error response itself is wrapped in
                // the fixed name and not in the rejected one.
                if (format == "json")
                {
                    callback = "";
                }
                else if (format == "jsonp" && !IsValidCallbackName(callback))
                {
                    callback = "callback";
                    throw new Exception("Invalid callback name");
                }
                // endDate is read only when startDate is present; an endDate on its own leaves the
                // default range. If startDate does not decode, the default start is kept and the
                // end becomes that start plus 1439 minutes.
                if (!string.IsNullOrWhiteSpace(q["startDate"]))
                {
                    DateTime? startDateTmp = InputHelper.DecodeDateOrTime(q["startDate"]);
                    // Add some hours to the default to account for early programming (such as 3am) of those start times, which will
                    // fail to be found because the default times go from 00:00 to 23:59.
                    startDate = startDateTmp.HasValue ? startDateTmp.Value : startDate;
                    // Set the default range as 1 day (this can be overriden on the next clause)
                    endDate = startDate.AddMinutes(1439);
                    if (!string.IsNullOrWhiteSpace(q["endDate"]))
                    {
                        DateTime? endDateTmp = InputHelper.DecodeDateOrTime(q["endDate"]);
                        endDate = endDateTmp.HasValue ? endDateTmp.Value : endDate;
                    }
                }

                FlowReportDAO dao = new FlowReportDAO();
                // Isolate channel from query string
                int channelId = 0;
                ChannelDAO channelDao = new ChannelDAO();
                string channelTmp = InputHelper.DecodeInput(q["channel"]);
                if (!string.IsNullOrWhiteSpace(channelTmp))
                {
                    // An unknown channel name falls back to a Channel made with its parameterless
                    // constructor. Its Id is then tested against 0 to report the missing channel.
                    channelId = (channelDao.GetChannel(channelTmp) ?? new Channel()).Id;
                    if (channelId == 0)
                        throw new Exception("Channel not found: " + channelTmp);
                }
                // Isolate client from query string
                int clientId = 0;
                string clientTmp = InputHelper.DecodeInput(q["client"]);
                if (!string.IsNullOrWhiteSpace(clientTmp))
                {
                    // Convert.ToInt32 throws on non-numeric or out-of-range text, such as "abc" or
                    // "99999999999", and the catch turns that into an error response. An explicit
                    // "0" is rejected by the next check; program ids follow the same path.
                    clientId = Convert.ToInt32(clientTmp);
                    if (clientId == 0)
                        throw new Exception("Client id not found: " + clientTmp);
                }
                // Isolate program from query string
                int programId = 0;
                string programTmp = InputHelper.DecodeInput(q["program"]);
                if (!string.IsNullOrWhiteSpace(programTmp))
                {
                    programId = Convert.ToInt32(programTmp);
                    if (programId == 0)
                        throw new Exception("Program id not found: " + programTmp);
                }

                // clip has no emptiness check and is passed to the query exactly as decoded.
                string clip = InputHelper.DecodeInput(q["clip"]);

                asRunData = dao.getAsRunData(String.Empty, startDate, endDate, String.Empty,"AsRunData", channelId, clientId ,programId, clip );
            }
            catch (Exception e)
            {
                // The exception is kept so that each format branch can report its Message.
                error = true;
                exc = e;
            }
            
            // Get an asrun items list
            var asRunItemsList =  GetAsRunItemsList(asRunData);

            // Unknown formats reach the default branch, which keeps the text/plain content type
            // set at the top.
            switch (format)
            {
                case "xml":

                    // Serve XML output format
                    
                    context.Response.ContentType = "text/xml";
                    context.Response.ContentEncoding = Encoding.UTF8;

                    if (error)
                    {
                        // Serializing a bare string produces a document whose single string root
                        // element holds the error text. Indentation is not applied in this branch.
                        XmlSerializer ser = new XmlSerializer(typeof(string));

                        using (XmlTextWriter writer = new XmlTextWriter(context.Response.OutputStream, System.Text.Encoding.UTF8))
                        {
                            writer.WriteStartDocument();
                            if (timestamp)
                            {
                                writer.WriteComment(string.Format("Generated: {0:u}", DateTime.Now));
                            }
                            ser.Serialize(writer, "Error: " + exc.Message);
                            writer.WriteEndDocument();
                            writer.Close();
                        }
                        break;
                    }

                    // Together these overrides rename the list's root element to AsRunRecords and
                    // hide RecID and ProgramID from the output.
                    var asRunXmlAttributes = new XmlAttributes() { XmlRoot = new XmlRootAttribute("AsRunRecords"), XmlType = new XmlTypeAttribute("AsRunRecords") };

                    // The properties bellow will not be included in the xml output
                    XmlAttributes xmlIgnoreAttributes = new XmlAttributes();
                    xmlIgnoreAttributes.XmlIgnore = true;
                    XmlAttributeOverrides xmlOverrides = new XmlAttributeOverrides();
                    xmlOverrides.Add(typeof(AsRunItem), "RecID", xmlIgnoreAttributes);
                    xmlOverrides.Add(typeof(AsRunItem), "ProgramID", xmlIgnoreAttributes);
                    xmlOverrides.Add(typeof(List<AsRunItem>), asRunXmlAttributes);

                    // The overrides above are rebuilt on every request, but they are only used
                    // once, when the cached serializer is first created.
                    XmlSerializer serializer = asRunSerializer ?? (asRunSerializer = new XmlSerializer(asRunItemsList.GetType(), xmlOverrides));

                    using (XmlTextWriter writer = new XmlTextWriter(context.Response.OutputStream, System.Text.Encoding.UTF8))
                    {
                        if (pretty)
                            writer.Formatting = System.Xml.Formatting.Indented;
                        writer.WriteStartDocument();
                        if (timestamp)
                        {
                            writer.WriteComment(string.Format("Generated: {0:u}", DateTime.Now));
                        }
                        serializer.Serialize(writer, asRunItemsList);
                        writer.WriteEndDocument();
                        writer.Close();
                    }
                    break;
                
                case "jsonp":
                case "json":
                    
                    // Serve JSON output format
                    
                    var jsonFormating = Newtonsoft.Json.Formatting.Indented;
                    // The pretty flag picks between indented and single-line JSON.
                    if (!pretty)
                        jsonFormating = Newtonsoft.Json.Formatting.None;
                    context.Response.ContentType = "application/json";
                    context.Response.ContentEncoding = Encoding.UTF8;

                    // The timestamp is written as a JavaScript block comment ahead of any callback
                    // wrapper.
                    if (timestamp)
                    {
                        context.Response.Write(string.Format("/* Generated: {0:u} */ {1}", DateTime.Now, Environment.NewLine));
                    }

                    if (error)
                    {
                        // callback is empty for json and non-empty for jsonp, so this test alone
                        // decides whether to wrap the output.
                        if (!string.IsNullOrEmpty(callback))
                        {
                            context.Response.Write(callback);
                            context.Response.Write("(");
                        }
                        // Serializing a string yields a quoted, escaped JSON string, for example
                        // "Error: Channel not found: X".
                        context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject("Error: " + exc.Message));
                        if (!string.IsNullOrEmpty(callback))
                        {
                            context.Response.Write(");");
                        }
                        break;
                    }

                    // Json Ignore configuration
                    List<string> JSONignoreProperties = new List<string>() { "RecID", "ProgramID"};
                    // With these settings, records are written without RecID and ProgramID, and
                    // their dates are written in ISO 8601 form by IsoDateTimeConverter.
                    var settings = new Newtonsoft.Json.JsonSerializerSettings();
                    settings.Converters.Add(new Newtonsoft.Json.Converters.IsoDateTimeConverter());
                    var jsonResolver = new JSONexcludePropertiesContract(JSONignoreProperties);
                    settings.ContractResolver = jsonResolver;

                    if (!string.IsNullOrEmpty(callback))
                    {
                        context.Response.Write(callback);
                        context.Response.Write("(");
                    }

                    // The array is wrapped in an object, giving {"asRunRecords": [...]} for json
                    // or cb({"asRunRecords": [...]}); for jsonp.
                    context.Response.Write("{\"asRunRecords\": ");
                    context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(asRunItemsList,jsonFormating, settings));
                    context.Response.Write("}");
                    if (!string.IsNullOrEmpty(callback))
                    {
                        context.Response.Write(");");
                    }
                    break;

                case "csv":

                    // Serve CSV output format
                    
                    context.Response.ContentType = "text/csv";
                    context.Response.ContentEncoding = Encoding.UTF8;
                    // Marks the response as a file download named blade_asrun_report.csv.
                    var cd = new System.Net.Mime.ContentDisposition
                    {
                        DispositionType = System.Net.Mime.DispositionTypeNames.Attachment,
                        FileName = "blade_asrun_report.csv"
                    };
                    context.Response.AddHeader("Content-Disposition", cd.ToString());

                    var writerCsv = context.Response;
                    if (timestamp)
                    {
                        writerCsv.Write(string.Format("Generated: {0:u}", DateTime.Now) + Environment.NewLine);
                    }
                    // On an error, two lines are written, the word Error and then the message, in
                    // place of the header and rows.
                    if (error)
                    {
                        writerCsv.Write("Error");
                        writerCsv.Write(Environment.NewLine);
                        writerCsv.Write(exc.Message);
                        writerCsv.Write(Environment.NewLine);
                        break;
                    }

                    // Adding headers
                    if (csv_header)
                    {
                        // The seven names here must stay in the same order as the values written
                        // per record below, with the chosen separator between each pair.
                        writerCsv.Write(string.Format("ChannelName{0}StartDate{0}EndDate{0}Title{0}ClientName{0}ClientId{0}ProgramName", csv_separatorType));
                        writerCsv.Write(Environment.NewLine);
                    }

                    foreach (var item in asRunItemsList)
                    {
                        // Each value goes through PrepareCsvValue with the chosen separator. The
                        // last argument is true for the first six columns and false for
                        // ProgramName, the final one, and each record then ends with a newline.
                        writerCsv.Write(FlowFunctions.PrepareCsvValue(item.ChannelName, csv_separatorType, true));
                        writerCsv.Write(FlowFunctions.PrepareCsvValue(item.StartDate, csv_separatorType, true));
                        writerCsv.Write(FlowFunctions.PrepareCsvValue(item.EndDate, csv_separatorType, true));
                        writerCsv.Write(FlowFunctions.PrepareCsvValue(item.Title, csv_separatorType, true));
                        writerCsv.Write(FlowFunctions.PrepareCsvValue(item.ClientName, csv_separatorType, true));
                        writerCsv.Write(FlowFunctions.PrepareCsvValue(item.ClientId, csv_separatorType, true));
                        writerCsv.Write(FlowFunctions.PrepareCsvValue(item.ProgramName, csv_separatorType, false));
                        writerCsv.Write(Environment.NewLine);
                    }
                    break;

                default:
                    context.Response.Write("invalid request");
                    break;
            }
        }

        /// <summary>
        /// Taking a datatable as a parameter and returns an asrun list
        /// </summary>
        /// <param name="asRunData">Datatable with asrun data</param>
        /// <returns></returns>
        internal static List<AsRunItem> GetAsRunItemsList(DataTable asRunData)
        {
            // Returns an empty list, never null, when asRunData is null or has no rows.
            List<AsRunItem> asRunItemsList = new List<AsRunItem>();
           
            if (asRunData != null)
            {
                AsRunItem item;
               
                foreach (DataRow row in asRunData.Rows)
                {
                    // Columns are read by name with direct casts, so startDate, endDate, programId
                    // and recId must hold non-null values of those types. Only durationSecs may be
                    // DBNull, which maps to a null uint?.
                    item = new AsRunItem(
                    row["channelName"].ToString(),
                    (DateTime)row["startDate"],
                    (DateTime)row["endDate"],
                    (int)row["programId"],
                    row["title"].ToString(),
                    row["clientName"].ToString(),
                    row["clientCode"].ToString(),
                    row["programName"].ToString(),
                    (int)row["recId"],
                    row["durationSecs"] == DBNull.Value ? (uint?)null : Convert.ToUInt32(row["durationSecs"]));
                    // add the item to the list
                    asRunItemsList.Add(item);
                }
            }
            return asRunItemsList;
        }

        /// <summary>
        /// Checks that a JSONP callback name is a plain (optionally dotted) JavaScript identifier
        /// </summary>
        private static bool IsValidCallbackName(string name)
        {
            // Accepts one or more identifiers joined by dots, each starting with a letter,
            // underscore or dollar sign. So "cb", "jQuery1_2" and "app.handlers.done" pass, while
            // "1cb", "a..b" and "alert(1)" fail.
            return !string.IsNullOrEmpty(name)
                && Regex.IsMatch(name, @"^[A-Za-z_$][A-Za-z0-9_$]*(\.[A-Za-z_$][A-Za-z0-9_$]*)*$");
        }

        /// <summary>
        /// Returning false means ASP.NET does not reuse a handler instance across requests, though
        /// the static serializer is still shared by all of them.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
