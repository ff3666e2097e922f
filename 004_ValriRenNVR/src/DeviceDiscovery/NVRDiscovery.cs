/*
 * Finds capture devices by listening for UDP broadcast announcements for a limited time. Start
 * runs the base start, marks discovery as running, attaches the announcement handler, starts the
 * broadcast client and arms a one-shot timer for TimeOut. Each announcement that deserializes to a
 * CaptureDevice has its URI host replaced by the sender's address and is reported unless already
 * found. The running flag is shared under a lock: clearing it, by the timer or Stop, also stops
 * the client, and the timer raises completion only if the flag is still set.
 */
using ValriRen.NVR.ONVIF;
using ValriRen.Utilities;
using ValriRen.Utilities.XML;
using ValriRen.WCF.Utilities;
using System;
using System.Net;
using System.Threading;
using Timer = System.Threading.Timer;

namespace ValriRen.NVR.DeviceDiscovery
{
    public class NVRDiscovery : DeviceDiscoveryBase
    {
        private Timer _t_timerout;
        private object _sync_timeout = new object();
        private bool _is_running = false;
        private UPDBroadcastClient _client = new UPDBroadcastClient();

        public NVRDiscovery()
        {

        }

        public override bool Start()
        {
            var ok = base.Start();

            if (ok)
            {
                _SetIsRunning(true);

                // Detaching first keeps a repeated Start from attaching the handler twice and
                // reporting each device twice.
                _client.AnnounceDataReceived -= _client_AnnounceDataReceived;
                _client.AnnounceDataReceived += _client_AnnounceDataReceived;
                ok = _client.Start();

                // Only the newest timer may fire; the Infinite period makes it fire once.
                if (_t_timerout != null)
                    _t_timerout.Dispose();
                _t_timerout = new Timer(_t_timeout_cb, null, (long)TimeOut.TotalMilliseconds, Timeout.Infinite);
            }

            return ok;
        }

        private void _client_AnnounceDataReceived(object sender, UDPBroadcast.UDPDataReceivedEventArgs e)
        {
            ValriRen.Utilities.XML.Binary.Serialize s = new ValriRen.Utilities.XML.Binary.Serialize() { LibraryTypesOnly = true };
            var d = s.FromArray(e.ReceiveData);
            if (d is CaptureDevice)
            {
                CaptureDevice device = (CaptureDevice)d;

                DeviceDiscoveredEventArgs ea = new DeviceDiscoveredEventArgs();
                ea.Device = device;
                ea.Device.DeviceURI = new UriBuilder("http", e.EndPoint.Address.ToString(), device.DeviceURI.Port).Uri;
                
                if (!IsDeviceAlreadyFound(device.DeviceURI))
                    OnDeviceDiscovered(ea);
            }
        }

        private void _t_timeout_cb(object state)
        {
            // If Stop already cleared the flag, no completion event is raised.
            if (_GetIsRunning())
            {
                _SetIsRunning(false);
                _WriteToLog(LoggingBase.LogActivityType.DebugData, "Device Discovery Timed Out, " + TimeOut.ToString());
                OnDeviceDiscoveryCompleted(new EventArgs());
            }
        }

        public bool IsDiscovering()
        {
            return _GetIsRunning();
        }

        public override void Stop()
        {
            _SetIsRunning(false);
            base.Stop();
        }

        private void _SetIsRunning(bool enable)
        {
            lock (_sync_timeout)
            {
                _is_running = enable;
                if (!_is_running)
                    _client.Stop();
            }
        }

        private bool _GetIsRunning()
        {
            bool running = true;
            lock (_sync_timeout)
            {
                running = _is_running;
            }
            return running;
        }
    }
}
