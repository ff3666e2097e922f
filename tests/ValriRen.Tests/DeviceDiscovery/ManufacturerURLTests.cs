using System;
using System.IO;
using System.Linq;
using ValriRen.NVR;
using ValriRen.NVR.DeviceDiscovery;
using Xunit;
using static ValriRen.NVR.DeviceDiscovery.ManufacturerDeviceURLDatabase;

namespace ValriRen.Tests.DeviceDiscovery
{
    public class ManufacturerURLTests
    {
        [Fact]
        public void TheShippedDatabaseGivesEntriesWithDefaultsAndFillsInEachNewLogin()
        {
            TestStorage.Init();
            ManufacturerDevice[] entries = LoadManufacturerCameraData(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, new Constants().APPLICATION.FILENAMES.MANUFACTURER_URLS)).ToArray();

            ManufacturerDevice stream = entries.Single(e => e.SourceType == "ENCODED STREAM");
            Assert.Equal(new[] { "Other", "rtsp://", "FFMPEG" }, new[] { stream.Version, stream.Prefix, stream.Source });
            stream.UpdateConnectionInfo("127.0.0.1", string.Empty, string.Empty);
            Assert.Equal("rtsp://127.0.0.1:554/live/ch0?user=&password=", stream.URLFull);
            stream.UpdateConnectionInfo("127.0.0.1", "admin", "secret");
            Assert.Equal("rtsp://127.0.0.1:554/live/ch0?user=admin&password=secret", stream.URLFull);

            ManufacturerDevice snapshot = entries.Single(e => e.SourceType == "SNAPSHOT");
            snapshot.UpdateConnectionInfo("127.0.0.1", "admin", "secret");
            Assert.Equal("snapshot://admin:secret@127.0.0.1/snapshot.jpg", snapshot.URLFull);
        }
    }
}
