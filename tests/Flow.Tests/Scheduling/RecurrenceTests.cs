/*
 * Saves recurring bug items through ScheduleDAO and checks the rows expanded into bug_schedule,
 * the rule read back through ScheduleList, what the provider feeds a RadScheduler, and the refusal
 * of bad rules. All dates hang off Start, yesterday at 20:00, so expected days are offsets from
 * today, and each item gets a random channel so channel queries see only it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using Flow.Common;
using Flow.FlowCode;
using MySql.Data.MySqlClient;
using Telerik.Web.UI;
using Xunit;

namespace Flow.Tests.Scheduling
{
    public class RecurrenceTests
    {
        private static readonly DateTime Start = DateTime.Today.AddDays(-1).AddHours(20);


        /// <summary>
        /// Midnight of the given day in iCalendar date-time form.
        /// </summary>
        private static string Day(int offset) { return DateTime.Today.AddDays(offset).ToString("yyyyMMdd'T'HHmmss"); }

        private static string Rule(string rrule, string exdate = null)
        {
            // Lines are joined with CRLF, and EXDATE is added only when given.
            return "DTSTART:" + Start.ToString("yyyyMMdd'T'HHmmss") + "\r\nRRULE:" + rrule + (exdate == null ? "" : "\r\nEXDATE:" + exdate);
        }

        /// <summary>A bug master item saved through ScheduleDAO on a channel of its own (yesterday 20:00-20:30).</summary>
        private static ScheduleItem SaveBug(string ruleText, out int channel)
        {
            TestWeb.NewContext();
            // A random channel from 100000 to 899999 keeps this item apart from others in channel
            // queries.
            channel = new Random().Next(100000, 900000);
            var item = new ScheduleItem("Bug", Start, Start.AddMinutes(30), channel, 1, TalmeviaType.Bugs,
                RecurrenceRule.TryParse(ruleText), RecurrenceState.Master);
            // Insert takes the item by ref, and the callers read its ID afterwards.
            new ScheduleDAO().Insert(ref item);
            return item;
        }

        /// <summary>
        /// Runs sql with the item's id and returns the first column of each row as dates.
        /// </summary>
        private static List<DateTime> Column(string sql, int id)
        {
            var values = new List<DateTime>();
            using (MySqlConnection cnn = QuickDataHelper.GetMySqlServerDBConnection("FlowConnection"))
            {
                cnn.Open();
                using (MySqlDataReader dr = QuickDataHelper.GetMySqlDataReader(cnn, sql, new Dictionary<string, object> { { "id", id } }))
                    while (dr.Read()) values.Add(dr.GetDateTime(0));
            }
            return values;
        }

        public static IEnumerable<object[]> Rules()
        {
            // daily with a count; weekly on today, tomorrow and the day after until the day after; daily with today left out
            yield return new object[] { Rule("FREQ=DAILY;COUNT=3"), new[] { -1, 0, 1 } };
            // Two-letter weekday codes, as BYDAY needs, for today and the next two days.
            string days = string.Join(",", new[] { 0, 1, 2 }.Select(d => DateTime.Today.AddDays(d).DayOfWeek.ToString().Substring(0, 2).ToUpperInvariant()));
            // UNTIL is midnight of day 2, so day 2 at 20:00 is past it and only days 0 and 1
            // remain.
            yield return new object[] { Rule("FREQ=WEEKLY;BYDAY=" + days + ";UNTIL=" + Day(2)), new[] { 0, 1 } };
            // EXDATE is today at 20:00, which drops day 0; the rows expected stop at day 2.
            yield return new object[] { Rule("FREQ=DAILY", Start.AddDays(1).ToString("yyyyMMdd'T'HHmmss")), new[] { -1, 1, 2 } };
        }

        [Theory]
        [MemberData(nameof(Rules))]
        public void AMasterWithARuleIsExpandedIntoBugScheduleRows(string rule, int[] days)
        {
            int channel;
            ScheduleItem item = SaveBug(rule, out channel);

            // Each expected day has one row starting at 20:00 and ending 30 minutes later.
            Assert.Equal(days.Select(d => DateTime.Today.AddDays(d).AddHours(20)), Column("SELECT start FROM bug_schedule WHERE msid=@id ORDER BY start;", item.ID));
            Assert.Equal(days.Select(d => DateTime.Today.AddDays(d).AddHours(20).AddMinutes(30)), Column("SELECT end FROM bug_schedule WHERE msid=@id ORDER BY start;", item.ID));
        }

        [Fact]
        public void TheStoredRuleIsReadBackIntoAScheduleItem()
        {
            int channel;
            // Every second day four times gives Start, +2, +4 and +6; the EXDATE at +2 leaves
            // three occurrences.
            ScheduleItem saved = SaveBug(Rule("FREQ=DAILY;INTERVAL=2;COUNT=4", Start.AddDays(2).ToString("yyyyMMdd'T'HHmmss")), out channel);
            // With the session on this item's channel, Single expects just this master.
            HttpContext.Current.Session["currentChannel"] = channel;

            Appointment stored = new ScheduleList().AllDataAppointment(null).Single();
            var read = new ScheduleItem(stored);

            Assert.Equal(RecurrenceState.Master, read.RecurrenceState);
            Assert.True(read.RecurrenceRule.Pattern == saved.RecurrenceRule.Pattern);
            Assert.Equal(new[] { Start, Start.AddDays(4), Start.AddDays(6) }, read.RecurrenceRule.Occurrences);
        }

        [Fact]
        public void TheProviderGivesTheSchedulerTheAppointmentsOfItsRange()
        {
            int channel;
            ScheduleItem master = SaveBug(Rule("FREQ=DAILY;COUNT=3"), out channel);
            HttpContext.Current.Session["currentChannel"] = channel;
            var provider = new ScheduleDAO();
            // Day view of tomorrow, so the one occurrence in range is tomorrow at 20:00.
            var scheduler = new RadScheduler { Provider = provider, SelectedDate = DateTime.Today.AddDays(1), SelectedView = SchedulerViewType.DayView };

            scheduler.Rebind();

            Appointment occurrence = scheduler.Appointments.Single(a => a.RecurrenceState == RecurrenceState.Occurrence);
            Assert.Equal(DateTime.Today.AddDays(1).AddHours(20), occurrence.Start);
            Assert.Equal(master.ID, occurrence.RecurrenceParentID);
            // One resource type, "Flow", with a resource keyed 1; asking for any other type
            // throws.
            Assert.Equal("Flow", provider.GetResourceTypes(scheduler).Single().Name);
            Assert.Contains(provider.GetResourcesByType(scheduler, "Flow"), r => r.Key.Equals(1) && r.Type == "Flow");
            Assert.Throws<InvalidOperationException>(() => provider.GetResourcesByType(scheduler, "Other"));
        }

        [Fact]
        public void ABadOrIncompleteRuleIsRefused()
        {
            TestWeb.NewContext();
            // SOMETIMES is no valid frequency, so the rule reads as null.
            var appointment = new Appointment { ID = 1, Start = Start, End = Start.AddMinutes(30), RecurrenceRule = "RRULE:FREQ=SOMETIMES" };
            appointment.Resources.Add(new Resource("Flow", 1, "Bug"));
            Assert.Null(new ScheduleItem(appointment).RecurrenceRule);

            var editor = new RadSchedulerRecurrenceEditor();
            ((CheckBox)editor.FindControl("RecurrentAppointment")).Checked = true;
            ((DropDownList)editor.FindControl("RepeatFrequency")).SelectedValue = "Weekly";
            string message = null;
            Assert.False(TalmeviaHelper.IsRecurrenceRuleComplete(editor, ref message));
            Assert.Contains("did not complete", message);
        }
    }
}
