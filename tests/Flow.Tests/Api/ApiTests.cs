/*
 * Calls the running site over HTTP and checks status codes and bodies against rows the constructor
 * inserts once per test run. The calls cover the GetAsRun and GetResourceImage handlers, the blade
 * routes and two WCF services. Seeded rows carry the Run suffix so assertions can tell them from
 * other data. The as-run rows put one entry on each channel on the asked day and one two days
 * later, which OnlyTheRowInRange uses to check that only the expected row comes back. Seeding is
 * guarded by a static lock and logoId, because xUnit builds a new instance for every test but the
 * rows are needed only once.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Flow.Tests.Site;
using MySql.Data.MySqlClient;
using Xunit;

namespace Flow.Tests.Api
{
    /// <summary>The data API over HTTP: the started site answers from its database, seeded here with a few rows.</summary>
    [Collection("site")]
    public class ApiTests
    {
        /// <summary>
        /// Eight hex characters shared by every test in the process and appended to every seeded
        /// name.
        /// </summary>
        private static readonly string Run = Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>
        /// Image bytes stored in the bug and logo rows, and expected back byte for byte from the
        /// logo thumbnail route.
        /// </summary>
        private static readonly byte[] Png = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAAEElEQVR4nGP4z8AARAwQCgAf7gP9i18U1AAAAABJRU5ErkJggg==");
        /// <summary>
        /// Range bounds one day apart, in the month-day-year form with a dashed time that the
        /// handlers take; the seeded In and Other rows fall inside the range and Later falls two
        /// days after it.
        /// </summary>
        private const string Day = "03-10-2030 00-00-00", Next = "03-11-2030 00-00-00";
        private static readonly object Seeded = new object();
        /// <summary>
        /// Static so that rows seeded by the first instance serve every later one; logoId doubles
        /// as the done flag.
        /// </summary>
        private static int logoId, bugId, oldClientId;
        private readonly SiteFixture site;

        public ApiTests(SiteFixture site)
        {
            this.site = site;
            lock (Seeded)
            {
                // Later instances find logoId set and skip seeding.
                if (logoId != 0) return;
                int one = Insert("INSERT INTO channel (name) VALUES (@p0)", "One " + Run), two = Insert("INSERT INTO channel (name) VALUES (@p0)", "Two " + Run);
                int program = Insert("INSERT INTO program (name) VALUES (@p0)", "Show " + Run);
                int client = Insert("INSERT INTO client (name, code, active) VALUES (@p0, @p1, 1)", "Client " + Run, "C" + Run);
                // An inactive client, used by the client filter and by the active and inactive
                // lists.
                oldClientId = Insert("INSERT INTO client (name, code, active) VALUES (@p0, @p1, 0)", "Old " + Run, "O" + Run);
                const string asRun = "INSERT INTO reports_asrun (ar_start, ar_end, ar_promoname, ar_clientID, ar_channelID, ar_programID) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)";
                // In is on channel One on the asked day, Later is on the same channel two days on,
                // and Other is on channel Two for the inactive client and lasts 20 seconds.
                Insert(asRun, new DateTime(2030, 3, 10, 10, 0, 0), new DateTime(2030, 3, 10, 10, 0, 30), "In " + Run, client, one, program);
                Insert(asRun, new DateTime(2030, 3, 12, 10, 0, 0), new DateTime(2030, 3, 12, 10, 0, 30), "Later " + Run, client, one, program);
                Insert(asRun, new DateTime(2030, 3, 10, 11, 0, 0), new DateTime(2030, 3, 10, 11, 0, 20), "Other " + Run, oldClientId, two, program);
                bugId = Insert("INSERT INTO bug (scene, thumbnail) VALUES (@p0, @p1)", "Bug " + Run, Png);
                logoId = Insert("INSERT INTO logo_media (tagName, fileName, thumbnail) VALUES (@p0, 'a.png', @p1)", "Logo" + Run, Png);
            }
        }

        private int Insert(string sql, params object[] values)
        {
            using (var c = new MySqlConnection(site.ConnectionString))
            using (var cmd = new MySqlCommand(sql, c))
            {
                for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i]);
                c.Open();
                cmd.ExecuteNonQuery();
                return (int)cmd.LastInsertedId;
            }
        }

        /// <summary>
        /// Escapes spaces and other reserved characters, because seeded names and the date strings
        /// both contain spaces.
        /// </summary>
        private static string Q(string s) => Uri.EscapeDataString(s);

        /// <summary>The rows of the range on the asked channel (or client), none outside it.</summary>
        private static void OnlyTheRowInRange(string body, string expected)
        {
            // Each title must appear exactly when it is the expected one, so a row from outside
            // the range or from another channel fails; the body is in the message.
            foreach (var title in new[] { "In ", "Later ", "Other " })
                Assert.True(body.Contains(title + Run) == (title == expected), title + ": " + body);
        }

        [Theory]
        [InlineData("format=xml&channel=One", "<AsRunRecords", "In ")]
        [InlineData("format=json&pretty=false&channel=One", "{\"asRunRecords\": [{\"channelName\":\"One ", "In ")]
        [InlineData("format=jsonp&callback=cb&channel=One", "cb({\"asRunRecords\": ", "In ")]
        [InlineData("format=csv&csv_separator=tab&channel=Two", "ChannelName\tStartDate\tEndDate\tTitle\tClientName\tClientId\tProgramName", "Other ")]
        [InlineData("format=xml&client=", "<Duration>20</Duration>", "Other ")]
        public void GetAsRunAnswersTheRecordsInRangeInEachFormat(string query, string start, string expected)
        {
            // Placeholders in the inline data become the seeded channel names and the inactive
            // client's id.
            query = query.Replace("One", Q("One " + Run)).Replace("Two", Q("Two " + Run)).Replace("client=", "client=" + oldClientId);
            var a = site.Get("GetAsRun.ashx?startDate=" + Q(Day) + "&endDate=" + Q(Next) + "&" + query);
            Assert.Equal(200, a.Status);
            Assert.Contains(start, a.Body);
            // No field named recID may appear, in any letter case.
            Assert.DoesNotContain("recID", a.Body, StringComparison.OrdinalIgnoreCase);
            OnlyTheRowInRange(a.Body, expected);
        }

        [Theory]
        [InlineData("GetAsRun.ashx?channel=Nowhere", "<string>Error: Channel not found: Nowhere</string>")]
        [InlineData("GetAsRun.ashx?format=jsonp&callback=alert(1)", "callback(\"Error: Invalid callback name\");")]
        [InlineData("GetAsRun.ashx?format=csv&channel=Nowhere", "Error\nChannel not found: Nowhere")]
        [InlineData("GetAsRun.ashx?format=xml&startDate=2030-03-10", "<AsRunRecords")]
        public void GetAsRunAnswersBadInputWithItsError(string path, string expected)
        {
            var a = site.Get(path);
            Assert.Equal(200, a.Status);
            Assert.Contains(expected, a.Body.Replace("\r", ""));
            // None of these answers may list a seeded row.
            Assert.DoesNotContain(Run, a.Body); // a bad date keeps the default day
        }

        [Theory]
        [InlineData("xml/odbc-dates?channel=One", "<StartDate>2030-03-10 10:00:00</StartDate>", "In ")]
        [InlineData("json?channel=One", "{\"asRunRecords\":[{\"channelName\":\"One ", "In ")]
        [InlineData("jsonp/pretty?clientId=O&callback=app.cb", "app.cb({", "Other ")]
        [InlineData("csv/header/separator=bar?channel=One", "ChannelName|StartDate|EndDate|Title|ClientName|ClientId|ProgramName", "In ")]
        public void BladeAsRunAnswersTheRecordsInRangeInEachFormat(string tail, string start, string expected)
        {
            // The blade route takes both dates as path segments and the format, options and header
            // flag after them; clientId takes the client code.
            tail = tail.Replace("One", Q("One " + Run)).Replace("clientId=O", "clientId=O" + Run);
            var a = site.Get("blade/reports/asrun/" + Q(Day) + "/" + Q(Next) + "/" + tail);
            Assert.Equal(200, a.Status);
            Assert.Contains(start, a.Body);
            OnlyTheRowInRange(a.Body, expected);
        }

        [Theory]
        [InlineData("reports/asrun/today/1day/xml?channel=Nowhere", 200, "<string>Error: Channel not found: Nowhere</string>")]
        [InlineData("reports/asrun/today/1day/csv?clientId=Nobody", 200, "Error\nClient not found: Nobody")]
        [InlineData("reports/asrun/today/1day/json?callback=alert(1)", 400, "\"Invalid callback name\"")]
        [InlineData("reports/asrun/2030-03-10/1day/xml", 200, "<AsRunRecords />")]
        [InlineData("schedule/programs/Nowhere/today/1day/xml", 200, "<string>Error: Channel not found: Nowhere</string>")]
        [InlineData("schedule/programs/Nowhere/today/1day/csv", 200, "Error\nChannel not found: Nowhere")]
        [InlineData("schedule/programs/all/today/1day/json?callback=alert(1)", 400, "\"Invalid callback name\"")]
        [InlineData("clients/bogus/json", 200, "\"An error occurred while accessing the data: Unknown client state: bogus\"")]
        [InlineData("clients/all/json?callback=a-b", 400, "\"Invalid callback name\"")]
        [InlineData("clients/all/rss", 200, "invalid request")]
        public void BladeRoutesAnswerBadInputWithTheirError(string path, int status, string expected)
        {
            // An invalid JSONP callback name gives 400 on blade routes, while other bad input
            // answers 200 with the error in the chosen format.
            var a = site.Get("blade/" + path);
            Assert.Equal(status, a.Status);
            Assert.Contains(expected, a.Body.Replace("\r", ""));
        }

        [Theory]
        [InlineData("active/xml", "<Client><Name>Client ", true, false)]
        [InlineData("inactive/json", "{\"clients\":[", false, true)]
        [InlineData("all/csv/header/separator=tab", "Name\tCode\tActive", true, true)]
        public void BladeClientsListTheClientsOfTheState(string tail, string start, bool active, bool inactive)
        {
            // Only the codes of clients in the state named in the path may appear.
            var a = site.Get("blade/clients/" + tail);
            Assert.Equal(200, a.Status);
            Assert.Contains(start, a.Body);
            Assert.Equal(active, a.Body.Contains("C" + Run));
            Assert.Equal(inactive, a.Body.Contains("O" + Run));
        }

        /// <summary>
        /// Returns the raw body with its status and content type. A WebException that carries a
        /// response, as for a 400, is unwrapped so error answers can be checked too.
        /// </summary>
        private byte[] Bytes(string path, out int status, out string type)
        {
            var req = (HttpWebRequest)WebRequest.Create(site.BaseUrl + path);
            HttpWebResponse resp;
            try { resp = (HttpWebResponse)req.GetResponse(); }
            catch (WebException e) when (e.Response != null) { resp = (HttpWebResponse)e.Response; }
            using (resp)
            using (var m = new MemoryStream())
            {
                resp.GetResponseStream().CopyTo(m);
                status = (int)resp.StatusCode; type = resp.ContentType;
                return m.ToArray();
            }
        }

        [Fact]
        public void ImagesAreServedAsPng()
        {
            int status; string type;
            Assert.Equal(Png, Bytes("blade/logo/thumb/" + logoId + ".png", out status, out type));
            Assert.Equal("image/png", type);
            // An unknown logo id still returns an image, which the test expects to be 1 pixel
            // wide.
            byte[] blank = Bytes("blade/logo/thumb/" + (logoId + 1000), out status, out type);
            using (var img = System.Drawing.Image.FromStream(new MemoryStream(blank))) Assert.Equal(1, img.Width);

            byte[] scene = Bytes("GetResourceImage.ashx?type=scene&rn=bug&id=" + bugId, out status, out type);
            using (var img = System.Drawing.Image.FromStream(new MemoryStream(scene))) Assert.Equal(2, img.Width);
            Assert.Equal("image/png", type);
            // A bug id asked for as a program scene gives an empty body with status 200, while a
            // wrong type or a non-numeric id gives 400.
            Assert.Empty(Bytes("GetResourceImage.ashx?type=scene&rn=program&id=" + bugId, out status, out type));
            Assert.Equal(200, status);
            Bytes("GetResourceImage.ashx?type=logo&rn=bug&id=" + bugId, out status, out type);
            Assert.Equal(400, status);
            Bytes("GetResourceImage.ashx?type=scene&rn=bug&id=x", out status, out type);
            Assert.Equal(400, status);
        }

        /// <summary>
        /// Posts a UTF-8 body with the given content type and an optional SOAPAction header, and
        /// returns the reply decoded as UTF-8; WebClient throws on error statuses.
        /// </summary>
        private string Post(string path, string contentType, string body, string soapAction = null)
        {
            using (var web = new WebClient())
            {
                web.Headers[HttpRequestHeader.ContentType] = contentType;
                if (soapAction != null) web.Headers["SOAPAction"] = soapAction;
                return Encoding.UTF8.GetString(web.UploadData(site.BaseUrl + path, Encoding.UTF8.GetBytes(body)));
            }
        }

        [Fact]
        public void UtilityStatusSummaryCountsGoodAndBadUtilities()
        {
            const string row = "INSERT INTO utility_status (UtilityName, Status, StatusTime, NextRunTime) VALUES (@p0, @p1, NOW(), NOW() + INTERVAL 1 HOUR)";
            Insert(row, "Good " + Run, "G");
            Insert(row, "Bad " + Run, "R");
            string counts;
            // Computes the expected counts with the same database function over all utility_status
            // rows, building the JSON fragment the service answer should contain.
            using (var c = new MySqlConnection(site.ConnectionString))
            using (var cmd = new MySqlCommand("SELECT CONCAT('\"GoodCount\":', SUM(s = 'G'), ',\"BadCount\":', SUM(s = 'R')) FROM " +
                "(SELECT CalcUtilityStatus(Status, StatusTime, NextRunTime) s FROM utility_status) t", c))
            {
                c.Open();
                counts = (string)cmd.ExecuteScalar();
            }
            // The closing brace checks that the counts end the JSON object.
            Assert.Contains(counts + "}", Post("WebService/UtilityStatusSummaryService.svc/GetSummary", "application/json; charset=utf-8", "{}"));
        }

        [Fact]
        public void RemotePreferencesAnswersASoapCallWithThePreferenceKeys()
        {
            // A bare SOAP envelope for GetPreferenceKeys, sent with the matching SOAPAction
            // header.
            string answer = Post("RemotePreferences.svc", "text/xml; charset=utf-8",
                "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><GetPreferenceKeys xmlns=\"http://tempuri.org/\"/></s:Body></s:Envelope>",
                "\"http://tempuri.org/IRemotePreferences/GetPreferenceKeys\"");
            string db = new MySqlConnectionStringBuilder(site.ConnectionString).Database;
            // The DBName key must carry the site's database name; the patterns allow any namespace
            // prefix on the elements.
            Assert.Matches("<GetPreferenceKeysResponse .*KeyName>DBName</[^>]*><[^>]*KeyValue[^>]*>" + db + "<", answer);
            Assert.Matches("KeyName>Theme</", answer);
        }
    }
}
