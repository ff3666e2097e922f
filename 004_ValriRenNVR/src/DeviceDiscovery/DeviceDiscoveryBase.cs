using ValriRen.NVR.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Policy;
using System.Threading;
using WebServices;

namespace ValriRen.NVR.DeviceDiscovery
{
    public class DeviceDiscoveredEventArgs : EventArgs
    {
        /// <summary>
        /// The discovery device.
        /// </summary>
        public CaptureDevice Device { get; set; }
        /// <summary>
        /// Set true to stop discovery process.
        /// </summary>
        public bool Cancel { get; set; }
        public DeviceDiscoveredEventArgs()
        {
            Cancel = false;
        }
    }
    /// <summary>
    /// Base for device discovery. Holds the list of found devices, guarded by _sync. Devices are
    /// added only through OnDeviceDiscovered.
    /// </summary>
    public class DeviceDiscoveryBase : LoggingBase
    {
        public int MaximumResults { get; set; }

        /// <summary>
        /// Check for devices for this long, then stop.
        /// </summary>
        public TimeSpan TimeOut { get; set; }
        /// <summary>
        /// Only discover and add devices that have an IPv4 addresses.
        /// </summary>
        public bool IPv4Only { get; set; }
        /// <summary>
        /// If no ONVIF, then discover HTTP hosts.
        /// </summary>
        public bool CheckForWebserver { get; set; }
        /// <summary>
        /// The list of all devices found to populate the DeviceDiscovered event.
        /// </summary>
        public List<CaptureDevice> DiscoveredDevices
        {
            get
            {
                // A copy, so callers can enumerate it while discovery keeps adding devices.
                List<CaptureDevice> l = new List<CaptureDevice>();
                lock (_sync)
                {
                    foreach (CaptureDevice device in _discovered_devices)
                    {
                        l.Add(device);
                    }
                }
                return l;
            }
        }
        /// <summary>
        /// Add a handler to DeviceDiscovered event before calling Start to keep up to 
        /// date with progress.
        /// </summary>
        public event EventHandler<DeviceDiscoveredEventArgs> DeviceDiscovered;
        /// <summary>
        /// Discovery ended.
        /// </summary>
        public event EventHandler<EventArgs> DeviceDiscoveryCompleted;

        private List<CaptureDevice> _discovered_devices = new List<CaptureDevice>();
        protected object _sync = new object();
        private bool _running = false;

        public DeviceDiscoveryBase()
        {
            // Defaults: a one-minute timeout, 10,000 results, IPv4 only, and the webserver check
            // on.
            TimeOut = new TimeSpan(0, 1, 0);
            MaximumResults = 10000;
            IPv4Only = true;
            CheckForWebserver = true;
            
        }
        /// <summary>
        /// Override in derived classes with specific start commands.
        /// </summary>
        public virtual bool Start()
        {
            // A second Start while running keeps the current list and still returns true.
            if (!_running)
            {
                _running = true;
                _WriteToLog(LoggingBase.LogActivityType.DebugData, "Device discovery starting.");
                _discovered_devices.Clear();

            }
            else
                _WriteToLog(LoggingBase.LogActivityType.DebugData, "Device discovery requested, but already in discovery mode.");
            return _running;
        }
        /// <summary>
        /// Cancel the discovery process.
        /// </summary>
        public virtual void Stop()
        {
            _WriteToLog(LoggingBase.LogActivityType.Information, "Discovery Cancelled.");
            // Raising completion is what clears _running, so Start can run again afterwards.
            OnDeviceDiscoveryCompleted(new EventArgs());
        }
        /// <summary>
        /// Check if device has been found already.
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        protected bool IsDeviceAlreadyFound(Uri uri)
        {
            bool b = false;
            lock (_sync)
            {
                foreach (CaptureDevice device in _discovered_devices)
                {
                    // Matched by host only, so the same host on another port or path counts as
                    // already found.
                    b = (device.DeviceURI.Host == uri.Host);
                    if (b)
                    {
                        break;
                    }
                }
            }
            return b;
        }
        /// <summary>
        /// Get a device that has already been discovered
        /// </summary>
        /// <param name="host"></param>
        /// <returns></returns>
        public CaptureDevice GetDiscoveredDevice(string host)
        {
            CaptureDevice cd = null;
            if (!string.IsNullOrWhiteSpace(host))
            {
                // Works on a copy, so _sync is not held while comparing. The comparison ignores
                // case.
                foreach (CaptureDevice device in DiscoveredDevices)
                {
                    if (!string.IsNullOrWhiteSpace(device.DeviceURI.Host) && device.DeviceURI.Host.ToLower() == host.ToLower())
                    {
                        cd = device;
                        break;
                    }
                }
            }
            return cd;
        }
        /// <summary>
        /// Remove an device from the discovery devices list.
        /// </summary>
        /// <param name="uri"></param>
        protected void RemoveDevice(Uri uri)
        {
            lock (_sync)
            {
                int index = -1;
                for (int c = 0; c < _discovered_devices.Count; c++)
                {
                    if (uri.Host == _discovered_devices[c].DeviceURI.Host)
                    {
                        index = c;
                        break;
                    }
                }
                if (index > -1)
                    _discovered_devices.RemoveAt(index);
            }
        }
        /// <summary>
        /// Check if discovery is running.
        /// </summary>
        /// <returns></returns>
        protected bool _IsDiscovering()
        {
            bool b = false;
            lock (_sync)
            {
                b = _running;
            }
            return b;
        }
        /// <summary>
        /// Called when a device is found.  Overridden in derived classes with specific actions to take, 
        /// specific to that class
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnDeviceDiscovered(DeviceDiscoveredEventArgs e)
        {
            bool add = true;
            _WriteToLog(LoggingBase.LogActivityType.DebugData, "IP4 Filter on : " + IPv4Only.ToString());
            if (IPv4Only)
            {
                // Only hosts written as IPv6 literals are rejected. DNS names and IPv4 hosts pass.
                add = (e.Device.DeviceURI.HostNameType != UriHostNameType.IPv6);
            }
            if (add)
            {
                // No duplicate check here. Derived classes are expected to call
                // IsDeviceAlreadyFound first.
                lock (_sync)
                {
                    _discovered_devices.Add(e.Device);
                }
                // Raised after the add and outside the lock, so a handler already sees the device
                // in DiscoveredDevices.
                EventHandler<DeviceDiscoveredEventArgs> handler = DeviceDiscovered;
                if (handler != null)
                {
                    handler(this, e);
                }
            }
            else
            {
                _WriteToLog(LoggingBase.LogActivityType.DebugData, "Ignoring Discovered IPv6 Device : " + e.Device.DeviceURI.ToString());
            }
        }
        /// <summary>
        /// Discovery ended.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnDeviceDiscoveryCompleted(EventArgs e)
        {
            int devices_found = 0;
            List<string> devices = new List<string>();
            // Takes a snapshot under the lock, so logging happens without holding it.
            lock (_sync)
            {
                devices_found = _discovered_devices.Count;
                foreach (CaptureDevice device in _discovered_devices)
                {
                    devices.Add(device.DeviceURI.AbsoluteUri);
                }
            }
                _WriteToLog(LoggingBase.LogActivityType.Information, "Device discovery ended.");
            _WriteToLog(LoggingBase.LogActivityType.Error, "Devices found :  " + devices_found.ToString());
            foreach (string device in devices)
            {
                _WriteToLog(LoggingBase.LogActivityType.DebugData, "Device uri : " + device);
            }
            // Cleared before the completion handler runs, so a handler can call Start again.
            _running = false;

            EventHandler<EventArgs> handler = DeviceDiscoveryCompleted;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Simple check if the host has a webserver running, performs a GET for the root server.
        /// </summary>
        /// <param name="host">Hostname/IP.</param>
        /// <param name="port">Port (default 80).</param>
        /// <returns></returns>
        public bool HasHTTPServer(string host, int port)
        {
            bool b = false;
            if (CheckForWebserver)
            {
                // A port below 1 means 80.
                if (port < 1) port = 80;
                HttpWebRequest wr = (HttpWebRequest)WebRequest.Create("http://" + host + ":" + port.ToString());
                wr.Referer = "";
                wr.Timeout = (3 * 1000);
                wr.UserAgent = "Mozilla/5.0";
                wr.AllowAutoRedirect = false;
                // This later assignment wins, so the request times out after 200 ms.
                wr.Timeout = 200;
                HttpWebResponse resp = null;
                try
                {
                    resp = (HttpWebResponse)wr.GetResponse();
                    // Only 200 counts. Redirects are not followed, so a 3xx reply gives false.
                    // Error statuses arrive as a WebException and also give false. Any response is
                    // closed in the finally block.
                    b = (resp.StatusCode == HttpStatusCode.OK);
                }
                catch (WebException ex)
                {
                    resp = (HttpWebResponse)ex.Response;
                }
                catch (Exception) //issues - silent ignore timeouts etc.
                {

                }
                finally
                {
                    if (resp != null)
                        resp.Close();
                }

            }
            return b;
        }
    }
}
