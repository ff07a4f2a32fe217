/*
 * Loads one channel's master schedule rows that could touch a time window and keeps only those of
 * the wanted resource types that really overlap it. The query is a coarse filter: recurring
 * masters pass whatever their end, because a later occurrence can reach the window. The
 * constructor expands each row's occurrences in memory and drops rows with none left. Tag extras
 * are loaded for the kept items only after the reader has been disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Flow.Common;
using MySql.Data.MySqlClient;
using Telerik.Web.UI;

namespace Flow.FlowCode
{
    /// <summary>
    /// The master schedule items of one channel and of the given resource types that are on air
    /// at some time inside a window. Each item's FilteredOccurences holds the start times of its
    /// occurrences that overlap the window: its own start when it does not recur.
    /// </summary>
    public class ScheduleItemCollection
    {
        /// <summary>
        /// Columns are read by position, so this order is the contract: 0 id, 1 title, 2 resource,
        /// 3 type, 4 start, 5 end, 6 rule, 7 parent, 8 live, 9 tag time, 10 countdown, 11 rating,
        /// 12 client, 13 user name ('' with no user).
        /// </summary>
        private const string LoadSql = @"SELECT m.id, resourceTitle, resourceID, resourceTypeID, startTime, endTime, recurrenceRule, recurrenceParentID, isLive, tagTime, countdownTo, rating, clientID, IFNULL(u.usr_username, '') FROM master_schedule m LEFT JOIN sr_users u ON u.ID = m.userModified WHERE resourceChannel=@channelId AND startTime < @end AND (IFNULL(recurrenceRule, '') <> '' OR IFNULL(endTime, startTime + INTERVAL 30 MINUTE) > @start) ORDER BY startTime, m.id;";

        public List<ScheduleItem> ScheduleItems { get; private set; }

        public ScheduleItemCollection()
        {
            ScheduleItems = new List<ScheduleItem>();
        }

        /// <summary>
        /// Every item gets the same isEditable flag; start and end bound the window, with start
        /// inclusive for occurrence starts and end exclusive.
        /// </summary>
        public ScheduleItemCollection(DateTime start, DateTime end, ResourceItemCollection types, int channelId, bool isEditable) : this()
        {
            // The type filter runs per row in memory rather than in the SQL.
            List<int> typeIds = types.GetCollection.Select(t => t.Id).ToList();
            using (MySqlConnection conn = QuickDataHelper.GetMySqlServerDBConnection("FlowConnection"))
            using (MySqlCommand cmd = new MySqlCommand(LoadSql, conn))
            {
                cmd.Parameters.AddWithValue("@channelId", channelId);
                cmd.Parameters.AddWithValue("@start", start);
                cmd.Parameters.AddWithValue("@end", end);
                conn.Open();
                using (MySqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        if (!typeIds.Contains(dr.GetInt32(3)))
                            continue;
                        DateTime itemStart = dr.GetDateTime(4);
                        // A missing end gives a 30-minute item, as in ScheduleList.
                        DateTime itemEnd = dr.IsDBNull(5) ? itemStart.AddMinutes(30) : dr.GetDateTime(5);
                        // A rule that Telerik cannot parse yields null, so that row is treated
                        // like a non-recurring one.
                        RecurrenceRule rule = dr.IsDBNull(6) ? null : RecurrenceRule.TryParse(dr.GetString(6));
                        // A parent id wins over a rule: a row with both is an Exception, never a
                        // Master.
                        RecurrenceState state = !dr.IsDBNull(7) ? RecurrenceState.Exception
                            : rule != null ? RecurrenceState.Master : RecurrenceState.NotRecurring;

                        var item = new ScheduleItem(dr.GetString(1), itemStart, itemEnd, channelId, dr.GetInt32(2),
                            (TalmeviaType)dr.GetInt32(3), dr.IsDBNull(11) ? null : dr.GetString(11), rule, state, isEditable);
                        item.ID = dr.GetInt32(0);
                        item.RecurrenceParentID = dr.IsDBNull(7) ? null : (object)dr.GetInt32(7);
                        item.IsLive = dr.GetBoolean(8);
                        // The column's text form is parsed, so text that is not a TimeSpan throws
                        // and ends the whole load.
                        item.TagTime = dr.IsDBNull(9) ? (TimeSpan?)null : TimeSpan.Parse(dr.GetValue(9).ToString());
                        item.CountdownTo = dr.IsDBNull(10) ? (DateTime?)null : dr.GetDateTime(10);
                        item.SponsorId = dr.IsDBNull(12) ? (int?)null : dr.GetInt32(12);
                        item.UserModifiedName = dr.GetString(13);

                        // Each occurrence is given the master's own length.
                        TimeSpan duration = item.EndTime - item.StartTime;
                        var occurrences = new List<DateTime>();
                        if (item.RecurrenceState == RecurrenceState.Master)
                        {
                            // The break relies on occurrences coming in ascending order. For a
                            // 10:00–12:00 window and a 1-hour item, 9:30 is kept because it ends
                            // at 10:30, and 12:00 stops the loop.
                            foreach (DateTime occurrence in item.RecurrenceRule.Occurrences)
                            {
                                if (occurrence >= end) break;
                                if (occurrence + duration > start) occurrences.Add(occurrence);
                            }
                        }
                        else if (item.EndTime > start)
                        {
                            occurrences.Add(item.StartTime);
                        }
                        // A master whose occurrences all fall outside the window is dropped.
                        if (occurrences.Count == 0)
                            continue;
                        item.FilteredOccurences = occurrences;
                        ScheduleItems.Add(item);
                    }
                }
            }
            // Tags are read once the reader is closed.
            foreach (ScheduleItem item in ScheduleItems)
                item.LoadOthersScheduleExtras(item.ID);
        }
    }
}
