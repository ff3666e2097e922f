/*
 * Runs the asking side of the discovery handshake. It opens a listener on AnnouncePort and then
 * sends the start signal to SignalPort on every host broadcast address. Any datagram received
 * afterwards, other than the start signal text itself, is passed on through AnnounceDataReceived
 * together with the sender's endpoint. Start calls Stop first, so any earlier listener is closed
 * before a new one is opened.
 */
using NAudio.Mixer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Policy;

namespace ValriRen.NVR.DeviceDiscovery
{
    /// <summary>
    /// Send a broadcast signal to announce that a broadcast is required from the server (if the server);
    /// awaits the server's response/broadcast.
    /// </summary>
    public class UPDBroadcastClient : UDPBroadcastClientServerBase
    {
        public event EventHandler<UDPBroadcast.UDPDataReceivedEventArgs> AnnounceDataReceived;
        private List<UDPBroadcast> _udp_receiveannounce = new List<UDPBroadcast>();
        private List<UDPBroadcast> _udp_signal = new List<UDPBroadcast>();
        private bool _is_running = false;
        private object _sync = new object();
        private List<IPAddress> _broadcast_ips = new List<IPAddress>();

        public UPDBroadcastClient()
        {
           
        }

        private void _udp_UDPDataReceived(object sender, UDPBroadcast.UDPDataReceivedEventArgs e)
        {
            // Locking the list serializes handler calls from concurrent receive callbacks. Any
            // echo of the start signal is filtered out, so subscribers see only announcements.
            lock (_udp_receiveannounce)
            {
                if (((UDPBroadcast)sender).IsBeginBroadcastSignal(e.ReceiveData) == false)
                {
                    EventHandler<UDPBroadcast.UDPDataReceivedEventArgs> handler = AnnounceDataReceived;
                    if (handler != null)
                    {
                        handler(this, e);
                    }
                }
            }
        }

        public bool Start()
        {
            Stop();
            _broadcast_ips.Clear();
            _broadcast_ips = UDPBroadcast.GetHostBroadcastIPAddresses();
            _SetIsRunning(true);
            bool b = false;
            bool b2 = false;
            UDPBroadcast udp = new UDPBroadcast();
            udp.UDPDataReceived += _udp_UDPDataReceived;
            udp.Port = AnnouncePort;
            // The listener is started before any signal is sent, so an announcement sent promptly
            // in reply is not missed.
            b = udp.BeginListenAsync();
            b2 = b;
            if (b2)
            {
                foreach (IPAddress ip in _broadcast_ips)
                {
                    _udp_receiveannounce.Add(udp);
                    UDPBroadcast c = new UDPBroadcast();
                    c.BroadcastIPAddress = ip;
                    c.Port = SignalPort;
                    // Each signal sender is a separate instance aimed at one broadcast address. A
                    // failed send leaves that instance's ErrorMessage set but does not stop the
                    // remaining addresses from being signalled.
                    b =c.SendBroadcast(udp.CreateBeginBroadcastSignal());
                    _udp_signal.Add(c);
                    b2 = b2 == false ? b : b2;
                }
            }
            return b2;
        }

        public bool IsRunning()
        {
            bool b = false;
            lock (_sync)
            {
                b = _is_running;
            }
            return b;
        }

        private void _SetIsRunning(bool running)
        {
            lock (_sync)
            {
                _is_running = running;
            }
        }

        public void Stop()
        {
            foreach (UDPBroadcast u in _udp_receiveannounce)
            {
                u.StopListen();
                _SetIsRunning(false);
            }
        }

    }
}
