/*
 * Reads as-run data from the MySQL table reports_asrun. GetClips returns one AsRun per row whose
 * promo name is not NULL, and GetClipNames returns the distinct promo names, optionally narrowed
 * by channel, client and program id. Each call opens its own connection from GetMySQLConnection
 * and closes it before returning. On any failure the exception and the HTML-encoded SQL go to
 * ErrorHelper.ReportError, and a RecordedException with a fixed message is thrown; the caught
 * exception is not attached to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using MySql.Data.MySqlClient;
using System.ComponentModel;
using Flow.Common;
using Flow.Data;
using System.Web;


namespace Flow.FlowCode
{
    /// <summary>
    /// DataObject and DataObjectMethod let data-source designers find this class, with GetClips
    /// offered as the default select method.
    /// </summary>
    [DataObject]
    public class AsRunDAO : BaseDAO
    {
        #region AsRunCRUD
        /// <summary>
        /// Get an entire list of all available clips
        /// </summary>
        /// <returns></returns>
        [DataObjectMethod(DataObjectMethodType.Select, true)]
        public List<AsRun> GetClips()
        {
            // DISTINCT covers all nine columns including id, so it removes only rows identical in
            // every column.
            string MySQLString = "SELECT DISTINCT `id`, `ar_start`, `ar_promoname`, `ar_end`, `ar_clientID`, `ar_channelID`, `ar_programID`, `reconkey`, `status` FROM `reports_asrun`;";
            try
            {
                List<AsRun> results = new List<AsRun>();

                using (MySqlConnection sqlConnection = GetMySQLConnection())
                {
                    using (MySqlCommand sqlCommand = new MySqlCommand(MySQLString, sqlConnection))
                    {
                        sqlConnection.Open();
                        using (MySqlDataReader dataReader = sqlCommand.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                AsRun nextResult = null;

                                // Rows with a NULL promo name are skipped. The other columns are
                                // read with non-nullable getters, so a NULL id, time or numeric id
                                // makes GetInt32 or GetDateTime throw and the whole call fails
                                // through the catch.
                                if (dataReader[2] != DBNull.Value)
                                {
                                    // Argument order follows the constructor, not the column
                                    // order: id, start, name, end, then client, channel and
                                    // program ids.
                                    nextResult = new AsRun(dataReader.GetInt32(0),
                                                                 dataReader.GetDateTime(1),
                                                                 dataReader.GetString(2),
                                                                 dataReader.GetDateTime(3),
                                                                 dataReader.GetInt32(4),
                                                                 dataReader.GetInt32(5),
                                                                 dataReader.GetInt32(6));
                                    // Columns 7 and 8 may be NULL, so they are read through
                                    // GetNullableString instead of GetString.
                                    nextResult.Reconkey = GetNullableString(dataReader, 7);
                                    nextResult.Status = GetNullableString(dataReader, 8);
                                    results.Add(nextResult);
                                }
                            }
                        }
                        sqlConnection.Close();
                    }
                }
                return results;
            }
            catch (Exception e)
            {
                // The query text is HTML-encoded before it is passed to the error report.
                ErrorHelper.ReportError(e, HttpUtility.HtmlEncode(MySQLString));
                throw new RecordedException("An error occurred while retrieving the clip list. Details will be added to the error report.");
            }
        }
        #endregion

        /// <summary>
        /// Gets all AsRun Names
        /// </summary>
        /// <returns></returns>
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public List<string> GetClipNames(int channelID = 0, int clienID = 0, int programID = 0)
        {
            // Starts as the unfiltered query; any WHERE clause is appended below, and the command
            // text is replaced once the filters are known.
            StringBuilder queryStr = new StringBuilder(@"SELECT DISTINCT `ar_promoname` FROM `reports_asrun`");
            try
            {
                List<string> results = new List<string>();

                using (MySqlConnection sqlConnection = GetMySQLConnection())
                {
                    using (MySqlCommand sqlCommand = new MySqlCommand(queryStr.ToString(), sqlConnection))
                    {
                        // Each non-zero id adds one equality condition and a matching parameter,
                        // so ids go into the command as parameters, not into the SQL text.
                        List<string> filters = new List<string>();

                        // An id of 0 means no filter for that column, so rows whose id is 0 cannot
                        // be selected on their own.
                        if (channelID != 0)
                        {
                            filters.Add("`ar_channelID` = @channelID");
                            sqlCommand.Parameters.AddWithValue("@channelID", channelID);
                        }
                        if (clienID != 0)
                        {
                            filters.Add("`ar_clientID` = @clientID");
                            sqlCommand.Parameters.AddWithValue("@clientID", clienID);
                        }
                        if (programID != 0)
                        {
                            filters.Add("`ar_programID` = @programID");
                            sqlCommand.Parameters.AddWithValue("@programID", programID);
                        }
                        if (filters.Count > 0)
                        {
                            int i = 0;
                            foreach (string filter in filters)
                            {
                                // The first filter is preceded by WHERE and each later one by AND.
                                // Example: channelID 5 and programID 9 give "... WHERE
                                // `ar_channelID` = @channelID AND `ar_programID` = @programID".
                                if (i == 0)
                                {
                                    queryStr.Append(" WHERE ");
                                }
                                else if (i < filters.Count)
                                {
                                    queryStr.Append(" AND ");
                                }
                                queryStr.Append(filter);
                                i++;
                            }
                        }
                        // Replaces the text given to the constructor; the parameters already added
                        // stay on the command.
                        sqlCommand.CommandText = queryStr.ToString();

                        sqlConnection.Open();
                        using (MySqlDataReader dataReader = sqlCommand.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                // NULL promo names are left out, so the list holds only non-null
                                // strings, at most one of each because of DISTINCT.
                                if (dataReader[0] != DBNull.Value)
                                {
                                    results.Add(dataReader.GetString(0));
                                }
                            }
                        }
                        sqlConnection.Close();
                    }
                }
                return results;
            }
            catch (Exception e)
            {
                // The encoded text includes any filters appended before the failure.
                ErrorHelper.ReportError(e, HttpUtility.HtmlEncode(queryStr));
                throw new RecordedException("An error occurred while retrieving the clip name list. Details will be added to the error report.");
            }
        }
    }
}
