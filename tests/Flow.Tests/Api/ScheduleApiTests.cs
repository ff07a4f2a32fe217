/*
 * Runs the program schedule web endpoints in process against the test database and checks what
 * they answer. The constructor seeds channels and schedule rows once per process, each name ending
 * in a random run suffix, so every assertion looks only for this run's titles. Answer drives any
 * IHttpHandler through a fake ASP.NET request and returns the written body. Blade does the same
 * for the route-based handler by filling the route values. The tests call both endpoints over the
 * same seeded window and compare titles, times and format markers.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Web.Routing;
using Flow.Common;
using Flow.FlowCode;
using MySql.Data.MySqlClient;
using Xunit;
using static Flow.Tests.TestWeb;

namespace Flow.Tests.Api
{
    /// <summary>
    /// The program schedule jobs in process over the test database: without a valid serial the site lists no resource
    /// types, so these tests put the Program type in the cache a valid serial would fill. They run alone: other tests
    /// reload the shared preference and resource caches they read.
    /// </summary>
    [Collection("schedule-api")]
    public class ScheduleApiTests
    {
        /// <summary>
        /// Eight hex characters of a new GUID, fixed for the process; every seeded name carries it
        /// so tests match only their own rows.
        /// </summary>
        private static readonly string Run = Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>
        /// Guards the seeded flag, since xUnit builds a new instance, and runs this constructor,
        /// for every test.
        /// </summary>
        private static readonly object Seeded = new object();
        private static bool seeded;

        public ScheduleApiTests()
        {
            QuickDataHelper.GetMySqlUserName();
            lock (Seeded)
            {
                // Restored on every construction, before the seeded check, because another test
                // may have reloaded the cache since the last one; the Any check keeps it from
                // being added twice.
                if (!ResourceItemSource.ItemList.Any(i => i.Id == (int)TalmeviaType.Programs))
                    ResourceItemSource.ItemList.Add(new ResourceItem((int)TalmeviaType.Programs, "Program", "Program", ""));
                if (seeded) return;
                seeded = true;
                int one = Insert("INSERT INTO channel (name) VALUES (@p0)", "One " + Run), two = Insert("INSERT INTO channel (name) VALUES (@p0)", "Two " + Run);
                int next = Insert("INSERT INTO channel (name) VALUES (@p0)", "Next " + Run);
                int shifted = Insert("INSERT INTO channel (name, timeAdjust) VALUES (@p0, '01:00:00')", "Shifted " + Run);
                Insert("INSERT INTO program_ratings (code, disclaimer) VALUES (@p0, @p1)", "R" + Run, "Disc " + Run);
                int p = Insert("INSERT INTO program (name, shortName) VALUES (@p0, @p1)", "Show " + Run, "Short" + Run);
                const string item = "INSERT INTO master_schedule (resourceTitle, resourceID, resourceTypeID, resourceChannel, startTime, endTime, recurrenceRule, rating, clientID) VALUES (@p0, @p1, 4, @p2, @p3, @p4, @p5, @p6, @p7)";
                DateTime day = new DateTime(2030, 3, 10), now = DateTime.Now;
                // With day at midnight, Morning runs 09:00-09:30 inside the one-day window and
                // carries the rating whose disclaimer the JSON test looks for.
                Insert(item, "Morning " + Run, p, one, day.AddHours(9), day.AddHours(9.5), null, "R" + Run, 7);
                // Minus 28 hours is 20:00 two days before day; five daily occurrences follow, and
                // only the one at 20:00 on day itself lies in the window, the start time the first
                // theory expects.
                Insert(item, "Nightly " + Run, p, one, day.AddHours(-28), day.AddHours(-27), "DTSTART:20300308T200000\r\nDTEND:20300308T210000\r\nRRULE:FREQ=DAILY;COUNT=5;INTERVAL=1", null, null);
                // Still expected in the answers, so a row is listed even when its program cannot
                // be found.
                Insert(item, "Orphan " + Run, int.MaxValue, one, day.AddHours(12), day.AddHours(12.5), null, null, null); // no such program
                // Plus 57 hours is 09:00 two days later, past the window's end.
                Insert(item, "Later " + Run, p, one, day.AddHours(57), day.AddHours(58), null, null, null);
                Insert(item, "Elsewhere " + Run, p, two, day.AddHours(10), day.AddHours(11), null, null, null);
                // Set from the current clock, so Soon is the first upcoming item on Next and After
                // is the second.
                Insert(item, "Soon " + Run, p, next, now.AddHours(1), now.AddHours(1.5), null, null, null);
                Insert(item, "After " + Run, p, next, now.AddHours(2), now.AddHours(2.5), null, null, null);
                // Plus 67 hours is a stored 19:00-19:30 two days after day; the channel's one-hour
                // adjust shows it at 20:00-20:30.
                Insert(item, "Adjusted " + Run, p, shifted, day.AddHours(67), day.AddHours(67.5), null, null, null);
            }
        }


        /// <summary>
        /// HttpContext.Current is set as well as passed, so code reading the static context sees
        /// this request. Flush moves the buffered response into the writer before it is read.
        /// </summary>
        private static string Answer(string query, Func<HttpContext, IHttpHandler> handler)
        {
            var output = new StringWriter();
            var context = new HttpContext(new SimpleWorkerRequest("api", query, output));
            HttpContext.Current = context;
            handler(context).ProcessRequest(context);
            context.Response.Flush();
            return output.ToString();
        }

        /// <summary>
        /// The route values take the place of the URL segments a route would parse; query adds a
        /// query string beside them.
        /// </summary>
        private static string Blade(string channel, string start, string end, string format, string extras = "", string query = "")
        {
            var route = new RouteData();
            route.Values["channel"] = channel; route.Values["startdate"] = start; route.Values["enddate"] = end;
            route.Values["format"] = format; route.Values["extras"] = extras;
            return Answer(query, c => new Blade.Schedule.Programs.RouteHandler().GetHttpHandler(new RequestContext(new HttpContextWrapper(c), route)));
        }

        /// <summary>The window's programs of the channel, the recurring one at its occurrence, none other.</summary>
        private static void OnlyTheProgramsInRange(string body)
        {
            Assert.Contains("Morning " + Run, body);
            Assert.Contains("Nightly " + Run, body);
            Assert.Contains("Orphan " + Run, body);
            Assert.DoesNotContain("Later " + Run, body);
            Assert.DoesNotContain("Elsewhere " + Run, body);
        }

        [Theory]
        [InlineData("xml", "<Title>Morning ", "<StartTime>2030-03-10T20:00:00</StartTime>")]
        [InlineData("jsonp&pretty=false&callback=app.cb", "app.cb([", "\"startTime\":\"2030-03-10T20:00:00\"")]
        [InlineData("csv", "Start,End,Title,IsLive,Rating", "Nightly ")]
        public void GetProgramScheduleAnswersTheProgramsInRangeInEachFormat(string format, string start, string occurrence)
        {
            // The format value carries extra parameters after its own, such as pretty=false and a
            // callback for JSONP; dates are month-day-year with dashes in the time.
            string body = Answer("channel=" + Uri.EscapeDataString("One " + Run) + "&startDate=03-10-2030%2000-00-00&endDate=03-11-2030%2000-00-00&format=" + format,
                c => new GetProgramSchedule_ashx());
            Assert.Contains(start, body);
            Assert.Contains(occurrence, body);
            OnlyTheProgramsInRange(body);
            Assert.DoesNotMatch("(?i)<ID>|\"id\"|sponsorId", body); // hidden fields, as the exclusion lists say
        }

        [Theory]
        [InlineData("xml", "", "<ShortName>Short")]
        [InlineData("json", "/pretty", "\"ratingDisclaimer\": \"Disc ")]
        [InlineData("csv", "/header/separator=tab", "Channel\tStart\tEnd\tTitle")]
        public void BladeProgramsAnswerTheProgramsInRangeInEachFormat(string format, string extras, string expected)
        {
            string body = Blade("One " + Run, "03-10-2030 00-00-00", "03-11-2030 00-00-00", format, extras);
            Assert.True(body.Contains(expected), body);
            OnlyTheProgramsInRange(body);
        }

        /// <summary>A program stored 19:00-19:30 on a channel an hour ahead is shown, and searched, at 20:00-20:30; the
        /// query's timeAdjust stands before the channel's.</summary>
        [Theory]
        [InlineData("", "19-45-00", "21-00-00", "<StartTime>2030-03-12T20:00:00</StartTime><EndTime>2030-03-12T20:30:00</EndTime>")]
        [InlineData("", "17-30-00", "18-45-00", null)]
        [InlineData("timeAdjust=02:00:00", "20-45-00", "22-00-00", "<StartTime>2030-03-12T21:00:00</StartTime>")]
        public void BladeProgramsShiftAChannelsProgramsByItsTimeAdjustOnce(string query, string start, string end, string expected)
        {
            // The window 19:45-21:00 holds the shifted 20:00 but not the stored 19:00, so a hit
            // shows that the search used shifted times; 17:30-18:45 holds neither. With
            // timeAdjust=02:00:00 the row shows at 21:00, the stored time plus two hours, not
            // three.
            string body = Blade("Shifted " + Run, "03-12-2030 " + start, "03-12-2030 " + end, "xml", "", query);
            Assert.True(expected == null ? !body.Contains("Adjusted " + Run) : body.Contains(expected), body);
        }

        [Fact]
        public void BladeProgramsNextGivesTheFirstUpcomingProgram()
        {
            // The start value next with the end value 1 asks for the first upcoming program only;
            // the callback wraps the JSON as cb(...).
            string body = Blade("Next " + Run, "next", "1", "json", "", "callback=cb");
            Assert.StartsWith("cb({\"programSchedule\":[{\"type\":\"channel\",\"name\":\"Next ", body);
            Assert.Contains("Soon " + Run, body);
            Assert.DoesNotContain("After " + Run, body);
        }
    }

    /// <summary>
    /// This collection never runs in parallel with other collections, which keeps the shared caches
    /// steady while its tests read them.
    /// </summary>
    [CollectionDefinition("schedule-api", DisableParallelization = true)]
    public class ScheduleApiCollection { }
}
