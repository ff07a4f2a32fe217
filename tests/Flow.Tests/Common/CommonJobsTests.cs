/*
 * Checks shared helpers from the common library: error reporting to the error log, salted password
 * hashing and the upgrade of MD5 passwords at sign-in, CSV value quoting, and reading values from
 * a style sheet. The error and sign-in tests write rows to the test database and read them back;
 * the others work in memory or on a temporary file.
 */
using System;
using System.IO;
using Flow.Common;
using Flow.Common.CssReader;
using Flow.Data;
using Xunit;

namespace Flow.Tests.Common
{
    public class CommonJobsTests
    {
        [Fact]
        public void ReportErrorWritesARowThatTheErrorLogCountsAndMarksTheException()
        {
            var log = new ErrorLogDAO();
            int before = log.GetErrorCount();
            var ex = new InvalidOperationException("boom " + Guid.NewGuid());

            // Each report adds one row. The exception is marked with the recorded key, and the row
            // is found by its message within five minutes of now, with the context text in
            // localmsg.
            ErrorHelper.ReportError(ex, "while testing");

            Assert.Equal(before + 1, log.GetErrorCount());
            Assert.True(ex.Data.Contains(RecordedException.RecordedKey));
            var rows = new FlowReportDAO().getErrData("ERR", DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(5), ex.Message);
            Assert.Equal("while testing", rows.Rows[0]["localmsg"]);

            using (var conn = QuickDataHelper.GetMySqlServerDBConnection())
            {
                conn.Open();
                // A failing query through the helper both throws the MySQL exception and logs a
                // row, which is why the count reaches before plus two.
                Assert.Throws<MySql.Data.MySqlClient.MySqlException>(() => QuickDataHelper.GetMySqlDataReader(conn, "SELECT ID FROM no_such_table;"));
            }
            Assert.Equal(before + 2, log.GetErrorCount());
        }

        [Fact]
        public void PasswordHashesValidateOnlyTheirOwnPassword()
        {
            string hash = PasswordSecurity.HashPassword("s3cret!");

            Assert.Matches(PasswordSecurity.VersionPattern, hash);
            // Hashing the same password twice gives different strings, so the hash is salted, yet
            // each validates the password.
            Assert.NotEqual(hash, PasswordSecurity.HashPassword("s3cret!"));
            Assert.True(PasswordSecurity.ValidatePassword("s3cret!", hash));
            Assert.False(PasswordSecurity.ValidatePassword("s3cret?", hash));
        }

        [Fact]
        public void AnMd5PasswordSignsInOnceAndIsUpgradedToTheSaltedHash()
        {
            // The tick suffix keeps the login name distinct between runs.
            string login = "md5user" + DateTime.Now.Ticks % 100000;
            TestWeb.Insert("INSERT INTO sr_users (usr_username, usr_password, usr_loginType, usr_groupname, usr_enabled) VALUES (@p0, @p1, 'local', 'ADMIN', 1);",
                login, UserAuthenticationHelper.ToMD5("oldpass"));
            TestWeb.NewContext();

            Assert.False(UserAuthenticationHelper.ValidLoginCredentials(login, "wrong"));
            Assert.True(UserAuthenticationHelper.ValidLoginCredentials(login, "oldpass"));

            string stored = QuickDataHelper.GetASingleObjectFromATable("SELECT usr_password FROM sr_users WHERE usr_username = @u", "usr_password",
                new System.Collections.Generic.Dictionary<string, object> { { "@u", login } }).ToString();
            // The successful MD5 sign-in rewrote the stored value in the versioned format, and the
            // next sign-in validates against that new hash.
            Assert.Matches(PasswordSecurity.VersionPattern, stored);
            Assert.True(UserAuthenticationHelper.ValidLoginCredentials(login, "oldpass"));
        }

        [Fact]
        public void CsvValuesAreQuotedAndSeparatedAsTheReadersExpect()
        {
            var csv = new CsvValue(";");

            // A value containing the separator is quoted and preceded by the separator; passing
            // false leaves the separator off, and inner quotes are doubled.
            Assert.Equal(";\"a;b\"", csv.PrepareCsvValue("a;b"));
            Assert.Equal("\"say \"\"hi\"\"\"", csv.PrepareCsvValue("say \"hi\"", false));
            // A leading minus gets a space before it, giving "; -5". The static helper puts the
            // separator after the value instead.
            Assert.Equal("; -5", csv.PrepareCsvValue("-5"));
            Assert.Equal("\"a\"\"b\",", FlowFunctions.PrepareCsvValue("a\"b", ","));
        }

        [Fact]
        public void BasicReaderAnswersTheLastRuleThatSetsAPropertyOrTheDefault()
        {
            string path = Path.GetTempFileName();
            // The later .report_header rule overrides the grouped rule's colour, while font-size
            // comes from the group and a property no rule sets falls back to the default.
            File.WriteAllText(path, "/* report */ .report_header, .x { color: #FFF; font-size: 12px }\n.report_header { color: red; }");
            var reader = new BasicReader();
            reader.AddStyleSheet("Extras", path);

            Assert.Equal("red", reader.GetValue(".report_header", "color", "#000"));
            Assert.Equal("12px", reader.GetValue(".x", "font-size", "10px"));
            Assert.Equal("left", reader.GetValue(".report_header", "text-align", "left"));
        }
    }
}
