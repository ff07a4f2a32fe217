using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using global::MineRia;
using Xunit;

namespace Flow.Tests.MineRia
{
    [Collection("MineRia")]
    public class AboutTests
    {
        static Process xvfb;

        /// <summary>
        /// Without a display the test starts its own Xvfb, ended when the test process ends.
        /// </summary>
        static void EnsureDisplay()
        {
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")) || xvfb != null)
            {
                return;
            }
            // The shell ends Xvfb once the test process (its parent) is gone.
            xvfb = Process.Start(new ProcessStartInfo("sh", "-c 'Xvfb -displayfd 1 -nolisten tcp -screen 0 800x600x24 2>/dev/null & x=$!; " +
                "while kill -0 $PPID 2>/dev/null; do sleep 1; done; kill $x; wait $x'") { UseShellExecute = false, RedirectStandardOutput = true });
            string display = xvfb.StandardOutput.ReadLine();
            Environment.SetEnvironmentVariable("DISPLAY", ":" + display);
        }

        // Utilities.ShowAbout needs an entry assembly (FormAbout's Load reads its attributes),
        // which the test host lacks; the example program shows it. Here the form is built from
        // its resources.
        [Fact]
        public void FormAboutIsBuiltFromItsResources()
        {
            EnsureDisplay();
            using (var about = new FormAbout())
            {
                Assert.Equal("About ...", about.Text);
                Assert.Equal(new Size(1, 1), about.BackgroundImage.Size);
            }
        }
    }
}
