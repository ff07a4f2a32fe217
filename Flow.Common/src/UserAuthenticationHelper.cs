using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Security.Authentication;
using MySql.Data.MySqlClient;
using Flow.Common.Ldap;

namespace Flow.Common
{
    public static class UserAuthenticationHelper
    {
        public static void LogOut()
        {
            UserAuthenticationHelper.KillSession();
        }

        public static string LoggedInStatus()
        {
            return String.Format("logged in as {0} ({1})", HttpContext.Current.Session["uName"],
                                 HttpContext.Current.Session["uGroupName"]);
        }

        /// <summary>
        /// Gets the user data based on a user identifier.
        /// </summary>
        /// <param name="identifier">The user's login or email</param>
        /// <param name="loginType">empty string if default</param>
        /// <returns></returns>
        private static FlowUser GetUserRecord(string identifier, string loginType)
        {
            if (string.IsNullOrWhiteSpace(identifier)) return null;
            // build sql string
            string sqlBase = @"SELECT 
                usr_password, 
                usr_loginType,
                sr_users.`ID`, 
                IFNULL(usr_firstname, '') firstName, 
                IFNULL(usr_lastname, '') lastName, 
                usr_username, 
                usr_groupname, 
                ifnull(usr_hub, 0) AS hub_Id, 
                hub_name, 
                grp_description, 
                usr_ldapUserDnID, 
                IFNULL(dn.`path`, '') ldapUserDn,
                IFNULL(usr_timezoneID, '') timezoneID
            FROM sr_users 
                LEFT JOIN sr_users_hub ON sr_users.usr_hub=sr_users_hub.ID 
                LEFT JOIN sr_users_groups ON sr_users.usr_groupname=sr_users_groups.grp_groupname 
                LEFT JOIN ldap_user_dn dn ON sr_users.usr_ldapUserDnID = dn.`ID` 
            WHERE usr_enabled=1 AND ";
            string selectBynameAndType = "usr_email=@email AND usr_loginType=@loginType";
            string selectByUserName = "usr_username=@userName";

            string sqlIn = String.Format("{0} {1};", sqlBase,
                                         (string.IsNullOrEmpty(loginType)) ? selectByUserName : selectBynameAndType);
            FlowUser flowUser = null;

            using (var cn = QuickDataHelper.GetMySqlServerDBConnection())
            {
                cn.Open();
                var cmdDict = new Dictionary<string, object>(1);
                cmdDict.Add("loginType", loginType);
                cmdDict.Add("email", identifier);
                cmdDict.Add("userName", identifier);

                using (var reader = QuickDataHelper.GetMySqlDataReader(cn, sqlIn, cmdDict))
                {
                    if (reader.Read())
                    {
                        flowUser = new FlowUser
                        {
                            Password=reader.IsDBNull(0)?"":reader.GetString(0),
                            LoginType = (reader.IsDBNull(1)?"":reader.GetString(1)),
                            Id=reader.GetInt32("ID"),
                            LoginName=reader.GetString("usr_username"),
                            FirstName=reader.GetString("firstname"),
                            LastName=reader.GetString("lastname"),
                            UserGroup=reader.GetString("usr_groupname"),
                            UserGroupName=reader["grp_description"].ToString(),
                            HubId=reader.GetInt32("hub_Id"),
                            HubName=(String.IsNullOrEmpty(reader["hub_name"].ToString())) ? "All" : reader["hub_name"].ToString(),
                            TimeZoneId=reader.GetString("timezoneID"),
                            LdapUserDnPath=reader.GetString("ldapUserDn")

                        };
                        flowUser.LoginType = string.IsNullOrWhiteSpace(flowUser.LoginType) ? "default" : flowUser.LoginType;

                    }
                }
                cn.Close();
            }

            return flowUser;
        }

        private static void StuffUserDetailsInSession(FlowUser u)
        {
            if (u != null && u.Id != 0)
            {
                FlowPreferences fpLocal = new FlowPreferences();
                bool hubsUsed = fpLocal.PreferenceKeyBool("UserHubsEnabled");

                HttpContext.Current.Session["uID"] = u.Id;
                HttpContext.Current.Session["uLogin"] = u.LoginName;
                HttpContext.Current.Session["uLoginType"] = u.LoginType;
                HttpContext.Current.Session["uName"] = u.FirstName + " " + u.LastName;
                HttpContext.Current.Session["uGroup"] = u.UserGroup;
                HttpContext.Current.Session["uGroupName"] = u.UserGroupName;
                if (hubsUsed)
                {
                    HttpContext.Current.Session["uHub"] = u.HubName;
                    HttpContext.Current.Session["uHubId"] = u.HubId;
                }
                // put the user's time zone in session
                TimeZoneInfo timeZone = null;
                try
                {
                    timeZone = TimeZoneInfo.FindSystemTimeZoneById(u.TimeZoneId);
                }
                catch (Exception)
                {
                    timeZone = TimeZoneInfo.Local;
                }

                HttpContext.Current.Session["uTimeZoneId"] = timeZone.Id;
            }

        }

        /// <summary>
        /// Checks if the passed in email is a user of type google and, if so,
        /// puts the user's details in session.
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>        
        public static bool ValidGoogleUser(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return false;

            bool loginSuccessful = false;
            FlowUser u = GetUserRecord(email, "google");
            
            if (u!=null)
            {
                loginSuccessful = true;
                StuffUserDetailsInSession(u);
                TimestampUser();
            }

            return loginSuccessful;
        }
        
        public static bool ValidLoginCredentials(string loginIn, string passIn)
        {
            if (String.IsNullOrWhiteSpace(passIn) || String.IsNullOrWhiteSpace(loginIn))
                return false;

            bool loginSuccessful = false;
            string passInDb = "";
            FlowPreferences fp = new FlowPreferences();

            FlowUser u= GetUserRecord(loginIn, "");
                       
            if (u != null)
            {                
                bool ldap = (u.LoginType=="ldap");

                if (ldap && fp.PreferenceKeyBool("LDAPuse"))
                {
                    var ls = new LdapServer(fp);                    
                     loginSuccessful = LdapHelper.IsLdapUserValid(ls, u.LdapUserDnPath, loginIn, passIn);
                       
                }
                else //if you aren't using ldap
                {
                    passInDb = u.Password;

                    // use the md5 hash method if the stored password is not in the salted format

                    System.Text.RegularExpressions.Regex rx = new System.Text.RegularExpressions.Regex(PasswordSecurity.VersionPattern);
                    if (rx.IsMatch(passInDb))
                    {
                        loginSuccessful = PasswordSecurity.ValidatePassword(passIn, passInDb);
                    }
                    else
                    {

                        loginSuccessful = (ToMD5(passIn) == passInDb);
                        // if ok upgrade the password
                        if (loginSuccessful)
                        {
                            // update the user's password to the salt/hashed version
                            string sql = "UPDATE `sr_users` SET usr_password = @pwd WHERE usr_username=@userName; ";

                            using (var cmd = new MySqlCommand())
                            {
                                cmd.CommandText = sql;
                                cmd.Parameters.AddWithValue("pwd", PasswordSecurity.HashPassword(passIn));
                                cmd.Parameters.AddWithValue("userName", loginIn);
                                QuickDataHelper.RunCommand(cmd);
                            }
                        }
                    }
                }
            }

            if (loginSuccessful)
            {
                StuffUserDetailsInSession(u);
                TimestampUser();
            }
       
            return loginSuccessful;
        }

        /// <summary>
        /// Updates the timestamp of last updated time on a user's account. If no userId is
        /// passed in the method pulls the userId from the current session.
        /// </summary>
        /// <param name="userId">Optional user id to be timestamped. If not present, method will read from session if possible.</param>
        public static void TimestampUser(uint? userId = null)
        {
            // if the method doesn't get a user id passed in try to get one from session
            if ((!userId.HasValue) && (HttpContext.Current.Session["uID"] != null))
                userId = Convert.ToUInt32(HttpContext.Current.Session["uID"]);

            // only update the timestamp if a user id was either passed in or pulled from session
            if (userId.HasValue)
            {
                var sqlTimestamp =
                    String.Format("UPDATE `sr_users` SET `usr_lastupdate` = NOW() WHERE `ID` = {0};", userId.Value);
                using (var conn = QuickDataHelper.GetMySqlServerDBConnection())
                {
                    conn.Open();
                    using (var cmd = new MySqlCommand(sqlTimestamp, conn))
                    {
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (MySqlException sqlEx)
                        {
                            //EXECUTE command denied to user 'xx'@'%' for routine 'stp_xx' - NOT an error (but reported thanks to the database grants it doesn't have)
                            if (sqlEx.Number != 1142) // DB does not have grant to perform this command.
                                throw;
                        }
                        catch (Exception ex)
                        {
                            ErrorHelper.ReportError(ex,sqlTimestamp);
                        }
                        conn.Close();
                    }
                } // end DB update using
            }
        }

        public static bool CheckLoginAndSecurityAccess(string failGoesToWhatPage, string pageTokenIn)
        {
            bool loginSuccessful = (HttpContext.Current.Session["uID"] != null);
            if (loginSuccessful)
            {
                // update the timestamp on the currently logged in user.
                TimestampUser();

                loginSuccessful = CheckGroupAccess(pageTokenIn);
            }

            if (!loginSuccessful)
            {
                HttpContext.Current.Response.Redirect(failGoesToWhatPage);
            }


            return loginSuccessful;
        }

        public static bool CheckLogin(string failGoesToWhatPage)
        {
            bool loginSuccessful = (HttpContext.Current.Session["uID"] != null);
            if (loginSuccessful)
            {
                // update the timestamp on the currently logged in user.
                TimestampUser();
            }
            else
            {
                HttpContext.Current.Response.Redirect(failGoesToWhatPage);
            }
            return loginSuccessful;
        }

        /// <summary>
        /// Returns true if user group has access, false if it does not.
        /// </summary>
        /// <param name="checkAgainstThisTokenIn"></param>
        /// <returns></returns>
        public static bool CheckGroupAccess(string checkAgainstThisTokenIn)
        {
            bool retVal = false;
            if ((HttpContext.Current.Session["uGroup"])!=null)
            {                
                string qsSelect = "SELECT ID FROM sr_users_security_tokens WHERE tok_name=@tokName AND tok_group=@tokGroup AND tok_enabled=1;";
                var tokDict = new Dictionary<string, object>(2);
                tokDict.Add("tokName", checkAgainstThisTokenIn);
                tokDict.Add("tokGroup", HttpContext.Current.Session["uGroup"].ToString());
                retVal = !String.IsNullOrEmpty(
                    FlowFunctions.GetNullableValue(
                        QuickDataHelper.GetASingleObjectFromATable(qsSelect, "ID", tokDict),"").ToString());
            }
            return retVal;

        }

        /// <summary>
        /// Returns the names of the security tokens of the current user's group
        /// </summary>
        /// <returns></returns>
        public static ArrayList GroupTokens()
        {
            ArrayList myTokens = new ArrayList();
            var tokDict = new Dictionary<string, object>(1);
            tokDict.Add("tokGroup", HttpContext.Current.Session["uGroup"].ToString());

            string sqlAll = "SELECT * FROM `sr_users_security_tokens` WHERE `tok_group` = @tokGroup;";

            using (var conn = QuickDataHelper.GetMySqlServerDBConnection())
            {
                conn.Open();
                using (var myReader = QuickDataHelper.GetMySqlDataReader(conn, sqlAll,tokDict))
                {
                    while (myReader.Read())
                    {
                        myTokens.Add(myReader["tok_name"].ToString());
                    }
                }
                conn.Close();
            }
            return myTokens;
        }

        /// <summary>
        /// Turns string into MD5 hash
        /// </summary>
        /// <param name="passwordIn">String to be hashed</param>
        /// <returns>MD5 hashed string</returns>    
        public static string ToMD5(string passwordIn)
        {
            System.Security.Cryptography.MD5CryptoServiceProvider md5Hasher = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] hashedDataBytes;
            var encodingUTF8 = new System.Text.UTF8Encoding();
            hashedDataBytes = md5Hasher.ComputeHash(encodingUTF8.GetBytes(passwordIn));

            // Convert each byte to it's hexadecimal string representation and append it.

            var hashedPWHexaDecimalString = new System.Text.StringBuilder();
            foreach (byte hashByte in hashedDataBytes)
            {
                hashedPWHexaDecimalString.Append(hashByte.ToString("x2").ToLower());
            }

            return hashedPWHexaDecimalString.ToString();
        }

        public static void KillSession()
        {
            HttpContext.Current.Session["uID"] = null;
            HttpContext.Current.Session["uLogin"] = null;
            HttpContext.Current.Session["uLoginType"] = null;
            HttpContext.Current.Session["uName"] = null;
            HttpContext.Current.Session["uGroup"] = null;
            HttpContext.Current.Session["uHub"] = null;
            HttpContext.Current.Session["uHubId"] = null;
            HttpContext.Current.Session["uGroupName"] = null;
            HttpContext.Current.Session["ConfigAccess"] = null;
            HttpContext.Current.Session["currentChannel"] = null;
            HttpContext.Current.Session["uTimeZoneId"] = null;
        }

    } // end class
} // end namespace
