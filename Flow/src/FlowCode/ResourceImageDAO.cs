using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Web;
using Flow.Data;
using MySql.Data.MySqlClient;

namespace Flow.FlowCode
{
    public class ResourceImageDAO : BaseDAO
    {
        // Whitelist for thumbnail tables to avoid SQL Injection
        static readonly List<string> ValidThumbnailTableNames = new List<string> { "bug", "bumper", "next", "lower3rd", "snipe" };

        /// <summary>
        /// Returns null for an unknown table or on error, and an empty array when no row or blob is
        /// found.
        /// </summary>
        public byte[] GetThumbnail(string resourceTableName, int sceneId)
        {
            if (!ValidThumbnailTableNames.Contains(resourceTableName))
            {
                return null;
            }
            // The table name comes from the whitelist and sceneId is an int, so the formatted SQL
            // holds only known values.
            string sql = string.Format("SELECT `id`, `thumbnail` FROM {0} WHERE `id`={1};", resourceTableName, sceneId);
            var thumbnail = new byte[0];
            try
            {
                using (var conn = GetMySQLConnection())
                {
                    using (var cmd = conn.CreateCommand())
                    {
                        conn.Open();
                        cmd.CommandText = sql;
                        using (var reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                GetNullableBlob(reader, 1, ref thumbnail);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, HttpUtility.HtmlEncode(sql));
                thumbnail = null;
            }
            return thumbnail;
        }
    }

}
