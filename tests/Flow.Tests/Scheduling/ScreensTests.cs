using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using Flow.Common;
using Flow.Controls;
using Flow.Controls.Tags;
using Flow.FlowCode;
using Flow.FlowCode.Tag;
using Telerik.Web.UI;
using Xunit;
using static Flow.Tests.TestWeb;

namespace Flow.Tests.Scheduling
{
    /// <summary>The jobs of the scheduling screens, through the code their handlers call.</summary>
    public class ScreensTests
    {
        private static readonly string Run = Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>
        /// Tomorrow's date keeps the scheduled items in the future whenever the tests run.
        /// </summary>
        private static readonly DateTime Day = DateTime.Today.AddDays(1);
        /// <summary>
        /// These binding flags reach the pages' non-public fields and methods.
        /// </summary>
        private const BindingFlags Own = BindingFlags.Instance | BindingFlags.NonPublic;

        public ScreensTests()
        {
            QuickDataHelper.GetMySqlUserName();
            TestWeb.NewContext().Session["uID"] = 1;
        }


        private static int NewChannel()
        {
            // A GUID in the channel name makes each channel new. Its ip and port columns are
            // filled as well as its name.
            int channel = Insert("INSERT INTO channel (name, ip, port) VALUES (@p0, '10.0.0.1', 65101);", "Screens " + Guid.NewGuid().ToString("N"));
            TestWeb.NewContext().Session["uID"] = 1;
            // The new channel becomes the session's current channel in a fresh context, and the
            // schedule view binds to it.
            System.Web.HttpContext.Current.Session["currentChannel"] = channel;
            return channel;
        }

        private static RecurrenceRule Daily(DateTime start, int count)
        {
            // Builds an iCalendar recurrence as text. For a start of 10 March 2030 06:00 and a
            // count of 2, it gives "DTSTART:20300310T060000\r\nRRULE:FREQ=DAILY;COUNT=2".
            return RecurrenceRule.TryParse("DTSTART:" + start.ToString("yyyyMMdd'T'HHmmss") + "\r\nRRULE:FREQ=DAILY;COUNT=" + count);
        }

        /// <summary>
        /// Lower3rds and Lower3rdTails share the lower3rd table and differ only in the endOfSegment
        /// flag checked at the end.
        /// </summary>
        [Theory]
        [InlineData(TalmeviaType.Bumpers, "bumper")]
        [InlineData(TalmeviaType.Nexts, "next")]
        [InlineData(TalmeviaType.Lower3rds, "lower3rd")]
        [InlineData(TalmeviaType.Lower3rdTails, "lower3rd")]
        public void AGraphicAddedAsItsPageAddsItIsScheduledEachDayWithClientTagTimeAndTags(TalmeviaType type, string table)
        {
            int channel = NewChannel();
            // The table name is spliced into the SQL because it varies per case, and it only ever
            // comes from the InlineData values.
            int resource = Insert("INSERT INTO `" + table + "` (channelID, scene) VALUES (@p0, 'scene');", channel);
            int tag = Insert("INSERT INTO `" + table + "_tag` (resourceID, `key`, type) VALUES (@p0, 'Title', 'text');", resource);
            // The client code gets a fresh GUID prefix on each case, so repeated runs do not
            // produce duplicate codes.
            var client = new Client(0, "Sponsor " + Run + table + type, "S" + Guid.NewGuid().ToString("N").Substring(0, 8), true);
            Assert.True(new ClientDAO().SaveClient(client));
            DateTime start = Day.AddHours(6);
            bool snipe = table == "lower3rd";

            // As btn_ADD_Click builds it: a snipe lasts 30 minutes and stays on air until its expiry (the end time field).
            var item = new ScheduleItem("scene", start, snipe ? start.AddMinutes(30) : start.AddHours(1), channel, resource, type, Daily(start, 2), RecurrenceState.Master, true);
            if (snipe) item.Expiry = start.AddHours(2);
            item.TagTime = TimeSpan.FromHours(6.5);
            item.SponsorId = client.Id;
            item.AddTag(new TagEditorItem { TagId = tag, Key = "Title", Value = "Tonight", DataType = "text" });
            // SanityCheck runs on the finished item before it is inserted.
            item.SanityCheck();
            new ScheduleDAO().Insert(ref item);

            // There is one schedule row per occurrence, found through the master id that Insert
            // wrote back into item.ID.
            var rows = Rows("SELECT start, end, tagTime, clientID FROM `" + table + "_schedule` WHERE msid=@id ORDER BY start;", item.ID);
            Assert.Equal(new object[] { start, start.AddDays(1) }, rows.Select(r => r[0]));
            // A 06:00 start ends at 08:00 for a snipe, because of its expiry, and at 07:00 for
            // anything else. Each row also keeps tag time 06:30 and the sponsor's id.
            Assert.All(rows, r => Assert.Equal(new object[] { ((DateTime)r[0]).AddHours(snipe ? 2 : 1), TimeSpan.FromHours(6.5), client.Id }, r.Skip(1)));
            // The single tag value is copied to each of the two occurrences.
            Assert.Equal(new object[] { "Tonight", "Tonight" }, Rows("SELECT t.value FROM `" + table + "_schedule_tag` t JOIN `" + table + "_schedule` s ON s.ID = t.scheduleID WHERE s.msid=@id;", item.ID).Select(r => r[0]));
            if (snipe)
                Assert.All(Rows("SELECT endOfSegment FROM lower3rd_schedule WHERE msid=@id;", item.ID), r => Assert.Equal(type == TalmeviaType.Lower3rdTails, Convert.ToBoolean(r[0])));
        }

        [Fact]
        public void ANewProgramIsAddedAndScheduledLiveWithItsRating()
        {
            int channel = NewChannel();
            var program = new Program { Name = "Match " + Run, Duration = 90, Rating = "PG" };
            program.Id = new ProgramDAO().AddProgram(program);
            // A start at 21:30 plus the 90-minute duration gives the 23:00 end checked below.
            DateTime start = Day.AddHours(21.5);

            var item = new ScheduleItem(program.Name, start, start.AddMinutes(program.Duration), channel, program.Id, TalmeviaType.Programs, "PG", null, RecurrenceState.Master);
            item.IsLive = true;
            new ScheduleDAO().Insert(ref item);

            var row = Rows("SELECT start, end, programID, channelID, isLive, rating FROM program_schedule WHERE msid=@id;", item.ID).Single();
            // isLive is converted to bool before comparing, so the stored representation of the
            // flag does not matter.
            Assert.Equal(new object[] { start, Day.AddHours(23), program.Id, channel, true, "PG" }, new[] { row[0], row[1], row[2], row[3], Convert.ToBoolean(row[4]), row[5] });
        }

        /// <summary>The schedule view bound to the selected channel as LoadCalendar binds it, its scheduler raising the view's handlers.</summary>
        private static RadScheduler ScheduleView(DateTime date, string resources, out Talmevia_StandardScheduleView_V2 view)
        {
            // ResourceItemSource.ItemList is a shared static list, so Bugs and Programs are added
            // only when no item with their id is there yet.
            foreach (var t in new[] { TalmeviaType.Bugs, TalmeviaType.Programs }.Where(t => !ResourceItemSource.ItemList.Any(i => i.Id == (int)t)))
                ResourceItemSource.ItemList.Add(new ResourceItem((int)t, t.ToString(), new ResourceItemCollection(t).RequestedResourceList, ""));
            var page = new Page();
            // The view's alerts land in this RadAjaxManager's ResponseScripts, which the tests
            // search for "radalert".
            page.Items[typeof(RadAjaxManager)] = new RadAjaxManager();
            var scheduler = new RadScheduler { ID = "schd_resources", SelectedDate = date, CustomAttributeNames = new[] { "ResourceID", "TagTime", "CountdownTo", "Expiry", "Rating", "IsLive", "SponsorId", "UserModifiedName" } };
            page.Controls.Add(scheduler);
            view = new Talmevia_StandardScheduleView_V2 { Page = page, ResourceIconsDisable = true, ResourceViewList = resources };
            // The view's scheduler field is private and has no markup to fill it, so it is set by
            // reflection.
            typeof(Talmevia_StandardScheduleView_V2).GetField("schd_resources", Own).SetValue(view, scheduler);
            // The view's handlers are private, so they are bound to the scheduler's events by name
            // through delegates.
            scheduler.AppointmentUpdate += (AppointmentUpdateEventHandler)Delegate.CreateDelegate(typeof(AppointmentUpdateEventHandler), view, "Scheduler_AppointmentUpdate");
            scheduler.AppointmentInsert += (SchedulerCancelEventHandler)Delegate.CreateDelegate(typeof(SchedulerCancelEventHandler), view, "Scheduler_AppointmentInsert");
            scheduler.AppointmentDelete += (AppointmentDeleteEventHandler)Delegate.CreateDelegate(typeof(AppointmentDeleteEventHandler), view, "Scheduler_AppointmentDeleteV2");
            view.LoadCalendar();
            return scheduler;
        }

        /// <summary>Answers the advanced form with the given start and end.</summary>
        private class MovedTimes : IBindableTemplate
        {
            /// <summary>
            /// These are the new times that the advanced form hands back when the scheduler reads
            /// its values.
            /// </summary>
            public DateTime Start, End;
            public void InstantiateIn(Control container) { }
            /// <summary>
            /// Only Start and End are returned, so the update changes nothing but the appointment's
            /// times.
            /// </summary>
            public IOrderedDictionary ExtractValues(Control container) { return new OrderedDictionary { { "Start", Start }, { "End", End } }; }
        }

        /// <summary>Saves the appointment's advanced form with new times, as the scheduler's Update command does.</summary>
        private static void Edit(RadScheduler scheduler, object id, DateTime start, DateTime end)
        {
            scheduler.AdvancedEditTemplate = new MovedTimes { Start = start, End = end };
            // A CommandEdit postback opens the advanced form for that appointment.
            scheduler.RaisePostBackEvent("CommandEdit:" + id);
            // OnBubbleEvent is protected, so the Update command that saves the form is bubbled up
            // through reflection.
            typeof(RadScheduler).GetMethod("OnBubbleEvent", Own).Invoke(scheduler, new object[] { scheduler, new CommandEventArgs("Update", null) });
        }

        private static List<object> BugStarts(int msid)
        {
            // Ordering by start lets the list be compared directly with the expected times.
            return Rows("SELECT start FROM bug_schedule WHERE msid=@id ORDER BY start;", msid).Select(r => r[0]).ToList();
        }

        [Fact]
        public void OneOccurrenceIsDeletedAndAnotherMovedThroughTheScheduleView()
        {
            int channel = NewChannel();
            // Today to the day after tomorrow: the days ResourceDAO writes rows for.
            DateTime start = DateTime.Today.AddHours(20);
            // Three daily occurrences at 20:00 starting today, on bug resource 1.
            var master = new ScheduleItem("Bug", start, start.AddMinutes(30), channel, 1, TalmeviaType.Bugs, Daily(start, 3), RecurrenceState.Master);
            new ScheduleDAO().Insert(ref master);

            Talmevia_StandardScheduleView_V2 view;
            RadScheduler scheduler = ScheduleView(start.Date.AddDays(1), "Bug", out view);
            // The view is on tomorrow, so the single occurrence it shows is tomorrow's, and
            // deleting it leaves today's and the day after's rows.
            scheduler.RaisePostBackEvent("CommandDelete:" + scheduler.Appointments.Single(a => a.RecurrenceState == RecurrenceState.Occurrence).ID);
            Assert.Equal(new object[] { start, start.AddDays(2) }, BugStarts(master.ID));

            scheduler = ScheduleView(start.Date.AddDays(2), "Bug", out view);
            // On the day after tomorrow, the remaining occurrence moves 20:00 to 21:00 and 20:30
            // to 21:30.
            Edit(scheduler, scheduler.Appointments.Single(a => a.RecurrenceState == RecurrenceState.Occurrence).ID, start.AddDays(2).AddHours(1), start.AddDays(2).AddHours(1.5));

            // The moved occurrence leaves the master's rows and becomes an exception master whose
            // recurrenceParentID points at the original.
            Assert.Equal(new object[] { start }, BugStarts(master.ID));
            int exception = Convert.ToInt32(Rows("SELECT id FROM master_schedule WHERE recurrenceParentID=@id;", master.ID).Single()[0]);
            Assert.Equal(new object[] { start.AddDays(2).AddHours(1) }, BugStarts(exception));
            Assert.Empty(((RadAjaxManager)view.Page.Items[typeof(RadAjaxManager)]).ResponseScripts.Where(s => s.Contains("radalert")));
        }

        [Fact]
        public void AProgramCollisionIsListedUntilTheViewMovesIt()
        {
            int channel = NewChannel();
            int program = new ProgramDAO().AddProgram(new Program { Name = "Film " + Run });
            var dao = new ScheduleDAO();
            // First runs 18:00 to 20:00 and second runs 19:00 to 21:00, so they overlap for an
            // hour.
            var first = new ScheduleItem("First", Day.AddHours(18), Day.AddHours(20), channel, program, TalmeviaType.Programs, false);
            var second = new ScheduleItem("Second", Day.AddHours(19), Day.AddHours(21), channel, program, TalmeviaType.Programs, false);
            dao.Insert(ref first);
            // Insert throws on the overlap but still stores the item, which is why a collision is
            // listed and second.ID is used below.
            Assert.Throws<ScheduledResourceCollisionException>(() => dao.Insert(ref second));
            Assert.Single(dao.GetCollisionList(channel, false).Rows);

            Talmevia_StandardScheduleView_V2 view;
            RadScheduler scheduler = ScheduleView(Day, "Program", out view);
            // Moving second to 20:00 to 22:00 makes it start exactly when first ends, so no
            // overlap remains and the channel's collision flag clears.
            Edit(scheduler, second.ID, Day.AddHours(20), Day.AddHours(22));

            Assert.Empty(((RadAjaxManager)view.Page.Items[typeof(RadAjaxManager)]).ResponseScripts.Where(s => s.Contains("radalert")));
            Assert.Empty(dao.GetCollisionList(channel, false).Rows);
            Assert.False(new ChannelDAO().GetChannel(channel).Collision);
            Assert.Equal(Day.AddHours(20), Rows("SELECT start FROM program_schedule WHERE msid=@id;", second.ID).Single()[0]);
        }

        [Fact]
        public void TheTagEditorSavesAddsChangesAndRemovesTheValuesOfARecord()
        {
            int program = new ProgramDAO().AddProgram(new Program { Name = "Tagged " + Run });
            var page = new tagEditor();
            // recId and sTable are private fields that normally name the record being edited, so
            // they are set by reflection here.
            typeof(tagEditor).GetField("recId", Own).SetValue(page, program);
            typeof(tagEditor).GetField("sTable", Own).SetValue(page, TagValueDAO.SupportedTable.Program);
            MethodInfo save = typeof(tagEditor).GetMethod("TagEditor_OnTagsChanged", Own);
            // Only saved tags, those with an id above 0, are read back, sorted by key so that
            // Host, Live and Note keep their order.
            Func<List<TagEditorItem>> stored = () => { using (var d = new TagValueDAO(TagValueDAO.SupportedTable.Program, program)) return d.GetEditorTags(false, 0).Where(t => t.Id > 0).OrderBy(t => t.Key).ToList(); };

            var added = new List<TagEditorItem> { new TagEditorItem { Key = "Host", Value = "Sam", DataType = "text", IsIncluded = true }, new TagEditorItem { Key = "Live", Value = "True", DataType = "boolean", IsIncluded = true },
                new TagEditorItem { Key = "Note", Value = "", DataType = "text", IsIncluded = true } };
            // The first save passes all three tags as new, with empty changed and old lists.
            save.Invoke(page, new object[] { null, new TagsChangedEventArgs(added, new List<TagEditorItem>(), new List<TagEditorItem>()) });
            List<TagEditorItem> read = stored();
            // A tag with an empty value is still stored, and it reads back as "Note=".
            Assert.Equal(new[] { "Host=Sam", "Live=True", "Note=" }, read.Select(t => t.Key + "=" + t.Value));

            var host = new TagEditorItem { Id = read[0].Id, Key = "Host", Value = "Alex", DataType = "text", IsIncluded = true };
            // Clearing IsIncluded on Live removes its stored value, while Host and Note are
            // changed in place.
            var live = new TagEditorItem { Id = read[1].Id, Key = "Live", Value = "True", DataType = "boolean", IsIncluded = false };
            var note = new TagEditorItem { Id = read[2].Id, Key = "Note", Value = "Hi", DataType = "text", IsIncluded = true };
            // Changed tags go in the second list and the previously stored ones in the third.
            save.Invoke(page, new object[] { null, new TagsChangedEventArgs(new List<TagEditorItem>(), new List<TagEditorItem> { host, live, note }, read) });
            Assert.Equal(new[] { "Host=Alex", "Note=Hi" }, stored().Select(t => t.Key + "=" + t.Value));
        }
    }
}
