/*
 * Runs admin features end to end against the test database and web context. Audit, error and
 * as-run entries are written with a unique mark and then looked up through the report DAO over
 * this week's range. Other tests save users with a login check, delete and restore them, commit
 * and reset preferences, and sign in through LDAP against a throwaway slapd on loopback. Each test
 * first signs in as user 1 in a fresh test context, and uses Mark() to tell its own rows from rows
 * other runs left behind. The Slapd helper writes a config and an LDIF to a temp folder, loads
 * them with slapadd, starts the daemon and waits until its port accepts connections.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Flow.Common;
using Flow.Common.Ldap;
using Flow.Data;
using Flow.FlowCode;
using Xunit;

namespace Flow.Tests.Admin
{
    public class AdminTests
    {
        /// <summary>
        /// Ten hex characters from a new GUID, so names and messages differ between runs and the
        /// assertions can search shared tables for them.
        /// </summary>
        private static string Mark() => Guid.NewGuid().ToString("N").Substring(0, 10);

        /// <summary>
        /// Gives each test a fresh context whose session holds uID 1.
        /// </summary>
        private static void SignedInAsAdmin() => TestWeb.NewContext().Session["uID"] = 1;

        [Fact]
        public void EachReportOfThisWeekHoldsItsOwnRows()
        {
            SignedInAsAdmin();
            string mark = Mark();
            // Constructing an AuditHelper writes the entry; the report lookups below find it, and
            // no instance is kept.
            new AuditHelper(AuditHelper.AuditClass.System, AuditHelper.AuditType.SYS, "sys " + mark);
            new AuditHelper(AuditHelper.AuditClass.General, AuditHelper.AuditType.DMN, "dmn " + mark);
            // A batch answers for each of its items: a message too long for its column fails, the next is written.
            var batch = AuditHelper.AddEntries(new List<AuditHelper.AuditItem> {
                new AuditHelper.AuditItem(AuditHelper.AuditClass.System, AuditHelper.AuditType.SYS, new string('x', 70000), 1),
                new AuditHelper.AuditItem(AuditHelper.AuditClass.System, AuditHelper.AuditType.SYS, "batch " + mark, 1) });
            Assert.Equal(new[] { false, true }, batch.Select(r => r.Success));
            ErrorHelper.ReportError(new InvalidOperationException("boom"), "err " + mark);
            // An as-run row timed now, so it falls inside this week's range used below.
            QuickDataHelper.SetDataRecord("INSERT INTO reports_asrun (ar_start, ar_end, ar_promoname) VALUES (NOW(), NOW(), @t);",
                new Dictionary<string, object> { { "@t", "asrun " + mark } });

            // The page's preset range "W:0": this week, from its Sunday to Saturday 23:59.
            object[] range = { "W:0", DateTime.MinValue, DateTime.MinValue };
            // dateFromPTR is private, so it is called through reflection; Invoke writes its out
            // parameters back into the range array, which is why start and end are read from
            // elements 1 and 2.
            typeof(flow_reports).GetMethod("dateFromPTR", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new flow_reports(), range);
            DateTime start = (DateTime)range[1], end = (DateTime)range[2];
            Assert.Equal(DayOfWeek.Sunday, start.DayOfWeek);
            Assert.Equal(TimeSpan.Zero, start.TimeOfDay);
            // Example: a Sunday start at 00:00 gives an end on Saturday at 23:59, one minute short
            // of seven days.
            Assert.Equal(start.AddDays(7).AddMinutes(-1), end);

            // As the page runs them: the report type is split on ':' into type and subtype.
            Func<string, string> rows = type =>
            {
                string[] t = type.Split(':');
                // A type without ':', such as ASRUN, gets an empty subtype. Each row is flattened
                // to its values joined by '|', so Contains can search the whole table as text.
                DataTable data = new FlowReportDAO().RunReport(new FlowReport(t[0], t.Length > 1 ? t[1] : ""), start, end, 0);
                return string.Join("\n", data.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)));
            };
            Assert.Contains("sys " + mark, rows("AUD:AUD"));
            Assert.Contains("dmn " + mark, rows("AUD:AUD"));
            Assert.Contains("sys " + mark, rows("AUD:SYS"));
            Assert.Contains("batch " + mark, rows("AUD:SYS"));
            // The SYS subtype filters by audit type, so the DMN entry must be absent.
            Assert.DoesNotContain("dmn " + mark, rows("AUD:SYS"));
            Assert.Contains("dmn " + mark, rows("AUD:DMN"));
            Assert.Contains("err " + mark, rows("ERR:ERR"));
            Assert.Contains("asrun " + mark, rows("ASRUN"));
        }

        /// <summary>
        /// Users made here differ only in login; an id of 0 lets Save assign one, which the tests
        /// read back from the result.
        /// </summary>
        private static FlowUser NewUser(string login) => new FlowUser(0, login, "Ann", "Lee", "ADMIN", "Pass-1word", "ann@example.com", "");

        [Fact]
        public void AddingALoginAlreadyInUseIsRefused()
        {
            SignedInAsAdmin();
            var dao = new FlowUserDAO();
            string login = "ad" + Mark();
            // The login is fresh, so before the first save it must be unused, and a second save of
            // the same login must throw.
            Assert.False(dao.IsLoginUsed(login));
            Assert.NotEqual(0, dao.Save(NewUser(login)).Id);

            Assert.True(dao.IsLoginUsed(login));
            Assert.Throws<LoginNameInUseException>(() => dao.Save(NewUser(login)));

            FlowUser disabled = NewUser("of" + Mark());
            // A user saved disabled must keep that flag in the current-user list.
            disabled.Enabled = false;
            int id = dao.Save(disabled).Id;
            Assert.False(dao.GetCurrentUsers().Single(u => u.Id == id).Enabled);
        }

        [Fact]
        public void ADeletedUserIsOfferedForRestoreAndComesBackDisabled()
        {
            SignedInAsAdmin();
            var dao = new FlowUserDAO();
            int id = dao.Save(NewUser("rs" + Mark())).Id;
            // Checks the Id column of the restorable-users table, because the current-user list
            // leaves deleted users out.
            Func<bool> restorable = () => dao.GetRestorableUsers().Rows.Cast<DataRow>().Any(r => Convert.ToInt32(r["Id"]) == id);

            dao.DeleteUser(new FlowUser { Id = id });
            Assert.DoesNotContain(dao.GetCurrentUsers(), u => u.Id == id);
            Assert.True(restorable());

            // Restoring brings the user back into the current list but, as the last assert checks,
            // disabled.
            dao.UnDeleteUser(new FlowUser { Id = id, Deleted = false });
            Assert.False(restorable());
            Assert.False(dao.GetCurrentUsers().Single(u => u.Id == id).Enabled);
        }

        [Fact]
        public void APreferenceChangedAndSetBackToItsDefault()
        {
            SignedInAsAdmin();
            // Works on the ChannelStatusRefresh key. Each check reads through a new
            // TalmeviaPreferences(true) object rather than through this control's own list.
            var config = new ProductSwitchPreferenceConfigControl(new TalmeviaPreferences());
            PreferencesItem key = config.PreferenceKeyList.Single(p => p.Name == "ChannelStatusRefresh");

            // As UpdateToNewValue: a new item of the same key with the typed value.
            config.CommitKey(new PreferencesItem(key.ProductName, key.Name, 42, true, key.UserName, null, key.Description));
            Assert.Equal(42, new TalmeviaPreferences(true).PreferenceKeyInt("ChannelStatusRefresh"));

            // As ChangeBackToDefault: the stored item takes its default value.
            key = new ProductSwitchPreferenceConfigControl(new TalmeviaPreferences(true)).PreferenceKeyList.Single(p => p.Name == "ChannelStatusRefresh");
            key.PrefValue = key.DefaultPrefValue;
            config.CommitKey(key);
            // The reset must bring the stored value back to what the test expects as this key's
            // default.
            Assert.Equal(15, new TalmeviaPreferences(true).PreferenceKeyInt("ChannelStatusRefresh"));

            // A second request that builds a group while the first still adds its keys reads them all.
            Assert.Equal(2, new Racing(true).Inner);
        }

        /// <summary>
        /// The outer instance (first is true) adds A, builds an inner instance of the same group
        /// before adding B, and records the inner one's B. The test expects 2, so the inner object
        /// must hold its own B while the outer group under the same name is still half built.
        /// </summary>
        private class Racing : ProductPreferences
        {
            public int Inner;

            public Racing(bool first) : base("Racing", first)
            {
                AddPref("A", "A", 1, "a", false);
                if (first) Inner = new Racing(false).PreferenceKeyInt("B");
                AddPref("B", "B", 2, "b", false);
            }
        }

        [Fact]
        public void AnLdapUserSignsInAgainstTheDirectoryAndAWrongPasswordIsRefused()
        {
            string login = "ld" + Mark();
            // The directory holds one person with this uid and password; the using block stops the
            // daemon and removes its folder even when an assert fails.
            using (var directory = new Slapd(login, "ldap-Pass1"))
            {
                SignedInAsAdmin();
                var prefs = new FlowPreferences();
                // Points the LDAP settings at the loopback daemon, binding with the root DN and
                // password written to slapd.conf and looking up people by uid.
                var settings = new Dictionary<string, object>
                {
                    { "LDAPhostName", "127.0.0.1" }, { "LDAPport", directory.Port }, { "LDAPbaseDn", Slapd.Suffix }, { "LDAPtimeout", 5 },
                    { "LDAPserverUserDn", "cn=admin," + Slapd.Suffix }, { "LDAPserverUserPwd", "secret" },
                    { "LDAPcustomUserFilter", "(objectClass=inetOrgPerson)" }, { "LDAPuserAttr", "uid" }, { "LDAPuse", true }
                };
                foreach (var s in settings) prefs.UpdatePreferenceKey(s.Key, s.Value);
                // The finally turns LDAPuse back off so the setting does not stay on after this
                // test.
                try
                {
                    UserDn people = new LdapDAO().Add(new UserDn { Name = "people " + login, Dn = "ou=people" });
                    FlowUser user = NewUser(login);
                    // An LDAP-type user with no local password, tied to the ou=people entry added
                    // above.
                    user.Password = "";
                    user.LoginType = FlowUser.LoginTypeLdap;
                    user.LdapUserDnId = people.Id;
                    new FlowUserDAO().Save(user);

                    // A fresh context so the session starts without uID; a refused login must
                    // leave it unset, and an accepted one must store the login as uLogin.
                    TestWeb.NewContext();
                    Assert.False(UserAuthenticationHelper.ValidLoginCredentials(login, "wrong-Pass"));
                    Assert.Null(HttpContextSession("uID"));
                    Assert.True(UserAuthenticationHelper.ValidLoginCredentials(login, "ldap-Pass1"));
                    Assert.Equal(login, HttpContextSession("uLogin"));
                }
                finally { prefs.UpdatePreferenceKey("LDAPuse", false); }
            }
        }

        private static object HttpContextSession(string key) => System.Web.HttpContext.Current.Session[key];

        /// <summary>Debian's slapd on 127.0.0.1 with a small directory: the base, ou=people and one person.</summary>
        private sealed class Slapd : IDisposable
        {
            public const string Suffix = "dc=flow,dc=test";
            public readonly int Port;
            /// <summary>
            /// A unique temp folder per instance holds the config, the LDIF, the mdb data and the
            /// pid file.
            /// </summary>
            private readonly string dir = Path.Combine(Path.GetTempPath(), "flow-slapd-" + Guid.NewGuid().ToString("N"));

            public Slapd(string uid, string password)
            {
                Directory.CreateDirectory(Path.Combine(dir, "data"));
                // Binding port 0 lets the system choose a free loopback port, and the listener is
                // stopped at once so slapd can bind that port.
                var l = new TcpListener(IPAddress.Loopback, 0); l.Start();
                Port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
                string conf = Path.Combine(dir, "slapd.conf"), ldif = Path.Combine(dir, "people.ldif");
                File.WriteAllText(conf, string.Join("\n", "include /etc/ldap/schema/core.schema", "include /etc/ldap/schema/cosine.schema",
                    "include /etc/ldap/schema/inetorgperson.schema", "modulepath /usr/lib/ldap", "moduleload back_mdb",
                    "pidfile " + dir + "/slapd.pid", "database mdb", "suffix \"" + Suffix + "\"", "rootdn \"cn=admin," + Suffix + "\"",
                    "rootpw secret", "directory " + dir + "/data", ""));
                File.WriteAllText(ldif, string.Join("\n", "dn: " + Suffix, "objectClass: dcObject", "objectClass: organization", "o: flow", "dc: flow", "",
                    "dn: ou=people," + Suffix, "objectClass: organizationalUnit", "ou: people", "",
                    "dn: uid=" + uid + ",ou=people," + Suffix, "objectClass: inetOrgPerson", "uid: " + uid, "cn: Jane Doe", "sn: Doe",
                    "givenName: Jane", "mail: " + uid + "@flow.test", "userPassword: " + password, ""));
                // slapadd loads the LDIF into the data folder before the daemon starts, and slapd
                // then serves only on the chosen loopback port.
                Run("/usr/sbin/slapadd", "-f " + conf + " -l " + ldif);
                Run("/usr/sbin/slapd", "-f " + conf + " -h ldap://127.0.0.1:" + Port + "/");
                // Retries a TCP connect every 200 ms. The filter swallows refusals only until 15
                // seconds have passed, after which the SocketException fails the constructor.
                for (var until = DateTime.Now.AddSeconds(15); ; System.Threading.Thread.Sleep(200))
                    try { using (var c = new TcpClient("127.0.0.1", Port)) break; }
                    catch (SocketException) when (DateTime.Now < until) { }
            }

            /// <summary>
            /// Standard error is read to the end before waiting, so the child cannot block on a
            /// full pipe. A non-zero exit, or a run longer than 30 seconds, fails the test with
            /// that output.
            /// </summary>
            private static void Run(string file, string args)
            {
                using (var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardError = true }))
                {
                    string err = p.StandardError.ReadToEnd();
                    Assert.True(p.WaitForExit(30000) && p.ExitCode == 0, file + ": " + err);
                }
            }

            public void Dispose()
            {
                string pid = Path.Combine(dir, "slapd.pid");
                // With no pid file there is no daemon to stop, and only the folder is removed.
                if (File.Exists(pid))
                    using (var p = Process.GetProcessById(int.Parse(File.ReadAllText(pid).Trim())))
                    {
                        p.Kill();
                        p.WaitForExit(10000);
                    }
                Directory.Delete(dir, true);
            }
        }
    }
}
