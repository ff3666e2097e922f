/*
 * Finds ONVIF cameras by pinging addresses and then testing each responding host's standard ONVIF
 * device-service URL. Without explicit IPAddresses, every possible IP from Ping is split into
 * groups of 25, and each group is scanned by its own Ping instance in parallel. Responding hosts
 * are queued under _sync_completed. A one-second timer dequeues one host per tick, runs the ONVIF
 * check and reports matches. Completion is raised once every Ping has finished and the queue has
 * stayed empty for ten ticks in a row. A one-shot timeout, three minutes by default, stops
 * everything instead.
 */
using ValriRen.NVR.ONVIF;
using ValriRen.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using Timer = System.Threading.Timer;

namespace ValriRen.NVR.DeviceDiscovery
{
    public class ONVIFDirect : DeviceDiscoveryBase
    {
        /// <summary>
        /// Appended to each pinged host to form the URL that the ONVIF check is run against.
        /// </summary>
        private const string ONVIF_STANDARD_URI = "/onvif/device_service";

        private ONVIFTools _onvif_tools = new ONVIFTools();

        /// <summary>
        /// Filled by ping event handlers and drained by the timer, always under _sync_completed.
        /// </summary>
        private Queue<CaptureDevice> _pinged_devices = new Queue<CaptureDevice>();

        private Timer _t;
        private Timer _t_timerout;
        /// <summary>
        /// Set to 0 or 1 with Interlocked so a slow ONVIF check makes later ticks skip instead of
        /// overlapping.
        /// </summary>
        private int _is_busy = 0;
        private List<Ping> _pings = new List<Ping>();
        /// <summary>
        /// Number of Ping instances that have reported completion; it must equal _pings.Count
        /// before the run can finish.
        /// </summary>
        private int _completed_count = 0;
        /// <summary>
        /// Set once per run by either the timer or the timeout, so completion is handled only once.
        /// </summary>
        private bool _completed = false;
        private Object _sync_completed = new Object();

        List<string> _pinged_hosts = new List<string>();

        public List<IPAddress> IPAddresses { get; set; }
        public bool GetMACAddress { get; set; }

        public ONVIFDirect()
        {
            GetMACAddress = true;
            IPAddresses = new List<IPAddress>();
            TimeOut = new TimeSpan(0, 3, 0);
        }

        public override bool Start()
        {
            _pinged_hosts = new List<string>();
            var ok = base.Start();

            if (ok)
            {
                _pinged_devices.Clear();
                // Old pings are unhooked so any still running from an earlier run cannot feed
                // events into this one.
                lock (_sync_completed)
                {
                    foreach (var old_ping in _pings)
                    {
                        old_ping.DeviceDiscoveryCompleted -= ping_DeviceDiscoveryCompleted;
                        old_ping.DeviceDiscovered -= ping_DeviceDiscovered;
                    }
                    _pings.Clear();
                    _completed_count = 0;
                    _completed = false;
                    _none_waiting_count = 0;
                }
                if (IPAddresses.Count == 0)
                {
                    Ping p = new Ping();
                    var all_ip_adresses = p.GetAllPossibleIPs();
                    // For example, 254 addresses make 11 groups (ten of 25 and one of 4), and so
                    // 11 Ping instances.
                    var split_ip_addresses = Split(all_ip_adresses, 25);

                    foreach(var ip_addresses in split_ip_addresses)
                    {
                        p = new Ping();
                        p.IPAddresses = ip_addresses;
                        p.CheckForWebserver = false;
                        p.DeviceDiscoveryCompleted += ping_DeviceDiscoveryCompleted;
                        p.DeviceDiscovered += ping_DeviceDiscovered;
                        p.Start();
                        _pings.Add(p);

                    }
                }
                else
                {
                    Ping p = new Ping();
                    p.IPAddresses = IPAddresses;
                    p.CheckForWebserver = false;
                    p.DeviceDiscoveryCompleted += ping_DeviceDiscoveryCompleted;
                    p.DeviceDiscovered += ping_DeviceDiscovered;
                    p.Start();
                    _pings.Add(p);

                }


                // First tick after 1 s, then every second, each processing at most one queued
                // host.
                _t = new Timer(_t_cb, null, 1000, 1000);
                _t_timerout = new Timer(_t_timeout_cb, null, (long)TimeOut.TotalMilliseconds, Timeout.Infinite);
            }
            System.Diagnostics.Debug.WriteLine("ONVIF DIRECT STARTED " + ok.ToString());

            return ok;
        }

        /// <summary>
        /// Marks the run completed and calls Stop, but raises no completion event. The nested lock
        /// taken in Stop is re-entered on the same thread.
        /// </summary>
        private void _t_timeout_cb(object state)
        {
            _WriteToLog(LoggingBase.LogActivityType.DebugData, "Device Discovery Timed Out, " + TimeOut.ToString());
            lock (_sync_completed)
            {
                if (!_completed)
                {
                    _completed = true;
                    this.Stop();
                }
            }
        }

        /// <summary>
        /// Halts the timeout timer, every Ping and the polling timer, then calls the base Stop
        /// under _sync_completed.
        /// </summary>
        public override void Stop()
        {
            if (_t_timerout != null)
                _t_timerout.Change(Timeout.Infinite, Timeout.Infinite);
            
            foreach (var p in _pings)
            {
                p.Stop();
            }

            if (_t != null)
                _t.Change(Timeout.Infinite, Timeout.Infinite);

            lock (_sync_completed)
            {

                base.Stop();
            }
        }

        /// <summary>
        /// Element i goes into group i / count_per_group, so with 25 per group, indices 0–24 form
        /// group 0 and 25–49 form group 1, in order.
        /// </summary>
        private List<List<T>> Split<T>(List<T> source, int count_per_group)
        {
            return source
                .Select((x, i) => new { Index = i, Value = x })
                .GroupBy(x => x.Index / count_per_group)
                .Select(x => x.Select(v => v.Value).ToList())
                .ToList();
        }

        private void ping_DeviceDiscoveryCompleted(object sender, EventArgs e)
        {
            lock (_sync_completed)
            {
                _completed_count++;
            }
        }

        private void ping_DeviceDiscovered(object sender, DeviceDiscoveredEventArgs e)
        {
            lock (_sync_completed)
            {
                // A host already listed in _pinged_hosts is skipped.
                if (!_pinged_hosts.Contains(e.Device.DeviceURI.Host))
                {
                    // Any port or path from the ping result is dropped; the host is probed only at
                    // the standard ONVIF path over http.
                    e.Device.DeviceURI = new Uri("http://" + e.Device.DeviceURI.Host + ONVIF_STANDARD_URI);
                    _pinged_devices.Enqueue(e.Device);
                    System.Diagnostics.Debug.WriteLine("onvif direct ping added " + e.Device.DeviceURI.ToString());
                }
            }
        }

        /// <summary>
        /// Counts consecutive ticks that found the queue empty; a dequeued host resets it to 0.
        /// </summary>
        private int _none_waiting_count = 0;
        private void _t_cb(object state)
        {

            if (Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
            {
                CaptureDevice discovered = null;

                lock (_sync_completed)
                {
                    if (_pinged_devices.Count > 0)
                    { 
                        // Only one host is taken per tick, and the blocking ONVIF check runs
                        // outside the lock.
                        discovered = _pinged_devices.Dequeue();
                    }
                }

                if (discovered != null)
                {     
                    System.Diagnostics.Debug.WriteLine("onvif direct, checking " + discovered.DeviceURI.ToString());
                    
                    _none_waiting_count = 0;
                    ONVIF onvif = new ONVIF();
                    // This call blocks the tick; meanwhile _is_busy keeps the other ticks from
                    // running the body.
                    if (new ONVIF().IsONVIF(discovered))
                    {
                        discovered.Standard = DeviceStandard.ONVIF;
                        IPAddress ipaddress;
                        // A MAC address is looked up only when the host is a literal IP address
                        // and GetMACAddress is set.
                        if (GetMACAddress && IPAddress.TryParse(discovered.DeviceURI.Host, out ipaddress))
                        {
                            discovered.Properties.Set(new Constants().VIDEOCAPTURE.DEVICE.PROPERTIES.MAC_ADDRESS,
                                ValriRen.Utilities.Networking.GetMacAddress(ipaddress).ToString());
                        }

                        DeviceDiscoveredEventArgs ea = new DeviceDiscoveredEventArgs();
                        ea.Device = discovered;
                        OnDeviceDiscovered(ea);
                    }
                    
                }
                else
                {
                    _none_waiting_count++;
                    System.Diagnostics.Debug.WriteLine(String.Format("onvif direct, nothing waiting {0}", _none_waiting_count));

                    lock (_sync_completed)
                    {
                        // For example, with 11 pings, the run ends on a tick where all 11 have
                        // completed and ten empty ticks in a row have passed, so at least about 10
                        // s after the queue drains.
                        if (_none_waiting_count >= 10 &&
                            _completed_count == _pings.Count && !_completed)
                        {
                            _completed = true;
                            _t.Change(Timeout.Infinite, Timeout.Infinite);
                            _t_timerout.Change(Timeout.Infinite, Timeout.Infinite);
                            OnDeviceDiscoveryCompleted(new EventArgs());
                        }  
                    }
                }
                // Released after both branches so the next tick can run.
                _is_busy = 0;
            } 
        }
    }
}
