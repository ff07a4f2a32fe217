/*
 * Exercises the library's ini, error log and serialization helpers against a temporary folder that
 * the constructor makes and Dispose deletes, and xUnit builds a new instance for each test, so no
 * test sees another's files. The mail test runs inside a separate AppDomain through Domain.Run,
 * with a config file naming a local port where Smtp plays a minimal mail server and returns the
 * transcript it read.
 */
using System;
using System.Collections.Generic;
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
    /// Public, with public settable properties and a default constructor, as XmlSerializer needs to
    /// write and rebuild it; Counts makes the round trips cover dictionary entries too.
    /// </summary>
    public class Sample
    {
        public string Name { get; set; }
        public SerializableDictionary<string, int> Counts { get; set; }
    }

    /// <summary>
    /// Tests in the "MineRia" collection run one at a time, which matters because ErrorLog keeps
    /// its folder and mail settings in static state.
    /// </summary>
    [Collection("MineRia")]
    public class FileTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "mineria-" + Guid.NewGuid().ToString("N"));

        public FileTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void IniFileWritesAndReadsBackTypedValues()
        {
            string path = Path.Combine(dir, "a.ini");
            var ini = new IniFile(path);
            ini.WriteValue("Main", "Name", "Flow = on air");
            ini.WriteValue("Main", "Count", 42);
            ini.WriteValue("Other", "On", true);
            // The key is missing, so the default 7 comes back and is saved, which the second
            // IniFile then reads as 7 instead of its own default 0.
            Assert.Equal(7L, ini.ReadValueSaveIfMissing("Other", "Missing", 7L));

            var again = new IniFile(path);
            Assert.Equal("Flow = on air", again.ReadValue("Main", "Name", "x"));
            Assert.Equal(42, again.ReadValue("Main", "Count", 0));
            Assert.True(again.ReadValue("Other", "On", false));
            Assert.Equal(7L, again.ReadValue("Other", "Missing", 0L));
            // A missing section gives the default, but a value that cannot be read as an int gives
            // 0, not the default 5.
            Assert.Equal("none", again.ReadValue("Nowhere", "Name", "none"));
            Assert.Equal(0, again.ReadValue("Main", "Name", 5));
            Assert.Contains("[Other]", File.ReadAllText(path));
        }

        [Fact]
        public void ErrorLogWritesFilteredMessagesToItsFile()
        {
            ErrorLog.LogFolder = dir + Path.DirectorySeparatorChar;
            ErrorLog.ClearCurrentLog();
            // The GUID makes the asserts match only this run's lines, whatever else the log holds.
            string id = Guid.NewGuid().ToString("N");
            ErrorLog.Log(ErrorLogType.eError, "Test", "boom " + id);
            ErrorLog.Log(ErrorLogType.eDebug, "hidden " + id);
            // The exception and its inner one become separate lines, the inner one with an extra
            // tab.
            ErrorLog.Log("Test", new Exception("outer " + id, new Exception("inner " + id)));

            string text;
            // FileShare.ReadWrite lets the read open the file even while a writer still has it
            // open.
            using (var fs = new FileStream(Path.Combine(dir, ErrorLog.CurrentLogFileName), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                text = new StreamReader(fs).ReadToEnd();
            }
            Assert.Contains("Error: \tIn Test: boom " + id, text);
            Assert.Contains("Exception: \tIn Test: outer " + id, text);
            Assert.Contains("Exception: \tIn Test: \tinner " + id, text);
            Assert.DoesNotContain("hidden " + id, text);
        }

        [Fact]
        public void ErrorLogMailsMessagesToTheSmtpServerOfItsSettings()
        {
            // SmtpClient takes the port from system.net/mailSettings, so the mail goes out from a
            // fresh AppDomain whose config file names the listener's port.
            int port = UtilitiesTests.FreePort();
            string config = Path.Combine(dir, "mail.config");
            File.WriteAllText(config, "<configuration><system.net><mailSettings><smtp><network host=\"127.0.0.1\" port=\"" + port +
                "\" /></smtp></mailSettings></system.net></configuration>");
            string mail = (string)Domain.Run(() =>
            {
                // Listening starts before anything is logged, so the mail client's connection is
                // queued and accepted by the task below.
                var listener = new TcpListener(IPAddress.Loopback, (int)Domain.Arg(0));
                listener.Start();
                var received = Task.Run(() => Smtp(listener.AcceptTcpClient()));
                ErrorLog.LogFolder = (string)Domain.Arg(1);
                ErrorLog.SetEmailOptions(ErrorLogType.eError, "127.0.0.1", "flow@flow.test", "ops@flow.test", "Flow alert");
                ErrorLog.Log(ErrorLogType.eError, "mail me");
                ErrorLog.Log(ErrorLogType.eInfo, "not mailed");
                // Waits at most 10 seconds for the whole session; if none arrives, the text "no
                // mail" fails the asserts that follow.
                Domain.Result(received.Wait(10000) ? received.Result : "no mail");
                listener.Stop();
            }, config, port, dir + Path.DirectorySeparatorChar);
            Assert.Contains("RCPT TO:<ops@flow.test>", mail);
            Assert.Contains("Subject: Flow alert", mail);
            Assert.Contains("Error: \tmail me", mail);
            Assert.DoesNotContain("not mailed", mail);
        }

        /// <summary>
        /// Serves one client: greets with 220, answers 354 to DATA and takes message lines up to
        /// the lone ".", answers 221 to QUIT and stops, and answers 250 to anything else. It
        /// returns every command and message line read, without the closing dot.
        /// </summary>
        static string Smtp(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                var reader = new StreamReader(stream, Encoding.ASCII);
                // AutoFlush sends each reply at once, since the client waits for it before going
                // on; SMTP replies end in CRLF.
                var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                var all = new StringBuilder();
                writer.WriteLine("220 flow.test");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    all.AppendLine(line);
                    // Only the first four characters choose the reply, so "EHLO flow" matches by
                    // its verb; lines shorter than four are used whole.
                    string verb = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line;
                    if (verb == "DATA")
                    {
                        writer.WriteLine("354 go on");
                        while ((line = reader.ReadLine()) != null && line != ".")
                        {
                            all.AppendLine(line);
                        }
                        writer.WriteLine("250 queued");
                    }
                    else if (verb == "QUIT")
                    {
                        writer.WriteLine("221 bye");
                        break;
                    }
                    else
                    {
                        writer.WriteLine("250 ok");
                    }
                }
                return all.ToString();
            }
        }

        [Fact]
        public void XmlHelperAndSerializerRoundTripThroughFilesStreamsAndStrings()
        {
            var sample = new Sample { Name = "news", Counts = new SerializableDictionary<string, int> { { "a", 1 }, { "b", 2 } } };

            string file = Path.Combine(dir, "s.xml");
            Assert.True(XmlHelper.Serialize(sample, file, false));
            Assert.Equal(2, XmlHelper.Deserialize<Sample>(file).Counts["b"]);

            var stream = new MemoryStream();
            Assert.True(XmlHelper.SerializeToStream<Sample>(sample, stream));
            stream.Position = 0;
            Assert.Equal("news", XmlHelper.DeserializeFromStream<Sample>(stream).Name);

            string xml;
            Assert.True(XmlHelper.SerializeToString(sample, out xml));
            // The dictionary is written as key elements, which the string round trip then reads
            // back.
            Assert.Contains("<key>", xml);
            Assert.Equal(1, XmlHelper.DeserializeFromString<Sample>(xml).Counts["a"]);
            Assert.Equal("news", XmlHelper.DeserializeFromXDocument<Sample>(System.Xml.Linq.XDocument.Parse(xml)).Name);

            byte[] bytes = Serializer.Serialize(new Dictionary<string, int> { { "c", 3 } });
            Assert.Equal(3, Serializer.Deserialize<Dictionary<string, int>>(bytes)["c"]);
            // Bytes that are not a serialized object come back as null rather than as an
            // exception.
            Assert.Null(Serializer.Deserialize<Sample>(new byte[] { 1, 2, 3 }));
        }
    }
}
