using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using global::MineRia;
using Xunit;

namespace Flow.Tests.MineRia
{
    public class Sample
    {
        public string Name { get; set; }
        public SerializableDictionary<string, int> Counts { get; set; }
    }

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
            Assert.Equal(7L, ini.ReadValueSaveIfMissing("Other", "Missing", 7L));

            var again = new IniFile(path);
            Assert.Equal("Flow = on air", again.ReadValue("Main", "Name", "x"));
            Assert.Equal(42, again.ReadValue("Main", "Count", 0));
            Assert.True(again.ReadValue("Other", "On", false));
            Assert.Equal(7L, again.ReadValue("Other", "Missing", 0L));
            Assert.Equal("none", again.ReadValue("Nowhere", "Name", "none"));
            Assert.Equal(0, again.ReadValue("Main", "Name", 5));
            Assert.Contains("[Other]", File.ReadAllText(path));
        }

        [Fact]
        public void ErrorLogWritesFilteredMessagesToItsFile()
        {
            ErrorLog.LogFolder = dir + Path.DirectorySeparatorChar;
            ErrorLog.ClearCurrentLog();
            string id = Guid.NewGuid().ToString("N");
            ErrorLog.Log(ErrorLogType.eError, "Test", "boom " + id);
            ErrorLog.Log(ErrorLogType.eDebug, "hidden " + id);
            ErrorLog.Log("Test", new Exception("outer " + id, new Exception("inner " + id)));

            string text;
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
            Assert.Contains("<key>", xml);
            Assert.Equal(1, XmlHelper.DeserializeFromString<Sample>(xml).Counts["a"]);
            Assert.Equal("news", XmlHelper.DeserializeFromXDocument<Sample>(System.Xml.Linq.XDocument.Parse(xml)).Name);

            byte[] bytes = Serializer.Serialize(new Dictionary<string, int> { { "c", 3 } });
            Assert.Equal(3, Serializer.Deserialize<Dictionary<string, int>>(bytes)["c"]);
            Assert.Null(Serializer.Deserialize<Sample>(new byte[] { 1, 2, 3 }));
        }
    }
}
