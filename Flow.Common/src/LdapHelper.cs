using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace Flow.Common
{
    /// <summary>
    /// Static helpers that search an LDAP directory and check passwords against it. Audit lines are
    /// collected locally and written only when the "LDAPtracing" preference is on.
    /// </summary>
    public static class LdapHelper
    {
        /// <summary>
        ///     Uses the plugin server config as a template and searches
        ///     for the login name based on the customized filter. This will also validate
        ///     the login name is unique within the specified ldap server.
        /// </summary>
        /// <param name="server">The pre-configured ldap server plugin object</param>
        /// <param name="userAdditionalDn">Additional string used to top the base dn</param>
        /// <param name="loginName">The login name to find</param>
        /// <returns>Matching FlowUser</returns>
        public static FlowUser FindUser(Common.Ldap.LdapServer server, string userAdditionalDn, string loginName)
        {
            List<AuditHelper.AuditItem> ai = new List<AuditHelper.AuditItem>();
            ai.Add(new AuditHelper.AuditItem(AuditHelper.AuditClass.Login, AuditHelper.AuditType.SYS, string.Format("LDAP: Find User Login: {0} RDN: {1}", loginName, userAdditionalDn)));
            ai.Add(new AuditHelper.AuditItem(AuditHelper.AuditClass.Login, AuditHelper.AuditType.SYS, string.Format("LDAP: Host: {0} Port: {1}", server.Host, server.Port)));

            // The custom filter is ANDed with a presence test on the user attribute, e.g.
            // "(&(objectClass=person)(uid=*))".
            string filter = string.Format("(&{0}({1}=*))", server.CustomUserFilter, server.UserAttribute);

            // The extra RDN is placed in front of the base DN, so the search starts lower in the
            // tree.
            string searchBaseDn = !string.IsNullOrWhiteSpace(userAdditionalDn) ? string.Format("{0},{1}", userAdditionalDn, server.BaseDn) : server.BaseDn;

            FlowUser foundUser = null;

            ai.Add(new AuditHelper.AuditItem(AuditHelper.AuditClass.Login, AuditHelper.AuditType.SYS, string.Format("LDAP: User DN: {0} Port: {1}", searchBaseDn, server.Port)));
            // Novell.Directory.Ldap (shipped with Mono) searches here, as it binds below: Mono's DirectorySearcher
            // drops its connection racing its own reader thread.
            var conn = new Novell.Directory.Ldap.LdapConnection();
            try
            {
                conn.Connect(server.Host, server.Port);
                // Binds with the configured service account, not with the user being looked up.
                conn.Bind(Novell.Directory.Ldap.LdapConnection.Ldap_V3, server.UserDn, server.UserPassword);

                // Replaces the presence test with an equality test on the escaped login name,
                // so that filter characters in the name cannot change the query.
                string searchFilter = filter.Replace(string.Format("({0}=*)", server.UserAttribute), string.Format("({0}={1})", server.UserAttribute, EscapeLdapFilterValue(loginName)));
                string[] properties = { server.FirstNameProperty, server.LastNameProperty, server.EmailProperty, server.PhoneProperty };

                ai.Add(new AuditHelper.AuditItem(AuditHelper.AuditClass.Login, AuditHelper.AuditType.SYS, string.Format("LDAP: Search Filter: {0}", searchFilter)));

                // Only the first match is read; a login that matches more than one
                // entry is not rejected here.
                var results = conn.Search(searchBaseDn, Novell.Directory.Ldap.LdapConnection.SCOPE_SUB, searchFilter, properties, false);

                if (results.hasMore())
                {
                    Novell.Directory.Ldap.LdapEntry result = results.next();
                    foundUser = new FlowUser();

                    ai.Add(new AuditHelper.AuditItem(AuditHelper.AuditClass.Login, AuditHelper.AuditType.SYS, "LDAP: Found a user: " + result.DN));

                    // the distinguished name of the found user
                    foundUser.Name2 = result.DN;

                    // the following properties are optional
                    Func<string, string> property = name => result.getAttribute(name) != null ? result.getAttribute(name).StringValue : "";
                    foundUser.FirstName = property(server.FirstNameProperty);
                    foundUser.LastName = property(server.LastNameProperty);

                    foundUser.Email = property(server.EmailProperty);

                    foundUser.CorpPhone = property(server.PhoneProperty);

                    ai.Add(new AuditHelper.AuditItem(AuditHelper.AuditClass.Login, AuditHelper.AuditType.SYS, string.Format("LDAP: Found User DN: {0} Email: {1}", foundUser.Name2, foundUser.Email)));
                }
            }
            finally
            {
                if (conn.Connected) conn.Disconnect();
            }

            // Audit entries are written only once the search has finished; an exception
            // thrown by the search skips them and reaches the caller.
            if (IsTracingOn()) AuditHelper.AddEntries(ai);
            return foundUser;
        }

        /// <summary>
        ///     Creates a limited LDAP connection using minimal authentication.
        ///     This is used to determine whether there is an LDAP server available
        ///     at the location.
        /// </summary>
        /// <param name="hostName">The LDAP server hostname</param>
        /// <param name="port">The LDAP port number</param>
        /// <param name="baseDn">The LDAP users base or root dn</param>
        /// <returns>True if connection succeeded; otherwise false</returns>
        public static bool TestConnection(string hostName, int port, string baseDn)
        {
            bool ret = false;

            List<AuditHelper.AuditItem> ai = new List<AuditHelper.AuditItem>();
            ai.Add(new AuditHelper.AuditItem(AuditHelper.AuditClass.Login, AuditHelper.AuditType.SYS, string.Format("LDAP: Test Connect with Host: {0} Port: {1} BaseDN: {2}", hostName, port, baseDn)));

            try
            {
                using (DirectoryEntry entry = new DirectoryEntry(string.Format("LDAP://{0}:{1}/{2}", hostName.Trim(), port, baseDn.Trim())))
                {
                    using (DirectorySearcher searcher = new DirectorySearcher(entry))
                    {
                        entry.AuthenticationType = AuthenticationTypes.None;
                        searcher.SearchScope = System.DirectoryServices.SearchScope.OneLevel;

                        SearchResult sr = searcher.FindOne();
                        ret = sr != null;
                        entry.Close();
                    }
                }
                // Set to true whenever no exception is thrown, so an empty search result still
                // counts as success.
                ret = true;
                ai.Add(new AuditHelper.AuditItem(AuditHelper.AuditClass.Login, AuditHelper.AuditType.SYS, "LDAP: Test Connect: SUCCES!"));
            }
            catch (Exception e)
            {
                ErrorHelper.ReportError(e, "LDAP test connection error.");
                ai.Add(new AuditHelper.AuditItem(AuditHelper.AuditClass.Login, AuditHelper.AuditType.SYS, string.Format("LDAP: Exception: {0} Message: {1}", "LDAP test connection error.", e.Message)));

            }

            if (IsTracingOn()) AuditHelper.AddEntries(ai);
            return ret;
        }

        /// <summary>
        ///     Authenticate the <paramref name="loginName"/> against the ldap server
        ///     using a login search.
        /// </summary>
        /// <param name="s">The ldap server context object</param>
        /// <param name="userAdditionalDn">A sub-dn string appended after the servers baseDn</param>
        /// <param name="loginName">The name of the user</param>
        /// <param name="userPwd">The password of the user</param>
        /// <returns>True if ldap user login succeeds; otherwise false</returns>
        public static bool IsLdapUserValid(Common.Ldap.LdapServer s, string userAdditionalDn, string loginName, string userPwd)
        {
            bool ret = false;

            List<AuditHelper.AuditItem> ai = new List<AuditHelper.AuditItem>();
            ai.Add(new AuditHelper.AuditItem(AuditHelper.AuditClass.Login, AuditHelper.AuditType.SYS, string.Format("LDAP: IsUserValid Login: {0} RDN: {1}", loginName, userAdditionalDn)));
            ai.Add(new AuditHelper.AuditItem(AuditHelper.AuditClass.Login, AuditHelper.AuditType.SYS, string.Format("LDAP: Host: {0} Port: {1}", s.Host, s.Port)));

            // Audit entries are written here, before the DN is resolved, because the early return
            // below would skip a later write.
            if (IsTracingOn()) AuditHelper.AddEntries(ai);

            // The login is escaped as a DN value, since it becomes part of a DN here rather than
            // part of a filter.
            string userDn = string.Format("{0}={1}", s.UserAttribute, EscapeLdapDnValue(loginName));

            if (string.IsNullOrWhiteSpace(s.UserDn))
            {
                // Anonymous login, so we have to find the user ourselves
                if (!string.IsNullOrWhiteSpace(userAdditionalDn))
                    userDn = string.Format("{0},{1},{2}", userDn, userAdditionalDn, s.BaseDn);
                else
                    userDn = string.Format("{0},{1}", userDn, s.BaseDn);
            }
            else
            {
                FlowUser foundUser = FindUser(s, userAdditionalDn, loginName);
                if (foundUser != null)
                {
                    userDn = foundUser.Name2;
                }
                else
                {
                    AuditHelper.AddEntry(AuditHelper.AuditClass.Login, AuditHelper.AuditType.SYS, "Failed finding ldap user via login search.", 0);
                    return false;
                }
            }

            ret = IsLdapUserValid(s, userDn, userPwd);

            return ret;
        }

        /// <summary>
        ///     Per CD webcast #43, the age old LDAP user auth is not secure and does not 
        ///     leverage industry best-practices so they do not recommend using this approach.
        ///     Instead, they recommend building on the classic LDAP search and lookup login user and then
        ///     setting the credential.
        ///     We had to test this out because there are cases where having the user/password
        ///     hard-coded in a secure DB with limited permissions was not feasible.
        ///     http://community.developer.novell.com/cdwebcast/p/3584/26819.aspx#video
        /// </summary>
        /// <param name="s">The ldap server plugin object </param>
        /// <param name="userDn">The users full ldap DN, cn=user,ou=group,c=state,dc=mysite,dc=org</param>
        /// <param name="userPwd">The user password</param>
        /// <returns>True if the ldap user login succeeds; otherwise false</returns>
        public static bool IsLdapUserValid(Common.Ldap.LdapServer s, string userDn, string userPwd)
        {
            bool ret = false;

            List<AuditHelper.AuditItem> ai = new List<AuditHelper.AuditItem>();
            ai.Add(new AuditHelper.AuditItem(AuditHelper.AuditClass.Login, AuditHelper.AuditType.SYS, "LDAP: IsUserValid: DN: " + userDn));
            ai.Add(new AuditHelper.AuditItem(AuditHelper.AuditClass.Login, AuditHelper.AuditType.SYS, string.Format("LDAP: Host: {0} Port: {1}", s.Host, s.Port)));

            // Rejects an empty password before binding, because an LDAP simple bind with an empty
            // password can succeed as an unauthenticated bind.
            if (string.IsNullOrEmpty(userPwd))
            {
                ai.Add(new AuditHelper.AuditItem(AuditHelper.AuditClass.Login, AuditHelper.AuditType.SYS, "LDAP: IsUserValid: NO (empty password)"));
                if (IsTracingOn()) AuditHelper.AddEntries(ai);
                return false;
            }

            // Novell.Directory.Ldap (shipped with Mono) binds here: Mono does not implement the bind of
            // System.DirectoryServices.Protocols.
            var ldapConn = new Novell.Directory.Ldap.LdapConnection();
            try
            {
                ldapConn.Connect(s.Host, s.Port);
                // The timeout preference is in seconds.
                ldapConn.Bind(Novell.Directory.Ldap.LdapConnection.Ldap_V3, userDn, userPwd, new Novell.Directory.Ldap.LdapConstraints(s.Timeout * 1000, false, null, 0));
                ret = true;
                ai.Add(new AuditHelper.AuditItem(AuditHelper.AuditClass.Login, AuditHelper.AuditType.SYS, "LDAP: IsUserValid: YES"));
            }
            catch (Novell.Directory.Ldap.LdapException e)
            {
                ai.Add(new AuditHelper.AuditItem(AuditHelper.AuditClass.Login, AuditHelper.AuditType.SYS, string.Format("LDAP: Exception: {0} Message: {1}", e.ResultCode, e.Message)));
                // Error code 49 is invalid credentials, the normal outcome of a wrong
                // password, so it is not reported as an error.
                if (e.ResultCode != 49)
                    ErrorHelper.ReportError(e, "LDAP user auth exception.");
            }
            catch (Exception e)
            {
                ret = false;
                ErrorHelper.ReportError(e, "LDAP user auth error.");
                ai.Add(new AuditHelper.AuditItem(AuditHelper.AuditClass.Login, AuditHelper.AuditType.SYS, string.Format("LDAP: Exception: {0} Message: {1}", "LDAP user auth error.", e.Message)));
            }
            finally
            {
                if (ldapConn.Connected) ldapConn.Disconnect();
            }

            if (IsTracingOn()) AuditHelper.AddEntries(ai);
            return ret;
        }

        public static bool IsTracingOn()
        {
            // Reads preferences again on every call.
            FlowPreferences pref = new FlowPreferences(false);
            return pref.PreferenceKeyBool("LDAPtracing");
        }

        /// <summary>
        /// Escapes characters that are special in a DN attribute value. A leading space or '#' and
        /// a trailing space are escaped as well.
        /// </summary>
        private static string EscapeLdapDnValue(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                char ch = value[i];
                switch (ch)
                {
                    case '\\':
                    case ',':
                    case '+':
                    case '"':
                    case '<':
                    case '>':
                    case ';':
                    case '=':
                        sb.Append('\\').Append(ch); break;
                    case '\0': sb.Append("\\00"); break;
                    default:
                        if ((i == 0 && (ch == ' ' || ch == '#')) || (i == value.Length - 1 && ch == ' '))
                            sb.Append('\\');
                        sb.Append(ch);
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Escapes filter metacharacters as backslash plus two hex digits, e.g. "a*b" becomes
        /// "a\2ab".
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;

            StringBuilder sb = new StringBuilder();
            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '\\': sb.Append("\\5c"); break;
                    case '*': sb.Append("\\2a"); break;
                    case '(': sb.Append("\\28"); break;
                    case ')': sb.Append("\\29"); break;
                    case '\0': sb.Append("\\00"); break;
                    default: sb.Append(ch); break;
                }
            }
            return sb.ToString();
        }
    }
}
