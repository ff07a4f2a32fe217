/*
 * Exercises the data access classes against the test database: programs, clients, tag groups and
 * tags, named snipes, channels, schedule items with their recurrences, tags and collisions, the
 * Blade program output and the stored preferences. Every name ends in a per-process run suffix, so
 * rows from other runs never match. Most tests add rows, read them back, change them and delete
 * them, asserting each step. Where the site would need a valid serial, tests either put the
 * licensed resource types into the cache directly or assert the ChannelLimitException that
 * follows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Flow.Blade;
using Flow.Blade.Schedule.Programs;
using Flow.Common;
using Flow.FlowCode;
using Flow.FlowCode.Tag;
using MySql.Data.MySqlClient;
using Telerik.Web.UI;
using Xunit;
using static Flow.Tests.TestWeb;

namespace Flow.Tests.Data
{
    /// <summary>The FlowCode data jobs against the test database.</summary>
    public class DataJobsTests
    {
        /// <summary>
        /// Eight hex characters of a new GUID, shared by every test in the process.
        /// </summary>
        private static readonly string Run = Guid.NewGuid().ToString("N").Substring(0, 8);

        public DataJobsTests()
        {
            // xUnit runs this before every test, so each test starts with a new context that has
            // uID 1 in its session.
            TestWeb.NewContext().Session["uID"] = 1;
        }


        private static int NewChannel(string name)
        {
            // The name gets the run suffix with no space, so callers such as the Blade test look
            // it up as the name plus Run.
            return Insert("INSERT INTO channel (name, ip, port) VALUES (@p0, '10.0.0.1', 65101);", name + Run);
        }

        /// <summary>The licensed resource types the cache would hold with a valid serial.</summary>
        private static void LicensedTypes(params TalmeviaType[] types)
        {
            // Adds only the types the cache lacks, each with the resource list a new collection of
            // that type requests, so repeated calls never duplicate an entry.
            foreach (var t in types.Where(t => !ResourceItemSource.ItemList.Any(i => i.Id == (int)t)))
                ResourceItemSource.ItemList.Add(new ResourceItem((int)t, t.ToString(), new ResourceItemCollection(t).RequestedResourceList, ""));
        }

        [Fact]
        public void AProgramIsAddedReadUpdatedAndDeleted()
        {
            var dao = new ProgramDAO();
            // AddProgram returns the new id; NameLine1 is left unset and reads back as null.
            int id = dao.AddProgram(new Program { Name = "News " + Run, Duration = 30, ShortName = "News", Hashtag = "#news" });

            Program p = dao.GetProgram(id);
            Assert.Equal(30, p.Duration);
            Assert.Equal("#news", p.Hashtag);
            Assert.Null(p.NameLine1);
            Assert.Contains(dao.GetProgramDropList(true), x => x.Id == id);

            p.NameLine1 = "Evening"; p.Duration = 60;
            dao.UpdateProgram(p);
            Assert.Equal("Evening", dao.GetProgram(id).NameLine1);
            Assert.Equal(60, dao.GetProgram(id).Duration);

            dao.DeleteProgram(p);
            Assert.Null(dao.GetProgram(id));
            // A blank name is refused with a RecordedException.
            Assert.Throws<RecordedException>(() => dao.AddProgram(new Program { Name = " " }));
        }

        [Fact]
        public void AClientIsSavedFoundByIdAndCodeAndDeactivated()
        {
            var dao = new ClientDAO();
            var c = new Client(0, "Acme " + Run, "AC" + Run, true);
            // SaveClient fills in the Id of a client passed with Id 0, which the lookups below
            // rely on.
            Assert.True(dao.SaveClient(c));

            Assert.Equal(c.Name, dao.GetClient(c.Id).Name);
            Assert.Equal(c.Id, dao.GetClient("AC" + Run).Id);
            Assert.Null(dao.GetClient("none" + Run));

            c.Active = false;
            Assert.True(dao.SaveClient(c));
            Assert.False(dao.GetClient(c.Id).Active);
            // An inactive client is left out of GetClients(false) but included by
            // GetClients(true).
            Assert.DoesNotContain(dao.GetClients(false), x => x.Id == c.Id);
            Assert.Contains(dao.GetClients(true), x => x.Id == c.Id);
        }

        [Fact]
        public void ATagGroupKeyIsAddedReadUpdatedAndRemoved()
        {
            var groups = new TagGroupDAO();
            var group = new TagGroup { Name = "Group " + Run, Code = "G" + Run, Module = "Program" };
            group.Id = groups.Add(group);
            var dao = new TagDAO();
            var tag = new Tag { Key = "HEADLINE", Name = "Headline", DataType = TagDAO.DataTypeText };
            tag.Group.Id = group.Id; tag.Group.Name = group.Name;
            dao.Add(tag);

            Tag read = dao.GetTagList(group.Id).Single();
            Assert.Equal("Headline", read.Name);
            Assert.Equal(group.Name, read.Group.Name);
            // The same key in lower case is refused in the same group, so keys are compared
            // without regard to case.
            Assert.Throws<RecordedException>(() => dao.Add(new Tag { Key = "headline", DataType = "text", Group = tag.Group }));

            var changed = new Tag { Id = tag.Id, Key = "HEADLINE", Name = "Top line", DataType = TagDAO.DataTypeBoolean, Group = tag.Group };
            // Update takes the new values and the previously read tag. The read below needs an
            // open connection, and the command must be configured by ConfigGetTagCmd before GetTag
            // runs it.
            dao.Update(changed, read);
            using (var conn = QuickDataHelper.GetMySqlServerDBConnection())
            using (var cmd = new MySqlCommand { Connection = conn })
            {
                conn.Open();
                dao.ConfigGetTagCmd(cmd, tag.Id);
                read = dao.GetTag(tag.Id, cmd);
            }
            Assert.Equal("Top line", read.Name);
            // The boolean data type reads back as the text Yes/No.
            Assert.Equal("Yes/No", TagDAO.TranslateDataType(read.DataType));

            groups.DelItem(tag.Id);
            Assert.Empty(dao.GetTagList(group.Id));
        }

        [Fact]
        public void ANamedSnipeIsSavedWithItsChannelsAndTags()
        {
            int snipe = Insert("INSERT INTO snipe (scene, tagCount) VALUES ('crawl', 2);");
            int ch1 = NewChannel("Snipe A"), ch2 = NewChannel("Snipe B");
            var dao = new NamedSnipeDAO();
            var s = new NamedSnipe { Name = "Promo " + Run, Description = "d", SnipeId = snipe, TagTime = TimeSpan.FromMinutes(1) };
            var tags = new List<TagEditorItem> { new TagEditorItem { Key = "Title", Value = "Tonight", DataType = "text" } };
            // The snipe is saved with one tag and linked to ch1 only; without a client it reads
            // back with a null ClientId.
            int id = dao.AddSnipe(s, tags, new List<int> { ch1 });

            NamedSnipe read = dao.GetSnipe(id);
            Assert.Null(read.ClientId);
            Assert.Equal(TimeSpan.FromMinutes(1), read.TagTime);
            Assert.Equal(new[] { ch1 }, dao.GetChannelIdList(id));
            Assert.Equal("Tonight", dao.GetTags(id).Single().Value);
            // A second snipe with the same name throws exactly Exception.
            Assert.Throws<Exception>(() => dao.AddSnipe(new NamedSnipe { Name = s.Name, SnipeId = snipe }, null, new List<int>()));

            read.Description = "changed";
            // Tags are passed back with their ids, and the channel list ch2 replaces ch1 rather
            // than being added to it.
            dao.UpdateSnipe(read, dao.GetTags(id).Select(t => new TagEditorItem { Id = t.Id, Key = t.Key, Value = t.Value, DataType = t.DataType }).ToList(), new List<int> { ch2 });
            Assert.Equal("changed", dao.GetSnipe(id).Description);
            Assert.Equal(new[] { ch2 }, dao.GetChannelIdList(id));

            dao.DeleteSnipe(id);
            Assert.Null(dao.GetSnipe(id));
        }

        [Fact]
        public void AChannelIsEditedAndDisabledButNotAddedOrRestoredWithoutAValidSerial()
        {
            var dao = new ChannelDAO();
            // Without a valid serial no channel can be added through the DAO, so the test channel
            // is inserted with SQL.
            Assert.Throws<ChannelLimitException>(() => dao.AddChannel(new Channel { Name = "New " + Run }));

            Channel c = dao.GetChannel(NewChannel("Edit"));
            c.IPAddress = "10.0.0.2";
            Assert.True(dao.UpdateChannel(c));
            Assert.Equal("10.0.0.2", dao.GetChannel(c.Id).IPAddress);

            Assert.True(dao.DisableChannel(c));
            Assert.True(dao.GetChannel(c.Id).Deleted);
            // Disabling (or editing) a channel that is already disabled.
            Assert.True(dao.DisableChannel(dao.GetChannel(c.Id)));

            c.Deleted = false;
            // Re-enabling counts against the channel limit like adding, so it throws too.
            Assert.Throws<ChannelLimitException>(() => dao.UpdateChannel(c));
            dao.DeleteChannel(c);
            Assert.Null(dao.GetChannel(c.Id));
        }

        [Fact]
        public void ScheduledItemsWithTagsAreReadBackForAWindow()
        {
            LicensedTypes(TalmeviaType.Bugs);
            int channel = NewChannel("Schedule");
            int bug = Insert("INSERT INTO bug (channelID, scene) VALUES (@p0, 'logo');", channel);
            int tag = Insert("INSERT INTO bug_tag (resourceID, `key`, type) VALUES (@p0, 'Sponsor', 'text');", bug);
            // Tomorrow keeps every item in the future.
            DateTime day = DateTime.Today.AddDays(1);
            var dao = new ScheduleDAO();

            var once = new ScheduleItem("Once", day.AddHours(9), day.AddHours(10), channel, bug, TalmeviaType.Bugs, false);
            // The tag value binds to the bug_tag row by its id; its key, Sponsor, is expected back
            // on the read.
            once.DynamicTags.Add(new ScheduleTag { Value = "Acme", Tag = { Id = tag } });
            dao.Insert(ref once);
            var daily = new ScheduleItem("Daily", day.AddHours(20), day.AddHours(21), channel, bug, TalmeviaType.Bugs,
                RecurrenceRule.TryParse("DTSTART:" + day.AddHours(20).ToString("yyyyMMdd'T'HHmmss") + "\r\nDTEND:" + day.AddHours(21).ToString("yyyyMMdd'T'HHmmss") + "\r\nRRULE:FREQ=DAILY;COUNT=5;INTERVAL=1\r\n"),
                RecurrenceState.Master, false);
            dao.Insert(ref daily);

            // The window runs from 09:30 to two days after midnight. Once (09:00-10:00) overlaps
            // the start and is returned with its 09:00 occurrence. Daily occurs at 20, 44 and 68
            // hours; only the first two fall before the 48-hour end.
            var items = new ScheduleItemCollection(day.AddHours(9.5), day.AddDays(2), new ResourceItemCollection(TalmeviaType.Bugs), channel, false).ScheduleItems;

            ScheduleItem readOnce = items.Single(i => i.ID == once.ID);
            Assert.Equal(new[] { day.AddHours(9) }, readOnce.FilteredOccurences);
            Assert.Equal("Acme", readOnce.DynamicTags.Single().Value);
            Assert.Equal("Sponsor", readOnce.DynamicTags.Single().Tag.Key);
            Assert.Equal(new[] { day.AddHours(20), day.AddHours(44) }, items.Single(i => i.ID == daily.ID).FilteredOccurences);
            // From 10:00 to 19:00 nothing overlaps: Once ends exactly at 10:00 and Daily starts at
            // 20:00.
            Assert.Empty(new ScheduleItemCollection(day.AddHours(10), day.AddHours(19), new ResourceItemCollection(TalmeviaType.Bugs), channel, false).ScheduleItems);
        }

        [Fact]
        public void SavingAnOverlappingItemRecordsTheCollisionAndAnswersWithItsWarning()
        {
            int channel = NewChannel("Collide");
            int program = new ProgramDAO().AddProgram(new Program { Name = "Film " + Run });
            DateTime day = DateTime.Today.AddDays(1);
            var dao = new ScheduleDAO();
            Func<int, List<object[]>> pairs = id => Rows("SELECT msid2, allowed FROM master_collision WHERE msid1=@id;", id);
            // First runs 18:00-20:00 and second 19:00-21:00, sharing one hour on the same channel.
            var first = new ScheduleItem("First", day.AddHours(18), day.AddHours(20), channel, program, TalmeviaType.Programs, false);
            var second = new ScheduleItem("Second", day.AddHours(19), day.AddHours(21), channel, program, TalmeviaType.Programs, false);
            dao.Insert(ref first);
            Assert.Empty(Rows("SELECT * FROM master_collision WHERE msid1=@id OR msid2=@id;", first.ID));

            // The overlap throws, yet the second item is still saved. A collision row pairs it
            // with the first as not allowed and sets the channel's Collision flag.
            var ex = Assert.Throws<ScheduledResourceCollisionException>(() => dao.Insert(ref second));
            Assert.StartsWith("ATTENTION NEEDED: This new program schedule overlaps with 1 existing", ex.Message);
            Assert.Single(Rows("SELECT * FROM program_schedule WHERE msid=@id;", second.ID));
            Assert.Equal(new object[] { first.ID, false }, pairs(second.ID).Select(r => new object[] { Convert.ToInt32(r[0]), Convert.ToBoolean(r[1]) }).Single());
            Assert.True(new ChannelDAO().GetChannel(channel).Collision);
            Assert.Equal("Second", dao.GetCollisionList(channel, false).Rows.Cast<System.Data.DataRow>().Single()["name1"]);

            // Moved to 20:00-22:00 it only touches the first item's end, which counts as no
            // overlap, so the pair is removed and the flag cleared.
            var moved = new ScheduleItem("Second", day.AddHours(20), day.AddHours(22), channel, program, TalmeviaType.Programs, false) { ID = second.ID };
            dao.Update(moved, second);
            Assert.Empty(pairs(second.ID));
            Assert.False(new ChannelDAO().GetChannel(channel).Collision);

            var bug1 = new ScheduleItem("Logo", day.AddHours(18), day.AddHours(19), channel, 1, TalmeviaType.Bugs, false);
            var bug2 = new ScheduleItem("Clock", day.AddHours(18.5), day.AddHours(19), channel, 1, TalmeviaType.Bugs, false);
            dao.Insert(ref bug1);
            // Overlapping bugs give a warning instead, stored as allowed. They appear only in the
            // collision list asked for with true, not with false.
            Assert.StartsWith("WARNING:", Assert.Throws<ScheduledResourceCollisionException>(() => dao.Insert(ref bug2)).Message);
            Assert.True(Convert.ToBoolean(pairs(bug2.ID).Single()[1]));
            Assert.Empty(dao.GetCollisionList(channel, false).Rows);
            Assert.Equal("Clock", dao.GetCollisionList(channel, true).Rows.Cast<System.Data.DataRow>().Single()["name1"]);
        }

        [Fact]
        public void TheBladeProgramScheduleListsAChannelsProgramsWithTheirTags()
        {
            LicensedTypes(TalmeviaType.Programs);
            int channel = NewChannel("Blade");
            int program = new ProgramDAO().AddProgram(new Program { Name = "Quiz " + Run, Hashtag = "#quiz" });
            using (var tags = new TagValueDAO(TagValueDAO.SupportedTable.Program, program))
                tags.Add(new TagEditorItem { Key = "Host", Value = "Sam", DataType = TagDAO.DataTypeText });
            DateTime day = DateTime.Today.AddDays(1);
            var item = new ScheduleItem("Quiz", day.AddHours(19), day.AddHours(20), channel, program, TalmeviaType.Programs, false);
            new ScheduleDAO().Insert(ref item);

            var context = TestWeb.NewContext();
            context.Items["channel"] = "Blade" + Run;
            // The start date is encoded by the input helper, the end is given as one day, and the
            // extras ask for pretty printing and a cb callback.
            context.Items["startdate"] = InputHelper.EncodeDate(day);
            context.Items["enddate"] = "1day";
            context.Items["format"] = "json";
            context.Items["extras"] = "pretty/callback=cb";
            // GeneratePrograms reads the parameters from the context items and writes into the
            // response output read below; pretty printing puts a space after each colon.
            new Generator().GeneratePrograms(context, new Generator.ParameterValues(context));

            string output = context.Response.Output.ToString();
            Assert.StartsWith("cb(", output);
            Assert.Contains("\"title\": \"Quiz\"", output);
            Assert.Contains("\"hashtag\": \"#quiz\"", output);
            Assert.Contains("\"Host\": \"Sam\"", output);
        }

        [Fact]
        public void TalmeviaPreferencesHaveDefaultsAndAreWritten()
        {
            // Refresh reloads the cached preferences, so the defaults are read fresh from the
            // database.
            TalmeviaPreferencesStatic.Refresh();
            Assert.Equal(4, TalmeviaPreferencesStatic.PreferenceInt("MaxScheduleItemDuration"));
            Assert.Equal(new TimeSpan(21, 0, 0), TalmeviaPreferencesStatic.PreferenceTimeSpan("WatershedStartTime"));
            Assert.Equal(SpellCheckProvider.EditDistanceProvider, TalmeviaPreferencesStatic.SpellingProvider);
            Assert.Equal(30, ProgramDAO.DefaultDuration);

            new ChannelDAO().UpdateDefaultLower3rdSegmentDelay(7);
            // The new delay is visible through the static value only after another Refresh.
            TalmeviaPreferencesStatic.Refresh();
            Assert.Equal(7, ChannelDAO.DefaultLower3rdSegmentDelay);
            // Writes 0 back, and checks it, so the stored delay ends at 0.
            new ChannelDAO().UpdateDefaultLower3rdSegmentDelay(0);
            TalmeviaPreferencesStatic.Refresh();
            Assert.Equal(0, ChannelDAO.DefaultLower3rdSegmentDelay);
        }
    }
}
