/*
 * Exercises the MineRia.Net TCP and UDP wrappers over loopback. BLTcpServer and BLTcpClient report
 * received bytes through DataAvailable events, which the tests turn into UTF-8 strings on blocking
 * queues. Each wait is bounded by a five-second timeout so that a lost message fails the test
 * instead of hanging it. The TLS test creates a self-signed certificate with the openssl command
 * and serves it from a raw SslStream that speaks a USER/PASS line exchange. It trusts the
 * certificate through a temporary store and runs the client in a separate AppDomain through
 * Domain.Run.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MineRia.Net;
using Xunit;

namespace Flow.Tests.MineRia
{
    /// <summary>
    /// Tests in the same xUnit collection do not run in parallel with each other.
    /// </summary>
    [Collection("MineRia")]
    public class NetTests
    {
        static string Take(BlockingCollection<string> q)
        {
            string s;
            // TryTake waits up to five seconds and fails the test with "nothing received" if no
            // message arrives in that time.
            Assert.True(q.TryTake(out s, 5000), "nothing received");
            return s;
        }

        static BlockingCollection<string> Inbox(BLTcpClient c)
        {
            var q = new BlockingCollection<string>();
            c.DataAvailable += (s, e) => q.Add(Encoding.UTF8.GetString(e.Data));
            return q;
        }

        [Fact]
        public void TcpServerAndClientsExchangeMessagesAndSendAllSurvivesADroppedClient()
        {
            using (var server = new BLTcpServer())
            {
                var fromClients = new BlockingCollection<string>();
                var accepted = new BlockingCollection<BLTcpClient>();
                var dropped = new ManualResetEvent(false);
                // Connected hands over the server's own BLTcpClient for each accepted connection,
                // and Send later targets one of those.
                server.Connected += (s, e) => accepted.Add(e.Client);
                server.Disconnected += (s, e) => dropped.Set();
                server.DataAvailable += (s, e) => fromClients.Add(Encoding.UTF8.GetString(e.Data));
                Assert.True(server.Start());
                Assert.True(server.IsRunning);

                var a = new BLTcpClient();
                var b = new BLTcpClient();
                var aIn = Inbox(a);
                var bIn = Inbox(b);
                Assert.True(a.Connect("127.0.0.1", server.Port), a.LastError);
                BLTcpClient serverSideA;
                // a's accept is taken before b connects, so the first client taken from the queue
                // is the server-side end of a.
                Assert.True(accepted.TryTake(out serverSideA, 5000));
                // b uses the Connect overload that takes only a port.
                Assert.True(b.Connect(server.Port), b.LastError);
                Assert.True(accepted.TryTake(out _, 5000));

                Assert.True(a.Send("to server", Encoding.UTF8));
                Assert.Equal("to server", Take(fromClients));
                Assert.True(server.Send(serverSideA, "to a", Encoding.UTF8));
                Assert.Equal("to a", Take(aIn));
                Assert.True(server.SendAll("to all", Encoding.UTF8));
                Assert.Equal("to all", Take(aIn));
                Assert.Equal("to all", Take(bIn));

                b.Dispose();
                // Dropping b must raise Disconnected on the server before the next SendAll, so the
                // send below runs after the server has seen the drop.
                Assert.True(dropped.WaitOne(5000));
                // SendAll still returns true after one client has gone, and the remaining client
                // still receives the message.
                Assert.True(server.SendAll("after drop", Encoding.UTF8));
                Assert.Equal("after drop", Take(aIn));

                var aGone = new ManualResetEvent(false);
                // This handler disposes its own client from inside Disconnected. The wait below
                // fails if that handler never returns once the server stops.
                a.Disconnected += (s, e) => { a.Dispose(); aGone.Set(); };
                Assert.True(server.Stop());
                Assert.False(server.IsRunning);
                Assert.True(aGone.WaitOne(5000), "a Disconnected handler that disposes its client did not return");
            }
        }

        [Fact]
        public void TcpConnectToAnUnknownHostReturnsFalse()
        {
            var c = new BLTcpClient();
            // An unresolvable host makes Connect return false and leaves the reason in LastError.
            Assert.False(c.Connect("no such host!", 1));
            Assert.StartsWith("Connect failed", c.LastError);
        }

        [Fact]
        public void TcpLoginRunsUserAndPassOverTls()
        {
            string dir = Path.Combine(Path.GetTempPath(), "mineria-tls-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string pfx = Path.Combine(dir, "c.pfx");
                Openssl(dir, "req -x509 -newkey rsa:2048 -nodes -keyout k.pem -out c.pem -days 1 -subj /CN=127.0.0.1");
                // Exports the key and certificate as c.pfx with password "x", using SHA1 and 3DES
                // for the PKCS#12 encryption and MAC.
                Openssl(dir, "pkcs12 -export -out c.pfx -inkey k.pem -in c.pem -passout pass:x -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
                var cert = new X509Certificate2(pfx, "x");

                // Port 0 lets the system choose a free loopback port, which is read back from
                // LocalEndpoint when the client is started.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                var lines = new BlockingCollection<string>();
                var serverTask = Task.Run(() =>
                {
                    using (var tcp = listener.AcceptTcpClient())
                    using (var ssl = new SslStream(tcp.GetStream()))
                    {
                        // The TLS handshake completes before any line is written, so the client's
                        // login lines arrive encrypted.
                        ssl.AuthenticateAsServer(cert);
                        var reader = new StreamReader(ssl, Encoding.ASCII);
                        ssl.Write(Encoding.ASCII.GetBytes("+OK ready\r\n"));
                        // The server greets, reads one line, answers "+OK", reads a second line
                        // and answers again. The two lines read are the client's USER and PASS
                        // commands.
                        lines.Add(reader.ReadLine());
                        ssl.Write(Encoding.ASCII.GetBytes("+OK\r\n"));
                        lines.Add(reader.ReadLine());
                        ssl.Write(Encoding.ASCII.GetBytes("+OK logged in\r\n"));
                    }
                });

                // The client trusts the self-made certificate through Mono's user store of
                // trusted roots, laid in the temporary folder and seen by a fresh AppDomain.
                string trust = Path.Combine(dir, ".mono", "new-certs", "Trust");
                Directory.CreateDirectory(trust);
                // The certificate is copied under the OpenSSL subject hash plus ".0", the file
                // name that a hashed certificate directory uses.
                File.Copy(Path.Combine(dir, "c.pem"), Path.Combine(trust, Openssl(dir, "x509 -hash -noout -in c.pem").Trim() + ".0"));
                string oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
                string error;
                try
                {
                    // The port goes in as argument 0 and the outcome comes back through
                    // Domain.Result: null on success, otherwise the client's LastError.
                    error = (string)Domain.Run(() =>
                    {
                        var client = new BLTcpClient { Username = "me", Password = "secret" };
                        bool ok = client.Connect("127.0.0.1", (int)Domain.Arg(0));
                        Domain.Result(ok ? null : client.LastError);
                        client.Dispose();
                    }, null, ((IPEndPoint)listener.LocalEndpoint).Port);
                }
                finally
                {
                    // The previous XDG_CONFIG_HOME is restored even when the run throws, so later
                    // tests do not see the temporary store.
                    Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfig);
                    listener.Stop();
                }
                Assert.Null(error);
                Assert.Equal("USER me", Take(lines));
                Assert.Equal("PASS secret", Take(lines));
                Assert.True(serverTask.Wait(5000));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        static string Openssl(string dir, string args)
        {
            var p = Process.Start(new ProcessStartInfo("openssl", args) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // Standard error is drained asynchronously while standard output is read to the end,
            // so neither pipe can fill up and block openssl.
            p.StandardError.ReadToEndAsync();
            string output = p.StandardOutput.ReadToEnd();
            // The process must exit with code 0 within 30 seconds; otherwise the assertion names
            // the openssl arguments that failed.
            Assert.True(p.WaitForExit(30000) && p.ExitCode == 0, "openssl " + args);
            return output;
        }

        [Fact]
        public void UdpClientSendsToItsHostAndOnTheSocketThatConnectMade()
        {
            using (var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // With a receive timeout set, Receive throws after five seconds instead of
                // blocking forever.
                receiver.Client.ReceiveTimeout = 5000;
                var client = new BLUdpClient("127.0.0.1", ((IPEndPoint)receiver.Client.LocalEndPoint).Port);
                Assert.True(client.IsConnected);
                Assert.True(client.Send(new byte[] { 1, 2, 3 }), client.LastError);
                IPEndPoint from = null;
                Assert.Equal(new byte[] { 1, 2, 3 }, receiver.Receive(ref from));

                int freePort;
                using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                {
                    freePort = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
                }
                Assert.True(client.Connect("127.0.0.1", freePort), client.LastError);
                // Send still succeeds to a port with no listener, because the client is UDP and
                // nothing is connected on the far side.
                Assert.True(client.Send(new byte[] { 4 }), client.LastError);
                client.Disconnect();
                Assert.False(client.IsConnected);

                // After Disconnect it connects again, to a port that is in use on this machine.
                Assert.True(client.Connect("127.0.0.1", ((IPEndPoint)receiver.Client.LocalEndPoint).Port), client.LastError);
                Assert.True(client.Send(new byte[] { 5 }), client.LastError);
                Assert.Equal(new byte[] { 5 }, receiver.Receive(ref from));
                client.Dispose();
            }
        }
    }
}
