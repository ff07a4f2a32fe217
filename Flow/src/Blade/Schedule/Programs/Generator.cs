/*
 * Builds a program schedule for one named channel, or for every listed channel when the name is
 * "all". It writes the result as XML, JSON/JSONP or CSV. GeneratePrograms first gathers each
 * channel's items: it shifts them by a time offset, expands recurring masters into single
 * occurrences, and caches each program's tags and record by resource id. It then picks a writer by
 * pv.Format. Exceptions raised while gathering are caught and returned as an error body in the
 * requested format. The two WriteItem overloads emit one event each, and ParameterValues adds the
 * timeAdjust query parameter to the shared parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Mime;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using Flow.Blade.Common;
using Flow.Common;
using Flow.FlowCode;
using Flow.FlowCode.Tag;
using Newtonsoft.Json;
using Telerik.Web.UI;

namespace Flow.Blade.Schedule.Programs {
  public class Generator : Common.Generator {
    /// <summary>
    /// Accepts a dotted chain of identifiers, each starting with a letter, underscore or dollar
    /// sign, so "app.handlers.onData" matches while "alert(1)", "1cb" or "a..b" do not.
    /// </summary>
    private static readonly Regex CallbackNamePattern =
      new Regex(@"^[\p{L}_$][\w$]*(\.[\p{L}_$][\w$]*)*$", RegexOptions.CultureInvariant);

    /// <summary>
    /// The length cap of 256 is checked before the regex. The name must not be null, because
    /// reading Length on null throws; GeneratePrograms checks for null or empty before calling
    /// this.
    /// </summary>
    internal static Boolean IsValidCallbackName(String name) {
      return name.Length <= 256 && CallbackNamePattern.IsMatch(name);
    }

    public void GeneratePrograms(HttpContext context, ParameterValues pv) {
      // Only the default branch keeps text/plain; each format branch sets its own type.
      context.Response.ContentType = "text/plain";

      var addTimestamp = pv.Timestamp;
      var prettyPrint = pv.PrettyPrinting;

      var programSchedule = new Dictionary<Channel, List<ScheduleItem>>();
      var isDataPresent = false;
      var tempChannelId = 0;

      var isError = false;
      Exception exception = null;

      // tagCount totals the tag values of all cached programs. addMissingTags never changes, so
      // whether the CSV has tag columns depends only on tagCount being non-zero.
      var tagCount = 0;
      var addMissingTags = true;

      var resourceType = new ResourceItemCollection("Program");
      ScheduleItemCollection scheduleItem = null;

      var channelDao = new ChannelDAO();
      // Both caches are keyed by ResourceID and filled once per resource across all channels. The
      // writers index them directly for every emitted item.
      var tags = new Dictionary<Int32, List<TagValue>>();
      var programs = new Dictionary<Int32, Program>();
      var programRatingsData = new Dictionary<String, String>();
      var programDao = new ProgramDAO();
      var programRatingsDao = new ProgramRatingsDAO();

      var channels = new List<Channel>();
      try {
        // A null ChannelName throws here and is reported through the error path below.
        if(pv.ChannelName.ToLower() == "all") {
          channels = channelDao.GetChannelList(0);
        }
        else {
          // An unknown name yields an empty Channel whose Id is 0, which the next check turns into
          // a "Channel not found" error.
          channels.Add(channelDao.GetChannel(pv.ChannelName) ?? new Channel());
        }
        // This also rejects an empty list returned for "all".
        if(channels.Count == 0 || (channels.Count == 1 && channels[0].Id == 0)) {
          throw new Exception("Channel not found: " + pv.ChannelName);
        }

        foreach(var channel in channels) {
          tempChannelId = channel.Id;

          // check for request to ignore channel's time adjustment
          var timeAdjust = TimeSpan.Zero;
          var hasTimeAdjust = false;
          // A requested offset overrides the channel's own offset even when it is zero, so
          // timeAdjust=00:00 turns off the channel's stored offset.
          if(pv.RequestedTimeAdjust != null) {
            timeAdjust = pv.RequestedTimeAdjust.Value;
          }
          else {
            if(channel.TimeAdjust != null) {
              timeAdjust = channel.TimeAdjust.Value;
            }
          }
          hasTimeAdjust = timeAdjust != TimeSpan.Zero;

          // limit the number of searches we do. Set this with maxRecords
          // We find all the programs in a day. In large channel markets,
          // they might not all match our tags, in which case we want to 
          // search further. The days ends when MaxScheduleItemDuration
          // is reached -OR- we used 10 searches and still not satisfying
          // the tags.
          var iterCounter = 10;

          // searchEnd starts at the requested start and searchStart at the requested end. Each
          // pass queries from searchEnd to searchStart, then moves searchEnd forward to
          // searchStart.
          var searchStart = pv.EndDate;
          var searchEnd = pv.StartDate;

          var currentSchedule = new List<ScheduleItem>();

          // Each item found is shown at its stored time plus the offset, so the stored times
          // searched are the requested window less the offset.
          if(hasTimeAdjust) {
            // For example, a +2h offset with a 10:00–12:00 request searches stored times
            // 08:00–10:00, and each item found gets the 2h added back below.
            searchStart = searchStart - timeAdjust;
            searchEnd = searchEnd - timeAdjust;
          }

          // Without MaxRecords, the loop body runs once over the whole requested window.
          do {
            // searchEnd is 1) where the last one ended, or 2) end-date
            // searchStart is -OR- the last time, OR the start-date

            if(pv.MaxRecords != null) {
              // We only want one day's of maxRecords
              searchStart = searchEnd.AddHours(pv.MaxRecords.Value * TalmeviaPreferencesStatic.PreferenceInt("MaxScheduleItemDuration"));
            }
            // With MaxRecords set, each window spans MaxRecords times the MaxScheduleItemDuration
            // preference, in hours, past the current start. For example, 5 records and a
            // preference of 4 give a 20-hour window.
            scheduleItem = new ScheduleItemCollection(searchEnd, searchStart, resourceType, channel.Id, false);
            if(scheduleItem.ScheduleItems.Count == 0) {
              iterCounter--;
            }
            foreach(var tempScheduleItem in scheduleItem.ScheduleItems) {
              // lookup tags, if needed
              if(!tags.ContainsKey(tempScheduleItem.ResourceID)) {
                // Tag values and the program record are fetched only the first time a resource id
                // appears, and the DAO is disposed once its values are read.
                using(var tagValueDao = new TagValueDAO(TagValueDAO.SupportedTable.Program, tempScheduleItem.ResourceID, 0)) {
                  tags.Add(tempScheduleItem.ResourceID, tagValueDao.GetTagValues(false, true));
                  tagCount += tags[tempScheduleItem.ResourceID].Count;
                }

                // A null program record is allowed: WriteItem then omits the program fields, and
                // the CSV writer substitutes an empty Program.
                programs.Add(tempScheduleItem.ResourceID, programDao.GetProgram(tempScheduleItem.ResourceID));
              }

              // Items in any other RecurrenceState are not added to the schedule.
              switch(tempScheduleItem.RecurrenceState) {
              case RecurrenceState.NotRecurring:
              case RecurrenceState.Exception:
                // The offset is applied to the fetched item itself.
                if(hasTimeAdjust) {
                  tempScheduleItem.EndTime = tempScheduleItem.EndTime + timeAdjust;
                  tempScheduleItem.StartTime = tempScheduleItem.StartTime + timeAdjust;
                }
                currentSchedule.Add(tempScheduleItem);
                break;
              case RecurrenceState.Master:
                // Each filtered occurrence becomes a standalone item that starts at that time and
                // lasts as long as the master. For example, a 30-minute master with occurrences at
                // 09:00 and 15:00 gives 09:00–09:30 and 15:00–15:30. Only title, channel,
                // resource, live flag and rating are carried over.
                foreach(var item in tempScheduleItem.FilteredOccurences) {
                  var tmpSchedItem = new ScheduleItem(
                      tempScheduleItem.Title,
                      item,
                      item.Add(tempScheduleItem.EndTime - tempScheduleItem.StartTime),
                      tempScheduleItem.Channel,
                      tempScheduleItem.ResourceID,
                      tempScheduleItem.ResourceType,
                      false);
                  tmpSchedItem.IsLive = tempScheduleItem.IsLive;
                  tmpSchedItem.Rating = tempScheduleItem.Rating;
                  if(hasTimeAdjust) {
                    tmpSchedItem.EndTime = tmpSchedItem.EndTime + timeAdjust;
                    tmpSchedItem.StartTime = tmpSchedItem.StartTime + timeAdjust;
                  }
                  currentSchedule.Add(tmpSchedItem);
                }
                break;
              }
            }
            // The next window starts where this one ended. With MaxRecords set, the loop repeats
            // until the list holds MaxRecords plus SkipCount items or the counter runs out.
            searchEnd = searchStart;

          } while(pv.MaxRecords != null && currentSchedule.Count < (pv.MaxRecords.Value + pv.SkipCount) && iterCounter > 0);

          // If any channel has items, the rating disclaimers are loaded after the loop.
          if(currentSchedule.Count > 0) {
            isDataPresent = true;
          }

          IEnumerable<ScheduleItem> orderedItems = currentSchedule.OrderBy(element => element.StartTime).ToList();

          // For example, with SkipCount 2, a list whose first item starts after pv.StartDate has
          // only 1 item skipped. If the first item is already on air at the start, both are
          // skipped.
          if(pv.SkipCount > 0 && currentSchedule.Count > 0) {
            var adjustedSkip = pv.SkipCount;
            // if the schedule starts after the requested start (nothing on air)
            // then we should skip one fewer item.
            if(orderedItems.First().StartTime > pv.StartDate) {
              adjustedSkip--;
            }

            if(adjustedSkip > 0) {
              orderedItems = orderedItems.Skip(adjustedSkip);
            }
          }

          // Take runs after the skip, so MaxRecords limits the items left over.
          if(pv.MaxRecords != null) {
            orderedItems = orderedItems.Take(pv.MaxRecords.Value);
          }

          currentSchedule = orderedItems.ToList();


          programSchedule.Add(channel, currentSchedule);
        }

        if(isDataPresent) {
          // Each row maps a rating code to its disclaimer. A duplicate code makes Add throw, which
          // ends in the error path.
          foreach(DataRow row in programRatingsDao.GetProgramRatingsList().Rows) {
            programRatingsData.Add(row["code"].ToString(), Convert.ToString(row["disclaimer"]));
          }
        }

      } catch(Exception e) {
        // Gathering errors are kept so that each format can report them in its own shape.
        // Exceptions thrown while writing are not caught here and reach the handler's 500
        // response.
        isError = true;
        exception = e;
      }

      switch(pv.Format) {
      case FormatType.Xml:
        context.Response.ContentType = "text/xml";
        context.Response.ContentEncoding = Encoding.UTF8;

        if(isError) {
          WriteErrorMessageXml(context.Response.OutputStream, exception.Message, pv);
          return;
        }

        using(var xmlTextWriter = new XmlTextWriter(context.Response.OutputStream, System.Text.Encoding.UTF8)) {

          if(pv.PrettyPrinting) {
            xmlTextWriter.Formatting = System.Xml.Formatting.Indented;
          }

          // Create the file start
          xmlTextWriter.WriteStartDocument();

          WriteTimestampXml(xmlTextWriter, pv);

          xmlTextWriter.WriteStartElement("ProgramSchedule");

          foreach(var kvp in programSchedule) {
            xmlTextWriter.WriteStartElement("Channel");
            xmlTextWriter.WriteElement("Name", kvp.Key.Name);
            xmlTextWriter.WriteStartElement("Programs");

            foreach(var item in kvp.Value) {
              // Direct indexing works because every emitted item's ResourceID was added to both
              // caches while gathering.
              WriteItem(item, tags[item.ResourceID], programs[item.ResourceID], GetDisclaimer(programRatingsData, item.Rating), xmlTextWriter, pv);
            }
            xmlTextWriter.WriteEndElement();
            xmlTextWriter.WriteEndElement();
          }

          xmlTextWriter.WriteEndElement();

          xmlTextWriter.WriteEndDocument();
          xmlTextWriter.Close();

        }
        break;

      case FormatType.Jsonp:
        context.Response.ContentType = "application/json";
        context.Response.ContentEncoding = Encoding.UTF8;

        if(isError) {
          // The error is a bare JSON string, written without the callback wrapper.
          context.Response.Write(JsonConvert.SerializeObject("An error occurred while accessing the data: " + exception.Message));
          return;
        }

        // The callback is written as raw text in front of the JSON, so only identifier chains are
        // allowed. An invalid name gets a 400 with a JSON string body, while an empty one means
        // plain JSON.
        if(!String.IsNullOrEmpty(pv.Callback) && !IsValidCallbackName(pv.Callback)) {
          context.Response.StatusCode = 400;
          context.Response.Write(JsonConvert.SerializeObject("Invalid callback name"));
          return;
        }

        if(addTimestamp) {
          context.Response.Write(String.Format("/* Generated: {0:u} */ {1}", DateTime.Now, Environment.NewLine));
        }
        // The JSON is built in memory so the callback wrapper can be written around the complete
        // text after the writer is disposed.
        var jsonSb = new StringBuilder();
        using(var jsonWriter = new JsonTextWriter(new StringWriter(jsonSb))) {
          jsonWriter.Formatting = prettyPrint ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None;

          // Create the file start
          jsonWriter.WriteStartObject();
          jsonWriter.WritePropertyName("programSchedule");
          jsonWriter.WriteStartArray();

          foreach(var kvp in programSchedule) {
            jsonWriter.WriteStartObject();
            jsonWriter.WritePropertyName("type");
            jsonWriter.WriteValue("channel");
            jsonWriter.WritePropertyName("name");
            jsonWriter.WriteValue(kvp.Key.Name);
            jsonWriter.WritePropertyName("programs");
            jsonWriter.WriteStartArray();

            foreach(var item in kvp.Value) {
              WriteItem(item, tags[item.ResourceID], programs[item.ResourceID], GetDisclaimer(programRatingsData, item.Rating), jsonWriter);
            }
            jsonWriter.WriteEndArray();
            jsonWriter.WriteEndObject();
          }

          jsonWriter.WriteEndArray();
          jsonWriter.WriteEndObject();
        }

        // Produces "callback({...});".
        if(!String.IsNullOrEmpty(pv.Callback)) {
          context.Response.Write(pv.Callback);
          context.Response.Write("(");
          context.Response.Write(jsonSb.ToString());
          context.Response.Write(");");
        }
        else {
          context.Response.Write(jsonSb.ToString());
        }
        break;

      case FormatType.Csv:
        context.Response.ContentType = "text/csv";
        context.Response.ContentEncoding = Encoding.UTF8;
        // Sends the CSV as a download with a fixed file name.
        var contentDisposition = new ContentDisposition();
        contentDisposition.DispositionType = DispositionTypeNames.Attachment;
        contentDisposition.FileName = "talmevia_program_schedule.csv";
        context.Response.AddHeader("Content-Disposition", contentDisposition.ToString());

        var response = context.Response;

        var tagNames = new List<string>();
        var csvWriter = new CsvValue(pv.CsvSeparator);

        // Tag columns are the sorted union of tag keys over all cached programs on every channel.
        // This includes programs whose items were later cut by skip or MaxRecords.
        if(addMissingTags && tagCount != 0) {
          foreach(var tagList in tags.Values) {
            foreach(var tag in tagList) {
              if(!tagNames.Contains(tag.Key)) {
                tagNames.Add(tag.Key);
              }
            }
          }
          tagNames.Sort();
        }

        // The timestamp line comes before the error check, so an error body carries it too.
        if(addTimestamp) {
          response.Write(String.Format("Generated: {0:u}", DateTime.Now) + Environment.NewLine);
        }
        if(isError) {
          response.Write("Error" + Environment.NewLine + exception.Message + Environment.NewLine);
          return;
        }

        if(pv.CsvHeaders) {
          // There are twelve fixed column names, one for each fixed value written per row below;
          // tag names follow.
          response.Write(String.Format("Channel{0}Start{0}End{0}Title{0}IsLive{0}Rating{0}Duration{0}ShortName{0}Line1{0}Line2{0}Hashtag{0}Rating Disclaimer", pv.CsvSeparator));
          for(var i = 0; i < tagNames.Count(); i++) {
            response.Write(pv.CsvSeparator);
            response.Write(tagNames[i]);
          }
          response.Write(Environment.NewLine);
        }

        #region generate report
        foreach(var kvp in programSchedule) {
          foreach(var item in kvp.Value) {
            // Math.Round rounds halves to even, so 30.5 minutes gives "30" and 31.5 gives "32".
            var duration = (item.EndTime - item.StartTime).TotalMinutes;
            var durationStr = Convert.ToString(Math.Round(duration));

            response.Write(csvWriter.PrepareCsvValue(kvp.Key.Name, false));
            response.Write(csvWriter.PrepareCsvValue(item.StartTime, true));
            response.Write(csvWriter.PrepareCsvValue(item.EndTime, true));
            response.Write(csvWriter.PrepareCsvValue(item.Title, true));
            response.Write(csvWriter.PrepareCsvValue(item.IsLive, true));
            response.Write(csvWriter.PrepareCsvValue(item.Rating, true));
            response.Write(csvWriter.PrepareCsvValue(durationStr, true));
            // A program that is no longer stored leaves its four cells empty, as the other formats leave
            // out its elements.
            var tempProgram = programs[item.ResourceID] ?? new Program();
            response.Write(csvWriter.PrepareCsvValue(tempProgram.ShortName, true));
            response.Write(csvWriter.PrepareCsvValue(tempProgram.NameLine1, true));
            response.Write(csvWriter.PrepareCsvValue(tempProgram.NameLine2, true));
            response.Write(csvWriter.PrepareCsvValue(tempProgram.Hashtag, true));
            response.Write(csvWriter.PrepareCsvValue(GetDisclaimer(programRatingsData, item.Rating), true));
            
            // Each tag column writes a separator even when the program lacks that tag, so an empty
            // cell keeps the columns aligned. Boolean tags are converted through
            // TagValueDAO.IsTrue.
            if(addMissingTags && tagCount != 0) {
              for(var j = 0; j < tagNames.Count(); j++) {
                response.Write(pv.CsvSeparator);
                var tagList = tags[item.ResourceID];
                // If a key repeats in the list, the first value wins.
                var tempTag = tagList.Where(x => x.Key == tagNames[j]).FirstOrDefault();
                if(tempTag != null) {
                  if(tempTag.DataType != TagDAO.DataTypeBoolean) {
                    response.Write(csvWriter.PrepareCsvValue(tempTag.Value, false));
                  }
                  else {
                    response.Write(csvWriter.PrepareCsvValue(TagValueDAO.IsTrue(tempTag.Value), false));
                  }
                }
              }
            }
            response.Write(Environment.NewLine);
          }
        }
        #endregion
        break;
      default:
        context.Response.Write("invalid request");
        break;
      }
    }

    /// <summary>
    /// Returns "" for a null rating but null for a rating missing from the table, because
    /// TryGetValue sets its out argument to null on a miss.
    /// </summary>
    private String GetDisclaimer(Dictionary<String,String> data, String rating) {
      String result = "";
      if(rating != null) {
        data.TryGetValue(rating, out result);
      }
      return result;
    }

    private void WriteItem(ScheduleItem item, List<TagValue> tags, Program p, String disclaimer, XmlWriter writer, Generator.ParameterValues pv) {
      writer.WriteStartElement("Event");

      // With OdbcDates set, both times use the inherited OdbcDatetimeFormat; otherwise an empty
      // pattern is passed.
      var dateTimePattern = pv.OdbcDates ? OdbcDatetimeFormat : "";

      writer.WriteElementDatetime("StartTime", item.StartTime, dateTimePattern);
      writer.WriteElementDatetime("EndTime", item.EndTime, dateTimePattern);
      writer.WriteElementString("Title", item.Title);
      writer.WriteElement("IsLive", item.IsLive);
      writer.WriteElementString("Rating", item.Rating);
      writer.WriteElementString("RatingDisclaimer", disclaimer);
      var duration = (item.EndTime - item.StartTime).TotalMinutes;
      writer.WriteElementString("Duration", Convert.ToString(Math.Round(duration)));

      // A null program omits these four elements instead of writing empty ones.
      if(p != null) {
        writer.WriteElementString("ShortName", p.ShortName);
        writer.WriteElementString("Line1", p.NameLine1);
        writer.WriteElementString("Line2", p.NameLine2);
        writer.WriteElementString("Hashtag", p.Hashtag);
      }

      if(tags != null && tags.Count > 0) {
        // Tags are written through the inherited WriteTags with an empty prefix.
        WriteTags(tags, writer, "");
      }
      writer.WriteEndElement();  //end outer tag
    }

    private void WriteItem(ScheduleItem item, List<TagValue> tags, Program p, String disclaimer, JsonWriter writer) {
      writer.WriteStartObject();
      writer.WritePropertyName("startTime");
      writer.WriteValue(item.StartTime);
      writer.WritePropertyName("endTime");
      writer.WriteValue(item.EndTime);
      writer.WritePropertyName("title");
      writer.WriteValue(item.Title);
      writer.WritePropertyName("isLive");
      writer.WriteValue(item.IsLive);
      writer.WritePropertyName("rating");
      writer.WriteValue(item.Rating);
      writer.WritePropertyName("ratingDisclaimer");
      writer.WriteValue(disclaimer);
      var duration = (item.EndTime - item.StartTime).TotalMinutes;
      writer.WritePropertyName("duration");
      // Duration is a rounded number here, whereas XML and CSV write it as text.
      writer.WriteValue(Math.Round(duration));

      if(p != null) {
        writer.WritePropertyName("shortName");
        writer.WriteValue(p.ShortName);
        writer.WritePropertyName("line1");
        writer.WriteValue(p.NameLine1);
        writer.WritePropertyName("line2");
        writer.WriteValue(p.NameLine2);
        writer.WritePropertyName("hashtag");
        writer.WriteValue(p.Hashtag);
      }

      if(tags != null && tags.Count > 0) {
        WriteTags(tags, writer, "");
      }
      writer.WriteEndObject();
    }

    /// <summary>
    /// Container for all the parameters that the channels/programs API supports
    /// </summary>
    public class ParameterValues : Common.ParameterValues {
      /// <summary>
      /// Null means each channel's own offset is used.
      /// </summary>
      public TimeSpan? RequestedTimeAdjust = null;

      public ParameterValues() {
      }

      /// <summary>
      /// Initilizes the instance based on url parameters from
      /// a <see cref="System.Web.HttpContext"/>
      /// </summary>
      /// <param name="context"></param>
      public ParameterValues(HttpContext context)
        : base(context) {
        if(context.Request.QueryString != null) {
          var requestCollection = context.Request.QueryString;
          for(var i = 0; i < requestCollection.Count; i++) {
            var paramName = requestCollection.GetKey(i);
            switch(paramName) {
            case "timeAdjust":
              var timeSpanStr = requestCollection.Get(i);
              TimeSpan timeSpan;
              // TimeSpan.TryParse reads "02:00" as two hours, "-01:30" as minus ninety minutes and
              // a bare "2" as two days. Text that does not parse leaves the value null.
              if(TimeSpan.TryParse(timeSpanStr, out timeSpan)) {
                RequestedTimeAdjust = timeSpan;
              }
              break;
            }
          }
        }
      }


    }
  }
}
