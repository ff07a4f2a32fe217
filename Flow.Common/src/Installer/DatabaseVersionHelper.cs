/*
 * Reads version facts from MySQL. It returns the newest entry in the smc_versions table through
 * the FlowConnection connection, and whether the server offers the utf8mb4 character set, which
 * the installer uses as the CharSet of its connection strings.
 */
using MySql.Data.MySqlClient;
using System;

namespace Flow.Common.Installer
{
    public static class DatabaseVersionHelper
    {
        public static string GetLatestVersion()
        {
            string retVal = string.Empty;

            using (MySqlConnection dbc = QuickDataHelper.GetMySqlServerDBConnection("FlowConnection"))
            {
                try
                {
                    dbc.Open();

                    // Takes the row with the highest ID. Any failure while opening, querying or
                    // reading is replaced by an exception that names smc_versions, and the
                    // original error is discarded.
                    using (MySqlDataReader dr = QuickDataHelper.GetMySqlDataReader(dbc, "SELECT * FROM smc_versions ORDER BY ID DESC LIMIT 1;", null))
                    {
                        dr.Read();
                        retVal = dr["version"].ToString();
                    }

                    dbc.Close();
                }
                catch
                {
                    throw new Exception("Likely unable to find the smc_versions table. Check that conversion was done and the table exists");
                }
            }

            return retVal;
        }

        public static string GetUtfVersion(string dbLocationIn, string dbPort, string dbLoginIn, string dbPasswordIn)
        {
            // Starts at utf8 and switches to utf8mb4 only when SHOW CHARACTER SET returns a row. A
            // failed connection or query also yields utf8, so callers never see an exception.
            string retVal = "utf8";
            string cs = string.Format("server={0};port={1};uid={2};pwd={3};pooling=true;respect binary flags=false;default command timeout=600", dbLocationIn, dbPort, dbLoginIn, dbPasswordIn);

            try
            {
                using (MySqlConnection conn = new MySqlConnection(cs))
                {
                    conn.Open();

                    using (MySqlCommand command = new MySqlCommand("SHOW CHARACTER SET LIKE 'utf8mb4';", conn))
                    {
                        using (MySqlDataReader dr = command.ExecuteReader())
                        {
                            if (dr.HasRows)
                            {
                                retVal = "utf8mb4";
                            }
                        }
                    }

                    conn.Close();
                }
            }
            catch (Exception)
            {
                retVal = "utf8";
            }

            return retVal;
        }
    }
}
