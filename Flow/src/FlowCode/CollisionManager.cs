using System;
using Flow.Common;
using MySql.Data.MySqlClient;

namespace Flow.FlowCode
{
    /// <summary>
    /// Finds the schedule items of a channel that overlap a master schedule item, using the
    /// occurrence rows ResourceDAO wrote to the type's _schedule table, and records each pair in
    /// `master_collision`.
    /// </summary>
    public static class CollisionManager
    {
        /// <summary>
        /// Programs may not overlap (a channel airs one program at a time); the graphics types
        /// may, and their collisions are recorded as allowed.
        /// </summary>
        public static bool IsCollisionAllowed(TalmeviaType resourceType)
        {
            return resourceType != TalmeviaType.Programs;
        }

        /// <summary>
        /// Replaces the collisions recorded for msid with the items of its channel that now
        /// overlap it, and returns their count.
        /// </summary>
        public static int SaveCollisions(int msid, TalmeviaType resourceType)
        {
            string table = ResourceDAO.GetTableName(resourceType) + "_schedule";
            string sql = string.Format(@"DELETE FROM master_collision WHERE msid1 = @msid OR msid2 = @msid;
INSERT INTO master_collision (msid1, msid2, channelId, startTime, allowed)
SELECT a.msid, b.msid, ma.resourceChannel, MIN(GREATEST(a.start, b.start)), @allowed
FROM {0} a
JOIN {0} b ON b.msid <> a.msid AND a.start < IFNULL(b.end, b.start) AND b.start < IFNULL(a.end, a.start)
JOIN master_schedule ma ON ma.id = a.msid
JOIN master_schedule mb ON mb.id = b.msid AND mb.resourceChannel = ma.resourceChannel
WHERE a.msid = @msid
GROUP BY a.msid, b.msid, ma.resourceChannel;", table);
            using (MySqlConnection conn = QuickDataHelper.GetMySqlServerDBConnection("FlowConnection"))
            using (MySqlCommand cmd = new MySqlCommand(sql, conn))
            {
                cmd.Parameters.AddWithValue("@msid", msid);
                cmd.Parameters.AddWithValue("@allowed", IsCollisionAllowed(resourceType) ? 1 : 0);
                conn.Open();
                cmd.ExecuteNonQuery();
                cmd.CommandText = "SELECT COUNT(*) FROM master_collision WHERE msid1 = @msid;";
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// Records the collisions of an item whose type may collide, and tells whether there are
        /// any.
        /// </summary>
        public static bool AllowedCollisionDetecter(int msid, TalmeviaType resourceType)
        {
            return SaveCollisions(msid, resourceType) > 0;
        }
    }
}
