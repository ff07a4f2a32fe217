/*
 * Builds a ResourceOptions set of flags for one resource of a given TalmeviaType. Programs get
 * fixed flags with no query. Other types read the countdown, tag-time and end-time flags from the
 * resource's own table joined with master_schedule_resource_types. Any flag that is not set stays
 * false.
 */
using Flow.Common;
using Flow.Data;
using MySql.Data.MySqlClient;

namespace Flow.FlowCode
{
    public class ResourceOptionsDAO : BaseDAO
    {
        public ResourceOptions GetResourceOptions(TalmeviaType type, int resourceId)
        {
            var options = new ResourceOptions();

            // Programs are hard-coded
            if (type == TalmeviaType.Programs)
            {
                options.HasRating = true;
                options.HasLive = true;
                options.HasDuration = true;
                return options;
            }

            // Programs have already returned, so only types other than Bugs and Programs get the
            // client toggle.
            if (type != TalmeviaType.Bugs)
                options.HasClient = true;

            // Handle other types (bugs do not have Countdown values, so that last column is dynamic)
            const string sql = "SELECT {0} `hasCountdown`, r.`nextTags`,t. `displaysEndTime` FROM `{1}` r, `master_schedule_resource_types` t WHERE r.`ID` = @resourceId AND t.`id` = @typeId;";
            // For Bugs, {0} is empty, so the real hasCountdown column is read. For any other type
            // it becomes "0 AS ", which makes the first column a constant 0 and leaves
            // HasCountDown false.
            var bugs = type == TalmeviaType.Bugs ? "" : "0 AS ";

            // Special Settings based on type
            options.HasExpiry = type == TalmeviaType.Lower3rds || type == TalmeviaType.Lower3rdTails;

            using (var conn = GetMySQLConnection())
            {
                conn.Open();
                using (var cmd = new MySqlCommand(string.Format(sql, bugs, ResourceDAO.GetTableName(type)), conn))
                {
                    cmd.Parameters.AddWithValue("resourceId", resourceId);
                    // The enum's integer value is used as the id in
                    // master_schedule_resource_types, so the two must agree.
                    cmd.Parameters.AddWithValue("typeId", (int)type);

                    using (var reader = cmd.ExecuteReader())
                    {
                        // With no matching row, the three database-driven flags keep their default
                        // value of false.
                        if (reader.Read())
                        {
                            options.HasCountDown = reader.GetBoolean(0);
                            options.HasTagTime = reader.GetBoolean(1);
                            options.HasEndTime = reader.GetBoolean(2);
                        }
                    }
                }
            }
            return options;
        }
    }

    public class ResourceOptions
    {
        public bool HasCountDown;
        public bool HasDuration;
        public bool HasEndTime;
        public bool HasExpiry;
        public bool HasLive;
        public bool HasRating;
        public bool HasTagTime;

        // Client UI Toggle
        public bool HasClient;
    }
}
