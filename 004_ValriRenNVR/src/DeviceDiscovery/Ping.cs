using System;
using System.Net;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Threading;
using ValriRen.Utilities.Net.IPAddress;

namespace ValriRen.NVR.DeviceDiscovery
{
    /// <summary>
    /// A class for Device Discovery using Ping
    /// </summary>
    public class Ping : DeviceDiscoveryBase
    {
        /// <summary>
        /// The addresses for the current run, consumed one per tick through _index_position.
        /// </summary>
        private List<System.Net.IPAddress> _ipaddresses = new List<System.Net.IPAddress>();
        private bool _is_running = false;
        private int _index_position = 0;
        /// <summary>
        /// Used as 0 or 1 with Interlocked so that only one timer callback works at a time.
        /// </summary>
        private int _is_busy = 0;

        private object _sync_timeout = new object();
        private Timer _t;
        private Timer _t_timerout;

        /// <summary>
        /// Get or Sets the IpAddresses to Discover Devices for
        /// </summary>
        public List<System.Net.IPAddress> IPAddresses { get; set; }

        /// <summary>
        /// Starts the Ping Device Discovery Process
        /// </summary>
        /// <returns></returns>
        public override bool Start()
        {
            bool ret = base.Start();
            // A second Start while a run is in progress returns false and leaves the current run
            // untouched.
            ret = ret ? !_is_running : ret;
            if (ret)
            {
                _SetIsRunning(true);
                _index_position = 0;

                _ipaddresses.Clear();
                // An empty custom list is treated like no list, so every local subnet is scanned.
                if (IPAddresses != null)
                    IPAddresses = IPAddresses.Count > 0 ? IPAddresses : null;


                if (IPAddresses == null)
                {
                    _ipaddresses = GetAllPossibleIPs();
                }
                else
                    _ipaddresses = new List<System.Net.IPAddress>(IPAddresses); //no need to calculate if custom set of ip address is inputted only

                _WriteToLog(LoggingBase.LogActivityType.Information, "Count of all possible IPs found : " + _ipaddresses.Count.ToString());

                //start timer thread
                _t_timerout = new Timer(_t_timeout_cb, null, (long)TimeOut.TotalMilliseconds, Timeout.Infinite);

                //start timer thread
                _t = new Timer(_t_cb, null, 1, 1);
            }

            return ret;
        }

        /// <summary>
        /// Returns a List of All Possible IP Addresses found for the adaptor interfaces found
        /// </summary>
        /// <returns></returns>
        public List<System.Net.IPAddress> GetAllPossibleIPs()
        {
            List<System.Net.IPAddress> ret = new List<System.Net.IPAddress>();
            
            List<IPEntry> ip_entries = _GetInterfaceIPInfo();

            foreach (var ipentry in ip_entries)
            {
                //exclude local ip addresses starting with 169 (actaully its something internal to a windows machine)
                if (!ipentry.Address.ToString().StartsWith("169."))
                    ret.AddRange(_GetAllPossibleIPs(ipentry));
            }

            return ret;
        }

        /// <summary>
        /// Stops the scan timer before clearing the running flag, so no further addresses are
        /// probed once the time runs out.
        /// </summary>
        private void _t_timeout_cb(object state)
        {
            if (_GetIsRunning())
            {
                _t.Change(Timeout.Infinite, Timeout.Infinite);
                _SetIsRunning(false);

                _WriteToLog(LoggingBase.LogActivityType.DebugData, "Device Discovery Timed Out, " + TimeOut.ToString());

                OnDeviceDiscoveryCompleted(new EventArgs());
            }
        }

        /// <summary>
        /// Stops the Device Discovery Process
        /// </summary>
        public override void Stop()
        {
            _WriteToLog(LoggingBase.LogActivityType.Information, "User Cancelled Device Discovery");

            _SetIsRunning(false);
            base.Stop();
        }

        private void _SetIsRunning(bool enable)
        {
            lock (_sync_timeout)
            {
                _is_running = enable;
            }   
        }

        private bool _GetIsRunning()
        {
            bool ret = true;
            lock (_sync_timeout)
            {
                ret = _is_running; 
            }
            return ret;
        }

        private void _t_cb(object state)
        {
            // A tick that finds another still working returns at once; the address index is read
            // and advanced only inside this guard.
            if (Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
            {
                if (_GetIsRunning())
                {
                    // Once the index passes the end of the list, both timers are stopped.
                    // Completion is raised only if no timeout or Stop has cleared the running flag
                    // in the meantime.
                    if (_index_position < _ipaddresses.Count)
                    {
                        System.Net.IPAddress ip = _ipaddresses[_index_position];

                        _index_position++;



                        CaptureDevice device_info = new CaptureDevice();
                        device_info.DeviceURI = new Uri("http://" + ip.ToString());
                        device_info.Standard = DeviceStandard.Other;

                        //lets determine if host is available before doing HTTP request
                        if (_SendPing(ip, 100))
                        {
                            device_info.HasHTTPServer = HasHTTPServer(device_info.DeviceURI.Host, 0);
                            if (device_info.HasHTTPServer)
                                device_info.Properties.Set("presentationurl", device_info.DeviceURI.ToString()); //Uri Type can't be saved to Settings

                            _WriteToLog(LoggingBase.LogActivityType.Information, "Device discovered : " + ip.ToString() + ", has HTTPserver : " + device_info.HasHTTPServer.ToString());
                            //now invoke on device discovered
                            DeviceDiscoveredEventArgs e = new DeviceDiscoveredEventArgs();
                            e.Device = device_info;
                            OnDeviceDiscovered(e);

                        }
                    }
                    else
                    {
                        _t.Change(Timeout.Infinite, Timeout.Infinite);
                        _t_timerout.Change(Timeout.Infinite, Timeout.Infinite);

                        if (_GetIsRunning())
                        {
                            _SetIsRunning(false);
                            OnDeviceDiscoveryCompleted(new EventArgs());//invoke device discovery completed method
                        }
                    }
                }
                else
                {
                    _t.Change(Timeout.Infinite, Timeout.Infinite);
                    _t_timerout.Change(Timeout.Infinite, Timeout.Infinite);
                }

                // Released only after the whole address is handled, including the HTTP probe.
                _is_busy = 0;
            }
        }
        

        private List<IPEntry> _GetInterfaceIPInfo()
        {
            List<IPEntry> ret = new List<IPEntry>();
            try
            {
                //for some reason, even though GetIsNetworkAvailable() returns false, IPInteface.GetAllIpv4Addresses is still returning
                //IP Addresses where OperationalStatus is Down
                //so for this reason we need to retrieve every adapter info independently incase such a case happens
                NetworkInterface[] network_interfaces = NetworkInterface.GetAllNetworkInterfaces();

                foreach (var adapter in network_interfaces)
                {
                    // Only adapters that are up and have a hardware address are used, since down
                    // adapters can still report addresses.
                    if (adapter.OperationalStatus == OperationalStatus.Up &&
                        !string.IsNullOrWhiteSpace(adapter.GetPhysicalAddress().ToString()))
                    {
                        byte[] address_check = adapter.GetPhysicalAddress().GetAddressBytes();
                        // Adapters whose hardware address begins with three zero bytes are
                        // skipped.
                        if (address_check[0] == 0 && address_check[1] == 0 && address_check[2] == 0)
                        {
                            continue;
                        }

                        var ip_collection = adapter.GetIPProperties().UnicastAddresses;

                        foreach (var ip in ip_collection)
                        {
                            // Four address bytes means IPv4; the subnet walk works only with IPv4
                            // masks.
                            if (ip.Address.GetAddressBytes().Length == 4)
                            {
                                ret.Add(new IPEntry(ip.Address, ip.IPv4Mask));
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                
            }

            return ret; 
        }

        private List<System.Net.IPAddress> _GetAllPossibleIPs(IPEntry ipentry)
        {
            List<System.Net.IPAddress> ret = new List<System.Net.IPAddress>();

                IPSegment ip = new IPSegment(ipentry.Address.ToString(), ipentry.SubnetIPv4Mask.ToString());
                foreach (uint ip_num in ip.Hosts())
                {

                    ret.Add(System.Net.IPAddress.Parse(IpHelpers.ToIpString(ip_num)));
                }


            return ret;

        }

        /// <summary>
        /// Returns false on a timeout, any non-success status or an exception. A failed ping is
        /// logged, not thrown.
        /// </summary>
        private bool _SendPing(System.Net.IPAddress ip, int timeout)
        {
            bool ret = false;

            System.Net.NetworkInformation.Ping pingSender = new System.Net.NetworkInformation.Ping();
            PingOptions options = new PingOptions();

            // Use the default Ttl value which is 128,
            // but change the fragmentation behavior.
            options.DontFragment = true;

            // Create a buffer of 32 bytes of data to be transmitted.
            string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
            byte[] buffer = System.Text.Encoding.ASCII.GetBytes(data);
            

            try
            {
                PingReply reply = pingSender.Send(ip.ToString(), timeout, buffer, options);

                ret = reply.Status == IPStatus.Success;

            }
            catch (Exception)
            {
                _WriteToLog(LoggingBase.LogActivityType.Error, "Failed to Ping : " + ip.ToString());
            }

            pingSender.Dispose();
            return ret;
            
        }

        /// <summary>
        /// Sends a Ping to Ip Address and returns the result
        /// </summary>
        /// <param name="ipaddress"></param>
        /// <returns></returns>
        public bool SendPing(string ipaddress)
        {
            bool ret = false;

            System.Net.IPAddress ip;
            if (System.Net.IPAddress.TryParse(ipaddress, out ip))
            {
                ret = _SendPing(ip, 100); //since this would be a stand alone ping
            }

            return ret;

        }

        private class IPEntry
        {
            public System.Net.IPAddress Address { get; set; }
            public System.Net.IPAddress SubnetIPv4Mask { get; set; }

            public IPEntry() { }

            public IPEntry(System.Net.IPAddress address, System.Net.IPAddress subnet_mask)
            {
                Address = address;
                SubnetIPv4Mask = subnet_mask;
            }
        }
    }
}
