/*
 * Counts and clears the error log table sr_errors. One method reads a single COUNT(*) value; the
 * other deletes every row over its own MySQL connection and returns how many rows went.
 */
using System;

namespace Flow.Data
{
    public class ErrorLogDAO : BaseDAO
    {
        public int GetErrorCount()
        {
            string countQuery = "SELECT COUNT(*) cnt FROM sr_errors";
            // The null dictionary passes no query parameters; the cnt value comes back as an
            // object, is turned into text and then parsed as an int.
            string count = Common.QuickDataHelper.GetASingleObjectFromATable(countQuery, "cnt", (System.Collections.Generic.IDictionary<string, object>)null).ToString();
            return Convert.ToInt32(count);
        }

        public int ClearErrorLog()
        {
            string sqlDelete = "DELETE FROM sr_errors";
            int rowsAffected = 0;

            using (System.Data.Common.DbConnection conn = GetMySQLConnection())
            {
                conn.Open();
                using (System.Data.Common.DbCommand myCommand = new MySql.Data.MySqlClient.MySqlCommand(sqlDelete, (MySql.Data.MySqlClient.MySqlConnection)conn))
                {
                    // With no WHERE clause every row is deleted, so the returned count is the
                    // whole log size just before the delete.
                    rowsAffected = myCommand.ExecuteNonQuery();
                }
                conn.Close();
            }

            return rowsAffected;
        }
    }
}
