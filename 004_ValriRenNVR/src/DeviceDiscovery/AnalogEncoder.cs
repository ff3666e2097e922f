/*
 * Finds analog video encoders by pinging a set of addresses and then fetching each responding
 * host's web page to compare it against encoder templates. Start wires up a Ping scan. Each
 * discovered host gets a StateInfo, keyed by GUID in _pending_states, and a thread-pool worker
 * checks it with WebServerChecker. The checker's callback, _EncoderFound, reports any match and
 * removes the pending entry. After the ping scan ends, a one-second timer polls until nothing is
 * pending and then raises completion. A one-shot timer raises completion instead if TimeOut passes
 * first. Each path checks _is_running before reporting and clears it when it does.
 */
using ValriRen.Utilities;
using ValriRen.Utilities.XML;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Timer = System.Threading.Timer;
using static ValriRen.NVR.DeviceDiscovery.ManufacturerDeviceURLDatabase;

namespace ValriRen.NVR.DeviceDiscovery
{
    public class AnalogEncoder : DeviceDiscoveryBase
    {
        //TIMERS
        private Timer _t;
        /// <summary>
        /// One-shot timeout timer armed by Start; its period is Infinite, so it fires at most once
        /// per run.
        /// </summary>
        private Timer _t_timerout;

        //STATE
        private object _sync_timeout = new object();
        /// <summary>
        /// Only read and written through _GetIsRunning and _SetIsRunning, under _sync_timeout,
        /// because the timer callbacks run on pool threads.
        /// </summary>
        private bool _is_running = false;
        /// <summary>
        /// Holds one entry per pinged host whose web check has not yet called back; an empty
        /// dictionary means every check has finished.
        /// </summary>
        private ConcurrentDictionary<string, StateInfo> _pending_states = new ConcurrentDictionary<string, StateInfo>();
        /// <summary>
        /// Set to 0 or 1 with Interlocked so a poll tick is skipped while an earlier tick is still
        /// inside _t_cb.
        /// </summary>
        private int _is_busy = 0;

        private List<EncoderTemplate> _encoders = new List<EncoderTemplate>();
        private List<EncoderTemplate> _encoders_found = new List<EncoderTemplate>();

        private Ping _ping = new Ping();

        public List<EncoderTemplate> EncoderTemplates { get; set; }

        public List<IPAddress> IPAddressesToQuery { get; set; }

        /// <summary>
        /// Uses the EncoderTemplates property, so it must be set before calling this overload.
        /// </summary>
        public override bool Start()
        {
            return Start(EncoderTemplates);
        }

        public bool Start(List<EncoderTemplate> templates)
        {
            var ok = base.Start();

            // The per-run collections are replaced before the checks below, so even a refused
            // Start leaves them empty.
            _encoders_found = new List<EncoderTemplate>();
            _pending_states = new ConcurrentDictionary<string, StateInfo>();
            _encoders = templates;
            EncoderTemplates = templates;

            // Start is refused while a scan is running, and also when the template list is null or
            // empty.
            ok = ok ? !_is_running : ok;
            ok = ok ? templates != null && templates.Count > 0 : ok;

            if (ok)
            {
                _SetIsRunning(true);

                _ping.CheckForWebserver = false;
                _ping.IPAddresses = IPAddressesToQuery;
                // Handlers are removed before they are added, which keeps exactly one subscription
                // on the shared Ping across repeated Starts.
                _ping.DeviceDiscovered -= ping_DeviceDiscovered;
                _ping.DeviceDiscoveryCompleted -= ping_DeviceDiscoveryCompleted;
                _ping.DeviceDiscovered += ping_DeviceDiscovered;
                _ping.DeviceDiscoveryCompleted += ping_DeviceDiscoveryCompleted;
                _ping.TimeOut = TimeOut;
                _ping.Start();

                // For a TimeOut of 30 seconds, this fires once after 30000 ms.
                _t_timerout = new Timer(_t_timeout_cb, null, (long)TimeOut.TotalMilliseconds, Timeout.Infinite);
            }
            else
            {
                // Every refused Start clears the running flag, including one refused only because
                // a scan was already running.
                _SetIsRunning(false);
            }

            return ok;
        }

        private void ping_DeviceDiscoveryCompleted(object sender, EventArgs e)
        {
            System.Diagnostics.Debug.WriteLine("ping complete, waiting for threads..." + _pending_states.Count.ToString());
            // The polling timer is created only when host checks are still outstanding. Its first
            // tick comes after 1 s and then every second.
            if (_pending_states.Count > 0)
            {
                _t = new Timer(_t_cb, null, 1000, 1000);
            }
        }

        private void ping_DeviceDiscovered(object sender, DeviceDiscoveredEventArgs e)
        {
            // The event args are not read. The device is taken as the last entry of the sender's
            // DiscoveredDevices list.
            var device = ((Ping)sender).DiscoveredDevices[((Ping)sender).DiscoveredDevices.Count - 1];

            StateInfo state = new StateInfo();
            state.Device = device;
            // Each host gets its own deep copy of the templates, because CheckWebserverType writes
            // MACAddress and IPAddress onto the template it matches. Shared objects would be
            // overwritten by other hosts.
            state.Encoders = new Serialize().CloneObject<List<EncoderTemplate>>(_encoders);

            // The host is registered before its work is queued, so the poll timer cannot see an
            // empty dictionary while this check is still ahead.
            _pending_states[state.ID] = state;

            ThreadPool.QueueUserWorkItem(_DoCheck, state);
        }

        private void _t_cb(object state)
        {

            // Only the thread that moves _is_busy from 0 to 1 runs the tick body.
            if (Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
            {

                if (_GetIsRunning())
                {
                    if (_pending_states.Count == 0)
                    {
                        // Both timers are stopped before completion is raised, so neither can fire
                        // again for this run.
                        _t.Change(Timeout.Infinite, Timeout.Infinite);
                        _t_timerout.Change(Timeout.Infinite, Timeout.Infinite);

                        if (_GetIsRunning())
                        {
                            _SetIsRunning(false);
                            OnDeviceDiscoveryCompleted(new EventArgs());
                        }
                        _is_busy = 0;
                        
                    }
                    else
                        _is_busy = 0;
                }
                else
                {
                    _t.Change(Timeout.Infinite, Timeout.Infinite);
                    _t_timerout.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }
            
        }

        /// <summary>
        /// Completion is reported even if host checks are still pending; those checks keep running
        /// and can still call _EncoderFound.
        /// </summary>
        private void _t_timeout_cb(object state)
        {
            if (_GetIsRunning())
            {
                if (_t != null)
                    _t.Change(Timeout.Infinite, Timeout.Infinite);

                _SetIsRunning(false);
                _WriteToLog(LoggingBase.LogActivityType.DebugData, "Device Discovery Timed Out, " + TimeOut.ToString());
                OnDeviceDiscoveryCompleted(new EventArgs());
            }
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
            bool running = true;
            lock (_sync_timeout)
            {
                running = _is_running;
            }
            return running;
        }

        /// <summary>
        /// Cancels the ping scan and both timers and clears the running flag, but raises no
        /// completion event.
        /// </summary>
        public override void Stop()
        {
            _WriteToLog(LoggingBase.LogActivityType.Information, "User Cancelled Device Discovery");

            _ping.Stop();
            if (_t != null)
                _t.Change(Timeout.Infinite, Timeout.Infinite);
            if (_t_timerout != null)
                _t_timerout.Change(Timeout.Infinite, Timeout.Infinite);

            _SetIsRunning(false);
            base.Stop();
        }

        /// <summary>
        /// Runs on a thread-pool worker and blocks on HTTP requests, one port at a time.
        /// </summary>
        private void _DoCheck(object state)
        {

            var device = ((StateInfo)state).Device;
            _WriteToLog(LoggingBase.LogActivityType.DebugData, "Checking : " + 
                device.DeviceURI.ToString());
            System.Diagnostics.Debug.WriteLine("Checking : " + device.DeviceURI.ToString());

            new WebServerChecker().CheckWebserverType(device.DeviceURI.Host, ((StateInfo)state).Encoders, 
                state, _EncoderFound);
        }

        private class WebServerChecker
        {
            public delegate void EncoderFoundDelegate(EncoderTemplate encoder, object state);

            /// <summary>
            /// Fetches the root page once per distinct port. The first template on that port whose
            /// MustContain strings all appear in the page is filled in and passed to cb. The
            /// callback is always called exactly once, with null when no template matched or every
            /// request failed.
            /// </summary>
            public void CheckWebserverType(string ipaddress, List<EncoderTemplate> encoders, object state, EncoderFoundDelegate cb)
            {
                System.Diagnostics.Debug.WriteLine("CheckWebserverType, " + ipaddress);

                EncoderTemplate encoder_found = null;
                // Grouping by port means a port shared by several templates is fetched only once
                // per host.
                var templates_by_port = SortByPort(encoders);

                foreach (var port in templates_by_port.Keys)
                {
                    System.Diagnostics.Debug.WriteLine("CheckWebserverType, trying " + ipaddress + " on port " + port.ToString());
                    try
                    {
                        WebRequest request = WebRequest.Create("http://" + ipaddress + ":" + port.ToString());
                        request.Credentials = CredentialCache.DefaultCredentials;

                        // A failed connection or an HTTP error status throws here; the catch below
                        // then moves on to the next port.
                        WebResponse response = request.GetResponse();

                        Stream dataStream = response.GetResponseStream();
                        StreamReader reader = new StreamReader(dataStream);

                        string responseFromServer = reader.ReadToEnd();
                        reader.Close();
                        response.Close();

                        // The parameter is reused to hold only this port's templates.
                        encoders = templates_by_port[port];
                        foreach (var encoder in encoders)
                        {
                            // A template matches when every one of its MustContain strings is
                            // found in the page. For example, two required strings need both to be
                            // present, and an empty list matches any page.
                            if (encoder.MustContain.Where(e => responseFromServer.Contains(e)).Count() == encoder.MustContain.Count)
                            {
                                encoder_found = encoder;
                                // The MAC address is resolved from the IP before the template is
                                // handed back.
                                encoder_found.MACAddress = ValriRen.Utilities.Networking.GetMacAddress(IPAddress.Parse(ipaddress)).ToString();
                                encoder_found.IPAddress = ipaddress;
                                break;
                            }
                        }

                        // The search stops at the first port that produced a match; later ports
                        // are not tried.
                        if (encoder_found != null)
                        {
                            break;
                        }

                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Debug.WriteLine("CheckWebserverType, FAILED " + ipaddress + " on port " + port.ToString());
                    }
                }

                cb(encoder_found, state);
            }

            /// <summary>
            /// Templates A and C on port 80 and B on port 8080 give {80: [A, C], 8080: [B]}, with
            /// template order kept inside each list.
            /// </summary>
            private Dictionary<int, List<EncoderTemplate>> SortByPort(List<EncoderTemplate> encoders)
            {
                Dictionary<int, List<EncoderTemplate>> dic = new Dictionary<int, List<EncoderTemplate>>();
                foreach (var encoder in encoders)
                {
                    if (!dic.ContainsKey(encoder.WebServerPort))
                    {
                        dic[encoder.WebServerPort] = new List<EncoderTemplate>();
                    }
                    dic[encoder.WebServerPort].Add(encoder);
                }
                return dic;
            }

        }

        /// <summary>
        /// Called on the worker thread for every host, with encoder null when nothing matched; in
        /// that case only the pending entry is removed.
        /// </summary>
        private void _EncoderFound(EncoderTemplate encoder, object state)
        {
            StateInfo removed_state_info;

            // Uses the _sync lock from DeviceDiscoveryBase so that concurrent workers add to
            // _encoders_found and raise events one at a time.
            lock (_sync)
            {
                if (encoder!=null)
                {
                    var device = ((StateInfo)state).Device;

                    _encoders_found.Add(encoder);
                    _WriteToLog(LoggingBase.LogActivityType.Information, "Analog Encoder Found, MAC : " + 
                        encoder.MACAddress + ", " + encoder.URLTemplate);

                    DeviceDiscoveredEventArgs ea = new DeviceDiscoveredEventArgs();
                    ea.Device = device;
                    // The matched template is attached to the device, and the device is marked as
                    // an Encoder, before it is reported.
                    ea.Device.Properties.Set("encoder", encoder);
                    ea.Device.Standard = DeviceStandard.Encoder;
                    ea.Device.Properties.Set("name", encoder.Name);
                    ea.Device.Properties.Set("manufacturer", encoder.MACAddress);
                    ea.Device.Properties.Set(new Constants().VIDEOCAPTURE.DEVICE.PROPERTIES.MAC_ADDRESS,
                        encoder.MACAddress);
                    OnDeviceDiscovered(ea);
                }
            }
            // The pending entry is removed after the device has been reported, so the poll timer
            // cannot see zero pending before the event was raised.
            _pending_states.TryRemove(((StateInfo)state).ID, out removed_state_info);
        }

        #region TEMPLATE

        [Serializable]
        public class EncoderTemplate
        {
            String _IPAddress;

            public string Name { get; set; }

            public string MACAddress { get; set; }

            public int WebServerPort { get; set; }

            public List<string> MustContain { get; set; }

            public string URLTemplate { get; set; }

            public int Channels { get; set; }

            public string IPAddress
            {
                get
                {
                    return _IPAddress;
                }
                set
                {
                    _IPAddress = value;
                }
            }

            /// <summary>
            /// [ipaddress] is replaced by IPAddress and [channel] by the number, so a template
            /// ending in "/ch[channel]" with channel 2 ends in "/ch2". A blank template returns an
            /// empty string.
            /// </summary>
            public string GetURL(int channel)
            {
                string ret = String.Empty;
                if (!String.IsNullOrWhiteSpace(URLTemplate))
                    ret = URLTemplate.Replace("[ipaddress]", _IPAddress).Replace("[channel]", channel.ToString());
                return ret;
            }
        }
        #endregion

        #region PING STATE
        /// <summary>
        /// Per-host work item; the GUID ID gives each host check a unique key in _pending_states.
        /// </summary>
        private class StateInfo
        {
            public string ID { get; set; }
            public CaptureDevice Device { get; set; }
            public List<EncoderTemplate> Encoders { get; set; }

            public StateInfo()
            {
                ID = Guid.NewGuid().ToString();
            }
        }
        #endregion  
    }
}
