using System;
using MySql.Data.MySqlClient;

namespace Flow.Common
{
    /// <summary>
    /// Records an error in sr_errors, where ErrorLogDAO and the error report read it, and marks
    /// the exception as recorded. It never throws: most callers sit in catch blocks.
    /// </summary>
    public static class ErrorHelper
    {
        public static void ReportError(Exception ex, string localMessage)
        {
            try
            {
                if (ex != null && !ex.Data.Contains(RecordedException.RecordedKey))
                {
                    ex.Data.Add(RecordedException.RecordedKey, "True");
                }

                using (MySqlConnection conn = QuickDataHelper.GetMySqlServerDBConnection())
                using (MySqlCommand cmd = new MySqlCommand("INSERT INTO sr_errors (err_date, err_source, err_msg, err_e, err_localmsg) VALUES (@date, @source, @msg, @e, @localmsg);", conn))
                {
                    cmd.Parameters.AddWithValue("@date", DateTime.Now);
                    cmd.Parameters.AddWithValue("@source", ex == null ? "" : (ex.Source ?? ""));
                    cmd.Parameters.AddWithValue("@msg", ex == null ? "" : ex.Message);
                    cmd.Parameters.AddWithValue("@e", ex == null ? "" : ex.ToString());
                    cmd.Parameters.AddWithValue("@localmsg", localMessage ?? "");
                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception)
            {
                // the error log itself is out of reach: nothing more can be recorded
            }
        }
    }
}
