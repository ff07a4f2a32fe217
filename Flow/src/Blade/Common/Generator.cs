using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Flow.FlowCode.Tag;
using Newtonsoft.Json;

namespace Flow.Blade.Common
{
    /// <summary>
    /// Writers shared by the Blade generators.
    /// </summary>
    public abstract class Generator
    {
        protected const string OdbcDatetimeFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Writes a whole XML document holding only the error text, as GetAsRun.ashx does.
        /// </summary>
        protected void WriteErrorMessageXml(Stream output, string message, ParameterValues pv)
        {
            using (var writer = new XmlTextWriter(output, System.Text.Encoding.UTF8))
            {
                writer.WriteStartDocument();
                WriteTimestampXml(writer, pv);
                new XmlSerializer(typeof(string)).Serialize(writer, "Error: " + message);
                writer.WriteEndDocument();
            }
        }

        /// <summary>
        /// The JSON(P) answer of the as-run and clients routes: the error text, a refused callback name, or the payload.
        /// </summary>
        protected void WriteJsonp(System.Web.HttpContext context, ParameterValues pv, Exception exception, Func<object> payload)
        {
            context.Response.ContentType = "application/json";
            context.Response.ContentEncoding = System.Text.Encoding.UTF8;
            if (exception != null)
            {
                context.Response.Write(JsonConvert.SerializeObject("An error occurred while accessing the data: " + exception.Message));
                return;
            }
            if (!String.IsNullOrEmpty(pv.Callback) && !Schedule.Programs.Generator.IsValidCallbackName(pv.Callback))
            {
                context.Response.StatusCode = 400;
                context.Response.Write(JsonConvert.SerializeObject("Invalid callback name"));
                return;
            }
            if (pv.Timestamp)
                context.Response.Write(String.Format("/* Generated: {0:u} */ {1}", DateTime.Now, Environment.NewLine));
            var json = JsonConvert.SerializeObject(payload(), pv.PrettyPrinting ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None);
            context.Response.Write(String.IsNullOrEmpty(pv.Callback) ? json : pv.Callback + "(" + json + ");");
        }

        /// <summary>
        /// Opens the XML answer of the as-run and clients routes: null after writing the error document.
        /// </summary>
        protected XmlTextWriter StartXml(System.Web.HttpContext context, ParameterValues pv, Exception exception, string rootElement)
        {
            context.Response.ContentType = "text/xml";
            context.Response.ContentEncoding = System.Text.Encoding.UTF8;
            if (exception != null)
            {
                WriteErrorMessageXml(context.Response.OutputStream, exception.Message, pv);
                return null;
            }
            var writer = new XmlTextWriter(context.Response.OutputStream, System.Text.Encoding.UTF8);
            if (pv.PrettyPrinting) writer.Formatting = System.Xml.Formatting.Indented;
            writer.WriteStartDocument();
            WriteTimestampXml(writer, pv);
            writer.WriteStartElement(rootElement);
            return writer;
        }

        /// <summary>
        /// Opens the CSV attachment of the as-run and clients routes with its header line: false after writing the error.
        /// </summary>
        protected bool StartCsv(System.Web.HttpContext context, ParameterValues pv, Exception exception, string fileName, params string[] headers)
        {
            var response = context.Response;
            response.ContentType = "text/csv";
            response.ContentEncoding = System.Text.Encoding.UTF8;
            response.AddHeader("Content-Disposition", new System.Net.Mime.ContentDisposition { DispositionType = System.Net.Mime.DispositionTypeNames.Attachment, FileName = fileName }.ToString());
            if (pv.Timestamp)
                response.Write(String.Format("Generated: {0:u}", DateTime.Now) + Environment.NewLine);
            if (exception != null)
            {
                response.Write("Error" + Environment.NewLine + exception.Message + Environment.NewLine);
                return false;
            }
            if (pv.CsvHeaders)
                response.Write(String.Join(pv.CsvSeparator, headers) + Environment.NewLine);
            return true;
        }

        protected void WriteTimestampXml(XmlWriter writer, ParameterValues pv)
        {
            if (pv.Timestamp)
                writer.WriteComment(string.Format("Generated: {0:u}", DateTime.Now));
        }

        /// <summary>
        /// One element per tag, named from its key; boolean tags are written as true or false.
        /// </summary>
        protected void WriteTags(List<TagValue> tags, XmlWriter writer, string prefix)
        {
            foreach (TagValue tag in tags)
            {
                writer.WriteStartElement(prefix + InputHelper.CleanXmlKeyName(tag.Key));
                writer.WriteValue(TagText(tag));
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// One property per tag, named from its key; boolean tags are written as true or false.
        /// </summary>
        protected void WriteTags(List<TagValue> tags, JsonWriter writer, string prefix)
        {
            foreach (TagValue tag in tags)
            {
                writer.WritePropertyName(prefix + InputHelper.CleanJsonKeyName(tag.Key));
                if (tag.DataType == TagDAO.DataTypeBoolean)
                    writer.WriteValue(TagValueDAO.IsTrue(tag.Value));
                else
                    writer.WriteValue(tag.Value);
            }
        }

        private static string TagText(TagValue tag)
        {
            if (tag.DataType == TagDAO.DataTypeBoolean)
                return TagValueDAO.IsTrue(tag.Value) ? "true" : "false";
            return tag.Value ?? "";
        }
    }
}
