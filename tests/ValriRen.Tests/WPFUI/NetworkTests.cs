/*
 * Tests the Network helpers: the hostname heuristic, and resolving a serial number into connection
 * details.
 */
using System.Collections;
using ValriRen.WPF.UI;
using Xunit;
using ConnectionParameters = ValriRen.Server.Divis.DivisHighLevelAPI.ConnectionParameters;

namespace ValriRen.Tests.WPFUI
{
    /// <summary>
    /// The serial-number lookup stand-in answers from SerialTable.txt (App.config): SG1234 is 127.0.0.1 with
    /// general port 3000 and tools port 3001.
    /// </summary>
    public class NetworkTests
    {
        [Fact]
        public void AHostNameIsLongerThanThreeWithADotAndNoAddress()
        {
            // "dvr.example" passes. A dotted IPv4 address, the three-character "a.b" and a dotless
            // serial are rejected.
            Assert.True(Network.IsPossibleHostname("dvr.example"));
            Assert.False(Network.IsPossibleHostname("127.0.0.1"));
            Assert.False(Network.IsPossibleHostname("a.b"));
            Assert.False(Network.IsPossibleHostname("SG1234"));
        }

        [Fact]
        public void AKnownSerialResolvesIntoACopyWithItsAddressAndPorts()
        {
            ConnectionParameters connection = new ConnectionParameters { SerialNumber = "SG1234", GeneralPort = 80 };
            ConnectionParameters copy;
            Hashtable information;

            // The result is a separate copy: the clip server shares the resolved address on port
            // 3010 with service name WCFCLIPSERVER, and dvrports joins the general and tools
            // ports. The input keeps its empty address, port 80 and null clip server.
            Assert.True(Network.GetIPAddress(0, connection, out copy, out information));
            Assert.Equal("127.0.0.1", copy.IPAddress);
            Assert.Equal(3000, copy.GeneralPort);
            Assert.Equal(3001, copy.ToolsPort);
            Assert.Equal("127.0.0.1", copy.VideoClipServer.IPAddress);
            Assert.Equal(3010, copy.VideoClipServer.Port);
            Assert.Equal("WCFCLIPSERVER", copy.VideoClipServer.ServiceName);
            Assert.Equal("3000,3001", information["dvrports"]);
            Assert.Equal(string.Empty, connection.IPAddress);
            Assert.Equal(80, connection.GeneralPort);
            Assert.Null(connection.VideoClipServer);

            connection.SerialNumber = "SG9999";
            // An unknown serial makes GetIPAddress return false.
            Assert.False(Network.GetIPAddress(0, connection, out copy, out information));
        }
    }
}
