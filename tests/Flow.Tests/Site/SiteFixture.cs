/*
 * Starts the site once for a test collection by running the start script with its own run folder
 * and a free port, then waits until the site answers. Tests send requests through Get and Send,
 * which share one cookie container and return error responses as answers instead of throwing.
 * Hidden reads a page's hidden fields so a form can be posted back. ConnectionString reads the
 * database settings from the laid-out site, and Dispose runs the stop script.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Flow.Tests.Site
{
    /// <summary>One start of the site (scripts/start.sh, own run folder and port) shared by the tests of a run.</summary>
    public class SiteFixture : IDisposable
    {
        public readonly string Root, Run, BaseUrl;
        private readonly Process start;

        public SiteFixture()
        {
            Root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(Root, "Flow.sln"))) Root = Path.GetDirectoryName(Root.TrimEnd('/'));
            Run = Path.Combine(Root, ".testrun", "web");
            // Port 0 lets the system pick a free port; the listener is stopped at once so the site
            // can bind it.
            var l = new TcpListener(IPAddress.Loopback, 0); l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
            var psi = new ProcessStartInfo("bash", Path.Combine(Root, "scripts", "start.sh"))
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            psi.EnvironmentVariables["FLOW_RUN"] = Run;
            psi.EnvironmentVariables["FLOW_PORT"] = port.ToString();
            psi.EnvironmentVariables["FLOW_NOBUILD"] = "1";
            start = Process.Start(psi);
            // Draining standard error keeps the script from blocking when that pipe fills.
            start.ErrorDataReceived += (s, e) => { };
            start.BeginErrorReadLine();
            var line = start.StandardOutput.ReadLineAsync();
            // The script's first output line must start with "Flow: http"; Substring(6) removes
            // "Flow: " and keeps the URL.
            if (!line.Wait(TimeSpan.FromMinutes(4)) || line.Result == null || !line.Result.StartsWith("Flow: http"))
            { Dispose(); throw new Exception("the site did not start: " + line.Status); }
            BaseUrl = line.Result.Substring(6);
            // The first request compiles the site under Mono.
            for (var until = DateTime.Now.AddMinutes(3); ; System.Threading.Thread.Sleep(1000))
                try { if (Get("flow_ErrorHandler.aspx").Status != 502 || DateTime.Now > until) break; }
                catch (WebException) when (DateTime.Now < until) { }
        }

        public class Answer { public int Status; public string Url, Body, Location; }
        /// <summary>
        /// Shared by every request of the fixture, so a session started in one request carries over
        /// to later ones.
        /// </summary>
        public readonly CookieContainer Cookies = new CookieContainer();

        public Answer Get(string path, bool follow = true) => Send(path, null, follow);

        /// <summary>
        /// With a form, the body is posted URL-encoded; Url is the final path after any redirects,
        /// and a failed status still comes back as an Answer as long as a response exists.
        /// </summary>
        public Answer Send(string path, NameValueCollection form, bool follow = true)
        {
            var req = (HttpWebRequest)WebRequest.Create(BaseUrl + path);
            req.AllowAutoRedirect = follow; req.CookieContainer = Cookies; req.Timeout = 120000;
            if (form != null)
            {
                var sb = new StringBuilder();
                foreach (string k in form) sb.Append(Uri.EscapeDataString(k)).Append('=').Append(Uri.EscapeDataString(form[k])).Append('&');
                var data = Encoding.UTF8.GetBytes(sb.ToString());
                req.Method = "POST"; req.ContentType = "application/x-www-form-urlencoded";
                using (var s = req.GetRequestStream()) s.Write(data, 0, data.Length);
            }
            HttpWebResponse resp;
            try { resp = (HttpWebResponse)req.GetResponse(); }
            catch (WebException e) when (e.Response != null) { resp = (HttpWebResponse)e.Response; }
            using (resp)
            using (var r = new StreamReader(resp.GetResponseStream()))
                return new Answer { Status = (int)resp.StatusCode, Url = resp.ResponseUri.AbsolutePath, Body = r.ReadToEnd(), Location = resp.Headers["Location"] };
        }

        /// <summary>The hidden fields of a form page, to post it back.</summary>
        public static NameValueCollection Hidden(string html)
        {
            var f = new NameValueCollection();
            // Matches only hidden inputs whose attributes appear in the order name, id, value, and
            // decodes HTML entities in each value.
            foreach (Match m in Regex.Matches(html, "<input type=\"hidden\" name=\"([^\"]*)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
                f[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
            return f;
        }

        public string ConnectionString
        {
            get
            {
                var cfg = File.ReadAllText(Path.Combine(Run, "site", "Configurations", "Web.Live.config"));
                // Takes the FlowConnection entry from the site's live configuration and decodes
                // its HTML entities.
                return WebUtility.HtmlDecode(Regex.Match(cfg, "name=\"FlowConnection\"[^>]*connectionString=\"([^\"]*)\"").Groups[1].Value);
            }
        }

        public void Dispose()
        {
            var psi = new ProcessStartInfo("bash", Path.Combine(Root, "scripts", "stop.sh")) { UseShellExecute = false };
            psi.EnvironmentVariables["FLOW_RUN"] = Run;
            Process.Start(psi).WaitForExit(60000);
            // After the stop script runs, the start process gets 20 seconds to exit before it is
            // killed.
            if (!start.WaitForExit(20000)) start.Kill();
        }
    }

    /// <summary>
    /// All classes in the "site" collection share a single SiteFixture instance.
    /// </summary>
    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<SiteFixture> { }
}
