/*
 * Starts a DeviceMonitorServer holding one device at the address Monitor.GetDomain gives, on port
 * 80, and checks that GetDeviceVerbose returns that device's details for its serial and reports no
 * success for an unknown one. The server is stopped in finally even when an assertion fails.
 */
using DeviceMonitor;
using ValriRen.NVR.Networking;
using Xunit;

namespace ValriRen.Tests.Core
{
    public class MonitorTests
    {
        [Fact]
        public void TheDeviceMonitorAnswersForAKnownSerialOnly()
        {
            // The domain must be a loopback address so that queries reach the server started
            // below.
            Assert.StartsWith("127.", Monitor.GetDomain());
            DeviceMonitorServer server = new DeviceMonitorServer("http://" + Monitor.GetDomain() + ":80/");
            server.AddDevice(new Device { SerialNumber = "SG1234", InternalIP = "192.168.0.20", Port = "1000", Version = "3.1", MaximumCamerasSupported = 16 });
            server.Start();
            try
            {
                Monitor.DeviceInformation known = Monitor.GetDeviceVerbose("SG1234");
                Assert.True(known.Success, known.ErrorMessage);
                Assert.Equal("192.168.0.20", known.InternalIP);
                Assert.Equal(16, known.MaximumCamerasSupported);

                Assert.False(Monitor.GetDeviceVerbose("UNKNOWN").Success);
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
