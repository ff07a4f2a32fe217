/*
 * Checks parsing, formatting, arithmetic and comparison of TimeCode and VersionInfo values.
 */
using global::MineRia;
using Xunit;

namespace Flow.Tests.MineRia
{
    [Collection("MineRia")]
    public class ValueTests
    {
        [Fact]
        public void TimeCodeParsesFormatsCountsAndAdds()
        {
            TimeCode tc = TimeCode.Parse(30, "01:02:03:04");
            Assert.Equal("01:02:03:04", tc.ToString());
            // At 30 fps, 1 h 2 min 3 s is 3723 s or 111690 frames, plus 4 gives 111694.
            Assert.Equal(111694, tc.TotalFrames);
            // A short string fills from the right: "05:10" is 5 s and 10 frames.
            Assert.Equal("00:00:05:10", new TimeCode(29.97, "05:10").ToString());

            // Adding 45 frames to frame 04 gives 49, which carries 1 s and leaves 19.
            TimeCode sum = tc + new TimeCode(30, 45);
            Assert.Equal("01:02:04:19", sum.ToString());
            Assert.True(sum.CompareTo(tc) > 0);
            Assert.Equal(new TimeCode(30, 1, 2, 3, 4), tc);
            Assert.NotEqual(new TimeCode(25, 1, 2, 3, 4), tc);
        }

        [Fact]
        public void TimeCodeTotalMillisecondsKeepsTheFrames()
        {
            Assert.Equal(1500u, new TimeCode(30, 45).TotalMilliseconds);
            // 3723 s at 25 fps is 3723000 ms, and one frame adds 40 ms.
            Assert.Equal(3723040u, new TimeCode(25, 1, 2, 3, 1).TotalMilliseconds);
        }

        [Fact]
        public void VersionInfoParsesFormatsAndCompares()
        {
            VersionInfo v = VersionInfo.Parse("1.2.3.4");
            Assert.Equal("1.2.3.4", v.ToString());
            Assert.Equal("2.5.0.0", VersionInfo.Parse("2.5").ToString());
            Assert.True(v == new VersionInfo(1, 2, 3, 4));
            // Parts compare as numbers, so 2 is less than 10.
            Assert.True(v.CompareTo(VersionInfo.Parse("1.10")) < 0);
            Assert.True(v.CompareTo(VersionInfo.Parse("1.2.3.3")) > 0);
        }
    }
}
