/*
 * Runs the answering side of the discovery handshake. It listens on SignalPort, and when the start
 * signal arrives it repeatedly broadcasts a caller-supplied message to AnnouncePort on every host
 * broadcast address. Start builds one announce sender per broadcast address plus a single signal
 * listener. The signal handler then starts a timer that fires immediately and afterwards every
 * BroadcastInterval milliseconds. Each tick asks GetMessageToBroadcast for the bytes to send and
 * stops the timer once BroadcastDuration has been exceeded. Start must run before a signal can
 * trigger broadcasting, because it creates the timer.
 */
using ValriRen.NVR.ONVIF;
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using WebServices;

namespace ValriRen.NVR.DeviceDiscovery
{
    /// <summary>
    /// Broadcast any message (as a byte array) on the netwprk in response
    /// to a signal received (via the SignalPort)
    /// </summary>
    public class UDPBroadcastServer : UDPBroadcastClientServerBase
    {
        private bool _is_running = false;
        private bool _is_broadcasting = false;
        private object _sync = new object();
        private List<UDPBroadcast> _udp_listen = new List<UDPBroadcast>();
        private List<UDPBroadcast> _udp_announce = new List<UDPBroadcast>();
        private int _BroadcastInterval = 5000; // every x milliseconds.
        private int _BroadcastDuration = 60 * 1000; // for x milliseconds.
        /// <summary>
        /// Created once by Start with no due time, so it stays idle until _StartBroadcasting
        /// enables it.
        /// </summary>
        private Timer _t;
        private long _broadcast_count = 0L;
        /// <summary>
        /// Holds 0 or 1. The timer callback sets it atomically, so an overlapping tick skips its
        /// work instead of sending a second time.
        /// </summary>
        private int _is_busy = 0;
        private List<IPAddress> _broadcast_ips = new List<IPAddress>();
        private string _remote_ip_of_signal = string.Empty;


        /// <summary>
        /// Requires GetMessageToBroadcast event to return a byte array to broadcast.
        /// </summary>
        public int BroadcastInterval
        {
            get
            {
                return _BroadcastInterval;
            }
            set
            {
                _BroadcastInterval = value;
            }
        }
        /// <summary>
        /// How many milliseconds will the server announce messages for, before
        /// ending the broadcast (which will stop)
        /// </summary>
        public int BroadcastDuration
        {
            get
            {
                return _BroadcastDuration;
            }
            set
            {
                _BroadcastDuration = value;
            }
        }

        public class MessageToBroadcastEventArgs : EventArgs
        {
            public byte[] Message { get; set; }
        }

        /// <summary>
        /// To broadcast a message add a handler to this event.  Return the
        /// byte array to transmit via args.Message.
        /// </summary>
        public event EventHandler<MessageToBroadcastEventArgs> GetMessageToBroadcast;

        public bool Start()
        {
            // Does nothing when already running, which keeps the announce and listen lists from
            // gaining a second set of entries.
            bool b = IsRunning();
            if (!b)
            {
                if (_t == null)
                    _t = new Timer(_t_cb);
                _broadcast_ips.Clear();
                _broadcast_ips = UDPBroadcast.GetHostBroadcastIPAddresses();
                // Creates one announce sender per broadcast address. Their port is set to
                // AnnouncePort on every tick, so a changed AnnouncePort takes effect at the next
                // tick.
                foreach(IPAddress ip in _broadcast_ips)
                {
                    UDPBroadcast u = new UDPBroadcast();
                    u.BroadcastIPAddress = ip;
                    _udp_announce.Add(u);
                }
                UDPBroadcast udp = new UDPBroadcast();
                udp.Port = SignalPort;
                udp.UDPDataReceived += _udp_UDPDataReceived;
                // The return value reflects only whether the signal listener began receiving. The
                // server is marked running even when it did not.
                b = udp.BeginListenAsync();
                _udp_listen.Add(udp);
                _SetIsRunning(true);
            }
            return b;
        }

        public void Stop()
        {
            // Stopping broadcasts first halts the timer before the senders are dropped.
            StopBroadcasting();
            foreach (UDPBroadcast u in _udp_listen)
            {
                u.StopListen();
            }
            _udp_listen.Clear();
            _udp_announce.Clear();
            _SetIsRunning(false);
        }

        private void _udp_UDPDataReceived(object sender, UDPBroadcast.UDPDataReceivedEventArgs e)
        {
            lock (_udp_listen)
            {
                // Only a datagram that is exactly the start signal starts broadcasting, and any
                // other data is ignored. A signal that arrives while broadcasting is already
                // active does not reset the count.
                bool start_broadcast = ((UDPBroadcast)sender).IsBeginBroadcastSignal(e.ReceiveData);
                if (start_broadcast && !IsBroadcasting())
                {
                    _StartBroadcasting();
                }
                if (!start_broadcast)
                {
                }
            }
        }

        private void _StartBroadcasting()
        {
            if (!IsBroadcasting())
            {
                _SetIsBroadcasting(true);
                _broadcast_count = 0L;
                // A due time of 0 makes the first announcement fire at once, followed by one every
                // _BroadcastInterval milliseconds.
                _t.Change(0, _BroadcastInterval);
            }
        }

        private void _t_cb(object state)
        {
            if (Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
            {
                // The count is raised before sending, so it includes the current tick.
                Interlocked.Increment(ref _broadcast_count);
                MessageToBroadcastEventArgs args = new MessageToBroadcastEventArgs();
                EventHandler<MessageToBroadcastEventArgs> handler = GetMessageToBroadcast;
                if (handler != null)
                {
                    handler(this, args);
                }
                // A missing or empty message sends nothing, but the tick still counts toward the
                // duration.
                if (args.Message != null && args.Message.Length > 0)
                {
                    foreach(UDPBroadcast u in _udp_announce)
                    {
                        u.Port = AnnouncePort;
                        u.SendBroadcast(args.Message);
                    }
                }
                // With the defaults of 5000 and 60000, tick 12 gives 60000, which is not greater,
                // and tick 13 gives 65000. So thirteen announcements are sent over about 60
                // seconds before broadcasting stops.
                if (Interlocked.Read(ref _broadcast_count) * _BroadcastInterval > _BroadcastDuration)
                {
                    StopBroadcasting();
                }
                // Released with a plain write, which lets the next tick proceed.
                _is_busy = 0;
            }
        }

        public void StopBroadcasting()
        {
            if (IsBroadcasting())
            {
                // Change(-1, -1) sets both the due time and the period to infinite. This disables
                // the timer without disposing it, so a later signal can start it again.
                if (_t != null)
                    _t.Change(-1, -1);
                Interlocked.Exchange(ref _broadcast_count, 0);
                _SetIsBroadcasting(false);
            }
        }

        private void _SetIsRunning(bool running)
        {
            lock (_sync)
            {
                _is_running = running;
            }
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

        private void _SetIsBroadcasting(bool broadcasting)
        {
            lock (_sync)
            {
                _is_broadcasting = broadcasting;
            }
        }

        public bool IsBroadcasting()
        {
            bool b = false;
            lock (_sync)
            {
                b = _is_broadcasting;
            }
            return b;
        }
    }
}
