/*
 * Reads and maintains content-group rows in the sr_users_hub table for data-bound controls; the
 * DataObject attributes let a data source control pick its Select, Insert, Update and Delete
 * methods. Queries go through the inherited RunCommand and RunScalarCommand, while the commands
 * open their own MySqlConnection, bind parameters and, once the database call succeeds, write an
 * audit entry with AddAuditItem. Hub id 0 serves as the "All" pseudo-hub: it is compared with the
 * current user's hub to decide how wide a list is, and it short-circuits name lookups.
 */
using System;
using System.Data;
using System.Web;
using MySql.Data.MySqlClient;
using Flow.Common;
using System.ComponentModel;

namespace Flow.Data
{
    [DataObject]
    public class HubDAO : BaseDAO
    {
        #region Members

        public static string CurrentHubIdKey = "currentHub";
        public static string PickHubText = "[choose one]";
        public static int PickHubValue = 0;
        /// <summary>
        /// AllHubsId shares the value 0 with PickHubValue, so a row whose id is 0 cannot be told
        /// apart from the "choose one" prompt by id alone.
        /// </summary>
        public static string AllHubsName = "All";
        public static int AllHubsId = 0;

        #endregion

        #region Queries

        /// <summary>
        /// A user whose hub is not the all-hubs id sees only the hub joined to their own user
        /// record, and the "All" row is suppressed for them whatever the caller asked. Otherwise
        /// every hub is listed, and when includeBlank is true the All row (id 0) is inserted at
        /// position 0.
        /// </summary>
        public DataTable GetHubDropDownList(Boolean includeBlank)
        {
            string query = @"SELECT h.`ID` hubId, h.hub_name hubName FROM sr_users_hub h";
            if (FlowUser.CurrentUserHubId != HubDAO.AllHubsId)
            {
                // The comma joins sr_users as an implicit inner join, so the WHERE clause narrows
                // the result to the one hub of the user id from GetUserId.
                query += string.Format(", sr_users u WHERE u.usr_hub = h.`ID` AND u.`ID`={0}", GetUserId());
                includeBlank = false;
            }
            // Appended last so it follows either form of the query.
            query += " ORDER BY hub_name;";

            DataTable result = RunCommand(new MySqlCommand(query));
            if (includeBlank)
            {
                // NewRow takes its column layout from the query result, so index 0 is hubId and
                // index 1 is hubName.
                DataRow blank = result.NewRow();
                blank[0] = AllHubsId;
                blank[1] = AllHubsName;
                result.Rows.InsertAt(blank, 0);
            }
            return result;
        }

        /// <summary>
        /// Puts a row with id -1 and an empty name above whatever GetHubDropDownList returns. For
        /// an all-hubs user the order becomes -1 "", then 0 "All", then the hubs by name, so the
        /// empty entry has an id distinct from the All row's 0.
        /// </summary>
        public DataTable GetHubFilterList()
        {
            DataTable result = GetHubDropDownList(true);
            DataRow r = result.NewRow();
            r[0] = -1;
            r[1] = "";
            result.Rows.InsertAt(r, 0);
            return result;
        }

        [DataObjectMethod(DataObjectMethodType.Select, true)]
        public DataTable GetHubList()
        {
            // The correlated subquery counts only users with usr_deleted = 0 for each hub, so a
            // hub holding only deleted users shows userCount 0.
            string query = @"SELECT h.`ID` hubId, h.`hub_name` hubName, (SELECT COUNT(*) FROM `sr_users` u WHERE u.usr_hub = h.`ID` AND u.usr_deleted = 0) userCount FROM `sr_users_hub` h ORDER BY h.`hub_name`;";
            DataTable result = RunCommand(new MySqlCommand(query));
            return result;
        }

        #endregion

        #region Commands

        /// <summary>
        /// When hubName equals old_hubName nothing runs, 0 is returned and no audit entry is
        /// written. Otherwise the row keyed by old_hubId is renamed and ExecuteNonQuery's
        /// affected-row count is returned.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Update, true)]
        public int UpdateHub(string hubName, string old_hubName, int old_hubId)
        {
            string query = @"UPDATE sr_users_hub SET hub_name=@hubName WHERE `ID`=@hubId;";
            int result = 0;
            int id;

            if (hubName != old_hubName)
            {
                id = old_hubId;

                try
                {
                    using (MySqlConnection conn = GetMySQLConnection())
                    {
                        using (MySqlCommand cmd = new MySqlCommand(query, conn))
                        {
                            cmd.Parameters.AddWithValue("hubName", hubName);
                            cmd.Parameters.AddWithValue("hubId", id);
                            conn.Open();
                            result = cmd.ExecuteNonQuery();
                            conn.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is reported with the HTML-encoded SQL text, then rethrown under a
                    // generic message with the original as its inner exception.
                    ReportError(ex, HttpUtility.HtmlEncode(query));
                    throw new Exception("An error occured while trying to update the content group.", ex);
                }

                // add audit item
                AddAuditItem(AuditHelper.AuditType.UPD, string.Format("updated the {0} content group name from {1} to {0}", ApplyBold(hubName), ApplyBold(old_hubName)));
            }

            return result;
        }

        /// <summary>
        /// Inserts a hub with only its name; no id is supplied. The audit entry is written only
        /// after the insert returns without error.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Insert, true)]
        public void AddHub(string hubName)
        {
            string query = @"INSERT INTO sr_users_hub (hub_name) VALUES(@hubName);";

            try
            {
                using (MySqlConnection conn = GetMySQLConnection())
                {
                    using (MySqlCommand cmd = new MySqlCommand(query, conn))
                    {
                        cmd.Parameters.AddWithValue("hubName", hubName);
                        conn.Open();
                        cmd.ExecuteNonQuery();
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, HttpUtility.HtmlEncode(query));
                throw new Exception("An error occured while trying to add the content group.", ex);
            }

            // add audit item
            AddAuditItem(AuditHelper.AuditType.INS, string.Format("added the {0} content group", ApplyBold(hubName)));
        }

        /// <summary>
        /// The key bound to both statements is old_hubId. Active users in the hub are counted first
        /// on the same open connection, and the delete runs only when that count is zero. The
        /// refusal exceptions are thrown after the try block, so they reach the caller unwrapped,
        /// carrying the name and count, e.g. "...because there are still 3 users assigned."
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Delete, true)]
        public void DeleteHub(int hubId, int old_hubId, string old_hubName)
        {
            string query = @"DELETE FROM sr_users_hub WHERE `ID`=@hubId;";
            string checkUserQuery = @"SELECT COUNT(*) FROM `sr_users` u WHERE u.usr_hub=@hubId AND usr_deleted = 0";
            string name = old_hubName;
            int resourceCount = 0;
            int userCount = 0;

            try
            {
                using (MySqlConnection conn = GetMySQLConnection())
                {
                    using (MySqlCommand cmd = new MySqlCommand(query, conn))
                    {
                        // The single @hubId parameter stays on the command while CommandText is
                        // swapped, so the count and the delete use the same id.
                        cmd.Parameters.AddWithValue("hubId", old_hubId);

                        conn.Open();

                        cmd.CommandText = checkUserQuery;
                        userCount = Convert.ToInt32(cmd.ExecuteScalar());

                        // Deleting only when no active users remain leaves no active user pointing
                        // at a removed hub id.
                        if (resourceCount == 0 && userCount == 0)
                        {
                            // remove the hub reference
                            cmd.CommandText = query;
                            cmd.ExecuteNonQuery();
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, HttpUtility.HtmlEncode(query));
                throw new Exception("An error occured while trying to remove the content group.", ex);
            }

            // The same test chooses between auditing the removal and throwing. Because the check
            // ran before the delete, reaching the else branch means no row was deleted.
            if (resourceCount == 0 && userCount == 0)
            {
                // add audit item
                AddAuditItem(AuditHelper.AuditType.DEL, string.Format("removed the {0} content group", ApplyBold(name)));
            }
            else
            {
                if (resourceCount > 0)
                {
                    string resMsg = string.Format("Cannot remove the {0} content group because there are still {1} resources assigned.", name, resourceCount);
                    throw new Exception(resMsg);
                }
                else
                {
                    string userMsg = string.Format("Cannot remove the {0} content group because there are still {1} users assigned.", name, userCount);
                    throw new Exception(userMsg);
                }
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Returns "All" for id 0 without querying. Otherwise the name is looked up, and the scalar
        /// result is passed to GetNullableValue with "" as the fallback.
        /// </summary>
        public string GetHubName(int hubId)
        {
            if (hubId == HubDAO.AllHubsId)
            {
                return HubDAO.AllHubsName;
            }

            string query = string.Format("SELECT h.hub_name FROM sr_users_hub h WHERE h.`ID`={0}", hubId);
            return Convert.ToString(GetNullableValue(RunScalarCommand(new MySqlCommand(query)), ""));
        }

        #endregion
    }
}
