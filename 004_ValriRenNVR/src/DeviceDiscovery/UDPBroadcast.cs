/*
 * Sends and receives UDP datagrams for local network discovery, and works out the IPv4 broadcast
 * addresses of this host's interfaces. A sender builds a fresh broadcast-enabled socket for each
 * SendBroadcast call and targets BroadcastIPAddress and Port, falling back to the limited
 * broadcast address when none is set. A listener binds a UdpClient to Port on all local addresses.
 * Each completed receive raises UDPDataReceived and then re-arms itself until StopListen sets the
 * stop flag and closes the socket. The _sync lock guards the listener state shared between the
 * caller's thread and the asynchronous receive callbacks, and the start signal helpers let a peer
 * ask listeners on another port to begin broadcasting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace ValriRen.NVR.DeviceDiscovery
{
    public class UDPBroadcast
    {
        /// <summary>
        /// Carries one received datagram to UDPDataReceived handlers. ReceiveData and EndPoint are
        /// filled in by the receive callback, and only when a datagram was actually read.
        /// </summary>
        public class UDPDataReceivedEventArgs : EventArgs
        {
            public byte[] ReceiveData { get; set; }
            public byte[] ReplyData { get; set; }
            public IPEndPoint EndPoint { get; set; }

            public UDPDataReceivedEventArgs()
            {
                // Starts ReplyData as an empty array so readers see zero length rather than null.
                ReplyData = new byte[0];
            }
        }
        /// <summary>
        /// Get the broadcast IP address
        /// </summary>
        /// <param name="host_ip"></param>
        /// <param name="mask_ip"></param>
        /// <returns></returns>
        public static IPAddress GetBroadcastIP(IPAddress host_ip, IPAddress mask_ip)
        {
            // Returns null when either address is missing, for example when GetHostSubnetMask
            // finds no interface holding the host address.
            if (mask_ip == null || host_ip == null)
                return null;
            byte[] invert_mask = new byte[4];
            byte[] broadcast_ip = new byte[4];
            for (int c = 0; c < 4; c++)
            {
                invert_mask[c] = (byte)~mask_ip.GetAddressBytes().ElementAt(c);
                broadcast_ip[c] = (byte)(host_ip.GetAddressBytes().ElementAt(c) | invert_mask[c]);
            }
            return new IPAddress(broadcast_ip);
        }
        /// <summary>
        /// Get the subnet masl for the host
        /// </summary>
        /// <param name="host_ip"></param>
        /// <returns></returns>
        public static IPAddress GetHostSubnetMask(IPAddress host_ip)
        {
            // Scans every unicast address on every adapter and returns the IPv4 mask of the first
            // one whose text equals the host address. Returns null when no adapter holds that
            // address.
            NetworkInterface[] all_interfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface adapter in all_interfaces)
            {
                UnicastIPAddressInformationCollection addressInfo = adapter.GetIPProperties().UnicastAddresses;
                foreach (UnicastIPAddressInformation addrInfo in addressInfo)
                {
                    if (addrInfo.Address.ToString() == host_ip.ToString())
                    {
                        return addrInfo.IPv4Mask;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Get the list of host ip addresses
        /// </summary>
        /// <returns></returns>
        public static List<IPAddress> GetHostIPAddresses()
        {
            List < IPAddress > list = new List<IPAddress>();
            // Any failure while enumerating adapters is swallowed, and the method returns whatever
            // addresses it collected before the failure, possibly an empty list.
            try
            {
                NetworkInterface[] all_interfaces = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface adapter in all_interfaces)
                {
                    IPInterfaceProperties ip_properties = adapter.GetIPProperties();

                    // Keeps only IPv4 addresses that are not loopback and whose text does not
                    // start with 169, giving one entry per qualifying address in adapter order.
                    foreach (IPAddressInformation uniInfo in ip_properties.UnicastAddresses)
                    {
                        if (uniInfo.Address.AddressFamily != AddressFamily.InterNetwork)
                            continue;
                        if (IPAddress.IsLoopback(uniInfo.Address))
                            continue;
                        if (uniInfo.Address.ToString().StartsWith("169"))
                            continue;

                        list.Add(uniInfo.Address);
                    }
                }
            }
            catch (Exception)
            { }
            return list;
        }

        /// <summary>
        /// Get list of Host broadcast IP address. The appSettings key DiscoveryBroadcastAddresses
        /// (addresses separated by commas), when set, replaces the list taken from the interfaces.
        /// </summary>
        /// <returns></returns>
        public static List<IPAddress> GetHostBroadcastIPAddresses()
        {
            // A non-blank setting wins outright. Each comma-separated entry is trimmed and parsed,
            // so an entry that is not a valid address makes IPAddress.Parse throw, and duplicate
            // entries are kept.
            string configured = System.Configuration.ConfigurationManager.AppSettings["DiscoveryBroadcastAddresses"];
            if (!string.IsNullOrWhiteSpace(configured))
                return configured.Split(',').Select(address => IPAddress.Parse(address.Trim())).ToList();
            List<IPAddress> list = new List<IPAddress>();
            List<IPAddress> host_ips = GetHostIPAddresses();
            foreach (IPAddress host_ip in host_ips)
            {
                // Derives each interface's broadcast address and adds it only if its text is not
                // already listed, so two host addresses on the same subnet yield one entry.
                IPAddress broadcast_ip = GetBroadcastIP(host_ip, GetHostSubnetMask(host_ip));
                if (list.FindAll(ip => ip.ToString() == broadcast_ip.ToString()).Count == 0)
                    list.Add(broadcast_ip);
            }
            return list;
        }


        /// <summary>
        /// Port serves both as the bound listening port and as the destination port for sends.
        /// </summary>
        public int Port { get; set; }
        public IPAddress BroadcastIPAddress { get; set; }
        public string ErrorMessage { get; set; }

        public event EventHandler<UDPDataReceivedEventArgs> UDPDataReceived;
        /// <summary>
        /// Text sent by CreateBeginBroadcastSignal and compared by IsBeginBroadcastSignal, so the
        /// sending and receiving sides must use the same value.
        /// </summary>
        private string SIGNAL_BEGINBROADCAST = "SGDEVICE_START";
        private object _sync_receiveudp_access = new object();
        /// <summary>
        /// Listener state for BeginListenAsync. It is created on the first receive setup and
        /// cleared by StopListen.
        /// </summary>
        private UDPState _state = null;
        private object _sync = new object();
        /// <summary>
        /// _closed blocks new receives and stops callbacks from acting. _stop_listen tells the
        /// callback not to re-arm after the current datagram.
        /// </summary>
        private bool _closed = false;
        private bool _stop_listen = false;

        public UDPBroadcast()
        {
            // Default port. The server and client classes here replace it with their SignalPort or
            // AnnouncePort before listening or sending.
            Port = 61555;
        }
        /// <summary>
        /// Start listening for incoming messages asycnhronosly.  Use StopListen to end getting messages.
        /// </summary>
        /// <returns></returns>
        public bool BeginListenAsync()
        {
            // Clears both flags so a listener that was stopped can start again. Passing the field
            // by reference lets _BeginReceiveMessages store the new UDPState in _state, which
            // StopListen later closes.
            _closed = false;
            _stop_listen = false;
            return _BeginReceiveMessages(ref _state);
        }
        /// <summary>
        /// Close a listen port.  Always useful when listen from a broadcast signal and then 
        /// reconnecting as a broadcast sender.
        /// </summary>
        private void _CloseListen()
        {
            lock (_sync)
            {
                try
                {
                    _state.Client.Close();
                    _closed = true;
                    _state = null;
                }
                catch (Exception)
                { }
            }
        }

        public bool SendBroadcast(byte[] data)
        {
            return _SendBroadcast(data);
        }
        /// <summary>
        /// Broadcast a message using the Broadcast IP and Port.  Does not require an instantiated receiver port.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private bool _SendBroadcast(byte[] data)
        {
            bool b = false;
            ErrorMessage = string.Empty;
            try
            {
                // A new socket is created for every send, so no listener is needed.
                // EnableBroadcast must be set, or sending to a broadcast address fails with a
                // socket error.
                Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                s.EnableBroadcast = true;

                IPAddress broadcast_ip = BroadcastIPAddress == null ? IPAddress.Broadcast : BroadcastIPAddress;
                IPEndPoint ending_point = new IPEndPoint(broadcast_ip, Port);
                s.SendTo(data, ending_point);
                b = true;
            }
            catch (Exception e)
            {
                // On failure the method returns false and ErrorMessage holds the exception text.
                // On success ErrorMessage is left empty.
                ErrorMessage = e.Message;
            }
            return b;
        }
        /// <summary>
        /// Start receiveing message using an instantiated receiver port.
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        private bool _BeginReceiveMessages(ref UDPState state)
        {
            ErrorMessage = string.Empty;
            bool b = false;
            lock (_sync)
            {
                if (!_closed)
                {
                    try
                    {
                        // An existing state is reused, so the callback can re-arm the same
                        // UdpClient. Only the first call binds a new client to Port on all local
                        // addresses. If the port is already taken, binding throws, and the method
                        // returns false with ErrorMessage set.
                        if (state == null)
                        {
                            IPEndPoint ep = new IPEndPoint(IPAddress.Any, Port);
                            UdpClient newsock = new UdpClient(ep);
                            state = new UDPState();
                            state.EndPoint = ep;
                            state.Client = newsock;
                        }
                        // Only one receive is pending at a time. _ReceiveCallback issues the next
                        // one after handling each datagram.
                        state.Client.BeginReceive(new AsyncCallback(_ReceiveCallback), state);
                        b = true;
                    }
                    catch (Exception e)
                    {
                        ErrorMessage = e.Message;
                    }
                }
            }
            return b;
        }
        /// <summary>
        /// Create a signal to tell a receieve port to start listening for a broadcast. 
        /// </summary>
        /// <returns></returns>
        public byte[] CreateBeginBroadcastSignal()
        {
            return Encoding.ASCII.GetBytes(SIGNAL_BEGINBROADCAST);
        }
        /// <summary>
        /// Check if the byte array is the begin broadcast signal.  The broadcast should not start until the signal is 
        /// received by the clients listening ports.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool IsBeginBroadcastSignal(byte[] data)
        {
            bool b = false;
            string s = string.Empty;
            // An empty array is never the signal. Otherwise the whole payload must decode to
            // exactly the signal text, so a longer message that merely starts with it does not
            // match.
            if (data.Length > 0)
            {
                try
                {
                    s = Encoding.ASCII.GetString(data);
                }
                catch (Exception)
                { }
                if (!string.IsNullOrWhiteSpace(s))
                {
                    b = (s == SIGNAL_BEGINBROADCAST);
                }
            }
            return b;
        }
        /// <summary>
        /// Handles a new message, sends relevant message to interested parties then if it should resume listening, listens again.
        /// </summary>
        /// <param name="ar"></param>
        private void _ReceiveCallback(IAsyncResult ar)
        {
            // The handler runs while _sync is held, so StopListen waits until the current datagram
            // is handled. The nested locks taken by _GetStopListen and _BeginReceiveMessages
            // succeed because Monitor locks are re-entrant on the same thread.
            lock (_sync)
            {
                if (!_closed)
                {
                    UdpClient u = ((UDPState)ar.AsyncState).Client;
                    IPEndPoint e = ((UDPState)ar.AsyncState).EndPoint;
                    if (u.Client != null)
                    {
                        Byte[] receiveBytes = null;
                        try
                        {
                            // A failed EndReceive, for example after the socket was closed, leaves
                            // receiveBytes null, so no event is raised for that completion.
                            receiveBytes = u.EndReceive(ar, ref e);
                        }
                        catch (Exception)
                        { }
                        UDPState new_state = (UDPState)ar.AsyncState;
                        UDPDataReceivedEventArgs args = new UDPDataReceivedEventArgs();
                        EventHandler<UDPDataReceivedEventArgs> handler = UDPDataReceived;
                        // Handler exceptions are swallowed so that a failing subscriber cannot end
                        // the receive loop.
                        if (handler != null && receiveBytes != null)
                        {
                            args.ReceiveData = receiveBytes;
                            args.EndPoint = e;
                            try
                            {
                                handler(this, args);
                            }
                            catch (Exception)
                            { }
                        }
                        // After each completion, even one whose read failed, listening resumes.
                        // The exception is when StopListen has set the stop flag, in which case
                        // this client is closed here instead.
                        bool resume_listen = !(_GetStopListen());
                        if (resume_listen)
                            _BeginReceiveMessages(ref new_state);
                        else
                        {
                            new_state.Client.Close();
                            new_state = null;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Get the stop listen flag.
        /// </summary>
        /// <returns></returns>
        private bool _GetStopListen()
        {
            bool b = false;
            lock (_sync)
            {
                b = _stop_listen;
            }
            return b;
        }
        private bool ByteArrayStartsWith(byte[] data, byte[] starts_with)
        {
            bool b = false;
            if (data.Length >= starts_with.Length)
            {
                for (int c = 0; c < starts_with.Length; c++)
                {
                    if (data[c] != starts_with[c])
                    {
                        b = false;
                        break;
                    }
                    b = true;
                }
            }
            return b;
        }

        /// <summary>
        /// Sets the stop flag and closes the listening client under _sync. A receive still pending
        /// then completes, and the callback does not re-arm it because the flag is set.
        /// </summary>
        public void StopListen()
        {
            lock (_sync)
            {
                _stop_listen = true;
                try
                {
                    if (_state != null && _state.Client != null)
                        _state.Client.Close();
                    _state = null;
                }
                catch (Exception)
                { }
            }
        }

        /// <summary>
        /// Pairs the UdpClient with the endpoint handed to EndReceive, which overwrites it with the
        /// sender's address for each datagram.
        /// </summary>
        public class UDPState
        {
            public IPEndPoint EndPoint { get; set; }
            public UdpClient Client { get; set; }
        }
    }
}
