/*
 * Holds the two UDP ports shared by the broadcast server and client: start signals go to
 * SignalPort and announcements go to AnnouncePort.
 */
namespace ValriRen.NVR.DeviceDiscovery
{
    public class UDPBroadcastClientServerBase
    {
        private int _SignalPort = 51555;
        private int _AnnouncePort = 51556;

        
        public int SignalPort { get { return _SignalPort; } set { _SignalPort = value; } }
        public int AnnouncePort { get { return _AnnouncePort; } set { _AnnouncePort = value; } }

        public UDPBroadcastClientServerBase()
        {

        }


    }
}
