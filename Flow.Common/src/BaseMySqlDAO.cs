/*
 * Adds MySQL helpers on top of the column readers: a connection factory for the "FlowConnection"
 * setting, access to auto-increment ids, parameters that send a sentinel value as NULL, command
 * runners and a retry loop for lock errors. The runners dispose the command they are given. They
 * report a MySqlException through ErrorHelper with the HTML-encoded SQL text.
 */
using System;
using System.Data;
using MySql.Data.MySqlClient;
using System.Data.Common;
using System.Threading;

namespace Flow.Common
{
    public abstract class BaseMySqlDAO : BaseDbDAO
    {
        /// <summary>
        /// Retry count for subclasses to pass as maxRetries to DeadlockRetry.
        /// </summary>
        protected const int DB_DEADLOCK_RETRY_COUNT = 3;

        protected MySqlConnection GetMySQLConnection()
        {
            return QuickDataHelper.GetMySqlServerDBConnection("FlowConnection");
        }

        /// <summary>
        /// Narrows the 64-bit LastInsertedId to int; a value above int.MaxValue throws
        /// OverflowException. A call with only cmd picks this overload, since the long version
        /// needs its optional parameter filled in.
        /// </summary>
        protected int GetAssignedId(MySqlCommand cmd)
        {
            return Convert.ToInt32(cmd.LastInsertedId);
        }

        /// <summary>
        /// Returns LastInsertedId as a long with no narrowing; the bool value does not change the
        /// result.
        /// </summary>
        protected long GetAssignedId(MySqlCommand cmd, bool returnLong = true)
        {
            return cmd.LastInsertedId;
        }

        /// <summary>
        /// A value equal to nullEquivalent is sent as NULL, so with the default of 0, an id of 0
        /// writes NULL while 12 writes 12.
        /// </summary>
        protected void SetNullableParameter(MySqlCommand cmd, string paramName, int paramValue, int nullEquivalent = 0)
        {
            if (paramValue == nullEquivalent)
                cmd.Parameters.AddWithValue(paramName, null);
            else
                cmd.Parameters.AddWithValue(paramName, paramValue);
        }

        protected void SetNullableParameter(MySqlCommand cmd, string paramName, uint paramValue, uint nullEquivalent = 0)
        {
            if (paramValue == nullEquivalent)
                cmd.Parameters.AddWithValue(paramName, null);
            else
                cmd.Parameters.AddWithValue(paramName, paramValue);
        }

        /// <summary>
        /// With the default of "", an empty string becomes NULL; a null paramValue is not equal to
        /// "", but it is passed on as null anyway.
        /// </summary>
        protected void SetNullableParameter(MySqlCommand cmd, string paramName, string paramValue, string nullEquivalent = "")
        {
            if (paramValue == nullEquivalent)
                cmd.Parameters.AddWithValue(paramName, null);
            else
                cmd.Parameters.AddWithValue(paramName, paramValue);
        }

        /// <summary>
        /// Runs a command and returns the resulting data in a new DataTable.
        /// </summary>
        protected DataTable RunCommand(MySqlCommand cmd)
        {
            // On a MySqlException the error is reported and then rethrown to the caller.
            DataTable res = new DataTable();

            // Fill opens and closes the connection itself, so no Open call is needed. The command
            // is disposed in finally, so the caller cannot reuse it.
            try
            {
                using (MySqlConnection conn = GetMySQLConnection())
                {
                    cmd.Connection = conn;
                    using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
                    {
                        da.Fill(res);
                    }
                }
            }
            catch (MySqlException dbExcp)
            {
                Flow.Common.ErrorHelper.ReportError(dbExcp, System.Web.HttpUtility.HtmlEncode(cmd.CommandText));
                throw;
            }
            finally
            {
                cmd.Dispose();
            }

            return res;
        }

        /// <summary>
        /// Runs a command on an existing connection 
        /// and returns the resulting data in a new DataTable.
        /// </summary>
        protected DataTable RunCommand(MySqlCommand cmd, MySqlConnection conn)
        {
            // The caller keeps ownership of conn; only cmd is disposed here, and the exception is
            // rethrown after it is reported.
            DataTable res = new DataTable();

            try
            {
                cmd.Connection = conn;
                using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
                {
                    da.Fill(res);
                }
            }
            catch (MySqlException dbExcp)
            {
                Flow.Common.ErrorHelper.ReportError(dbExcp, System.Web.HttpUtility.HtmlEncode(cmd.CommandText));
                throw;
            }
            finally
            {
                cmd.Dispose();
            }

            return res;
        }

        /// <summary>
        /// Runs a scaler command and returns the resulting scaler.
        /// </summary>
        protected object RunScalarCommand(MySqlCommand cmd)
        {
            // Unlike RunCommand, this reports a MySqlException and does not rethrow it, so null is
            // returned both on error and when the query yields no row.
            object val = null;
            try
            {
                using (MySqlConnection conn = GetMySQLConnection())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    val = cmd.ExecuteScalar();
                    conn.Close();
                }
            }
            catch (MySqlException dbExcp)
            {
                Flow.Common.ErrorHelper.ReportError(dbExcp, System.Web.HttpUtility.HtmlEncode(cmd.CommandText));
            }
            finally
            {
                cmd.Dispose();
            }
            return val;
        }

        /// <summary>
        /// Runs action until it succeeds, retrying only on MySQL errors 1205 and 1213 with a wait
        /// of tryCount seconds. With maxRetries 3, a lasting deadlock makes four attempts, sleeping
        /// 1, 2 and 3 seconds (6 in total), and the fourth failure is rethrown. Other
        /// MySqlException numbers are rethrown at once, and exceptions of other types are not
        /// caught.
        /// </summary>
        protected T DeadlockRetry<T>(Func<T> action, int maxRetries)
        {
            var tryCount = 0;
            while (true)
            {
                try
                {
                    tryCount++;
                    return action();
                }
                catch (MySqlException ex)
                {
                    if (tryCount <= maxRetries)
                    {
                        switch (ex.Number)
                        {
                            case 1205 : // Lock wait timeout exceeded
                            case 1213 : // Deadlock 
                                Thread.Sleep(tryCount * 1000);
                                // break leaves only the switch, so the while loop calls action
                                // again.
                                break;
                            default:
                                throw;
                        }
                        
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }
    }

}
