/*
 * Integration tests that drive a running Flow site through the shared SiteFixture and check what
 * it serves. They cover the redirect to serial entry, refusal of an invalid serial posted back as
 * a form, the error page and its row in sr_errors, sign-out without a session, and checks over
 * every markup file under Flow/src. Those checks require that each file compiles and that each
 * control field in its code-behind has a matching server tag id. The "site" collection makes xUnit
 * run these tests one after another on one fixture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using MySql.Data.MySqlClient;
using Xunit;

namespace Flow.Tests.Site
{
    [Collection("site")]
    public class SiteTests
    {
        private const string ErrorPage = "Flow has encountered an error";
        private readonly SiteFixture site;
        public SiteTests(SiteFixture site) { this.site = site; }

        [Theory]
        [InlineData("")]
        [InlineData("default.aspx")]
        public void StartPageLeadsToSerialEntryWhileNoSerialIsStored(string path)
        {
            // Both paths are expected to end with status 200 at the config page, so the site has
            // sent them on to serial entry.
            var a = site.Get(path);
            Assert.Equal(200, a.Status);
            Assert.Equal("/Config/default.aspx", a.Url);
            Assert.Contains("txt_serial", a.Body);
            Assert.Contains("Serial not defined", a.Body);
        }

        [Fact]
        public void InvalidSerialIsRefused()
        {
            var page = site.Get("Config/default.aspx");
            var form = SiteFixture.Hidden(page.Body);
            // The rendered name carries its naming-container prefix, so it is read from the page,
            // and the button's name is built from that same prefix.
            string box = Regex.Match(page.Body, "name=\"([^\"]*txt_serial)\"").Groups[1].Value;
            form[box] = "ABCD-1234-EFGH-5678";
            // Naming the button as __EVENTTARGET makes WebForms raise its click on postback.
            form["__EVENTTARGET"] = box.Replace("txt_serial", "btn_newSerial");
            var a = site.Send("Config/default.aspx", form);
            Assert.Equal(200, a.Status);
            Assert.Contains("not a valid serial number", a.Body);
            Assert.Contains("Serial not defined", a.Body);
        }

        [Theory]
        [InlineData("no_such_page.aspx")]
        [InlineData("Config/default.aspx?x=%3Cscript%3E")]
        public void ErrorsShowTheErrorPageAndAreRecorded(string path)
        {
            // Counting rows before and after shows whether this request recorded an error. If not,
            // the failure message includes the page's exMessage text.
            long before = ErrorCount();
            var a = site.Get(path);
            Assert.Contains(ErrorPage, a.Body);
            long after = ErrorCount();
            Assert.True(after > before, before + " -> " + after + ": " + Regex.Match(a.Body, "id=\"exMessage\">([^<]*)").Groups[1].Value);
        }

        private long ErrorCount()
        {
            using (var c = new MySqlConnection(site.ConnectionString))
            using (var cmd = new MySqlCommand("select count(*) from sr_errors", c))
            {
                c.Open();
                return Convert.ToInt64(cmd.ExecuteScalar());
            }
        }

        [Fact]
        public void SignOutWorksWithoutSession()
        {
            // Passing false leaves the redirect unfollowed, so the 302 and its Location can be
            // checked.
            var a = site.Get("flow-logout.aspx", false);
            Assert.Equal(302, a.Status);
            Assert.Contains("default.aspx?msg=17", a.Location);
        }

        /// <summary>
        /// Returns the .aspx, .ascx and .master files under Flow/src, leaving out paths containing
        /// /bin/ or /obj/.
        /// </summary>
        private IEnumerable<string> Markup() =>
            Directory.GetFiles(Path.Combine(site.Root, "Flow", "src"), "*.*", SearchOption.AllDirectories)
                .Where(f => Regex.IsMatch(f, @"\.(aspx|ascx|master)$", RegexOptions.IgnoreCase) && !f.Contains("/bin/") && !f.Contains("/obj/"));

        [Fact]
        public void EveryMarkupFileAnswersWithoutServerError()
        {
            // The trailing slash makes Substring give paths relative to src, such as
            // "Config/default.aspx".
            var src = Path.Combine(site.Root, "Flow", "src") + "/";
            // Controls and masters are not served (as on IIS): a page in the laid-out site compiles each one when asked.
            File.WriteAllText(Path.Combine(site.Run, "site", "zz_compile.aspx"), "<%@ Page Language=\"C#\" %><% Response.Write(" +
                "\"compiled \" + System.Web.Compilation.BuildManager.GetCompiledType(Request.QueryString[\"f\"])); %>");
            var failed = new List<string>();
            foreach (var f in Markup().Select(f => f.Substring(src.Length)))
            {
                bool page = f.EndsWith(".aspx");
                var a = site.Get(page ? f : "zz_compile.aspx?f=~/" + f, false);
                string error = Regex.Match(a.Body, "id=\"exMessage\">([^<]*)").Groups[1].Value;
                // A file fails on status 500 or above, or on any exMessage text. The error handler
                // page is the exception and must show "No error found.". A control or master also
                // fails unless the helper page writes a compiled ASP type name.
                if (a.Status >= 500 || error != (f == "flow_ErrorHandler.aspx" ? "No error found." : "") || !page && !a.Body.StartsWith("compiled ASP."))
                    failed.Add(f + " " + a.Status + " " + error);
                else if (a.Status == 302 && !Regex.IsMatch(a.Location, @"default\.aspx(\?msg=\d+)?$")) failed.Add(f + " -> " + a.Location);
            }
            Assert.Empty(failed);
        }

        [Fact]
        public void EveryControlFieldHasItsServerControlInTheMarkup()
        {
            var flow = typeof(Flow.Global).Assembly;
            var missing = new List<string>();
            foreach (var f in Markup())
            {
                string text = File.ReadAllText(f);
                // Files whose Inherits type is not in the Flow assembly are skipped.
                var type = flow.GetType(Regex.Match(text, "Inherits=\"([^\"]+)\"").Groups[1].Value);
                if (type == null) continue;
                // These are the ids of the runat=server tags. The [^%>] keeps <% blocks out, and a
                // tag with no id adds an empty string.
                var ids = new HashSet<string>(Regex.Matches(text, @"<[^%>]*\brunat\s*=\s*[""']?server[^>]*>", RegexOptions.IgnoreCase).Cast<Match>()
                    .Select(m => Regex.Match(m.Value, @"\bid=""([^""]+)""", RegexOptions.IgnoreCase).Groups[1].Value));
                // DeclaredOnly means fields inherited from a base class are not checked against
                // this file.
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (typeof(System.Web.UI.Control).IsAssignableFrom(field.FieldType) && !ids.Contains(field.Name))
                        missing.Add(Path.GetFileName(f) + ": " + field.Name);
            }
            Assert.Empty(missing);
        }
    }
}
