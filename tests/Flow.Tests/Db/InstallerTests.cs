/*
 * Lays out a temporary copy of the installer's SQL scripts, sample report and config files, runs
 * InstallConfig against a database name the server lacks, and then checks the database, the
 * written settings and the install report. FreshInstall is an xUnit class fixture, so both tests
 * share one install: its constructor copies the files and runs the first install, and its Dispose
 * drops the database and deletes the folder. The second test runs Install again on the same
 * fixture and compares table checksums taken before and after that run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Flow.Common;
using Flow.FlowCode.Installer;
using MySql.Data.MySqlClient;
using Xunit;

namespace Flow.Tests.Db
{
    /// <summary>A laid-out copy of the installer's files and one run of the installer on a database the server lacks.</summary>
    public class FreshInstall : IDisposable
    {
        public static readonly string Src = Path.Combine(FindRoot(AppDomain.CurrentDomain.BaseDirectory), "Flow", "src");
        public readonly MySqlConnectionStringBuilder Server = new MySqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["FlowConnection"].ConnectionString);
        /// <summary>
        /// The tick count makes the database name new on each run, and Site takes its folder name
        /// from it, so the first Install always takes the new-installation path.
        /// </summary>
        public readonly string DbName = "flowinstall" + DateTime.Now.Ticks;
        public readonly string Site;
        public readonly string FirstReport;

        public FreshInstall()
        {
            Site = Path.Combine(Path.GetTempPath(), DbName);
            // Each relative path is copied into the same place under Site, with its folders
            // created first, so the installer finds the layout it expects under INSTALLLOCATION.
            foreach (string file in new[] { "db/new/talmevia_NEW.sql", "db/new/talmevia_ALWAYS.sql", "FlowCode/Installer/SampleUpdateReport.htm", "Configurations/Web.Live.config", "web.config.live" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Site, file)));
                File.Copy(Path.Combine(Src, file), Path.Combine(Site, file));
            }
            Directory.CreateDirectory(Path.Combine(Site, "Uploads"));
            // The first report is kept here because a later Install call on the same fixture
            // overwrites InstallReport.htm.
            FirstReport = Install();
        }

        /// <summary>Runs InstallConfig as an installer host does, with the custom action's parameters.</summary>
        public string Install()
        {
            // A fresh InstallContext holds the parameters that an installer host would pass from
            // its custom action.
            var installer = new InstallConfig { Context = new InstallContext() };
            var parameters = new Dictionary<string, string> { { "DBIP", Server.Server + ":" + Server.Port }, { "DBLOGIN", Server.UserID }, { "DBPASS", Server.Password },
                { "DBNAME", DbName }, { "INSTALLLOCATION", Site }, { "TARGETSITE", "/LM/W3SVC/1" }, { "TARGETVDIR", "" }, { "PRIMARY", "1" }, { "PRODUCT", "B" } };
            foreach (var p in parameters) installer.Context.Parameters[p.Key] = p.Value;
            var state = new Hashtable();
            // OnBeforeInstall is protected on Installer, so it is reached through reflection; it
            // gets the same state dictionary that Install and Commit then receive.
            typeof(Installer).GetMethod("OnBeforeInstall", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(installer, new object[] { state });
            installer.Install(state);
            installer.Commit(state);
            return File.ReadAllText(Path.Combine(Site, "Uploads", "InstallReport.htm"));
        }

        public List<string> Column(string sql)
        {
            var values = new List<string>();
            // The fixture's server connection string is copied with its Database replaced by
            // DbName, so every query runs inside the installed database.
            using (var conn = new MySqlConnection(new MySqlConnectionStringBuilder(Server.ConnectionString) { Database = DbName }.ConnectionString))
            using (var cmd = new MySqlCommand(sql, conn))
            {
                conn.Open();
                using (var rd = cmd.ExecuteReader())
                    while (rd.Read()) values.Add(rd[rd.FieldCount - 1].ToString());
            }
            return values;
        }

        public void Dispose()
        {
            // DROP DATABASE returns no rows, so Column gives back an empty list here.
            Column("DROP DATABASE `" + DbName + "`");
            Directory.Delete(Site, true);
        }

        private static string FindRoot(string dir)
        {
            // Walks up from the test's base directory until a folder holds Flow.sln. The trailing
            // separator is trimmed first because GetDirectoryName("/r/tests/bin/") gives
            // "/r/tests/bin", whereas "/r/tests/bin" gives "/r/tests".
            return File.Exists(Path.Combine(dir, "Flow.sln")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar)));
        }
    }

    public class InstallerTests : IClassFixture<FreshInstall>
    {
        private readonly FreshInstall install;

        public InstallerTests(FreshInstall install)
        {
            this.install = install;
        }

        [Fact]
        public void AFirstRunCreatesEveryTableMarksEveryUpdateAppliedSeedsTheAdminAndWritesTheSettingsAndReport()
        {
            Assert.Contains("NEW INSTALLATION COMPLETE", install.FirstReport);
            // The expected tables are the names in every CREATE TABLE statement of the new-install
            // script. Comparing both sorted lists means the database has exactly those tables,
            // with none missing and none extra.
            var tables = Regex.Matches(File.ReadAllText(Path.Combine(FreshInstall.Src, "db", "new", "talmevia_NEW.sql")), @"CREATE TABLE `(\w+)`").Cast<Match>().Select(m => m.Groups[1].Value);
            Assert.Equal(tables.OrderBy(t => t), install.Column("SHOW TABLES").OrderBy(t => t));
            // Each version in the product's update list must be recorded with status SUCCESS, even
            // though a fresh install builds the schema from the full script.
            Assert.Equal(new UpdateList().ProductUpdateList.Select(u => u.Version).OrderBy(v => v), install.Column("SELECT version FROM smc_versions WHERE status='SUCCESS'").OrderBy(v => v));
            Assert.True(PasswordSecurity.ValidatePassword("FlowAdmin1", install.Column("SELECT usr_password FROM sr_users WHERE usr_username='admin'").Single()));
            // Calling CalcUtilityStatus shows that the install created the stored function as well
            // as the tables.
            Assert.Equal("G", install.Column("SELECT CalcUtilityStatus('G', NOW(), NOW() + INTERVAL 1 HOUR)").Single());
            Assert.Contains("database=" + install.DbName + ";", File.ReadAllText(Path.Combine(install.Site, "Configurations", "Web.Live.config")));
            Assert.Contains("<compilation debug=\"false\"", File.ReadAllText(Path.Combine(install.Site, "web.config")));
        }

        [Fact]
        public void ASecondRunTakesTheUpdatePathAndChangesNothing()
        {
            // The table names are joined into a single CHECKSUM TABLE statement, so the checksums
            // come back in SHOW TABLES order and can be compared in order after the second run.
            string tables = string.Join(",", install.Column("SHOW TABLES"));
            var before = install.Column("CHECKSUM TABLE " + tables);

            string report = install.Install();

            Assert.Contains("UPDATE INSTALLATION COMPLETE", report);
            // The report must say "Already updated" once for each update in the list, which means
            // the second run skipped every one of them.
            Assert.Equal(new UpdateList().ProductUpdateList.Count, Regex.Matches(report, "Already updated").Count);
            Assert.DoesNotContain("Not found", report);
            Assert.Equal(before, install.Column("CHECKSUM TABLE " + tables));
        }
    }
}
