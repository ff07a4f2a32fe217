/*
 * Runs MySQL queries and commands over connections built from named connection strings in the
 * application configuration, defaulting to "FlowConnection". Read helpers open a connection, get a
 * reader through GetMySqlDataReader and take the first row. Write helpers create, open and close
 * their own connection on each call. Most methods report failures through ErrorHelper.ReportError
 * and carry on with a default value, while GetObjectsFromATable and GetMySqlDataReader let
 * exceptions reach the caller. The class also caches the configured database user name, uses it to
 * check the EXECUTE privilege into the shared DbExecutePermission flag, and formats dates as MySQL
 * literals.
 */
using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using System.Configuration;

namespace Flow.Common
{
    public static class QuickDataHelper
    {
        // This is a very frequent call to use. Leave it alone.
        public static object GetASingleObjectFromATable(string sqlIn, string returnWhat, IDictionary<string,object> sqlParameters = null)
        {
            // Stays null when no row comes back or anything fails. A SQL NULL in the column
            // arrives as DBNull.Value, which passes the null check and is returned.
            object retVal = null; 
            using (var conn = GetMySqlServerDBConnection())
            {
                try
                {
                    conn.Open();
                    // GetMySqlDataReader rethrows after reporting, so a failing query lands in the
                    // catch below and the method returns null.
                    using (var reader = GetMySqlDataReader(conn, sqlIn, sqlParameters))
                    {
                        // Only the first row is read; any further rows are ignored.
                        if ((reader.Read()) && (reader[returnWhat] != null))
                        {
                            retVal = reader[returnWhat];
                        }
                    }
                    conn.Close();

                }
                catch (Exception ex)
                {
                    ErrorHelper.ReportError(ex, sqlIn);
                }
            } // end if
            return retVal;
        } // end method

        public static string[] GetObjectsFromATable(string SQLIn, string[] returnWhat)
        {
            string NOITEM = "NO RECORD";
            // GetUpperBound(0) + 1 equals the array length, giving one result slot per requested
            // column.
            int numItems = returnWhat.GetUpperBound(0) + 1;
            string[] retVal = new string[numItems];
            // Marks the no-row case. With returnWhat {"a","b"} and an empty result, the caller
            // gets {"NO RECORD", null}. When a row exists, every slot is overwritten with the
            // column text.
            retVal[0] = NOITEM;

            using (var conn = GetMySqlServerDBConnection())
            {
                // There is no catch in this method, so connection and query errors propagate to
                // the caller.
                conn.Open();
                using (var reader = GetMySqlDataReader(conn, SQLIn,null))
                {
                    if ((reader.Read()) && (reader[returnWhat[0]] != null))
                    {
                        for (int i = 0; i < numItems; i++)
                        {
                            // Every named column must exist in the result set. A NULL column
                            // becomes an empty string through DBNull's ToString.
                            retVal[i] = reader[returnWhat[i]].ToString();
                        }
                    }
                }
                conn.Close();
            }
            return retVal;
        } // end method

        /// <summary>
        /// Expects connIn to be open already. The caller owns both the connection and the returned
        /// reader and must dispose them, as the other methods here do with using blocks.
        /// </summary>
        public static MySqlDataReader GetMySqlDataReader(MySqlConnection connIn, string sqlIn, IDictionary<string,object> sqlParameters=null)
        {
            MySqlDataReader myReader = null;
             
            try
            {
                using (var cmd = new MySqlCommand(sqlIn, connIn))
                {
                    if (sqlParameters!=null)
                    {
                        foreach (var sqlParameter in sqlParameters)
                        {
                            // Each dictionary key becomes a parameter name and its value is bound
                            // as it is; the SQL text refers to it with an @ prefix, as "@grantee"
                            // does below.
                            cmd.Parameters.AddWithValue(sqlParameter.Key, sqlParameter.Value);
                        }
                    }
                    myReader = cmd.ExecuteReader();
                }
            }
            catch (Exception e)
            {
                ErrorHelper.ReportError(e, sqlIn);
                // On failure pass the error on to the calling
                // pages to reveal the issue.
                throw;
            }
            return myReader;
        } // end method

        /// <summary>
        /// Returns an unopened connection, which callers open and dispose.
        /// </summary>
        public static MySqlConnection GetMySqlServerDBConnection(string connectionName = "FlowConnection")
        {
            var conn = new MySqlConnection(GetDBConnectionString(connectionName));
            return conn;

        } // end method

        /// <summary>
        /// Returns the database user name of the main connection string.
        /// </summary>
        /// <returns></returns>
        public static string GetMySqlUserName()
        {
            return dbUserName;
        }

        /// <summary>
        /// Set once, when the class is first used. If "FlowConnection" is missing from
        /// configuration, GetDBConnectionString throws during that initialization, which surfaces
        /// as a TypeInitializationException.
        /// </summary>
        private static readonly string dbUserName = GetDBConnectionUser("FlowConnection");

        /// <summary>
        /// Reads the named connection string from the application configuration.
        /// </summary>
        /// <param name="connectionNameIn"></param>
        /// <returns></returns>
        public static string GetDBConnectionString(string connectionNameIn)
        {
       
            ConnectionStringSettings css = ConfigurationManager.ConnectionStrings[connectionNameIn];

            // A missing name throws instead of returning null, so every helper that builds a
            // connection stops with this exception when the configuration lacks it.
            if (css == null)
            {
                throw new Exception(string.Format("Unable to load the connection string '{0}'!", connectionNameIn));
            }

            // ConnectionStringSettings.ToString returns its ConnectionString value.
            return css.ToString();
        } // end method

        public static string GetDBConnectionUser(string connectionNameIn)
        {
            MySqlConnectionStringBuilder sb = new MySqlConnectionStringBuilder(GetDBConnectionString(connectionNameIn));
            // Parses the configured connection string and returns only its user id part.
            return sb.UserID;
        }

        /// <summary>
        /// Runs a statement that has no parameters and returns nothing either way. Exceptions are
        /// caught; with reportError false they are dropped without a report.
        /// </summary>
        public static void SetDataRecord(string sqlIN, bool reportError = true)
        {
         
            try
            {
                using (var conn = GetMySqlServerDBConnection())
                {
                    using (var cmd = new MySqlCommand(sqlIN, conn))
                    {
                    conn.Open();
                    cmd.ExecuteNonQuery() ;
                    conn.Close();
                    }
                }
            }
            catch (Exception ex) // general Error handling
            {
                if (reportError)
                {
                    ErrorHelper.ReportError(ex, sqlIN);
                }
            }
        } // end Method


        /// <summary>
        /// Works like the overload above, but first binds each dictionary entry as a parameter. A
        /// null dictionary runs the SQL as it is.
        /// </summary>
        public static void SetDataRecord(string sqlIN, IDictionary<string,object> sqlParameters, bool reportError=true)
        {
          
            try
            {
                using (var conn = GetMySqlServerDBConnection())
                {
                    using (var cmd = new MySqlCommand(sqlIN, conn))
                    {

                    if (sqlParameters != null)
                    {
                        foreach (var sqlParameter in sqlParameters)
                        {
                            cmd.Parameters.AddWithValue(sqlParameter.Key, sqlParameter.Value);
                        }
                    }
                    conn.Open();
                    cmd.ExecuteNonQuery() ;
                    conn.Close();
                    }
                }
            }
            catch (Exception ex) // general Error handling
            {
                if (reportError)
                {
                    ErrorHelper.ReportError(ex, sqlIN);
                }
            }
        } // end Method

        /// <summary>
        /// The caller builds the command text and parameters, and this method supplies an open
        /// connection for the command.
        /// </summary>
        public static void RunCommand(MySqlCommand sComm)
        {
            // Need to assign a connection to the MySqlCommand for this to work.
            // Otherwise the execute and transactions do not work.
            using (var conn = GetMySqlServerDBConnection())
            {
              conn.Open();
              // Replaces any connection already on the command with this one, which is disposed
              // when the block ends.
              sComm.Connection = conn;
              try
              {
                  sComm.ExecuteNonQuery();
              }
              catch (Exception ex) // general Error handling
              {
                  // Execution failures are reported and swallowed. Failures while opening the
                  // connection happen before this try and propagate to the caller.
                  ErrorHelper.ReportError(ex, sComm.CommandText);
              }

              conn.Close();
            }
        }

        /// <summary>
        /// Returns true only when the connection opens and the query on sr_audit runs. Any
        /// exception, including a missing connection string, gives false.
        /// </summary>
        public static bool CheckForDatabase()
        {
            try
            {
               using (var conn = GetMySqlServerDBConnection())
               using (var cmd = new MySqlCommand("SELECT ID FROM sr_audit LIMIT 1; ", conn))
               {
                   conn.Open();
                   cmd.ExecuteScalar();
               }
            }
            catch
            {
                return false;
            }
            return true;
        } // end method

        /// <summary>
        /// Polls the database to check for db execute permission. Then sets an internal static var.
        /// Static here so we can poll on login anywhere the preferences are 
        /// </summary>
        /// <returns>True if the user has it.</returns>
        public static bool DbExecutePermission = false;
        /// <summary>
        /// Matches the cached user name against grantee values in
        /// information_schema.user_privileges, which have the form 'user'@'host'. The LIKE pattern
        /// "'" + name + "'%" accepts any host. The result is stored in DbExecutePermission for
        /// later reads and also returned.
        /// </summary>
        public static bool RefreshDBExecutePermission()
            {
                try
                {
                    // verify that the database user has the EXECUTE privilege in the information_schema tables
                    var grantDict = new Dictionary<string, object>(1);
                    grantDict.Add("grantee", "'" + GetMySqlUserName() + "'%");
                    object test =GetASingleObjectFromATable(
                        "SELECT COUNT(*) AS CNT FROM information_schema.user_privileges WHERE grantee LIKE @grantee AND privilege_type = 'EXECUTE';",  "CNT", grantDict);

                    // GetASingleObjectFromATable returns null on failure, and
                    // Convert.ToInt32(null) is 0, so a failed query sets the flag to false instead
                    // of throwing. A count of 1 or more sets it to true.
                    DbExecutePermission = !(Convert.ToInt32(test) == 0);
                    
                    return DbExecutePermission;
                }
                catch
                {
                    // When an exception occurs before the assignment above, the shared flag keeps
                    // its previous value.
                    return false;
                }
            }
  

        /// <summary>
        /// Builds "yyyy-MM-dd HH:mm:ss" or "yyyy-MM-dd" text from the date parts. The year is not
        /// padded, so only four-digit years fill that shape.
        /// </summary>
        public static string MySqlDateConverter(DateTime myDate, bool includeTime =true)
        {
            if (includeTime)
                return String.Format("{0}-{1}-{2} {3}:{4}:{5}", myDate.Year, numericPad(myDate.Month), numericPad(myDate.Day), numericPad(myDate.Hour), numericPad(myDate.Minute), numericPad(myDate.Second));
            return String.Format("{0}-{1}-{2}", myDate.Year, numericPad(myDate.Month), numericPad(myDate.Day));
        }

        private static string numericPad(int digitIn)
        {
            // Adds a leading zero whenever the text is not two characters long: 7 becomes "07" and
            // 12 stays "12".
            return (digitIn.ToString().Length != 2) ? "0" + digitIn : digitIn.ToString();
        }

    } // end class


} // end namespace
