/*
 * Holds the connection, bind and attribute-mapping settings of one LDAP server. The Preferences
 * constructor fills each setting from an LDAP preference key, while the empty constructor leaves
 * strings null and numbers zero.
 */
namespace Flow.Common.Ldap
{
    public class LdapServer
    {
        public LdapServer() { }
        public LdapServer(Preferences prefs)
        {
            this.Host = prefs.PreferenceKeyString("LDAPhostName");
            this.Port = prefs.PreferenceKeyInt("LDAPport");
            this.BaseDn = prefs.PreferenceKeyString("LDAPbaseDn");
            // This is the bind account for user searches in LdapHelper; when it is blank,
            // IsLdapUserValid builds the user DN from UserAttribute and BaseDn instead of
            // searching.
            this.UserDn = prefs.PreferenceKeyString("LDAPserverUserDn");
            this.UserPassword = prefs.PreferenceKeyString("LDAPserverUserPwd");
            // Taken as seconds: LdapHelper multiplies it by 1000 for the bind time limit.
            this.Timeout = prefs.PreferenceKeyInt("LDAPtimeout");
            this.UserAttribute = prefs.PreferenceKeyString("LDAPuserAttr");
            // FindUser wraps this as (&CustomUserFilter(UserAttribute=login)), so it is inserted
            // into the search filter as written.
            this.CustomUserFilter = prefs.PreferenceKeyString("LDAPcustomUserFilter");
            this.FirstNameProperty = prefs.PreferenceKeyString("LDAPfirstNameProperty");
            this.LastNameProperty = prefs.PreferenceKeyString("LDAPlastNameProperty");
            this.EmailProperty = prefs.PreferenceKeyString("LDAPemailProperty");
            this.PhoneProperty = prefs.PreferenceKeyString("LDAPphoneProperty");
        }

        public string Host { get; set; }
        public int Port { get; set; }

        public string BaseDn { get; set; }
        public string UserDn { get; set; }
        public string UserPassword { get; set; }

        public int Timeout { get; set; }
        public string UserAttribute { get; set; }
        public string CustomUserFilter { get; set; }

        public string FirstNameProperty { get; set; }
        public string LastNameProperty { get; set; }
        public string EmailProperty { get; set; }
        public string PhoneProperty { get; set; }
    }
}
