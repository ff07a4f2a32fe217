using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using System.Web.SessionState;
using Flow.FlowCode;
using Flow.Common;
using Newtonsoft.Json;
using Flow.Blade;

namespace Flow
{
    /// <summary>
    /// Summary description for GetProgramSchedule
    /// </summary>
    public class GetProgramSchedule_ashx : IHttpHandler
    {
        private static readonly Regex CallbackPattern = new Regex(@"^[A-Za-z_$][A-Za-z0-9_$]*(\.[A-Za-z_$][A-Za-z0-9_$]*)*$", RegexOptions.CultureInvariant);

        private static XmlSerializer programScheduleSerializer;

        private static bool IsValidCallback(string name)
        {
            return !string.IsNullOrEmpty(name) && name.Length <= 256 && CallbackPattern.IsMatch(name);
        }

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            var query = context.Request.QueryString;
            int channelId = 0;	// Invalid channel
            string channelName = InputHelper.DecodeInput(query["channel"]);
            DateTime startDate = DateTime.Today.AddHours(5.0); // Default to current day, 5am to 5am next day
            DateTime endDate = DateTime.Today.AddHours(5.0).AddMinutes(1439);
            string callback = string.Empty;
            
            string separator = ",";
            bool headers = true;
            string format = "xml";
            bool pretty = true;
            bool timestamp = false;
            bool error = false;
            Exception exc = null;
            List<ScheduleItem> programSchedule = new List<ScheduleItem>();
            
            try
            {
                if (!string.IsNullOrWhiteSpace(query["format"]))
                {
                    format = query["format"].ToLower();
                }
                
                callback = !string.IsNullOrWhiteSpace(query["callback"]) && query["callback"].ToString() != "?" && IsValidCallback(query["callback"].ToString()) ? query["callback"].ToString() : "callback";
                
                if (!string.IsNullOrWhiteSpace(query["timestamp"]))
                {
                    timestamp = query["timestamp"].Equals("true") || query["timestamp"].Equals("t");
                }
                
                if (!string.IsNullOrWhiteSpace(query["pretty"]))
                {
                    if (query["pretty"].Equals("false") || query["pretty"].Equals("f"))
                    {
                        pretty = false;
                    }
                }               
                
                if (!string.IsNullOrWhiteSpace(query["csv_headers"]))
                {
                    if (query["csv_headers"].Equals("false") || query["csv_headers"].Equals("f"))
                    {
                        headers = false;
                    }
                }
                
                if (!string.IsNullOrWhiteSpace(query["csv_separator"]))
                {
                    separator = FlowFunctions.ParseSeparatorQueryString(query["csv_separator"]);
                }
                
                if (!string.IsNullOrWhiteSpace(query["startDate"]))
                {
                    DateTime? startDateTemp = InputHelper.DecodeDate(query["startDate"]);
                    startDate = startDateTemp != null ? (DateTime)startDateTemp : startDate;
                    endDate = startDate.AddMinutes(1439);

                    if (!string.IsNullOrWhiteSpace(query["endDate"]))
                    {
                        DateTime? endDateTemp = InputHelper.DecodeDate(query["endDate"]);
                        endDate = endDateTemp != null ? (DateTime)endDateTemp : endDate;
                    }
                }

                ResourceItemCollection resourceItemCollection = new ResourceItemCollection("Program");
                ScheduleItemCollection eventScheduleCollection = null;
                ChannelDAO channelDAO = new ChannelDAO();
                channelId = (channelDAO.GetChannel(channelName) ?? new Channel()).Id;

                if (channelId == 0)
                {
                    throw new Exception("Channel not found: " + channelName);
                }

                eventScheduleCollection = new ScheduleItemCollection(startDate, endDate, resourceItemCollection, channelId, false);
                
				foreach (ScheduleItem item in eventScheduleCollection.ScheduleItems)
				{
					switch (item.RecurrenceState)
					{
					case Telerik.Web.UI.RecurrenceState.NotRecurring:
					case Telerik.Web.UI.RecurrenceState.Exception:
						programSchedule.Add(item);
						break;
					case Telerik.Web.UI.RecurrenceState.Master:
						foreach (DateTime occurrence in item.FilteredOccurences)
						{
							var occurenceItem = new ScheduleItem(
								item.Title,
								occurrence,
								occurrence.Add(item.EndTime - item.StartTime),
								item.Channel,
								item.ResourceID,
								item.ResourceType,
								false
							)
							{	// We're not copying over everything
								IsLive = item.IsLive,
								Rating = item.Rating
							};
							
							programSchedule.Add(occurenceItem);
						}
						break;
					}
				}
                
				// Always sort by start time
                programSchedule = programSchedule.OrderBy(element => element.StartTime).ToList();

            }
            catch (Exception e)
            {
                error = true;
                exc = e;
            }

            switch (format)
			{
			case "xml":
				context.Response.ContentType = "text/xml";
                context.Response.ContentEncoding = System.Text.Encoding.UTF8;
                
                if (error)
				{
					XmlSerializer serializer = new XmlSerializer(typeof(string));
					using (XmlTextWriter xmlWriter = new XmlTextWriter(context.Response.OutputStream, System.Text.Encoding.UTF8))
					{
						xmlWriter.WriteStartDocument();
						if (timestamp == true)
						{
							xmlWriter.WriteComment(string.Format("Generated: {0:u}", DateTime.Now));
						}
						
						serializer.Serialize(xmlWriter, "Error: " + exc.Message);
						xmlWriter.WriteEndDocument();
						xmlWriter.Close();
					}
					break;
				}
				
				XmlAttributes EventSchedule_itemAttributes = new XmlAttributes(), XmlBasicImplementation = new XmlAttributes();
				
				EventSchedule_itemAttributes.XmlIgnore = true;
				XmlBasicImplementation.XmlRoot = new XmlRootAttribute("ProgramSchedule") { Namespace = "http://selvetra.com/talmevia/blade" };
				XmlBasicImplementation.XmlType = new XmlTypeAttribute("ProgramSchedule") { Namespace = "http://selvetra.com/talmevia/blade" };
				
				 // Hide sensitive items
				XmlAttributeOverrides before_BasicXmlOverrides = new XmlAttributeOverrides();
				
				before_BasicXmlOverrides.Add(typeof(ScheduleItem), "ID", EventSchedule_itemAttributes);
				before_BasicXmlOverrides.Add(typeof(ScheduleItem), "Channel", EventSchedule_itemAttributes);
				before_BasicXmlOverrides.Add(typeof(ScheduleItem), "RecurrenceRule", EventSchedule_itemAttributes);
				before_BasicXmlOverrides.Add(typeof(ScheduleItem), "RecurrenceParentID", EventSchedule_itemAttributes);
				before_BasicXmlOverrides.Add(typeof(ScheduleItem), "RecurrenceState", EventSchedule_itemAttributes);
				before_BasicXmlOverrides.Add(typeof(ScheduleItem), "ResourceID", EventSchedule_itemAttributes);
				before_BasicXmlOverrides.Add(typeof(ScheduleItem), "ResourceType", EventSchedule_itemAttributes);
				before_BasicXmlOverrides.Add(typeof(ScheduleItem), "ResourceTypeID", EventSchedule_itemAttributes);
				before_BasicXmlOverrides.Add(typeof(ScheduleItem), "ClipName", EventSchedule_itemAttributes);
				before_BasicXmlOverrides.Add(typeof(ScheduleItem), "SponsorId", EventSchedule_itemAttributes);
				before_BasicXmlOverrides.Add(typeof(ScheduleItem), "TagTime", EventSchedule_itemAttributes);
				before_BasicXmlOverrides.Add(typeof(ScheduleItem), "CountdownTo", EventSchedule_itemAttributes);
				before_BasicXmlOverrides.Add(typeof(ScheduleItem), "DynamicTags", EventSchedule_itemAttributes);
				before_BasicXmlOverrides.Add(typeof(ScheduleItem), "Expiry", EventSchedule_itemAttributes);
				before_BasicXmlOverrides.Add(typeof(ScheduleItem), "FilteredOccurences", EventSchedule_itemAttributes);
				before_BasicXmlOverrides.Add(typeof(ScheduleItem), "UserModifiedName", EventSchedule_itemAttributes);

				before_BasicXmlOverrides.Add(typeof(List<ScheduleItem>), XmlBasicImplementation);

				var XML_Serializer = programScheduleSerializer ?? (programScheduleSerializer = new XmlSerializer(programSchedule.GetType(), before_BasicXmlOverrides));

				//The behavior of the serializer is changed by the overrides.
				using (XmlTextWriter xmlWriter = new XmlTextWriter(context.Response.OutputStream, System.Text.Encoding.UTF8))
                {
                    if (pretty) { xmlWriter.Formatting = System.Xml.Formatting.Indented; }

                    xmlWriter.WriteStartDocument();
                    if (timestamp == true)
                    {
                        xmlWriter.WriteComment(string.Format("Generated: {0:u}", DateTime.Now));
                    }

                    XML_Serializer.Serialize(xmlWriter, programSchedule);
                    xmlWriter.WriteEndDocument();
                    xmlWriter.Close();
                }
                break;
				
			case "jsonp":
				Newtonsoft.Json.Formatting jsonFormatting = Newtonsoft.Json.Formatting.Indented;
				if (!pretty) { jsonFormatting = Newtonsoft.Json.Formatting.None; }
				
				context.Response.ContentType = "application/json";
				context.Response.ContentEncoding = System.Text.Encoding.UTF8;
				
				if (timestamp == true)
				{
					context.Response.Write(string.Format("/* Generated: {0:u} */ {1}", DateTime.Now, Environment.NewLine));
				}
				
				if (error)
				{
					context.Response.Write(string.Format("{0}({1});", callback, JsonConvert.SerializeObject("Error: " + exc.Message)));
					break;
				}

				// Hide sensitive items
				List<string> excludedProperties = new List<string>() { "ID", "Channel", "RecurrenceRule", "RecurrenceParentID", "RecurrenceState", "ResourceID", "ResourceTypeID", "ResourceType", "ResourceTypeSingular", "ClipName", "SponsorId", "CountdownTo", "TagTime", "Expiry", "FilteredOccurences", "UserModifiedName", "UserModified", "AdditionalFeedback", "DynamicTags" };

				JsonSerializerSettings jsonSettings_before = new JsonSerializerSettings();
				jsonSettings_before.Converters.Add(new Newtonsoft.Json.Converters.IsoDateTimeConverter());
				jsonSettings_before.ContractResolver = new JSONexcludePropertiesContract(excludedProperties);

				context.Response.Write(string.Format("{0}({1});", callback, JsonConvert.SerializeObject(programSchedule, jsonFormatting, jsonSettings_before)));
				break;
				
			case "csv":
                context.Response.ContentType = "text/csv";
                context.Response.ContentEncoding = System.Text.Encoding.UTF8;
            	System.Net.Mime.ContentDisposition cdCSV = new System.Net.Mime.ContentDisposition();
				cdCSV.DispositionType = "attachment";
				cdCSV.FileName = "blade_program_schedule.csv";
				context.Response.AddHeader("Content-Disposition", cdCSV.ToString());
                HttpResponse r = context.Response;
                
                if (timestamp == true)
                {
                    r.Write(string.Format("Generated: {0:u}", DateTime.Now) + Environment.NewLine);
                }

                if (error)
				{
					r.Write("Error");
                    r.Write(Environment.NewLine);
                    r.Write(exc.Message);
                    r.Write(Environment.NewLine);
                    break;
				}
				
				if (headers)
        		{
					r.Write("Start" + separator + "End" + separator + "Title" + separator + "IsLive" + separator + "Rating");
					r.Write(Environment.NewLine);
				}
        		
        		foreach (ScheduleItem s in programSchedule)
				{
					r.Write(FlowFunctions.PrepareCsvValue(s.StartTime, separator, true));
					r.Write(FlowFunctions.PrepareCsvValue(s.EndTime, separator, true));
					r.Write(FlowFunctions.PrepareCsvValue(s.Title, separator, true));
					r.Write(FlowFunctions.PrepareCsvValue(s.IsLive, separator, true));
					r.Write(FlowFunctions.PrepareCsvValue(s.Rating, separator, false));

					r.Write(Environment.NewLine);
				}

				break;
			
			default:
				context.Response.Write("invalid request");
				break;
            }
            
            context.Response.End();
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
