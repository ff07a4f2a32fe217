/*
 * Reads and writes user accounts in the MySQL tables sr_users, sr_users_groups and sr_users_hub,
 * and writes audit entries for the changes it makes. Lists are built by getUserListCommand, which
 * joins each row to the current user (this.UserId) so that a user tied to a hub sees only users of
 * that same hub. Single users come from GetUser by id or login name, which goes through
 * getUserFromReader and copyReaderData. When no row matches, GetUser returns a FlowUser from the
 * default constructor, and callers test its Id or LoginName for that case. Save, DeleteUser,
 * UnDeleteUser and PermaDeleteUser load the stored row first, then change it, then compare the old
 * and new values to decide which audit items to add. Each of these catches failures, passes the
 * HTML-encoded SQL to ReportError and throws again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Web;
using MySql.Data.MySqlClient;
using Flow.Common;

namespace Flow.Data
{
    /// <summary>
    /// Connections, RunCommand, UserId, ReportError, AddAuditItem and the GetNullable and
    /// SetNullable helpers are called on this, so they come from BaseDAO.
    /// </summary>
    [DataObject]
    public class FlowUserDAO : BaseDAO
    {
        /// <summary>
        /// DeleteUser and PermaDeleteUser refuse to remove the user with this login, and Save never
        /// renames it.
        /// </summary>
        public static string AdminLoginName = "admin";

        /// <summary>
        /// Uses the list command with deleted users excluded and maps each row to a FlowUser, in
        /// the order of last name and then first name. The command is disposed in finally whether
        /// or not reading fails. A failure is reported and wrapped in a general exception that
        /// keeps the original as its inner exception.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select, true)]
        public List<FlowUser> GetCurrentUsers()
        {
            MySqlCommand mc = getUserListCommand(false);
            List<FlowUser> users = new List<FlowUser>();

            try
            {
                using (MySqlConnection mcon = GetMySQLConnection())
                {
                    mc.Connection = mcon;
                    mcon.Open();
                    using (MySqlDataReader mread = mc.ExecuteReader())
                    {
                        while (mread.Read())
                        {
                            FlowUser user = new FlowUser(mread.GetInt32("ID"), mread.GetString("usr_username"));

                            user.FirstName = mread.GetString("usr_firstname");
                            user.LastName = mread.GetString("usr_lastname");
                            user.UserGroup = mread.GetString("usr_groupname");
                            user.UserGroupName = mread.GetString("grp_description");
                            // The stored password hash is never loaded into the object.
                            user.Password = string.Empty;
                            // A NULL email becomes an empty string, not null.
                            user.Email = Convert.ToString(this.GetNullableValue(this.GetNullableString(mread, "usr_email"), ""));
                            user.LoginDate = this.GetNullableDateTime(mread, "usr_lastupdate");
                            user.AddDate = mread.GetDateTime("usr_added");
                            user.Enabled = (1 == mread.GetInt32("usr_enabled"));
                            // Deleted is set to false without reading a column because this query
                            // has already filtered out deleted rows.
                            user.Deleted = false;
                            // A NULL usr_hub maps to HubDAO.AllHubsId. The next line then uses
                            // AllHubsName in place of hub_name, which the LEFT JOIN leaves NULL
                            // for such rows.
                            user.HubId = this.GetNullableInt(mread, "usr_hub", HubDAO.AllHubsId);
                            user.HubName = (user.HubId == HubDAO.AllHubsId ? HubDAO.AllHubsName : this.GetNullableString(mread, "hub_name"));
                            user.LoginType = this.GetNullableString(mread, "usr_loginType");
                            user.LdapUserDnId = this.GetNullableUInt(mread, "usr_ldapUserDnID", 0);
                            users.Add(user);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.ReportError(ex, HttpUtility.HtmlEncode(mc.CommandText));
                throw new Exception("Failed retrieving the user records from the database.", ex);
            }
            finally
            {
                mc.Dispose();
            }

            return users;
        }        


        /// <summary>
        /// Returns the same query as a DataTable. With includeDeleted true, the deleted filter is
        /// dropped and the usr_deleted and usr_del_date columns are added.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public DataTable GetUserList(bool includeDeleted)
        {
            return RunCommand(getUserListCommand(includeDeleted));
        }
        
        
        /// <summary>
        /// Lists soft-deleted users as Id and Name pairs, where Name takes the form "First Last
        /// (login)". ORDER BY 2 sorts the rows by that Name column.
        /// </summary>
        public DataTable GetRestorableUsers()
        {
            //joined with current user to assure their login can operate on the loaded user
            string sql = @"
            SELECT u.`ID` AS `Id`, CONCAT(u.`usr_firstname`, ' ', u.`usr_lastname`, ' (', u.`usr_username` ,')') AS `Name` 
            FROM `sr_users` u
            JOIN sr_users cu ON cu.`ID` = @currentUserId AND (cu.`usr_hub` IS NULL OR u.`usr_hub` = cu.`usr_hub`)
            WHERE u.`usr_deleted` = 1 
            ORDER BY 2
            ";
            MySqlCommand mc = new MySqlCommand();
            mc.Parameters.AddWithValue("currentUserId", this.UserId);
            mc.CommandText = sql;
            return RunCommand(mc);
        }


        /// <summary>
        /// Returns every group ordered by display_order. With includeBlank, a row with ID 0 and an
        /// empty grp_groupname is inserted at index 0, and its other columns stay null, so callers
        /// get an empty first choice.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public DataTable GetUserGroupList(bool includeBlank = false)
        {
            string sql = "SELECT ID, grp_groupname, grp_enabled, grp_description, display_order FROM  sr_users_groups ORDER BY display_order";
            DataTable dt = this.RunCommand(new MySqlCommand(sql));
            if(includeBlank)
            {
                DataRow blankRow = dt.NewRow();
                blankRow[0] = 0;
                blankRow[1] = "";
                dt.Rows.InsertAt(blankRow, 0);
            } 
            return dt;
        }


        /// <summary>
        /// Returns at most one row for the id, and an empty table when the id is not found. IFNULL
        /// turns a NULL hub into 0 in the last, unnamed column.
        /// </summary>
        public DataTable GetUserData(int userId)
        {
            StringBuilder sb = new StringBuilder(4);
            MySqlCommand mc = new MySqlCommand();
            
            sb.Append("SELECT u.ID, u.usr_firstname, u.usr_lastname, u.usr_email, u.usr_username, u.usr_groupname, u.usr_added, u.usr_lastupdate, u.usr_enabled, u.usr_deleted, u.usr_del_date, IFNULL(u.usr_hub, 0)");
            sb.Append(" FROM sr_users u WHERE u.ID = @userId;");

            mc.Parameters.AddWithValue("@userId", userId);
            mc.CommandText= sb.ToString();
           
            return RunCommand(mc);
        }

        /// <summary>
        /// Creates the row only when a lookup by the new login name does not return that same name.
        /// It then reloads the user by the assigned id and records one INS audit item. Save relies
        /// on the returned object carrying the new Id.
        /// </summary>
        private FlowUser AddUser(FlowUser newUser)
        {
            FlowUser user = GetUser(newUser.LoginName);
            if (user.LoginName != newUser.LoginName)
            {
                int assignedId = this.CreateInternalUser(
                    newUser.FirstName,
                    newUser.LastName,
                    newUser.LoginName,
                    newUser.Password,
                    newUser.UserGroup
                );
                user = this.GetUser(assignedId);
                AddAuditItem(this.GetUserId(), AuditHelper.AuditType.INS, string.Format(
                    "added the {0} user with Security Group: {1} Name: {2}",
                    this.ApplyBold(user.LoginName),
                    this.ApplyBold(this.GetUserGroupName(user.UserGroup)),
                    this.ApplyBold(user.FirstName + " " + user.LastName)
                ));
                // These fields are not set, or only defaulted, by CreateInternalUser. They are
                // copied onto the returned object so that the UPDATE in Save writes them.
                user.Email = newUser.Email;
                user.Enabled = newUser.Enabled;
                user.HubId = newUser.HubId;
                user.LoginType = newUser.LoginType;
                user.LdapUserDnId = newUser.LdapUserDnId;
                return user;

            }
            else
            {
                // This throws before any insert happens, so a name already in use leaves the
                // database unchanged.
                throw NewLoginNameInUseException(newUser.LoginName, "The new user could not be added.");
            }
        }

        /// <summary>
        /// Builds the message "Login name '&lt;name&gt;' is already assigned. &lt;whatFailed&gt;"
        /// and also passes the login name to the exception.
        /// </summary>
        private LoginNameInUseException NewLoginNameInUseException(string loginName, string whatFailed)
        {
            return new LoginNameInUseException(string.Format(
                        "Login name '{0}' is already assigned. {1}",
                        loginName,
                        whatFailed
                    ),
                loginName
            );
        }


        /// <summary>
        /// Returns every hub, with no scoping to the current user. An extra row pairing AllHubsId
        /// with AllHubsName is appended at the end of the table.
        /// </summary>
        public DataTable GetHubUserAssignList()
        {
            string sql = "SELECT h.`ID` hubId, h.hub_name hubName FROM sr_users_hub h";
            using (MySqlCommand mc = new MySqlCommand(sql))
            {
                DataTable dt = this.RunCommand(mc);
                dt.Rows.Add(HubDAO.AllHubsId, HubDAO.AllHubsName);
                return dt;
            }
        }
        
        /// <summary>
        /// Inserts the base row with the given group, login and names, with usr_added set to NOW()
        /// and usr_enabled set to 1. Only the hash from PasswordSecurity.HashPassword is stored.
        /// Email, hub, login type and LDAP id keep the table defaults, and no audit item is written
        /// here. Returns the id read through GetAssignedId on the same command.
        /// </summary>
        public int CreateInternalUser(string fNameIn, string lNameIn, string uLoginIn, string uPasswordIn, string uGroupNamein)
        {
            string sql = "INSERT INTO sr_users (usr_groupname, usr_username, usr_password, usr_lastname, usr_firstname, usr_added, usr_enabled) VALUES (@groupName, @login, @pwd, @lName, @fName, NOW(), 1); ";
            int assignedId = 0;
            try
            {
                using (MySqlConnection mcon = this.GetMySQLConnection())
                {
                    mcon.Open();
                    using (MySqlCommand mc = new MySqlCommand(sql, mcon))
                    {
                        mc.Parameters.AddWithValue("fName", fNameIn);
                        mc.Parameters.AddWithValue("lName", lNameIn);
                        mc.Parameters.AddWithValue("login", uLoginIn);
                        mc.Parameters.AddWithValue("pwd", PasswordSecurity.HashPassword(uPasswordIn));
                        mc.Parameters.AddWithValue("groupName", uGroupNamein);
                        mc.ExecuteNonQuery();
                        assignedId = this.GetAssignedId(mc);
                    }
                }
            }
            catch (Exception ex)
            {
                this.ReportError(ex, HttpUtility.HtmlEncode(sql));
                // The message holds the last name and login, and the original exception is kept as
                // the inner exception.
                throw new Exception(string.Format("Failed creating the base user record for {0} id={1}).", lNameIn, uLoginIn), ex);
            }
            return assignedId;
        }
        
        /// <summary>
        /// Inserts the user first when it is new, then runs one UPDATE that writes every editable
        /// field. After that it writes one UPD audit item for each field that differs from the
        /// stored copy. A login name already held by another user does not stop the other fields
        /// from being saved. The name change is dropped and LoginNameInUseException is thrown only
        /// at the end.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Update, true)]
        public FlowUser Save(FlowUser user)
        {
            bool doUndo = false;
            bool doFailAfterUndo = false;
            
            user.Clean();
            if (user.IsNew)
            {
                user = AddUser(user);
                // doUndo marks the new-user path. The field-by-field audit block below is skipped
                // on that path because AddUser has already recorded the addition.
                doUndo = true;
            }

            // userByName has Id 0 when no row holds the name. userById is the stored state before
            // this update, and it is used for the admin check, the clash handling and every audit
            // comparison.
            FlowUser userByName = this.GetUser(user.LoginName); //see if existing user (new or old) has same login name
            FlowUser userById = this.GetUser(user.Id);

            MySqlCommand mc = new MySqlCommand();
            string idSortNameClause = string.Empty;
            
            //sql string order for matching parameters
            string sql = "UPDATE sr_users SET {0} usr_firstname=@usr_firstname, usr_lastname=@usr_lastname, usr_email=@usr_email, usr_groupname=@usr_groupname, usr_hub=@usr_hub, usr_enabled = CASE @uenabled WHEN true THEN 1 ELSE 0 END, usr_ldapUserDnID=@usr_ldapUserDnID, usr_loginType=@usr_loginType WHERE ID=@ID";
            // The password changes only when Password is non-empty and equals Password2. Otherwise
            // the column is left out and the stored hash is kept.
            bool updatePassword = (!String.IsNullOrEmpty(user.Password) && (user.Password == user.Password2));
            string pwdClause = updatePassword ? " usr_password=@pwd," : "";
            
            mc.Parameters.AddWithValue("usr_firstname", user.FirstName);
            mc.Parameters.AddWithValue("usr_lastname", user.LastName);
            mc.Parameters.AddWithValue("usr_email", user.Email);
            mc.Parameters.AddWithValue("usr_groupname", user.UserGroup);
            // The boolean goes in as a parameter, and the CASE stores 1 for true and 0 for
            // anything else.
            mc.Parameters.AddWithValue("uenabled", user.Enabled);
            if (updatePassword) { mc.Parameters.AddWithValue("pwd", PasswordSecurity.HashPassword(user.Password)); }
            // These defaults are the same values the readers use for a NULL column: AllHubsId for
            // usr_hub and 0 for usr_ldapUserDnID.
            this.SetNullableParameter(mc, "usr_hub", user.HubId, HubDAO.AllHubsId);
            this.SetNullableParameter(mc, "usr_loginType", user.LoginType, "");
            this.SetNullableParameter(mc, "usr_ldapUserDnID", user.LdapUserDnId, 0u);
            

            // The username column is written only when no row holds the new name and the name
            // differs from the stored one. For example, renaming id 5 from jdoe to jsmith when no
            // jsmith exists adds the clause. A rename of the admin account is instead reverted on
            // the object, so the returned user and the audits match the row.
            if (userByName.Id == 0 && userById.LoginName != user.LoginName)
            {
                if (userById.LoginName == AdminLoginName)
                {
                    user.LoginName = AdminLoginName;
                }
                else
                {
                    idSortNameClause = " usr_username=@usr_username, ";
                    mc.Parameters.AddWithValue("usr_username", user.LoginName);
                }
            }
            
            idSortNameClause += pwdClause;

            mc.CommandText = string.Format(sql, idSortNameClause);
            mc.Parameters.AddWithValue("ID", user.Id);

            try
            {
                using (MySqlConnection mcon = this.GetMySQLConnection())
                {
                    mcon.Open();
                    mc.Connection = mcon;
                    // The update must touch exactly one row. Any other count, like any exception
                    // in this block, is reported and turned into the same failure message.
                    if (mc.ExecuteNonQuery() != 1)
                    {
                        throw new Exception(string.Format("Failed updating the user record for {0} id={1}).", user.LoginName, user.Id));
                    }
                    mcon.Close();
                }
            }
            catch (Exception ex)
            {
                this.ReportError(ex, HttpUtility.HtmlEncode(mc.CommandText));
                throw new Exception(string.Format("Failed updating the user record for {0} id={1}).", user.LoginName, user.Id));
            }
            finally
            {
                mc.Dispose();
            }

            // If another user holds the requested name, the name was not written. The object gets
            // its stored login back so the audits are correct, and the throw is deferred until
            // after them.
            if (userByName.Id != user.Id && userByName.LoginName == user.LoginName)
            {
                user.LoginName = userById.LoginName;
                doFailAfterUndo = true;
            }

            // Each comparison below is made against the stored snapshot and adds at most one UPD
            // item. Group codes are shown through GetUserGroupName and hub ids through
            // HubDAO.GetHubName.
            if (!doUndo)
            {
                if (user.LoginName != userById.LoginName)
                {
                    AddAuditItem(this.GetUserId(), AuditHelper.AuditType.UPD, string.Format(
                        "changed the login of the user from {0} to {1}",
                        this.ApplyBold(userById.LoginName),
                        this.ApplyBold(user.LoginName)
                    ));
                }

                if (updatePassword)
                {
                    AddAuditItem(this.GetUserId(), AuditHelper.AuditType.UPD, string.Format(
                        "changed the password of the user {0}",
                        this.ApplyBold(user.LoginName)
                    ));
                }

                if (user.FirstName != userById.FirstName)
                {
                    AddAuditItem(this.GetUserId(), AuditHelper.AuditType.UPD, string.Format(
                        "changed the first name of the {0} user from {1} to {2}",
                        this.ApplyBold(user.LoginName),
                        this.ApplyBold(userById.FirstName),
                        this.ApplyBold(user.FirstName)
                    ));
                }

                if (user.LastName != userById.LastName)
                {
                    AddAuditItem(this.GetUserId(), AuditHelper.AuditType.UPD, string.Format(
                        "changed the last name of the {0} user from {1} to {2}",
                        this.ApplyBold(user.LoginName),
                        this.ApplyBold(userById.LastName),
                        this.ApplyBold(user.LastName)
                    ));
                }

                // Null and empty emails are treated as equal, so a change between the two is not
                // audited.
                if (Convert.ToString(this.GetNullableValue(user.Email, "")) != Convert.ToString(this.GetNullableValue(userById.Email, "")))
                {
                    AddAuditItem(this.GetUserId(), AuditHelper.AuditType.UPD, string.Format(
                        "changed the email address of the {0} user from {1} to {2}",
                        this.ApplyBold(user.LoginName),
                        this.ApplyBold(userById.Email),
                        this.ApplyBold(user.Email)
                    ));
                }

                if (user.Enabled != userById.Enabled)
                {
                    AddAuditItem(this.GetUserId(), AuditHelper.AuditType.UPD, string.Format(
                        "{0} the {1} user",
                        (user.Enabled ? "enabled" : "disabled"),
                        this.ApplyBold(user.LoginName)
                    ));
                }

                if (user.UserGroup != userById.UserGroup)
                {
                    AddAuditItem(this.GetUserId(), AuditHelper.AuditType.UPD, string.Format(
                        "changed the user group of the {0} user from {1} to {2}",
                        this.ApplyBold(user.LoginName),
                        this.ApplyBold(this.GetUserGroupName(userById.UserGroup)),
                        this.ApplyBold(this.GetUserGroupName(user.UserGroup))
                    ));
                }

                if (user.HubId != userById.HubId)
                {
                    HubDAO hubDAO = new HubDAO();
                    AddAuditItem(this.GetUserId(), AuditHelper.AuditType.UPD, string.Format(
                        "changed the assigned hub of the {0} user from {1} to {2}",
                        this.ApplyBold(user.LoginName),
                        this.ApplyBold(hubDAO.GetHubName(userById.HubId)),
                        this.ApplyBold(hubDAO.GetHubName(user.HubId))
                    ));
                }

                if (user.LoginType != userById.LoginType)
                {
                    AddAuditItem(this.GetUserId(), AuditHelper.AuditType.UPD, string.Format(
                        "changed the login type of the {0} user from {1} to {2}",
                        this.ApplyBold(user.LoginName),
                        this.ApplyBold(userById.LoginType),
                        this.ApplyBold(user.LoginType)
                    ));
                }

            }
            userById = null;

            // This is reached after the update and its audits, so the other field changes stay
            // saved even though the caller gets an exception instead of the user.
            if (doFailAfterUndo)
            {
                throw NewLoginNameInUseException(userByName.LoginName, "The user login name could not be changed.");
            }

            return user;
        }

        /// <summary>
        /// Soft-deletes the user by setting usr_enabled to 0, usr_deleted to 1 and usr_del_date. A
        /// new user is returned unchanged, and the admin account is refused before any SQL runs.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Delete, true)]
        public FlowUser DeleteUser(FlowUser user)
        {
            if (!user.IsNew)
            {
                // One timestamp is used for both the column and user.DeletedDate, so the object
                // matches the row exactly.
                DateTime now = DateTime.Now;
                FlowUser userById = this.GetUser(user.Id);

                if (userById.LoginName == AdminLoginName)
                {
                    throw new Exception(string.Format(
                        "Delete aborted. Cannot delete the {0} user.",
                        AdminLoginName
                    ));
                }

                string sql = "UPDATE sr_users SET usr_enabled=0, usr_deleted=1, usr_del_date=@delDate WHERE ID=@ID";

                try
                {
                    using (MySqlConnection mcon = this.GetMySQLConnection())
                    {
                        using (MySqlCommand mc = new MySqlCommand(sql, mcon))
                        {
                            mc.Parameters.AddWithValue("ID", user.Id);
                            mc.Parameters.AddWithValue("delDate", now);
                            mcon.Open();
                            if (mc.ExecuteNonQuery() != 1)
                            {
                                throw new Exception(string.Format("Failed deleting the user record for {0} id={1}).", user.LoginName, user.Id));
                            }
                        }
                    }
                    // The object is marked deleted only after the row count has been confirmed.
                    user.DeletedDate = now;
                    user.Deleted = true;
                }
                catch (Exception ex)
                {
                    this.ReportError(ex, HttpUtility.HtmlEncode(sql));
                    throw new Exception(string.Format("Failed deleting the user record for {0} id={1}).", user.LoginName, user.Id), ex);
                }

                // Deleting a user who is already deleted refreshes the date but adds no audit
                // item.
                if (user.Deleted && !userById.Deleted)
                {
                    AddAuditItem(this.GetUserId(), AuditHelper.AuditType.DEL, string.Format(
                        "removed user {0}",
                        this.ApplyBold(userById.LoginName)
                    ));
                }
            }
            return user;
        }
        
        
        /// <summary>
        /// Clears usr_deleted but also sets usr_enabled to 0, so a restored user stays disabled
        /// until it is enabled separately. usr_del_date is left as it was. The audit item is a UPD,
        /// and it is written only when the stored row was deleted.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Delete, true)]
        public FlowUser UnDeleteUser(FlowUser user)
        {
            if (!user.IsNew)
            {
                FlowUser userById = this.GetUser(user.Id);
                string sql = "UPDATE sr_users SET usr_enabled=0, usr_deleted=0 WHERE ID=@ID";

                try
                {
                    using (MySqlConnection mcon = this.GetMySQLConnection())
                    {
                        using (MySqlCommand mc = new MySqlCommand(sql, mcon))
                        {
                            mc.Parameters.AddWithValue("ID", user.Id);
                            mcon.Open();
                            if (mc.ExecuteNonQuery() != 1)
                            {
                                throw new Exception(string.Format("Failed restoring the user record for {0} id={1}).", user.LoginName, user.Id));
                            }
                        }
                    }
                    user.Deleted = false;
                }
                catch (Exception ex)
                {
                    this.ReportError(ex, HttpUtility.HtmlEncode(sql));
                    throw new Exception(string.Format("Failed restoring the user record for {0} id={1}).", user.LoginName, user.Id), ex);
                }

                if (!user.Deleted && userById.Deleted)
                {
                    AddAuditItem(this.GetUserId(), AuditHelper.AuditType.UPD, string.Format(
                        "restored user {0}",
                        this.ApplyBold(userById.LoginName)
                    ));
                }
            }

            return user;
        }

        /// <summary>
        /// Removes the row for good, but only for a user who is already soft-deleted and is not the
        /// admin account. The SQL repeats the usr_deleted = 1 test, so a row restored after the
        /// check is not removed and the row-count check fails instead.
        /// </summary>
        public void PermaDeleteUser(FlowUser user)
        {
            if (!user.IsNew)
            {
                FlowUser userById = this.GetUser(user.Id);

                if (userById.LoginName == FlowUserDAO.AdminLoginName)
                {
                    throw new Exception(string.Format("Permanent delete aborted. Cannot delete the {0} user.", FlowUserDAO.AdminLoginName));
                }
                if (!userById.Deleted)
                {
                    throw new Exception(string.Format("Permanent delete aborted. Cannot delete the {0} user who was not previously deleted.", userById.LoginName));
                }

                string sql = "DELETE FROM `sr_users` WHERE `ID` = @ID AND `usr_deleted` = 1;";

                try
                {
                    using (MySqlConnection mcon = this.GetMySQLConnection())
                    {
                        using (MySqlCommand mc = new MySqlCommand(sql, mcon))
                        {
                            mc.Parameters.AddWithValue("ID", user.Id);
                            mcon.Open();
                            if (mc.ExecuteNonQuery() != 1)
                            {
                                throw new Exception(string.Format("Failed permanently removing the user record for {0} id={1}).", user.LoginName, user.Id));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.ReportError(ex, HttpUtility.HtmlEncode(sql));
                    throw new Exception(string.Format("Failed permanently removing the user record for {0} id={1}).", user.LoginName, user.Id), ex);
                }

                // This is reached only after exactly one row was removed, so no audit item is
                // written for a failed delete.
                AddAuditItem(this.GetUserId(), AuditHelper.AuditType.DEL, string.Format(
                    "permanently removed user {0}",
                    this.ApplyBold(userById.LoginName)
                ));
            }
        }


        /// <summary>
        /// Returns a default FlowUser when no row has the id, and callers detect this by its Id of
        /// 0.
        /// </summary>
        public FlowUser GetUser(int userId)
        {
            string sql = " u.ID = @userId";
            return this.getUserFromReader(sql, new MySqlParameter("@userId", userId));
        }
        
        
        /// <summary>
        /// The lookup ignores usr_deleted, so a soft-deleted user still holds its login name for
        /// AddUser, Save and IsLoginUsed.
        /// </summary>
        public FlowUser GetUser(string loginName)
        {
            string sql = " u.usr_username = @userName";
            return this.getUserFromReader(sql, new MySqlParameter("@userName", loginName));
        }
        
        
        /// <summary>
        /// Returns the description of a group code. If there is no row or the description is empty,
        /// it returns the code itself, so an unknown code "X" yields "X".
        /// </summary>
        public string GetUserGroupName(string groupId)
        {
            string sql = "SELECT grp_description longName FROM sr_users_groups WHERE grp_groupname = @groupId";
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@groupId", groupId);
            string groupName = Convert.ToString(this.GetNullableValue(QuickDataHelper.GetASingleObjectFromATable(sql, "longName", parameters), ""));
            if (groupName == "")
            {
                groupName = groupId;
            }
            return groupName;
        }
        
        
        /// <summary>
        /// Deleted users count too, because GetUser by name does not filter them out.
        /// </summary>
        public bool IsLoginUsed(string loginName)
        {
            FlowUser user = this.GetUser(loginName);
            if (user.Id != 0)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// The hub LEFT JOIN keeps users with no hub. The join to the current user keeps only users
        /// in that user's hub, or everyone when the current user's hub is NULL. A user with a NULL
        /// hub is therefore seen only by current users whose hub is also NULL. The inner join to
        /// groups drops users whose group code has no group row.
        /// </summary>
        private MySqlCommand getUserListCommand(bool includeDeleted)
        {
            StringBuilder sb = new StringBuilder(4);
            MySqlCommand mc = new MySqlCommand();
            string whereString = string.Empty;
            string delString = string.Empty;

            if (!includeDeleted)
            {
                // There is no WHERE keyword. The text is appended to the ON condition of the last
                // inner join, which removes deleted rows just as a WHERE clause would.
                whereString = " AND u.usr_deleted = 0";
            }
            else
            {
                delString = ", u.usr_deleted, u.usr_del_date";
            }

            sb.Append(string.Format(@"SELECT u.ID, u.usr_firstname, u.usr_lastname, u.usr_email, u.usr_username, u.usr_groupname, g.grp_description , u.usr_added, u.usr_lastupdate, u.usr_hub, h.hub_name, u.usr_enabled, CASE u.usr_enabled WHEN 1 THEN 'true' ELSE 'false' END uenabled, u.usr_loginType, u.usr_ldapUserDnID {0} 
            FROM sr_users u 
            LEFT OUTER JOIN sr_users_hub h ON u.usr_hub = h.`ID` 
            JOIN sr_users cu ON cu.`ID` = @currentUserId AND (cu.`usr_hub` IS NULL OR u.`usr_hub` = cu.`usr_hub`)
            JOIN sr_users_groups g ON u.usr_groupname = g.grp_groupname
            ", delString));

            sb.Append(whereString);
            sb.Append(" ORDER BY u.usr_lastname ASC, u.usr_firstname ASC;");

            mc.CommandText = sb.ToString();
            // The query always depends on this.UserId, so without a matching current-user row the
            // list is empty.
            mc.Parameters.AddWithValue("currentUserId", this.UserId);
            return mc;
        }

        /// <summary>
        /// Puts whereSql after WHERE, binds the one parameter and maps only the first row. With no
        /// row it returns the default FlowUser, and it throws the original exception again after
        /// reporting it.
        /// </summary>
        private FlowUser getUserFromReader(string whereSql, MySqlParameter param)
        {
            string sql = string.Format("SELECT u.ID, u.usr_firstname, u.usr_lastname, u.usr_email, u.usr_username, u.usr_groupname, u.usr_added, u.usr_lastupdate, u.usr_enabled, u.usr_deleted, u.usr_del_date, u.usr_hub, u.usr_loginType, u.usr_ldapUserDnID FROM sr_users u WHERE {0}", whereSql);
            FlowUser user = new FlowUser();

            try
            {
                using (MySqlConnection mcon = this.GetMySQLConnection())
                {
                    using (MySqlCommand mc = new MySqlCommand(sql, mcon))
                    {
                        mc.Parameters.Add(param);
                        mcon.Open();
                        using (MySqlDataReader mread = mc.ExecuteReader())
                        {
                            if (mread.Read())
                            {
                                user = this.copyReaderData(mread);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.ReportError(ex, HttpUtility.HtmlEncode(sql));
                throw;
            }
            return user;
        }


        /// <summary>
        /// Convert.ToString turns NULL text columns into empty strings. Dates pass through a string
        /// and TryParse, so a NULL usr_del_date or usr_lastupdate becomes DateTime.MinValue,
        /// because TryParse resets the value it outputs when it fails.
        /// </summary>
        private FlowUser copyReaderData(MySqlDataReader mread)
        {
            int id = Convert.ToInt32(mread["ID"]);
            FlowUser user = new FlowUser(id, Convert.ToString(mread["usr_username"]));

            user.FirstName = Convert.ToString(mread["usr_firstname"]);
            user.LastName = Convert.ToString(mread["usr_lastname"]);
            user.Password = string.Empty;
            user.UserGroup = Convert.ToString(mread["usr_groupname"]);
            user.Email = Convert.ToString(mread["usr_email"]);
            user.HubId = this.GetNullableInt(mread, "usr_hub", HubDAO.AllHubsId);

            DateTime dt;
            DateTime.TryParse(Convert.ToString(mread["usr_added"]), out dt);
            user.AddDate = dt;
            DateTime.TryParse(Convert.ToString(mread["usr_lastupdate"]), out dt);
            user.LoginDate = dt;
            DateTime.TryParse(Convert.ToString(mread["usr_del_date"]), out dt);
            user.DeletedDate = dt;

            // usr_deleted and usr_enabled count as true only when they equal 1.
            user.Deleted = (1 == Convert.ToInt32(mread["usr_deleted"]));
            user.Enabled = (1 == Convert.ToInt32(mread["usr_enabled"]));
            user.LoginType = this.GetNullableString(mread, "usr_loginType");
            user.LdapUserDnId = this.GetNullableUInt(mread, "usr_ldapUserDnID", 0);

            return user;
        }
    }
}
