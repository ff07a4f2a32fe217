/*
 * Drives the management screens' jobs through the DAOs and page handlers that those screens call,
 * against the shared test database. Each test suffixes its names with an eight-character run token
 * so it can pick out its own rows among those left by earlier runs. UrlBuilderTests builds a
 * flow_urlApiAccess page with no page lifecycle. It fills every control field by reflection, sets
 * the controls as a visitor would, raises each tab's change handler and reads the URL text box. It
 * then requests one of those URLs from the running site supplied by SiteFixture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.WebControls;
using Flow.Common;
using Flow.FlowCode;
using Flow.FlowCode.Tag;
using Flow.Tests.Site;
using MySql.Data.MySqlClient;
using Telerik.Web.UI;
using Xunit;
using static Flow.Tests.TestWeb;

namespace Flow.Tests.Management
{
    /// <summary>The management screens' jobs through the code their handlers and data sources call.</summary>
    public class ManagementTests
    {
        /// <summary>
        /// The run token is taken once per test process from a new GUID, so every test in the class
        /// shares the same suffix.
        /// </summary>
        private static readonly string Run = Guid.NewGuid().ToString("N").Substring(0, 8);

        public ManagementTests()
        {
            // xUnit builds a new instance for each test, so each test starts with a fresh context
            // whose session has uID set to 1.
            TestWeb.NewContext().Session["uID"] = 1;
        }


        [Fact]
        public void NamedSnipesAreFilteredByChannelWhileAllChannelSnipesStay()
        {
            // One snipe row backs all three named snipes; the channels get run-tagged names so
            // they can be told apart in ChannelNames.
            int snipe = Insert("INSERT INTO snipe (scene, tagCount) VALUES ('crawl', 0);");
            int ch1 = Insert("INSERT INTO channel (name) VALUES (@p0);", "NS1 " + Run), ch2 = Insert("INSERT INTO channel (name) VALUES (@p0);", "NS2 " + Run);
            var dao = new NamedSnipeDAO();
            // "Both" is tied to ch1 and ch2, "Second" only to ch2, and "Every" to no listed
            // channel but with AllChannels set.
            dao.AddSnipe(new NamedSnipe { Name = "Both " + Run, SnipeId = snipe }, null, new List<int> { ch1, ch2 });
            dao.AddSnipe(new NamedSnipe { Name = "Second " + Run, SnipeId = snipe }, null, new List<int> { ch2 });
            dao.AddSnipe(new NamedSnipe { Name = "Every " + Run, SnipeId = snipe, AllChannels = true }, null, new List<int>());

            // The filter is a comma-separated string of channel ids. Results are cut down to this
            // run's names, because the shared database holds other named snipes.
            Func<string, List<ChannelNamedSnipe>> mine = filter => dao.GetSnipeList(false, "", filter).Where(s => s.Name.EndsWith(Run)).ToList();
            List<ChannelNamedSnipe> onFirst = mine(ch1.ToString());
            // Filtering on ch1 keeps "Both" through its channel link and "Every" through
            // AllChannels, and drops "Second", which is only on ch2.
            Assert.Equal(new[] { "Both " + Run, "Every " + Run }, onFirst.Select(s => s.Name).OrderBy(n => n));
            Assert.Equal(new[] { "NS1 " + Run, "NS2 " + Run }, onFirst.Single(s => s.Name.StartsWith("Both")).ChannelNames);
            // When a snipe is on more than one channel, its single ChannelName is summarised as a
            // count, here "2 channels".
            Assert.Equal("2 channels", onFirst.Single(s => s.Name.StartsWith("Both")).ChannelName);
            Assert.Equal(3, mine(ch1 + "," + ch2).Count);
            // A filter that matches no channel id still returns the all-channel snipe.
            Assert.Equal(new[] { "Every " + Run }, mine("x").Select(s => s.Name));
        }

        [Fact]
        public void AGroupsFieldsAreClearedAndThenTheGroupIsRemoved()
        {
            var groups = new TagGroupDAO();
            var group = new TagGroup { Name = "Clear " + Run, Module = "Program" };
            // Add returns the new group's id, and that id is written back so the tags below can
            // point at the group.
            group.Id = groups.Add(group);
            var tags = new TagDAO();
            foreach (string key in new[] { "ONE", "TWO" })
            {
                var t = new Tag { Key = key, Name = key, DataType = TagDAO.DataTypeText };
                t.Group.Id = group.Id;
                tags.Add(t);
            }
            Assert.Equal(2, tags.GetTagList(group.Id).Count);

            // DelAll removes the group's tags but keeps the group row, which is why GetTagGroup
            // still finds it afterwards.
            groups.DelAll(group.Id, group.Name);
            Assert.Empty(tags.GetTagList(group.Id));
            Assert.NotNull(groups.GetTagGroup(group.Id));

            groups.Delete(group);
            Assert.Null(groups.GetTagGroup(group.Id));
        }

        [Fact]
        public void AGroupStoredWithoutModuleTopicOrCodeIsEditedAsThePageHandsItsOldValues()
        {
            var groups = new TagGroupDAO();
            // The row is inserted with only a name, so its code, module and topic columns keep
            // their table defaults.
            int id = Insert("INSERT INTO tag_group (name) VALUES (@p0);", "Bare " + Run);
            // Update gets the edited group first and the old values second, the way the page hands
            // them over. The old group carries only Id and Name, yet the new code, module and
            // topic must still be stored.
            groups.Update(new TagGroup { Id = id, Name = "Bare " + Run, Code = "B" + Run, Module = "Program", Topic = "News" }, new TagGroup { Id = id, Name = "Bare " + Run });
            TagGroup read = groups.GetTagGroup(id);
            Assert.Equal(new[] { "B" + Run, "Program", "News" }, new[] { read.Code, read.Module, read.Topic });
        }

        /// <summary>
        /// The subclass exposes the page's RatingValidate server-validation handler so it can be
        /// called without a request.
        /// </summary>
        private class ProgramPage : flow_program_management
        {
            public bool Validate(string rating)
            {
                // The arguments start with IsValid false, so a true result means the handler
                // itself accepted the rating.
                var e = new ServerValidateEventArgs(rating, false);
                RatingValidate(null, e);
                return e.IsValid;
            }
        }

        [Fact]
        public void ATypedRatingIsAddedAndANewProgramKeepsTheTagWindowsFields()
        {
            var ratings = new ProgramRatingsDAO();
            Assert.True(new ProgramPage().Validate("R" + Run));
            // A rating typed in that did not exist before is stored by the validation handler
            // itself.
            Assert.NotNull(ratings.GetProgramRating("R" + Run));

            int id = new ProgramDAO().AddProgram(new Program { Name = "Tagged " + Run, Duration = 30, Rating = "R" + Run });
            // Tag values are written through one TagValueDAO and read back through a second one,
            // so the read comes from the database and not from the first DAO's state.
            using (var dao = new TagValueDAO(TagValueDAO.SupportedTable.Program, id, 0))
                dao.AddList(new List<TagEditorItem> { new TagEditorItem { Key = "Host", Value = "Sam", DataType = TagDAO.DataTypeText } });
            using (var dao = new TagValueDAO(TagValueDAO.SupportedTable.Program, id, 0))
                Assert.Equal("Sam", dao.GetTagValues(false).Single(t => t.Key == "Host").Value);
        }
    }

    /// <summary>The BLADE URL builder page's own code, with its controls as a visitor leaves them; the URL answers on the site.</summary>
    [Collection("site")]
    public class UrlBuilderTests
    {
        /// <summary>
        /// This class has its own run token; the client row inserted below is found in the CSV
        /// through it.
        /// </summary>
        private static readonly string Run = Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly SiteFixture site;
        public UrlBuilderTests(SiteFixture site) { this.site = site; }

        private class Builder : flow_urlApiAccess
        {
            public Builder()
            {
                // No markup or page lifecycle creates the page's controls, so each non-public
                // field of a Control type gets a fresh instance of its declared type by
                // reflection.
                foreach (var f in typeof(flow_urlApiAccess).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => typeof(Control).IsAssignableFrom(f.FieldType)))
                    f.SetValue(this, Activator.CreateInstance(f.FieldType));
                // These two settings match the state that a visitor first sees: newlines checked
                // and comma as the CSV separator.
                chkNewlines.Checked = true;
                Pick(listCsvSeparator, "comma");
            }

            /// <summary>
            /// The value is added as an item before it is selected, so SelectedValue has a matching
            /// item to pick. Repeated picks add more items, and the one selected is the one just
            /// added.
            /// </summary>
            static void Pick(ListControl list, string value) { list.Items.Add(value); list.SelectedValue = value; }
            static void Pick(RadComboBox list, string text, string value) { list.Items.Add(new RadComboBoxItem(text, value)); list.SelectedValue = value; }

            public void Options(bool timestamps, bool pretty, bool newlines, bool odbc, bool csvHeaders, string separator)
            {
                chkTimestamps.Checked = timestamps; chkFormatting.Checked = pretty; chkNewlines.Checked = newlines; chkOdbcDates.Checked = odbc;
                chkShowCsvHeaders.Checked = csvHeaders; Pick(listCsvSeparator, separator);
            }

            public string Client(string state, string format)
            {
                Pick(listClientFormat, format); Pick(listClientState, state, state);
                ClientOption_Changed(null, EventArgs.Empty);
                return txtClientQuery.Text;
            }

            public string Programs(string channel, string start, int? count, int hours, int minutes, string format)
            {
                // The channel combo shows the given name but carries value "1", so the URL is
                // built from the shown text.
                Pick(listProgramsFormat, format); Pick(listProgramsChannel, channel, "1"); Pick(listProgramsStart, start, start);
                // A null count leaves the end-by-count radio button off and the count box empty.
                radioProgramsEndCount.Checked = count.HasValue; numProgramShowCount.Value = count;
                txtHours.Value = hours; txtMins.Value = minutes;
                ProgramsOption_Changed(null, EventArgs.Empty);
                return txtProgramsQuery.Text;
            }

            public string AsRun(DateTime start, DateTime end, string client, string format)
            {
                Pick(listAsRunFormat, format); Pick(listAsRunChannel, "All", "all"); Pick(listAsRunClients, client, client);
                pick_StartDate.SelectedDate = start; pick_EndDate.SelectedDate = end;
                AsRunOption_Changed(null, EventArgs.Empty);
                return txtAsRunQuery.Text;
            }
        }

        /// <summary>
        /// The worker request reports the site's host and port, so a page that builds its base URL
        /// from the request produces URLs that point at the running site.
        /// </summary>
        private class SiteRequest : SimpleWorkerRequest
        {
            private readonly Uri site;
            public SiteRequest(Uri site) : base("/", AppDomain.CurrentDomain.BaseDirectory, "flow_urlApiAccess.aspx", "", new StringWriter()) { this.site = site; }
            public override string GetServerName() { return site.Host; }
            public override int GetLocalPort() { return site.Port; }
            public override string MapPath(string path) { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.TrimStart('/')); }
            /// <summary>
            /// Only the Host header is answered with the site's authority, for example
            /// "localhost:8080". Every other header falls through to SimpleWorkerRequest.
            /// </summary>
            public override string GetKnownRequestHeader(int index) { return index == HeaderHost ? site.Authority : base.GetKnownRequestHeader(index); }
        }

        [Fact]
        public void EachTabsUrlCarriesItsOptionsAndTheClientUrlAnswers()
        {
            // The page takes the base of its URLs from the request (FlowFunctions.GetBaseURL): the site's.
            HttpContext.Current = new HttpContext(new SiteRequest(new Uri(site.BaseUrl)));
            // Every URL the page builds is expected to sit under the site's base URL, followed by
            // "blade/".
            string b = site.BaseUrl + "blade/";

            var page = new Builder();
            Assert.Equal(b + "clients/active/xml", page.Client("active", "xml"));
            // The slash in the channel name "News/HD" comes out as "_2F_", and 1 hour 30 minutes
            // becomes timeAdjust=+1:30.
            Assert.Equal(b + "schedule/programs/News_2F_HD/now/5/json?timeAdjust=+1:30", page.Programs("News/HD", "now", 5, 1, 30, "json"));
            page.Options(true, true, false, true, false, "comma");
            // The dates are written as MM-dd-yyyy HH-mm-ss, so 10 March 2030 becomes 03-10-2030
            // 00-00-00. Each checked option adds a path segment, and unchecked newlines adds
            // "nonewline". CSV headers are off and the format is xml, so neither a header nor a
            // separator segment appears.
            Assert.Equal(b + "reports/asrun/03-10-2030 00-00-00/03-11-2030 00-00-00/xml/timestamp/pretty/nonewline/odbc-dates/?channel=all&clientId=C1",
                page.AsRun(new DateTime(2030, 3, 10), new DateTime(2030, 3, 11), "C1", "xml"));

            page = new Builder();
            page.Options(false, false, true, false, true, "bar");
            string url = page.Client("inactive", "csv");
            // With CSV format, headers add "header" and the chosen separator adds "separator=bar".
            Assert.Equal(b + "clients/inactive/csv/header/separator=bar", url);

            using (var c = new MySqlConnection(site.ConnectionString))
            using (var cmd = new MySqlCommand("INSERT INTO client (name, code, active) VALUES (@n, @c, 0)", c))
            {
                // An inactive client is inserted directly, so the inactive-clients URL has at
                // least this one row to return.
                cmd.Parameters.AddWithValue("@n", "Gone " + Run); cmd.Parameters.AddWithValue("@c", "G" + Run);
                c.Open();
                cmd.ExecuteNonQuery();
            }
            // The URL is requested by its path relative to the site's base, which the fixture's
            // Get expects.
            var a = site.Get(url.Substring(site.BaseUrl.Length));
            Assert.Equal(200, a.Status);
            // The CSV's first line holds the header fields joined by the bar separator that the
            // URL asked for.
            Assert.StartsWith("Name|Code|Active", a.Body);
            Assert.Contains("G" + Run, a.Body);
        }
    }
}
