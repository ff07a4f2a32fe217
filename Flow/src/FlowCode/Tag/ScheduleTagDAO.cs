/*
 * Reads and writes the dynamic field values of master schedule items, with field definitions taken
 * from a tag table chosen by resource type. A read joins the values to that table. A write runs in
 * one transaction on one reused command: it optionally deletes the item's existing values, then
 * inserts each given value and writes the new row ids and schedule id back into the passed
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Flow.Data;
using MySql.Data.MySqlClient;

namespace Flow.FlowCode.Tag
{
    /// <summary>
    /// Reads and writes the `master_schedule_tag` values of one resource type's schedule items.
    /// </summary>
    public class ScheduleTagDAO : BaseDAO
    {
        private const string InsertSql = "INSERT INTO `master_schedule_tag` (`scheduleID`, `tagID`, `value`) VALUES (@msid, @tagId, @value);";
        private const string DeleteSql = "DELETE FROM `master_schedule_tag` WHERE `scheduleID` = @msid;";
        /// <summary>
        /// Prefix of the `{0}_tag` table; it is fixed once in the constructor.
        /// </summary>
        private readonly string tableName;

        public ScheduleTagDAO(TalmeviaType resourceType)
        {
            tableName = ResourceDAO.GetTableName(resourceType);
        }

        public List<ScheduleTag> GetMasterScheduleTags(int msid)
        {
            // The table name is formatted in because identifiers cannot be parameters. The inner
            // join drops values whose tagID has no row in that table.
            string sql = string.Format("SELECT m.`ID`, m.`tagID`, t.`key`, t.`type`, m.`value` FROM `master_schedule_tag` m JOIN `{0}_tag` t ON m.`tagID` = t.`ID` WHERE m.`scheduleID` = @msid ORDER BY t.`order`, m.`ID`;", tableName);
            var list = new List<ScheduleTag>();
            try
            {
                using (MySqlConnection conn = GetMySQLConnection())
                using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("msid", msid);
                    conn.Open();
                    using (MySqlDataReader r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            var st = new ScheduleTag { Id = r.GetInt32(0), ScheduleId = msid, Value = GetNullableString(r, 4), TagTable = tableName };
                            st.Tag.Id = r.GetInt32(1);
                            st.Tag.Key = r.GetString(2);
                            // This query reads no display name, so Name repeats Key.
                            st.Tag.Name = st.Tag.Key;
                            st.Tag.DataType = r.GetString(3);
                            list.Add(st);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The SQL is logged HTML-encoded, and the original exception is rethrown with its
                // stack intact.
                ReportError(ex, HttpUtility.HtmlEncode(sql));
                throw;
            }
            return list;
        }

        /// <summary>
        /// Existing values are kept, and each call inserts new rows.
        /// </summary>
        public void AddMasterScheduleTags(int msid, List<ScheduleTag> tags)
        {
            Write(msid, tags, false);
        }

        /// <summary>
        /// Replaces the item's stored values with the given ones.
        /// </summary>
        public void UpdateMasterScheduleTags(int msid, List<ScheduleTag> tags)
        {
            Write(msid, tags, true);
        }

        /// <summary>
        /// With replace true, an empty list clears every value. The commit comes only after all
        /// inserts, so any failure disposes the uncommitted transaction and the delete is rolled
        /// back too.
        /// </summary>
        private void Write(int msid, List<ScheduleTag> tags, bool replace)
        {
            try
            {
                using (MySqlConnection conn = GetMySQLConnection())
                {
                    conn.Open();
                    using (MySqlTransaction trx = conn.BeginTransaction())
                    using (MySqlCommand cmd = new MySqlCommand(DeleteSql, conn, trx))
                    {
                        cmd.Parameters.AddWithValue("msid", msid);
                        if (replace)
                            cmd.ExecuteNonQuery();
                        // The msid parameter stays bound from the delete and is reused by the
                        // insert.
                        cmd.CommandText = InsertSql;
                        // The parameters are added once and rebound for each tag.
                        cmd.Parameters.AddWithValue("tagId", 0);
                        cmd.Parameters.AddWithValue("value", null);
                        foreach (ScheduleTag st in tags)
                        {
                            st.ScheduleId = msid;
                            cmd.Parameters["tagId"].Value = st.Tag.Id;
                            // An empty string is stored as NULL, just like null.
                            cmd.Parameters["value"].Value = string.IsNullOrEmpty(st.Value) ? null : st.Value;
                            cmd.ExecuteNonQuery();
                            st.Id = GetAssignedId(cmd);
                        }
                        trx.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                // InsertSql is logged even when the delete was the step that failed.
                ReportError(ex, HttpUtility.HtmlEncode(InsertSql));
                throw;
            }
        }
    }
}
