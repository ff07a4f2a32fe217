/*
 * Tests the static Utilities helpers and CheckForUpdates on real resources: a local HttpListener
 * serving a fixed product description, temporary folders, this machine's paths, and remoting
 * between AppDomains. FreePort is shared with the other test classes for picking a loopback port.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using global::MineRia;
using Xunit;

namespace Flow.Tests.MineRia
{
    /// <summary>
    /// Deriving from MarshalByRefObject makes remoting hand out a proxy, so Hello runs in the
    /// domain that registered the server.
    /// </summary>
    public class Echo : MarshalByRefObject
    {
        public string Hello(string name)
        {
            return "hello " + name;
        }
    }

    [Collection("MineRia")]
    public class UtilitiesTests
    {
        /// <summary>
        /// Binding port 0 lets the system pick a free port, which is released for the caller to
        /// bind again.
        /// </summary>
        internal static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Fact]
        public void CheckForUpdatesReadsTheProductInfoServedAtUpdateURL()
        {
            int port = FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            var paths = new BlockingCollection<string>();
            // Serves the same JSON for every request and records each request path, until closing
            // the listener ends GetContext.
            Task.Run(() =>
            {
                byte[] body = Encoding.UTF8.GetBytes("{\"ProductName\":\"Flow Air\",\"Version\":\"2.1.0.0\",\"ProductInstallUri\":\"http://127.0.0.1/setup.exe\",\"ReleaseNotesUri\":\"http://127.0.0.1/notes.html\"}");
                while (true)
                {
                    var ctx = listener.GetContext();
                    paths.Add(ctx.Request.RawUrl);
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
            });
            string old = CheckForUpdates.UpdateURL;
            // The product name fills {0}, so "Flow Air" is requested as /productinfo/Flow%20Air
            // with its space escaped.
            CheckForUpdates.UpdateURL = "http://127.0.0.1:" + port + "/productinfo/{0}";
            try
            {
                Assert.True(CheckForUpdates.IsUpToDate("Flow Air", "2.1.0.0"));
                Assert.Equal("/productinfo/Flow%20Air", paths.Take());
                Assert.False(CheckForUpdates.IsUpToDate("Flow Air", "2.0.0.0"));
                Assert.Equal("2.1.0.0", CheckForUpdates.GetCurrentVersion("Flow Air"));
                Assert.Equal("http://127.0.0.1/setup.exe", CheckForUpdates.GetInstallerURL("Flow Air"));
                Assert.Equal("http://127.0.0.1/notes.html", CheckForUpdates.GetReleaseNotesURL("Flow Air"));
                // The served body names "Flow Air", so any other product finds no version and gets
                // an empty string.
                Assert.Equal("", CheckForUpdates.GetCurrentVersion("Other"));
            }
            finally
            {
                // UpdateURL is static, so putting it back keeps later tests on their usual
                // address.
                CheckForUpdates.UpdateURL = old;
                listener.Close();
            }
        }

        [Fact]
        public void ThItGivesOrdinalSuffixes()
        {
            // 11, 12 and 13 take "th" whatever their last digit, and so does 111, while 121 goes
            // back to "st".
            Assert.Equal("1st 2nd 3rd 4th 11th 12th 13th 21st 22nd 23rd 111th 121st",
                string.Join(" ", Array.ConvertAll(new[] { 1, 2, 3, 4, 11, 12, 13, 21, 22, 23, 111, 121 }, n => Utilities.ThIt(n))));
            Assert.Equal("nd", Utilities.ThIt(42, true));
        }

        [Fact]
        public void FileAndFolderHelpersWorkOnRealFolders()
        {
            string src = Path.Combine(Path.GetTempPath(), "mineria-" + Guid.NewGuid().ToString("N"));
            string tgt = src + "-copy";
            try
            {
                Directory.CreateDirectory(Path.Combine(src, "sub"));
                File.WriteAllText(Path.Combine(src, "a.txt"), "a");
                File.WriteAllText(Path.Combine(src, "sub", "b.txt"), "b");

                // Only top-level files are listed, by name alone, so sub and its b.txt are absent;
                // a missing folder gives null.
                Assert.Equal(new[] { "a.txt" }, Utilities.GetFileList(src));
                Assert.Null(Utilities.GetFileList(Path.Combine(src, "missing")));
                Assert.Equal("c.txt", Utilities.GetBaseFile("x/y\\c.txt"));
                Assert.True(Utilities.IsValidFilename("a b.txt"));
                Assert.False(Utilities.IsValidFilename("a/b"));

                Utilities.CopyFolders(src, tgt);
                Assert.Equal("b", File.ReadAllText(Path.Combine(tgt, "sub", "b.txt")));
                // With false only the top-level files are copied and no subfolder is made.
                Utilities.CopyFolders(src, tgt + "2", false);
                Assert.False(Directory.Exists(Path.Combine(tgt + "2", "sub")));
            }
            finally
            {
                foreach (string d in new[] { src, tgt, tgt + "2" })
                {
                    if (Directory.Exists(d)) Directory.Delete(d, true);
                }
            }
        }

        [Fact]
        public void MachineAndApplicationPathsAreGiven()
        {
            string ip = Utilities.GetMyIPaddress();
            IPAddress address;
            // An empty string passes as well as an IPv4 address.
            Assert.True(ip == "" || (IPAddress.TryParse(ip, out address) && address.AddressFamily == AddressFamily.InterNetwork), ip);
            Assert.EndsWith("\\", Utilities.AppDataPath);
            Assert.False(string.IsNullOrEmpty(Utilities.BaseCommonAppPath()));
            Assert.False(string.IsNullOrEmpty(Utilities.BaseUserAppPath()));
            Assert.EndsWith("Example Vendor", Utilities.SettingsFolder);
        }

        [Fact]
        public void RemoteServerRegisteredOnAPortIsReachedThroughLoopback()
        {
            // The outer domain registers the server, so its channel goes when Domain.Run unloads
            // it; a second registration on the same port returns False. A nested domain, with its
            // own statics and no server, fetches a proxy over loopback and calls Hello, giving
            // "True False hello flow".
            string result = (string)Domain.Run(() =>
            {
                int p = (int)Domain.Arg(0);
                bool first = Utilities.RegisterRemoteServer(typeof(Echo), p, "Echo");
                bool second = Utilities.RegisterRemoteServer(typeof(Echo), p, "Echo");
                object reply = Domain.Run(() =>
                {
                    var echo = (Echo)Utilities.GetRemoteServer(typeof(Echo), "127.0.0.1", (int)Domain.Arg(0), "Echo");
                    Domain.Result(echo.Hello("flow"));
                }, null, p);
                Domain.Result(first + " " + second + " " + reply);
            }, null, FreePort());
            Assert.Equal("True False hello flow", result);
        }
    }
}
