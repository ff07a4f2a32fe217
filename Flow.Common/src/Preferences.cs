/*
 * Keeps named groups of typed preferences that start from defaults supplied in code, are
 * overridden by rows in the smc_preferences table, and are shared between requests through the
 * ASP.NET application cache under a key built from the group name. A subclass constructor
 * registers each preference with AddPref. Each registration looks up a stored value and converts
 * it to the default's type, but registration only runs when no cached list was adopted. Reading
 * the list or a key stores the list in the cache. UpdatePreferenceKey writes the table, the
 * in-memory item and the cache, in that order. The config control classes merge a product group
 * with the Flow group for editing, and audit each committed change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Configuration;
using System.Web;
using System.IO;

namespace Flow.Common
{
    // For use by base class and subclasses.
    public class PreferencesException : ApplicationException
    {
        public PreferencesException() { }
        public PreferencesException(string message) : base(message) { }
    }

    /// <summary>
    /// The constructor decides whether this instance adopts a cached list or builds its own. When
    /// CachePresent is true, every AddPref call is skipped and reads come from the shared list, so
    /// subclasses can register all their keys without checking the cache themselves.
    /// </summary>
    public abstract class Preferences
    {
        // Internal collection that stores key-value pairs
        private readonly List<PreferencesItem> prefsList = new List<PreferencesItem>();

        // Preferences group name passed to the constructor.
        private readonly string groupName;
        /// <summary>
        /// True only when the constructor adopted a list from the cache. It stays false when
        /// nothing was cached or a reset removed the entry; then AddPref fills prefsList, and the
        /// first read stores that list in the cache.
        /// </summary>
        public bool CachePresent;
        private readonly string cacheName;

        // Constructor for Preferences class
        public Preferences(string prefsGroupName, bool resetRequested)
        {
            // groupName has to be set before GetCacheName is read, because the cache key is built
            // from it.
            this.groupName = prefsGroupName;
            this.cacheName = GetCacheName;     

            // check whether the preferences are already cached
            if (HttpRuntime.Cache[this.cacheName] != null)
            {
                // A reset drops the shared entry, so this instance rebuilds the group from
                // defaults and the table. The fresh list replaces the cache entry on its first
                // read.
                if (resetRequested)
                {
                    HttpRuntime.Cache.Remove(this.cacheName);
                    this.CachePresent = false;
                }
                else
                {
                    // The cached list object itself is adopted, so later updates through any
                    // instance that holds it change the items every other holder sees.
                    prefsList = HttpRuntime.Cache[this.cacheName] as List<PreferencesItem>;
                    this.CachePresent = true;
                }
            }
        }

        public List<PreferencesItem> PreferenceList
        {
            get
            {
                // A group built here is whole once it is read, so only then is it shared through
                // the cache: another request never adopts a list that is still being filled.
                if (!CachePresent) HttpRuntime.Cache[cacheName] = prefsList;
                // Callers get the live list rather than a copy, so any change they make to it or
                // to its items is visible to every holder of the same reference.
                return prefsList;
            }
        }

        private string GetCacheName
        {
            get
            {
                // Spaces are removed, so a group named "My Product" is cached under
                // "PrefsMyProduct".
                return "Prefs" + this.groupName.Replace(" ", ""); ;
            }
        }

        /// <summary>
        /// Removes every entry in the application cache, not only preference groups, by enumerating
        /// the current request's cache. The next Preferences instance of any group then finds
        /// nothing cached and rebuilds from defaults and the table.
        /// </summary>
        public void ResetCache()
        {
            // Get rid of all cached objects
            System.Collections.IDictionaryEnumerator enum2 = HttpContext.Current.Cache.GetEnumerator();

            while (enum2.MoveNext())
            {
                HttpContext.Current.Cache.Remove(enum2.Key.ToString());
            }
        }

        // Add a user modifiable preference to the collection.
        public void AddPref(string preferenceNameIn, string preferenceUserNameIn, Object preferenceValueIn, string preferenceDescriptionIn, bool publishExternally=false)
        {
            // Passes true for preferenceUserModifiable, so preferences added through this overload
            // are eligible for the filtered lists returned by
            // PreferenceConfigControl.GetPreferenceKeyList.
            this.AddPref(preferenceNameIn, preferenceUserNameIn, preferenceValueIn, preferenceDescriptionIn, true, publishExternally);
        }

        // Add a preference with min and maxvalues allowed
        public void AddPref(string preferenceNameIn, string preferenceUserNameIn, Object preferenceValueIn, string preferenceDescriptionIn, int minValueIn, int maxValueIn, bool publishExternally=false)
        {
            // Check for cache
            if (!CachePresent)
            {
                // Check whether a preference with this name already exists
                if ((null != prefsList) && (prefsList.Exists(p => p.Name == preferenceNameIn)))
                {
                    // Names must be unique within a group because every lookup below takes the
                    // first item whose name matches.
                    throw new PreferencesException("The Preferences collection already has a key with that name");
                }

                // The table is read only here, while the group is being built. Later reads use the
                // item in memory, so a row changed outside UpdatePreferenceKey is seen only after
                // the cache entry is reset or removed.
                prefsList.Add(new PreferencesItem(
                                            groupName,
                                            preferenceNameIn,
                                            CheckPreferenceTable(preferenceNameIn, preferenceValueIn),
                                            true,
                                            preferenceUserNameIn,
                                            preferenceValueIn,
                                            preferenceDescriptionIn,
                                            minValueIn,
                                            maxValueIn,
                                            publishExternally));
            }
        }

        /// <summary>
        /// Works like the min/max overload but has no range limits and takes an explicit
        /// user-modifiable flag. FlowPreferences registers all its keys through this overload,
        /// passing the user-modifiable flag and then the publish flag.
        /// </summary>
        public void AddPref(string preferenceNameIn, string preferenceUserNameIn, Object preferenceValueIn, string preferenceDescriptionIn, bool preferenceUserModifiable, bool publishExternally=false)
        {
            // Check for cache
            if (!CachePresent)
            {
                // Check whether a preference with this name already exists
                if ((null != prefsList) && (prefsList.Exists(p => p.Name == preferenceNameIn)))
                {
                    throw new PreferencesException("The Preferences collection already has a key with that name");
                }

                prefsList.Add(new PreferencesItem(
                                            groupName,
                                            preferenceNameIn,
                                            CheckPreferenceTable(preferenceNameIn, preferenceValueIn),
                                            preferenceUserModifiable,
                                            preferenceUserNameIn,
                                            preferenceValueIn,
                                            preferenceDescriptionIn,
                                            publishExternally));
            }
        }

        /// <summary>
        /// Returns the value a new item starts with: the default when the table has no row for this
        /// group and name, otherwise the stored value converted to the default's runtime type.
        /// </summary>
        private object CheckPreferenceTable(string preferenceNameIn, object preferenceValueIn)
        {
            // for each preference key see if it exists in the database otherwise use the passed in default value
            string query = "SELECT KeyValue FROM smc_preferences WHERE GroupName=@groupName AND KeyName=@keyName;";
            // Group and key are passed as named parameters instead of being concatenated into the
            // query text.
            Dictionary<string, object> args = new Dictionary<string, object>(2);
            args.Add("groupName", groupName);
            args.Add("keyName", preferenceNameIn);

            object dbValue = QuickDataHelper.GetASingleObjectFromATable(query, "KeyValue", args);

            // if not null get datatype of passed in type, then convert to that type so when it is set to what is returned from the db it has the proper type
            if (dbValue == null) return preferenceValueIn;
            // The runtime type of the default picks the converter. Defaults of type bool, int,
            // TimeSpan and DateTime convert the stored text; for any other type, such as string or
            // double, the database value is returned unconverted. Example: LDAPport has the int
            // default 389, so its stored text goes through GetIntValue, and PreferenceKeyInt later
            // checks the result's type.
            if (preferenceValueIn.GetType() == typeof(bool))
            {
                dbValue = FlowFunctions.GetBoolValue(dbValue.ToString());
            }
            else if (preferenceValueIn.GetType() == typeof(int))
            {
                dbValue = FlowFunctions.GetIntValue(dbValue.ToString());
            }
            else if (preferenceValueIn.GetType() == typeof(TimeSpan))
            {
                dbValue = FlowFunctions.GetTimeSpanValue(dbValue.ToString());
            }
            else if (preferenceValueIn.GetType() == typeof(DateTime))
            {
                dbValue = FlowFunctions.GetDateTimeValue(dbValue.ToString());
            }

            // If the converter returns null, the default is used instead.
            if (dbValue == null) return preferenceValueIn;

            return dbValue;
        }

        // Get the value of a key based on its name
        public Object PreferenceKeyDefault(string keyNameIn)
        {
            if (!CachePresent) HttpRuntime.Cache[cacheName] = prefsList;
            // Check that a key with that name exists in the collection
            if (!prefsList.Exists(p => p.Name == keyNameIn)) throw new PreferencesException(keyNameIn + " key does not exist in the " + groupName + " preferences key collection");

            // The Exists check above guarantees a match, so First cannot fail here.
            PreferencesItem prefsItem = prefsList.Where(p => p.Name == keyNameIn).First();
            return prefsItem.DefaultPrefValue;
        }

        // Get the db stored value of a key based on its name
        public Object PreferenceKey(string keyNameIn)
        {
            // This is the same store-on-read step as in PreferenceList, so the first key read of a
            // freshly built group makes that group shared.
            if (!CachePresent) HttpRuntime.Cache[cacheName] = prefsList;
            // Check that a key with that name exists in the collection
            if (!prefsList.Exists(p => p.Name == keyNameIn)) throw new PreferencesException(keyNameIn + " key does not exist in the " + groupName + " preferences key collection");

            PreferencesItem prefsItem = prefsList.Where(p => p.Name == keyNameIn).First();
            return prefsItem.PrefValue;
        }
        /// <summary>
        /// Each typed getter reads through PreferenceKey, so an unknown name throws there first. It
        /// then requires the value's exact runtime type and throws with the actual type in the
        /// message, so the getter has to match the type of the key's registered default.
        /// </summary>
        public string PreferenceKeyString(string keyNameIn)
        {
            Object key = PreferenceKey(keyNameIn);
            if (!prefsList.Exists(p => p.Name == keyNameIn)) throw new PreferencesException(keyNameIn + " key does not exist in the " + groupName + " preferences key collection");
            if (key.GetType() != typeof(string)) throw new PreferencesException("The " + keyNameIn + " key you are accessing is not a string. It is a " + key.GetType());
            return (string)key;
        }
        public bool PreferenceKeyBool(string keyNameIn)
        {
            Object key = PreferenceKey(keyNameIn);
            if (!prefsList.Exists(p => p.Name == keyNameIn)) throw new PreferencesException(keyNameIn + " key does not exist in the " + groupName + " preferences key collection");
            if (key.GetType() != typeof(bool)) throw new PreferencesException("The " + keyNameIn + " key you are accessing is not a bool. It is a " + key.GetType());
            return (bool)key;
        }
        /// <summary>
        /// AuditLogMonthsPreserve, registered with the int default 3, is read through this getter.
        /// </summary>
        public int PreferenceKeyInt(string keyNameIn)
        {
            Object key = PreferenceKey(keyNameIn);
            if (!prefsList.Exists(p => p.Name == keyNameIn)) throw new PreferencesException(keyNameIn + " key does not exist in the " + groupName + " preferences key collection");
            if (key.GetType() != typeof(int)) throw new PreferencesException("The " + keyNameIn + " key you are accessing is not an int. It is a " + key.GetType());
            return (int)key;
        }
        /// <summary>
        /// Accepts a double or an int and widens an int: a key holding 5 returns 5.0. Any other
        /// type throws.
        /// </summary>
        public double PreferenceKeyDouble(string keyNameIn)
        {
            Object key = PreferenceKey(keyNameIn);
            if (!prefsList.Exists(p => p.Name == keyNameIn)) throw new PreferencesException(keyNameIn + " key does not exist in the " + groupName + " preferences key collection");
            if (key.GetType() == typeof(double)) return (double)key;
            if (key.GetType() == typeof(int)) return Convert.ToDouble(key);
            throw new PreferencesException("The " + keyNameIn + " key you are accessing is not an double. It is a " + key.GetType());
        }
        /// <summary>
        /// AuditLogAgeTimeOfDay, registered as two hours, passes this check because
        /// CheckPreferenceTable converts its stored text with GetTimeSpanValue.
        /// </summary>
        public TimeSpan PreferenceKeyTimeSpan(string keyNameIn)
        {
            Object key = PreferenceKey(keyNameIn);
            if (!prefsList.Exists(p => p.Name == keyNameIn)) throw new PreferencesException(keyNameIn + " key does not exist in the " + groupName + " preferences key collection");
            if (key.GetType() != typeof(TimeSpan)) throw new PreferencesException("The " + keyNameIn + " key you are accessing is not a TimeSpan. It is a " + key.GetType());
            return (TimeSpan)key;
        }
        /// <summary>
        /// Only keys whose default is a DateTime can pass, since CheckPreferenceTable converts
        /// stored text with GetDateTimeValue only for those keys.
        /// </summary>
        public DateTime PreferenceKeyDateTime(string keyNameIn)
        {
            Object key = PreferenceKey(keyNameIn);
            if (!prefsList.Exists(p => p.Name == keyNameIn)) throw new PreferencesException(keyNameIn + " key does not exist in the " + groupName + " preferences key collection");
            if (key.GetType() != typeof(DateTime)) throw new PreferencesException("The " + keyNameIn + " key you are accessing is not a DateTime. It is a " + key.GetType());
            return (DateTime)key;
        }

        // Update a preference given a preferences key name and new value.
        public void UpdatePreferenceKey(string keyNameIn, Object keyValueIn)
        {
            // Check that a key with that name exists in the collection
            // Get an instance of the PreferencesObject within the collection.
            PreferencesItem prefsItem = prefsList.FirstOrDefault(p => p.Name == keyNameIn);

            if (prefsItem != null)
            {
                Dictionary<string, object> args = new Dictionary<string, object>(3);
                args.Add("groupName", groupName);
                args.Add("keyName", keyNameIn);
                // Example: saving LDAPport as 636 stores the text "636".
                args.Add("keyValue", Convert.ToString(keyValueIn));

                // If the default value is the same as the newly saved the delete whatever is stored in the table now, otherwise the update or insert below will record the new value
                if (FlowFunctions.ObjectValueIsEqual(prefsItem.DefaultPrefValue, keyValueIn))
                {
                    // With no row left, the key falls back to its default on the next rebuild, so
                    // a later change to the default in code takes effect for this key.
                    QuickDataHelper.SetDataRecord("DELETE FROM smc_preferences WHERE GroupName=@groupName AND KeyName=@keyName;", args);
                }
                else
                {
                    // Save the preference in the database
                    object existing = QuickDataHelper.GetASingleObjectFromATable("SELECT KeyValue FROM smc_preferences WHERE GroupName=@groupName AND KeyName=@keyName;", "KeyValue", args);
                    // A row for this group and key decides between UPDATE and INSERT.
                    if (existing != null)
                    {
                        QuickDataHelper.SetDataRecord("UPDATE smc_preferences SET KeyValue=@keyValue WHERE GroupName=@groupName AND KeyName=@keyName;", args);   
                    }
                    else // no previously records found for this keyname so add
                    {
                        QuickDataHelper.SetDataRecord("INSERT INTO smc_preferences (GroupName, KeyName, KeyValue) VALUES (@groupName, @keyName, @keyValue);", args);   
                    }
                }

                // Update the preference in the collection
                prefsItem.PrefValue = keyValueIn;

                // Repopulate the cache
                HttpRuntime.Cache[cacheName] = prefsList;
            }
            else
            {
                // Only keys registered through AddPref can be saved; an unknown name throws
                // instead of creating a key.
                throw new PreferencesException("The preferences key " + keyNameIn + " was not found in this preferences collection");
            }
        }
    }

    /// <summary>
    /// Registers the built-in "Flow" group. Each call gives the key name, a display name, a default
    /// whose runtime type fixes the type of the stored value and the typed getter to use, a
    /// description, and then the user-modifiable and publish-externally flags. All calls are
    /// skipped when the group was found in the cache.
    /// </summary>
    public class FlowPreferences : Preferences
    {
        /// <summary>
        /// resetRequested defaults to false, so the classes below that construct this without
        /// arguments get the cached group when one exists.
        /// </summary>
        public FlowPreferences(bool resetRequested=false) : base("Flow", resetRequested)
        {

            // serial
            AddPref("Serial", "System > Serial Key", string.Empty,
                "Product activation key", true, true);          

            // features
            AddPref("DisabledFeatures", "System > Disabled Features", string.Empty,
                "A csv list of feature names indicating which features are disabled by the system admin.", false, true);

            AddPref("DefaultFeature", "System > Default Feature", string.Empty,
                "A feature name indicating which feature is the default feature to open after logging in.", false, true);

            // auditing
            AddPref("AuditLogMonthsPreserve", "System > Preserved Months of Audit Logs", 3,
                "Number of months of audit logs to keep. Audit logs beyond this will be aged out by DMan", true, true);

            // A TimeSpan default, so the value must be read with PreferenceKeyTimeSpan.
            AddPref("AuditLogAgeTimeOfDay", "System > Time of Day For Audit Age", new System.TimeSpan(02, 00, 00),
                    "Time of day the audit log aging takes place", true, true);

            // replication
            AddPref("ReplicationSlaveLocation", "System > Replication Slave Location", string.Empty,
                    "The IP address of the replication backup (slave) database so DMan can poll it for replication status", true, true);
            AddPref("ReplicationSlaveUser", "System > Replication Slave User", string.Empty,
                    "The user account on the replication backup (slave) so DMan can poll it for replication status", true, true);
            // User modifiable, so it can reach CommitKey. AuditThis masks its value in the audit
            // message.
            AddPref("ReplicationSlavePassword", "System > Replication Slave Password", string.Empty,
                    "The account password on the replication backup (slave) so DMan can poll it for replication status", true, true);

            // errors
            AddPref("AllowErrorLogsToBeSent", "System > Send Error Logs To Support", false,
                "Allow error logs generated by the system to be sent automatically to support for evaluation", false, true);

            AddPref("AutoErrorReportingEnabled", "Errors > Auto Submit Errors Online", false, 
                "Allow errors generated by the system to be sent automatically to the support system for evaluation", true, true);
            AddPref("AutoErrorReportingUrl", "Errors > Auto Submit URL", "https://selvetra.fogbugz.com/scoutSubmit.asp", 
                "The URL to automatically submit errors to.", false, true);
            AddPref("AutoErrorReportingUser", "Errors > Auto Submit User", "",
                "The user to automatically submit errors to. Example: My Error User", false, true);
            AddPref("AutoErrorReportingProject", "Errors > Auto Submit Project", "",
                "The project the errors apply to. Example: Super Ticker Flow", false, true);
            AddPref("AutoErrorReportingArea", "Errors > Auto Submit Area", "Misc", 
                "The project area to automatically submit errors to.", false, true);

            // glimpse themes
            AddPref("Theme", "System > Theme", "Default", 
                "The name of the theme applied to customize the look of Flow.", false, true);            

            // ldap
            AddPref("LDAPuse", "LDAP > Use LDAP", false,
                "Turns the use of LDAP on/off.", true, true);
            AddPref("LDAPhostName", "LDAP > Hostname", string.Empty,
                "The host name of your directory server. Example: ldap.example.com or ad.example.com", true, true);
            // An int default, so it can be read with PreferenceKeyInt or with PreferenceKeyDouble,
            // which widens ints.
            AddPref("LDAPport", "LDAP > Port", 389,
                "The port on which your directory server is listening. Examples: 389, 10389, 636 ", true, true);
            AddPref("LDAPbaseDn", "LDAP > Base DN", string.Empty,
                "The root distinguished name (DN) to use when running queries against the directory server. Examples: o=example,c=com  or  cn=users,dc=ad,dc=example,dc=com  or dc=domain1,dc=local",
                true, true);
            AddPref("LDAPuserDn", "LDAP > User DN ", string.Empty,
                "This value is used in addition to the base DN when searching and loading users. If no value is supplied, the subtree search will start from the base DN. Example: ou=Users",
                true, true);
            AddPref("LDAPuserAttr", "LDAP > User Name Attribute", "uid",
                "The attribute of an LDAP user object that specifies the name of the user. Examples: cn or uid", true, true);
            AddPref("LDAPtimeout", "LDAP > Timeout (seconds)", 10,
                "The number of seconds to wait for a result from an LDAP request before timing out.", true, true);

            // ldap server admin user settings
            AddPref("LDAPserverUserDn", "LDAP > Server User DN", "", 
                "The distinguishedName (DN) of the read-only user to login with to perform user searches. ", true, true);
            // Registered as neither user modifiable nor published, so GetPreferenceKeyList leaves
            // it out. AuditThis also masks its value.
            AddPref("LDAPserverUserPwd", "LDAP > Server User Password", "",
                "The password of the read-only user that is used to login to perform user searches. ", false, false);
            AddPref("LDAPcustomUserFilter", "LDAP > User Filter", "(objectCategory=person)(objectClass=user)(!sAMAccountType=805306370)",
                "The filter used when searching for users in the directory. Examples: For LDAPv3: (objectClass=inetOrgPerson)  For Active Directory: (objectCategory=person)(objectClass=user)(!sAMAccountType=805306370)",
                true, true);
            AddPref("LDAPfirstNameProperty", "LDAP > First Name Attribute", "givenName", 
                "The attribute of an LDAP user object that specifies the first name of the user. Examples: givenName", true, true);
            AddPref("LDAPlastNameProperty", "LDAP > Last Name Attribute", "SN", 
                "The attribute of an LDAP user object that specifies the last name of the user. Examples: givenName", true, true);
            AddPref("LDAPemailProperty", "LDAP > Email Attribute", "mail", 
                "The attribute of an LDAP user object that specifies the email address of the user. Examples: mail", true, true);
            AddPref("LDAPphoneProperty", "LDAP > Phone Attribute", "telephoneNumber", 
                "The attribute of an LDAP user object that specifies the phone number of the user. Examples: telephoneNumber", true, true);
            AddPref("LDAPtracing", "LDAP > Tracing", false, 
                "When true additional auditing messages trace steps of the ldap connection to assist with debugging.", true, true);

            //Google login
            AddPref("GoogleLogin", "Google > Login", false, 
                "Turns the use of Google login on/off.", true, true);
            AddPref("GoogleClientId", "Google > Client Id", "",
                "The google assigned client id for this product instance.", true, true);

            AddPref("UtilityStatusRefresh", "System > Utility Status Refresh Seconds", 15,
               "The number of seconds the utility status widget waits before refreshing it's summary numbers.", true, false);
            AddPref("ExternalConfigLockOut", "System > External Module Lock Out", false,
               "Lock out configuration from the external configuration module (password only config access) or unlock module access after 3 failed attempts", true, false);
            AddPref("Debug", "System > Debug Mode", false, 
               "Changes certain interface components to show more debug info for on site troubleshooting.", true, false);

            AddPref("BackupCommandPath", "System > Backup Command Path", @"C:\Program Files\MySQL\MySQL Server 5.1\bin",
               "Location of the MySQL bin folder to grant Flow permission to special command execution.", true, false);

            AddPref("BackupFilesPathName", "System > Backup Saved File Path", "", "Location of the folder to dump files to.",
                true, false);

            AddPref("HelpFile", "System > Help File", string.Empty, "Name of help file that resides in the Help folder. Blank value indicates no help file.", false, true);

            // Not user modifiable, so the filtered key lists leave it out, even though its default
            // is true.
            AddPref("UserHubsEnabled", "System > Content Groups Enabled", true, "Allow seperation of user groups and content using Content Groups", false, false);

            // audited log display output and export backup
            AddPref("MaxAuditTextFieldLength", "System > Max Display Length of Audit Messages", 255,
               "If audit messages exceed this value they will be truncated to fit for display in Flow Audit Reports. The full details are still available when exported.", true, false);
            AddPref("AdditionalFlowDescription", "System > Additional Flow Installation Description", string.Empty,
               "Add an additional description for Flow by adding a description here", true, false);
            AddPref("DataPath", "System > Data Path", "~/Uploads",
                "Location of the default data folder.", true, false);

            // missing phone #?
            AddPref("PhoneNumberRequired", "User Accounts > Phone Number Required ", false,
                "When true the phone number is a required field in the user account records.", true, false);
            AddPref("PhoneNumberExtText", "User Accounts > Phone Number Extension Text ", "extension",
                "Text used to identify an optional extra extension. Also always allows the use of #, x, ext and ext. before the number.", true, false);

            // Request online help
            AddPref("ShowOnlineHelp", "System > Show Online Help", true,
               "Show context sensitive online help in interface where available.", true, false);

            // missing email?
            AddPref("UserEmailRequired", "User Accounts > Email Required ", true,
                "When true the email is a required field in the user account records.", true, false);

            // HTTP Security settings
            AddPref("HstsMaxAge", "HTTPS > Strict-Transport-Security Max Age", 86400,
                    "The number of seconds the future requests to the domain should only use HTTPS. Recommend increase from the default value. Example max-age=31536000 = 1 year (non leap year). Set to a negative value to not add this header to https requests.",
                    true, false);
            AddPref("HttpsRedirectEnabled", "HTTPS > Enable redirect from HTTP to HTTPS", false,
                "When true all HTTP requests will be redirected to HTTPS.", true, false);
        }   
    }

    /// <summary>
    /// A group for a named product that registers no keys of its own. Callers add keys with AddPref
    /// after construction, and those calls are skipped when the group was found in the cache.
    /// </summary>
    public class ProductPreferences : Preferences
    {
        public ProductPreferences(string productName, bool resetRequested) : base(productName, resetRequested)
        {
        }
    }

    public abstract class PreferenceConfigControl
    {
        protected readonly Preferences prefs;

        /// <summary>
        /// Reading both PreferenceList properties stores each group in the cache if it was just
        /// built. The combined list holds the same item objects as the groups, so changing an
        /// item's PrefValue here changes the group's item in memory before CommitKey saves it.
        /// </summary>
        public PreferenceConfigControl(ProductPreferences productPrefs)
        {
            this.prefs = productPrefs;
            // make a combined list of the prefs from this product and native flow
            this.PreferenceKeyList = new List<PreferencesItem>();
            this.PreferenceKeyList.AddRange(prefs.PreferenceList);
            this.PreferenceKeyList.AddRange(new FlowPreferences().PreferenceList);
        }

        public List<PreferencesItem> PreferenceKeyList { get; set; }

        public void AppendNativeKeys(List<PreferencesItem> NativeKeysIn)
        {
            // Items are appended without checking names, so a name already in the list appears
            // twice.
            PreferenceKeyList.AddRange(NativeKeysIn);
        }

        // Used to get a list of filtered preference keys that are user modifiable or show
        public List<PreferencesItem> GetPreferenceKeyList()
        {
            // Drops items that are not user modifiable and sorts the rest by UserName.
            return PreferenceKeyList.Where(x => x.UserModifiable == true).OrderBy(c => c.UserName).ToList();
        }

        public List<PreferencesItem> GetPreferenceKeyList(string filterOption)
        {
            // The filter is a case-insensitive substring match on UserName, made by upper-casing
            // both sides. Example: "port" matches a UserName of "LDAP > Port".
            return PreferenceKeyList.Where(w => (w.UserModifiable == true) && (w.UserName.ToUpper().Contains(filterOption.ToUpper()))).OrderBy(c => c.UserName).ToList();
        }

        /// <summary>
        /// Implementations save one edited item, using the item's PrefValue as the value to store.
        /// </summary>
        public abstract void CommitKey(PreferencesItem piIn);
    }

    public class ProductSwitchPreferenceConfigControl : PreferenceConfigControl
    {
        public ProductSwitchPreferenceConfigControl(ProductPreferences productPrefs)
            : base(productPrefs)
        {
        }

        // Manage the switching of preference between differnet locations 
        public override void CommitKey(PreferencesItem piIn)
        {
            // Flow items are saved through a new FlowPreferences, which adopts the cached Flow
            // list when one exists. Everything else goes to the product group given to the
            // constructor. Either way, UpdatePreferenceKey writes the table and then puts that
            // instance's list in the cache.
            if (piIn.ProductName == "Flow")
            {
                FlowPreferences tempPrefsItem = new FlowPreferences();
                tempPrefsItem.UpdatePreferenceKey(piIn.Name, piIn.PrefValue);
            }
            else
            {
                prefs.UpdatePreferenceKey(piIn.Name, piIn.PrefValue);
            }
            // The audit runs after the save, so a save that throws writes no audit message.
            this.AuditThis(piIn);
        }

        public void AuditThis(PreferencesItem piIn)
        {
            // The two credential keys are masked. Every other value is HTML encoded because it is
            // placed inside markup in the message.
            string shownValue = (piIn.Name == "ReplicationSlavePassword" || piIn.Name == "LDAPserverUserPwd")
                ? "********"
                : HttpUtility.HtmlEncode(Convert.ToString(piIn.PrefValue));
            // A session uID marks a signed-in user.
            if (HttpContext.Current.Session["uID"] != null)
            {
                // The value is HTML encoded before it is put into the message, and passwords are masked.
                new AuditHelper(AuditHelper.AuditClass.Configuration, AuditHelper.AuditType.UPD,
                    "has updated the <b>" + piIn.UserName + "</b> preference key to the be <b>" + shownValue + "</b>");
            }
            else  // a non flow user is updating via the flow external configure module
            {
                new AuditHelper(AuditHelper.AuditClass.Configuration, AuditHelper.AuditType.UPD,
                    "An external configuration module user has updated the <b>" + piIn.UserName + "</b> preference key to the be <b>" + shownValue + "</b>");
            }
        }
    }
}
