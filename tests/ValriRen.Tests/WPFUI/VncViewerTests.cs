/*
 * Tests that VNCViewer unpacks its viewer and hook DLL into SGVNCtemp under the temp folder and
 * starts the viewer with host and port.
 */
using System.IO;
using System.Threading;
using ValriRen.WPF.UI;
using Xunit;

namespace ValriRen.Tests.WPFUI
{
    public class VncViewerTests
    {
        [Fact]
        public void TheViewerIsUnpackedAndStartedWithHostAndPort()
        {
            string folder = Path.Combine(Path.GetTempPath(), "SGVNCtemp");
            string recorded = Path.Combine(folder, "vncviewer-args.txt");
            // Removing an old record keeps an earlier run from satisfying the check.
            if (File.Exists(recorded))
            {
                File.Delete(recorded);
            }

            VNCViewer viewer = new VNCViewer();
            Assert.True(viewer.StartVNC("127.0.0.1", 5900), viewer.ErrorMessage);

            Assert.True(File.Exists(Path.Combine(folder, "ValriRen.WPF.UI.vncviewer.exe")));
            Assert.True(File.Exists(Path.Combine(folder, "ValriRen.WPF.UI.vnchooks.dll")));
            // The viewer starts asynchronously, so this polls up to 300 × 100 ms = 30 s for a
            // non-empty record.
            for (int i = 0; i < 300 && !(File.Exists(recorded) && new FileInfo(recorded).Length > 0); i++)
            {
                Thread.Sleep(100);
            }
            // Host and port are expected joined by a double colon.
            Assert.Equal("127.0.0.1::5900", File.ReadAllText(recorded));
        }
    }
}
