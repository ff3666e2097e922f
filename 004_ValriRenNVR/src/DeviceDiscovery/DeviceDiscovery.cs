/*
 * Runs several device-discovery methods as one search and describes the capture devices it finds.
 * DeviceDiscoveryCollection starts each added implementation, forwards the devices they report and
 * raises its own completion once the last one finishes; while it runs, a one-second timer polls
 * CancelRequest and calls Stop when a handler sets Cancel. ONVIF is one such implementation: it
 * sends a WS-Discovery probe and turns each ONVIF network video transmitter that answers into a
 * CaptureDevice. CaptureDevice keeps a device URI, a property bag and a list of DeviceMediaStream
 * entries, and most of its members act on whichever stream is selected. DeviceMediaStream maps its
 * scheme to a capture type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Text;
using System.ServiceModel.Discovery;
using System.Diagnostics;
using ValriRen.NVR.Utilities;
using ValriRen.Utilities;
using ValriRen.NVR.VideoCapture;
using ValriRen.NVR.ONVIF;
using System.ServiceModel;
using System.Drawing;
using System.Threading;
using Timer = System.Threading.Timer;
using Microsoft.Win32;


namespace ValriRen.NVR.DeviceDiscovery
{
    /// <summary>
    /// Fans Start and Stop out to its added implementations and merges their DeviceDiscovered and
    /// DeviceDiscoveryCompleted events into its own.
    /// </summary>
    public class DeviceDiscoveryCollection : DeviceDiscoveryBase
    {
        /// <summary>
        /// Implementations still running in the current search; the completed handler removes
        /// entries from it, and Stop waits for it to empty.
        /// </summary>
        private List<DeviceDiscoveryBase> _discovery_implementaions = new List<DeviceDiscoveryBase>();
        /// <summary>
        /// Every implementation ever passed to Add; each Start copies it into the running list.
        /// </summary>
        private List<DeviceDiscoveryBase> _discovery_implementations_added = new List<DeviceDiscoveryBase>();
        /// <summary>
        /// Raised about once a second while a search runs; a handler sets Cancel to stop every
        /// implementation.
        /// </summary>
        public event EventHandler<CancelEventArgs> CancelRequest;
        /// <summary>
        /// The settings are copied at the time of the call, so changing them on the collection
        /// later does not reach implementations already added; calling Add again with the same
        /// instance refreshes them.
        /// </summary>
        public void Add(DeviceDiscoveryBase discovery_implementation)
        {
            discovery_implementation.TimeOut       = this.TimeOut;
            discovery_implementation.MaximumResults = this.MaximumResults;
            discovery_implementation.CheckForWebserver = this.CheckForWebserver;
            // An instance already in the list gets only the new settings: it is not subscribed
            // twice and not listed twice.
            if (!_discovery_implementations_added.Contains(discovery_implementation))
            {
                // Detaching first means the += below leaves exactly one subscription, even if
                // these handlers were already attached to the instance.
                discovery_implementation.DeviceDiscovered -= discovery_implementation_DeviceDiscovered;
                discovery_implementation.DeviceDiscoveryCompleted -= discovery_implementation_DeviceDiscoveryCompleted;
                discovery_implementation.DeviceDiscovered += discovery_implementation_DeviceDiscovered;
                discovery_implementation.DeviceDiscoveryCompleted += discovery_implementation_DeviceDiscoveryCompleted;
                _discovery_implementations_added.Add(discovery_implementation);
                this._WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.DebugData, "Discovery tool added : " + discovery_implementation.GetType().Name );
            }
        }

        /// <summary>
        /// Stops every registered discovery method
        /// </summary>
        public override void Stop()
        {
            // Between starts the list only shrinks when the completed handler removes an
            // implementation, and that handler takes the same lock. Monitor locks are re-entrant, so a completion raised on
            // this thread during Stop can still get in.
            lock (_sync)
            {
                // Each pass stops the last running entry; the loop ends only as the completed
                // handler removes stopped entries, so it depends on each Stop leading to a
                // DeviceDiscoveryCompleted raised on this thread.
                while (_discovery_implementaions.Count > 0)
                {
                    _discovery_implementaions[_discovery_implementaions.Count - 1].Stop();
                }
            }
        }
        /// <summary>
        /// Time of the latest Start; the cancel timer compares against it to stop itself once
        /// TimeOut has passed.
        /// </summary>
        private DateTime _start = new DateTime();

        /// <summary>
        /// with a single discovery method, returns whether it started; with several, returns true.
        /// Check for null after Start to see if anything was discovered
        /// </summary>
        public override bool Start()
        {
            // Nothing starts and the base result is returned unchanged when the base refuses to
            // start.
            bool ret = base.Start();
            if (ret == true)
            {
                // Devices from a previous search are dropped, so the merged results cover this
                // search only.
                this.DiscoveredDevices.Clear();
                // Every added implementation runs again, also those that completed an earlier run.
                lock (_sync)
                    _discovery_implementaions = new List<DeviceDiscoveryBase>(_discovery_implementations_added);
                // Each Start overwrites ret, so with one implementation ret is its own result;
                // with two, the first result is lost here and the next line replaces it with true
                // anyway.
                foreach (DeviceDiscoveryBase discover in _discovery_implementations_added)
                {
                    ret = discover.Start();
                }
                // For example, with ONVIF alone a false from ONVIF.Start returns false; with ONVIF
                // and one other implementation the collection returns true whatever they returned.
                ret = _discovery_implementaions.Count == 1 ? ret : true; // more than one, allow to run
                // A new timer is built on every Start; it first fires after 1000 ms and then every
                // 1000 ms.
                _t_checkforcancel = new System.Threading.Timer(_t_checkforcancel_cb);
                _t_checkforcancel.Change(1000, 1000);
                _start = DateTime.Now;
                
            }
            return ret;
        }
        private Timer _t_checkforcancel;
        /// <summary>
        /// Set to 1 while a timer callback runs, so a tick that fires before the previous one
        /// finishes returns at once instead of raising CancelRequest twice.
        /// </summary>
        private int _is_busy = 0;

        /// <summary>
        /// Asks CancelRequest subscribers whether to cancel, and stops polling once the search has
        /// been cancelled or has run longer than TimeOut.
        /// </summary>
        private void _t_checkforcancel_cb(object state)
        {
            // Only the thread that changes 0 to 1 goes on; any other tick finds 1 and does
            // nothing.
            if (Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
            {
                EventHandler<CancelEventArgs> ev = CancelRequest;
                if (ev != null)
                {
                    CancelEventArgs args = new CancelEventArgs();
                    ev(this, args);
                    if (args.Cancel)
                    {
                        // Period -1 disables the timer before Stop, so no tick asks for cancel
                        // again while implementations are being stopped.
                        _t_checkforcancel.Change(-1, -1); // stop the timer
                        Stop();
                    }
                }
                // With a TimeOut of 10 seconds, the first tick after 10 seconds disables the
                // timer, so CancelRequest is raised about ten times per search.
                if (DateTime.Now.Subtract(_start) > TimeOut)
                    _t_checkforcancel.Change(-1, -1); // stop the timer;

                // Released only after the whole callback, so the next tick can run again.
                _is_busy = 0;
            }

        }
        #region EVENT handlers
        /// <summary>
        /// Drops the finishing implementation from the running list and raises the collection's own
        /// completion only when none are left running.
        /// </summary>
        private void discovery_implementation_DeviceDiscoveryCompleted(object sender, EventArgs e)
        {
            lock (_sync)
            {
                // The sender must be one of the added implementations; the cast throws for any
                // other type.
                _discovery_implementaions.Remove((DeviceDiscoveryBase)sender);

                this._WriteToLog(LoggingBase.LogActivityType.DebugData, "discovery_implementation_DeviceDiscoveryCompleted", sender.ToString());
                // With three implementations running, the first two completions only shrink the
                // list, and the third raises completion for the whole collection.
                if (_discovery_implementaions.Count == 0)
                {
                    base.OnDeviceDiscoveryCompleted(e);
                    this._WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.Information, "All discovery tools completed");

                }
            }
        }
        /// <summary>
        /// Forwards a device from any implementation, letting an ONVIF report replace a device of
        /// another standard already known on the same host.
        /// </summary>
        void discovery_implementation_DeviceDiscovered(object sender, DeviceDiscoveredEventArgs e)
        {
            // True when the device is not yet in the collection's results after any replacement
            // below, and so is passed on.
            bool bScanComplete = false;
            lock (_sync)
            {
               // A replacement is only considered when the URI counts as already found and the new
               // report comes from ONVIF discovery.
               if ( IsDeviceAlreadyFound(e.Device.DeviceURI) && e.Device.Standard == DeviceStandard.ONVIF )
               {
                  // The known entry is removed only when it is of another standard; an ONVIF
                  // duplicate stays, and the new report is not raised.
                  if ( GetDiscoveredDevice(e.Device.DeviceURI.Host) != null &&  GetDiscoveredDevice(e.Device.DeviceURI.Host).Standard != DeviceStandard.ONVIF )
                  {
                     Debug.WriteLine("device already found : " + e.Device.DeviceURI.ToString());
                     this._WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.DebugData, "ONVIF discovered host matches other discovered host, ONVIF takes precedent, so removing other host : " + e.Device.DeviceURI.Host);
                     RemoveDevice(e.Device.DeviceURI);
                 }
               }
               // Checked again after a possible removal, so a replaced host is reported once more,
               // now as ONVIF, while a plain duplicate is dropped.
               bScanComplete = !IsDeviceAlreadyFound(e.Device.DeviceURI);
            }
            if (bScanComplete)
               base.OnDeviceDiscovered(e);
        }
        #endregion
    }

    #region device definition classes
    /// <summary>
    /// One stream a device offers: its URI, scheme, encoding, optional resolution and the capture
    /// type that reads it.
    /// </summary>
    [Serializable]
    public class DeviceMediaStream
    {
        /// <summary>
        /// factory class builds on this 
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// scheme of the stream, decides the capture type used
        /// </summary>
        public DeviceScheme Scheme { get; set; }

        /// <summary>
        /// Media Stream
        /// </summary>
        public Uri MediaStream { get; set; }

        /// <summary>
        /// Encoding the stream is using
        /// </summary>
        public string Encoding { get; set; }

        /// <summary>
        /// Resolution of this stream - may be null if this not available
        /// </summary>
        public Size? Resolution { get; set; }

        /// <summary>
        /// Built on first read from Scheme unless a capture type was assigned through the setter.
        /// </summary>
        private ICaptureType _CaptureType;

        /// <summary>
        /// Unknown and any scheme without a case leave the field null, so each read tries again and
        /// returns null; a capture type already built is kept when Scheme later changes.
        /// </summary>
        public ICaptureType CaptureType { 
            get
            {
                if ( _CaptureType == null )
                {
                    // RTSP and HTTP both use FFMPEGCaptureType; SNAPSHOT, VIRTUAL and NVR each
                    // have their own type.
                    switch (Scheme)
                    {
                        case DeviceScheme.RTSP:
                            _CaptureType = new FFMPEGCaptureType();
                            break;
                        case DeviceScheme.HTTP:
                            _CaptureType = new FFMPEGCaptureType();
                            break;
                        case DeviceScheme.SNAPSHOT:
                            _CaptureType = new FrameGrabberType();
                            break;
                        case DeviceScheme.VIRTUAL:
                            _CaptureType = new VirtualCaptureType();
                            break;
                        case DeviceScheme.NVR:
                            _CaptureType = new ImageGrabberType();
                            break;
                    }
                }
                return _CaptureType;
            }

            set
            {
                _CaptureType = value;
            }
        
        }
        /// <summary>
        /// A new stream has a short random ID, scheme Unknown, empty encoding, no resolution and no
        /// URI.
        /// </summary>
        public DeviceMediaStream()
        {
            // Takes the first five characters of a new GUID's text form, for example "3f2a9",
            // which gives about one million possible IDs; CaptureDevice matches streams by this
            // ID.
            ID = Guid.NewGuid().ToString().Substring(0, 5);
            Scheme = DeviceScheme.Unknown;
            Encoding = string.Empty;
            Resolution = null;
        }

        /// <summary>
        /// Gives the text of the stream URI, so MediaStream has to be set first.
        /// </summary>
        public override string ToString()
        {
            return this.MediaStream.ToString();
        }

        /// <summary>
        /// Maps a URI scheme name to DeviceScheme, ignoring case and surrounding spaces; for
        /// example " RTSP " gives RTSP, while "https" or "rtsps" give Unknown, as do null and blank
        /// input.
        /// </summary>
        public DeviceScheme ParseScheme(string scheme)
        {
            DeviceScheme scheme_type = DeviceScheme.Unknown;
            if (!string.IsNullOrWhiteSpace(scheme))
            {
                // Each test compares the whole trimmed, lowercased text, so only exact names
                // match.
                if (scheme.Trim().ToLower() == "rtsp")
                    scheme_type = DeviceScheme.RTSP;

                if (scheme.Trim().ToLower() == "http")
                    scheme_type = DeviceScheme.HTTP;

                if (scheme.Trim().ToLower() == "virtual")
                    scheme_type = DeviceScheme.VIRTUAL;

                if (scheme.Trim().ToLower() == "nvr")
                    scheme_type = DeviceScheme.NVR;

                if (scheme.Trim().ToLower() == "snapshot")
                    scheme_type = DeviceScheme.SNAPSHOT;
            }
            return scheme_type;
        }
    }

    /// <summary>
    /// A discovered or configured device: its address, standard, properties and media streams, with
    /// settings such as FPS and decode resolution read from and written to the selected stream's
    /// capture type.
    /// </summary>
    [Serializable]
    public class CaptureDevice
    {
        private string _FriendlyName = string.Empty; // friendly name of device - may not be set properly
        /// <summary>
        /// Starts at -1 from the constructor; the factory methods set it from their id argument.
        /// </summary>
        public int ID { get; set; } // set to -1 for undefined

        /// <summary>
        /// Reading it with no name set reads DeviceURI, which brings that getter's rewriting of
        /// host and port with it.
        /// </summary>
        public string FriendlyName { 
            get
            {
                return !string.IsNullOrWhiteSpace(this._FriendlyName) ? _FriendlyName : DeviceURI.Host; // use hots name, if friendly not defined
            }
            set
            {
                _FriendlyName = value;
            }

        }
        public DeviceStandard Standard { get; set; }
        public bool HasHTTPServer { get; set; }

        /// <summary>
        /// may not be a valid http/https URI, must use scheme to get this
        /// </summary>
        private Uri _DeviceURI;

        /// <summary>
        /// Holds credentials ("username", "password"), the "services" list and values read from
        /// discovery scopes.
        /// </summary>
        public BasicPropertyBag Properties { get; set; }
        //capabilities - called service in devices
        public List<DeviceMediaStream> MediaStreams { get; set; }

        /// <summary>
        /// ID of the chosen stream; empty means that _GetSelectedMediaStream picks a default.
        /// </summary>
        private string _SelectedMediaStreamID = string.Empty;

        /// <summary>
        /// Keeps the scheme and path of the stored device URI but takes host and port from the
        /// selected stream, and stores the result.
        /// </summary>
        public Uri DeviceURI
        {
            get
            {
                // A device with no URI set reads as a loopback HTTP address.
                if (_DeviceURI == null)
                {
                    _DeviceURI = new Uri("http://127.0.0.1"); // bogus
                }
                // Selecting a stream can change SelectedMediaStreamID and write credentials, so
                // every read of DeviceURI can change the device's state.
                if (_GetSelectedMediaStream() != null)
                {
                    Uri uri = _GetSelectedMediaStream().MediaStream;
                    if (uri != null)
                    {
                        try
                        {
                            UriBuilder ub = new UriBuilder(_DeviceURI);
                            ub.Host = uri.Host;
                            ub.Port = uri.Port; // copy over port - as device may use a different port for HTTP
                            this._DeviceURI = ub.Uri; // set URI to onvif device, so we can do onvif, device management functions, but stream may come from rtsp, similar ip address though
                        }
                        catch (Exception)
                        {
                            
                        }
                    }
                }
                return _DeviceURI;
            }
            set
            {
                _DeviceURI = value;
            }
        }

        /// <summary>
        /// Setting an ID that no stream has is accepted here; the next selection resets it to empty
        /// and picks a default.
        /// </summary>
        public string SelectedMediaStreamID
        {
            get
            {
                return _SelectedMediaStreamID;
            }
            set
            {
                _SelectedMediaStreamID = value;
                // The lookup also merges credentials between Properties and the stream URI, as
                // _GetMediaStream does, so setting the ID has that effect at once.
                DeviceMediaStream dms = this._GetMediaStream(_SelectedMediaStreamID);
            }
        }
        /// <summary>
        /// FPS we are going to process from all capture device types
        /// </summary>
        public int FPS
        {
            get
            {
                return this._GetFPS();
            }
            set
            {
                this._SetFPS(value);
            }
        }
        /// <summary>
        /// used to set the decode resolution of stream
        /// </summary>
        public string DecodeResolution
        {
            // Empty when there is no selected stream or it has no capture type, and writes are
            // then ignored.
            get
            {
                string ret = string.Empty;
                DeviceMediaStream dms = this.GetSelectedMediaStream();
                if (dms != null)
                {
                    if (dms.CaptureType != null)
                    {
                        ret = dms.CaptureType.Resolution;
                    }
                }
                return ret;
            }
            set
            {
                DeviceMediaStream dms = this.GetSelectedMediaStream();
                if (dms != null)
                {
                    if (dms.CaptureType != null)
                    {
                        dms.CaptureType.Resolution = value;
                    }
                }
            }
        }
        /// <summary>
        /// Sets up an empty device with the "media" service listed, so stream lookups work before
        /// any capabilities are read.
        /// </summary>
        public CaptureDevice()
        {
            this.FriendlyName = string.Empty;
                this.Standard = DeviceStandard.Other;
            this.HasHTTPServer = false;
            this.Properties = new BasicPropertyBag();
            this.MediaStreams = new List<DeviceMediaStream>();
            this.SelectedMediaStreamID = string.Empty;
            this.ID = -1;

            // Without "media" in this list, _GetMediaStream finds no stream, so no stream could be
            // selected by ID.
            List<string> services = new List<string>();
            services.Add("media");
            this.Properties.Set("services", services);

        }

        /// <summary>
        /// Moves the device to a new IP address, rewriting the host everywhere it is stored: device
        /// URI, friendly name, each stream URI and string properties.
        /// </summary>
        public void ChangeIPAddress(string ipaddress)
        {
            IPAddress ipaddr = null;
            // Text that does not parse as an IP address leaves the device unchanged.
            if (IPAddress.TryParse(ipaddress, out ipaddr))
            {
                // Reads the field, not DeviceURI, so the selected stream's host is not copied in
                // first; with no URI set nothing changes.
                if (this._DeviceURI != null)
                {
                    string origin_host = this._DeviceURI.Host;
                    UriBuilder ub = new UriBuilder(this._DeviceURI);
                    ub.Host = ipaddress;
                    this._DeviceURI = ub.Uri;

                    // Only the matching text is replaced, so a name "cam-a front door" with old
                    // host "cam-a" keeps " front door" after the new address.
                    if (!string.IsNullOrWhiteSpace(_FriendlyName))
                        if (_FriendlyName.Contains(origin_host))
                            _FriendlyName = _FriendlyName.Replace(origin_host, ipaddress);

                    // Every stream gets the new host whatever its scheme; ports, paths and
                    // credentials stay as they were.
                    if (MediaStreams != null)
                    {
                        foreach (DeviceMediaStream dms in MediaStreams)
                        {
                            if (dms.MediaStream != null)
                            {
                                ub = new UriBuilder(dms.MediaStream);
                                ub.Host = ipaddress;
                                dms.MediaStream = ub.Uri;
                            }
                        }
                    }
                    // Stored values such as the ONVIF URI and presentation URL carry the old host,
                    // so they are rewritten by text replacement as well.
                    if (this.Properties != null)
                    {
                        this.Properties.ReplaceIfString(origin_host, ipaddress );
                    }
                }

            }
        }
        /// <summary>
        /// Unknown when there is no selected stream or when its capture type is null, which is
        /// always the case for a stream whose scheme is Unknown.
        /// </summary>
        public DeviceScheme GetDeviceScheme()
        {
            DeviceScheme scheme = DeviceScheme.Unknown;
            DeviceMediaStream dms = this.GetSelectedMediaStream();
            if (dms != null)
            {
                // Reading CaptureType here can create the capture type for the stream.
                if ( dms.CaptureType != null)
                {
                    scheme = dms.Scheme;
                }
            }
            return scheme;
        }
        public override string ToString()
        {
            return this.DeviceURI.ToString();
        }

        #region helpers
        /// <summary>
        /// 0 when no stream is selected or its capture type is null.
        /// </summary>
        private int _GetFPS()
        {
            int fps = 0;

            DeviceMediaStream dms = this.GetSelectedMediaStream();
            if (dms != null)
            {
                if (dms.CaptureType != null)
                {
                    fps = dms.CaptureType.FPS;
                }
            }
            return fps;
        }
        private void _SetFPS(int fps)
        {
            DeviceMediaStream dms = this.GetSelectedMediaStream();
            if (dms != null)
            {
                if (dms.CaptureType != null)
                {
                    dms.CaptureType.FPS = fps;
                }
            }
        }
        /// <summary>
        /// Case-sensitive match against the "services" list in Properties; a device with no such
        /// entry has no capabilities.
        /// </summary>
        public bool HasCapability(string name)
        {
            // The stored value must be a List<string>; the empty default is not stored.
            List<string> services = this.Properties.Get<List<string>>("services", new List<string>());
            return services.Contains(name);
        }
        /// <summary>
        /// Needs both the "media" service and at least one stream with scheme RTSP; HasHTTPStream
        /// below does the same for HTTP.
        /// </summary>
        public bool HasRTSPStream()
        {
            bool ret = this.HasCapability("media");
            if (ret)
            {
                ret = this._GetMediaStreams(DeviceScheme.RTSP).Count > 0;
            }
            return ret;
        }
        public bool HasHTTPStream()
        {
            bool ret = this.HasCapability("media");
            if (ret)
            {
                ret = this._GetMediaStreams(DeviceScheme.HTTP).Count > 0;
            }
            return ret;
        }
        /// <summary>
        /// return the media stream that is 'selected' or the default
        /// </summary>
        public DeviceMediaStream GetSelectedMediaStream()
        {
            return this._GetSelectedMediaStream();
        }
 
        /// <summary>
        /// Finds the first stream with this ID and reconciles credentials: the stored username and
        /// password are written into its URI, or credentials found in its URI are stored in
        /// Properties.
        /// </summary>
        private DeviceMediaStream _GetMediaStream(string stream_id)
        {
            DeviceMediaStream ret = null;
            // Returns null without the "media" service or for a blank ID.
            if (this.HasCapability("media"))
            {
                if (!string.IsNullOrWhiteSpace(stream_id))
                {
                    foreach (DeviceMediaStream dms in this.MediaStreams)
                    {
                        if (dms.ID == stream_id)
                        {
                            ret = dms;
                            //we need our full version of MedisStream URI so..
                            if (!string.IsNullOrEmpty(this.Properties.Get<string>("username", string.Empty)) &&
                                !string.IsNullOrEmpty(this.Properties.Get<string>("password", string.Empty)))
                            {
                                UriBuilder ub = new UriBuilder(dms.MediaStream);
                                ub.UserName = this.Properties.Get<string>("username", string.Empty);
                                ub.Password = this.Properties.Get<string>("password", string.Empty);
                                ret.MediaStream = ub.Uri; //overwrite, as our MediaStream URI may not have username and password
                            }
                            else
                            {
                                //maybe userstream has username and password embedded in URI
                                UriBuilder ub = new UriBuilder(dms.MediaStream);
                                // Credentials are taken from the URI only when both user name and
                                // password are present in it.
                                if (!string.IsNullOrEmpty(ub.UserName) && !string.IsNullOrEmpty(ub.Password))
                                {
                                    this.Properties.Set("username", ub.UserName);
                                    this.Properties.Set("password", ub.Password);
                                }
                            }
                            // IDs are expected to be unique; later streams with the same ID are
                            // not considered.
                            break;
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the stream with the selected ID, otherwise the first RTSP stream, then the first
        /// HTTP stream, then the first stream of any scheme, or null for a device with no streams.
        /// </summary>
        private DeviceMediaStream _GetSelectedMediaStream()
        {
            //we need our full version of MedisStream URI so..
            DeviceMediaStream ret = null;

            // A found stream has already had its credentials reconciled by this lookup.
            ret = this._GetMediaStream(SelectedMediaStreamID);
            if (ret == null)
            {
                // Clearing the ID means a stale ID is not tried again, and the branches below
                // store the default they pick.
                this.SelectedMediaStreamID = string.Empty; // mediastream_id was not in media stream list of UriBuilder, reset it

                //get first rtsp stream
                if (this._GetMediaStreams(ValriRen.NVR.DeviceDiscovery.DeviceScheme.RTSP).Count > 0)
                {
                    // Setting SelectedMediaStreamID on the next line runs _GetMediaStream on this
                    // stream, so its credentials are reconciled too.
                    ret = this._GetMediaStreams(ValriRen.NVR.DeviceDiscovery.DeviceScheme.RTSP)[0];
                    this.SelectedMediaStreamID = ret.ID;
                }

                //..nothing found, lets get first http stream
                if (ret == null)
                {
                    // Reached only when no RTSP stream exists, so a device with both kinds selects
                    // RTSP.
                    if (this._GetMediaStreams(ValriRen.NVR.DeviceDiscovery.DeviceScheme.HTTP).Count > 0)
                    {
                        ret = this._GetMediaStreams(ValriRen.NVR.DeviceDiscovery.DeviceScheme.HTTP)[0];
                        this.SelectedMediaStreamID = ret.ID;
                    }
                }
                // nothing found, return first mediastream we can
                if (ret == null)
                {
                    // This last fallback does not store its ID, so every call repeats the search,
                    // and its URI gets no credentials from Properties.
                    if (this.MediaStreams.Count > 0)
                        ret = this.MediaStreams[0];
                }
            }

            // assign capture device reference object to this mediastream, so that the DeviceMediastream can access the settings of the device
            if ( ret != null )
            {
                // Each call links the capture type back to this device, so the stream can read the
                // device's settings.
                if (ret.CaptureType  != null)
                {
                    ret.CaptureType.AssignDevice(this);
                }
            }
            return ret;
        }
        
        /// <summary>
        /// Keeps list order, so index 0 is the first stream of that scheme that was added; unlike
        /// _GetMediaStream it does not check the "media" service.
        /// </summary>
        private List<DeviceMediaStream> _GetMediaStreams(DeviceScheme scheme)
        {
            List<DeviceMediaStream> ret= new List<DeviceMediaStream>();
            foreach (DeviceMediaStream dms in this.MediaStreams)
            {
                if (dms.Scheme == scheme)
                {
                    ret.Add(dms);
                }
            }
            return ret;
        }

        // some streams are jpegs, skip these
        public bool SelectNonMjpegRTSPStream()
        {
            bool ret = false;
            List<DeviceMediaStream> dmslist = this._GetMediaStreams(ValriRen.NVR.DeviceDiscovery.DeviceScheme.RTSP);
            foreach ( DeviceMediaStream dms in dmslist)
            {
                if (!dms.MediaStream.PathAndQuery.ToLower().Contains("mjpeg") && !dms.MediaStream.PathAndQuery.ToLower().Contains("mjpg")) 
                {
                    this.SelectedMediaStreamID = dms.ID;
                    ret = true;
                    break;
                }
            }
            return ret;
        }
        #endregion

        /// <summary>
        /// Builds a device for one stream URL and gives its selected stream an FFMPEGCaptureType
        /// with the frame rate capped at max_fps and one thread.
        /// </summary>
        public static CaptureDevice CreateStandardFFMPEGDevice(int id, string stream_url, string username, string password, int max_fps)
        {
            CaptureDevice device = CreateStandardDevice( id, stream_url, username, password  );
            FFMPEGCaptureType ct = new FFMPEGCaptureType();
            // Stored as text under the key "r", so max_fps 10 is stored as "10".
            ct.OutputModifier["r"] = max_fps.ToString(); // if not set, your pc will explode
            ct.OutputModifier["threads"] = "1";

            // Selection falls back to the only stream even when its scheme is Unknown, so the
            // FFMPEG capture type is set for any URL.
            DeviceMediaStream dms = device.GetSelectedMediaStream();
            if (dms != null)
            {
                dms.CaptureType = ct;
            }
            return device;
        }
        /// <summary>
        /// Builds a device with one stream from stream_url, storing the credentials in Properties;
        /// they are added to the stream URI when the stream is first selected.
        /// </summary>
        public static CaptureDevice CreateStandardDevice(int id, string stream_url, string username, string password )
        {
            // Only the host of this builder is used; the credentials set on it do not reach the
            // device or the stream.
            UriBuilder ub = new UriBuilder(stream_url);
            ub.UserName = username;
            ub.Password = password;

            CaptureDevice device = new CaptureDevice();
            device.ID = id;
            device.DeviceURI = new Uri("http://" + ub.Host);
            device.Properties.Set("username", username);
            device.Properties.Set("password", password);
            // The stream is built from the raw URL, not the builder above, so it starts without
            // credentials unless the URL had them.
            device.MediaStreams.Add(CreateMediaStream(stream_url));

            return device;
        }
        public static DeviceMediaStream CreateMediaStream(string url)
        {
            UriBuilder ub = new UriBuilder(url);
            DeviceMediaStream ms = new DeviceMediaStream();
            ms.MediaStream = ub.Uri;
            ms.Scheme = DeviceScheme.Unknown;
            // The scheme comes from the URI as parsed, so anything ParseScheme does not name stays
            // Unknown.
            ms.Scheme = ms.ParseScheme(ub.Scheme);
            return ms;
        }
    }
    # endregion

    /// <summary>
    /// Finds ONVIF cameras with a WS-Discovery probe over UDP and raises DeviceDiscovered for each
    /// network video transmitter that answers, optionally matching analog encoder templates.
    /// </summary>
    public class ONVIF : DeviceDiscoveryBase
    {
        /// <summary>
        /// A listen URI counts as ONVIF only if its lowercased form contains this path.
        /// </summary>
        const string ONVIF_STANDARD_URI = "/onvif/device_service";
        const string ONVIF_STANDARD_NVT_NAME = "networkvideotransmitter";

        public bool GetMACAddress { get; set; }
        public List<AnalogEncoder.EncoderTemplate> EncoderTemplates { get; set; }
        public bool EncodersOnly { get; set; }

        /// <summary>
        /// Both are created anew on every Start; Stop uses the client from the latest Start.
        /// </summary>
        DiscoveryEndpoint endPoint = null;
        DiscoveryClient discoveryClient = null;
        /// <summary>
        /// Token passed to FindAsync and CancelAsync, so the cancel applies to this object's own
        /// search.
        /// </summary>
        private object _user_state = new object();

        public ONVIF()
        {
            EncodersOnly = false;
            GetMACAddress = true;
        }
        /// <summary>
        /// Starts an asynchronous search that lasts TimeOut and stops after MaximumResults answers;
        /// results arrive through the progress and completed handlers.
        /// </summary>
        public override bool Start()
        {
            bool ret = base.Start();
            if (ret == true)
            {
                // Uses the April 2005 version of WS-Discovery.
                endPoint = new UdpDiscoveryEndpoint(DiscoveryVersion.WSDiscoveryApril2005);
                discoveryClient = new DiscoveryClient(endPoint);
                // clear it first
                discoveryClient.FindProgressChanged -= discoveryClient_FindProgressChanged;
                discoveryClient.FindCompleted -= discoveryClient_FindCompleted;
                discoveryClient.FindProgressChanged += discoveryClient_FindProgressChanged;
                discoveryClient.FindCompleted += discoveryClient_FindCompleted;
                FindCriteria findCriteria = new FindCriteria();
                findCriteria.Duration = this.TimeOut;
                findCriteria.MaxResults = this.MaximumResults;
                // Returns straight away; the true result only means the search was started, not
                // that anything was found.
                discoveryClient.FindAsync(findCriteria, this._user_state);
            }
            return ret;
        }

        /// <summary>
        /// Cancels the running search and detaches the handlers, so answers that arrive afterwards
        /// are not reported.
        /// </summary>
        public override void Stop()
        {
            discoveryClient.CancelAsync(this._user_state);
            discoveryClient.FindProgressChanged -= discoveryClient_FindProgressChanged;
            discoveryClient.FindCompleted -= discoveryClient_FindCompleted;
            this._WriteToLog(LoggingBase.LogActivityType.Information, "User Cancelled Device Discovery");
            base.Stop();
        }

        #region EVENT HANDLERS
        /// <summary>
        /// Runs when the find ends and raises completion, which the collection uses to drop this
        /// implementation from its running list.
        /// </summary>
        void discoveryClient_FindCompleted(object sender, FindCompletedEventArgs e)
        {
            _WriteToLog(LoggingBase.LogActivityType.Information, "Device Discovery Timed Out, " + this.TimeOut.ToString() );
            base.OnDeviceDiscoveryCompleted(new EventArgs());
        }

        /// <summary>
        /// Handles one answering endpoint, checking each listen URI and building a CaptureDevice
        /// for those that pass.
        /// </summary>
        void discoveryClient_FindProgressChanged(object sender, FindProgressChangedEventArgs e)
        {
            // Gives access to the property key names for the ONVIF URI and MAC address.
            Constants consts = new Constants();
            // Listen URIs are paired by index with contract type names; a URI without a name at
            // its index is logged and skipped.
            for (int si = 0; si < e.EndpointDiscoveryMetadata.ListenUris.Count; si++)
            {
                if (si < e.EndpointDiscoveryMetadata.ContractTypeNames.Count)
                {
                    _WriteToLog(LoggingBase.LogActivityType.Information, "Device discovered : Contract Type Name : " + e.EndpointDiscoveryMetadata.ContractTypeNames[si].ToString() + ", Device URI : " + e.EndpointDiscoveryMetadata.ListenUris[si].AbsoluteUri );
                    // Both tests compare lowercased text, so a URI with /ONVIF/Device_Service
                    // still passes.
                    if (e.EndpointDiscoveryMetadata.ListenUris[si].AbsoluteUri.ToLower().Contains(ONVIF_STANDARD_URI))
                    {
                        // Only the contract name is compared, not its namespace.
                        if (e.EndpointDiscoveryMetadata.ContractTypeNames[si].Name.ToLower() == ONVIF_STANDARD_NVT_NAME)
                        {
                            // A URI already reported earlier in this search is skipped without a
                            // log entry.
                            if (!this.IsDeviceAlreadyFound(e.EndpointDiscoveryMetadata.ListenUris[si]))
                            {
                                _WriteToLog(LoggingBase.LogActivityType.Information, "Device is an ONVIF Network Video Transmitter");
                                CaptureDevice device = new CaptureDevice();
                                device.DeviceURI = e.EndpointDiscoveryMetadata.ListenUris[si];
                                device.Standard = DeviceStandard.ONVIF;
                                device.Properties.Set(consts.VIDEOCAPTURE.DEVICE.PROPERTIES.ONVIF_URI, device.DeviceURI.ToString());

                                // The second argument is passed as 0 to the base check; a
                                // presentation URL is stored only when a web server is found.
                                device.HasHTTPServer = HasHTTPServer(device.DeviceURI.Host, 0);
                                if (device.HasHTTPServer)
                                    device.Properties.Set("presentationurl", "http://" + device.DeviceURI.Host);

                                IPAddress ipaddr = null;
                                // Needs GetMACAddress and a host that parses as an IP address; a
                                // host name is skipped.
                                if (this.GetMACAddress && IPAddress.TryParse(device.DeviceURI.Host, out ipaddr))
                                {
                                    device.Properties.Set(consts.VIDEOCAPTURE.DEVICE.PROPERTIES.MAC_ADDRESS, ValriRen.Utilities.Networking.GetMacAddress(ipaddr).ToString());
                                }

                                foreach (Uri uri_in_scope in e.EndpointDiscoveryMetadata.Scopes)
                                {
                                    // Values keep the escaping of Uri.Segments, so a space arrives
                                    // as %20.
                                    if (uri_in_scope.Segments.Length == 3)
                                    {
                                        if (!string.IsNullOrWhiteSpace(uri_in_scope.Segments[1]))
                                        {
                                            // Strips the trailing slash from the key segment; the
                                            // value segment is stripped the same way.
                                            string key = uri_in_scope.Segments[1].Replace("/", string.Empty);
                                            if (!string.IsNullOrWhiteSpace(key))
                                                device.Properties.Set(key, uri_in_scope.Segments[2].Replace("/", string.Empty));
                                        }
                                    }
                                }

                                // With no templates set, every matching device keeps the ONVIF
                                // standard.
                                if (this.EncoderTemplates != null)
                                {
                                    // Takes the first template whose MustContain list holds both
                                    // the device's name and hardware values; a missing property is
                                    // looked up as "UNKNOWN001".
                                    int templateIndex = this.EncoderTemplates.FindIndex(t => t.MustContain.Contains(device.Properties.Get<string>("name", "UNKNOWN001")) && t.MustContain.Contains(device.Properties.Get<string>("hardware", "UNKNOWN001")));
                                    if (templateIndex != -1)
                                    {
                                        // Entries of the form ONVIF:key:value add preset
                                        // properties, for example ONVIF:model:X1 sets model = X1.
                                        List<string> onvifs = this.EncoderTemplates[templateIndex].MustContain.FindAll(f => f.StartsWith("ONVIF:"));
                                        foreach (string str in onvifs)
                                        {
                                            if (!string.IsNullOrEmpty(str))
                                            {
                                                string [] values = str.Split(':');
                                                // A value that itself contains ':' splits into more
                                                // than three parts, and the entry is ignored.
                                                if (values.Length == 3)
                                                {
                                                    device.Properties.Set(values[1], values[2]); // ONVIF:key:value
                                                }
                                            }
                                        }
                                        // Marks the device as an encoder, which the EncodersOnly
                                        // filter below relies on.
                                        device.Standard = DeviceStandard.Encoder;
                                        // assign device mac, ip addresses from device properties, on the device's own copy of the template
                                        AnalogEncoder.EncoderTemplate encoder = new ValriRen.Utilities.XML.Serialize().CloneObject(this.EncoderTemplates[templateIndex]);
                                        // The clone is filled in, so the shared template list
                                        // keeps no per-device MAC or IP address.
                                        encoder.MACAddress = device.Properties.Get<string>(consts.VIDEOCAPTURE.DEVICE.PROPERTIES.MAC_ADDRESS, string.Empty);
                                        encoder.IPAddress = device.DeviceURI.Host;
                                        device.Properties.Set("encoder", encoder); //add template settings into devices settings - we need these
                                    }
                                }
                                // Equivalent to raising when EncodersOnly is off, or when the
                                // device matched a template.
                                if ((device.Standard == DeviceStandard.Encoder && this.EncodersOnly) || !this.EncodersOnly)
                                {
                                    // either in encoders only mode with found encoder or encoders only mode is off
                                    DeviceDiscoveredEventArgs simpleargs = new DeviceDiscoveredEventArgs();
                                    simpleargs.Device = device;

                                    base.OnDeviceDiscovered(simpleargs);
                                }
                            }
                        }
                        else
                            _WriteToLog(LoggingBase.LogActivityType.Error, "ONVIF device not a Network Video Transmitter");
                    }
                    else
                        _WriteToLog(LoggingBase.LogActivityType.Error, "Device not ONVIF. URI does not match : /onvif/device_service");
                }
                else
                {
                    // The text of this log entry is written as it stands.
                    _WriteToLog(LoggingBase.LogActivityType.Error, "Device discovered : Contract Type Name : No Crontract Name, skipping, Device URI : " + e.EndpointDiscoveryMetadata.ListenUris[si].AbsoluteUri);
                }
            }
        }
        # endregion

        /// <summary>
        /// Pings the device and queries its ONVIF device capabilities
        /// </summary>
        public bool IsONVIF(string ipaddress, string username = "admin", string password = "admin")
        {
            // Builds an http URI for the address and checks it through the overload below; the
            // username and password have default values when not given.
            UriBuilder ub = new UriBuilder("http", ipaddress);
            CaptureDevice cd = new CaptureDevice();
            cd.DeviceURI = ub.Uri;
            cd.Properties.Set("username", username);
            cd.Properties.Set("password", password);
            return IsONVIF(cd);
        }

        /// <summary>
        /// Pings the device host and, if it answers, asks for its ONVIF device capabilities; true
        /// only when that query succeeds.
        /// </summary>
        public bool IsONVIF(CaptureDevice device)
        {
            bool bRet = false;
            // Defaults are filled in only for missing credentials, and they are stored on the
            // device passed in.
            if (!device.Properties.Exists("username"))
                device.Properties.Set("username", "admin");
            if (!device.Properties.Exists("password"))
                device.Properties.Set("password", "notset");

            ONVIFTools tools = new ONVIFTools();
            bool bPing = true;
            // A host that does not answer the ping is treated as absent, and no ONVIF call is
            // made.
            if (new Ping().SendPing(device.DeviceURI.Host))
            {
                WebServices.Device dc = tools._CreateDeviceChannel(device, true);
                // The capabilities query works on the device passed in, so its results can be seen
                // in that device afterwards.
                bRet = tools.GetDeviceCapabilities(device);
            }
            else
                bPing = false; // rejected from ping, is non existant
            
            // On success a device with no "name" property gets "Possible ONVIF"; an existing name
            // is kept.
            if (bRet)
                device.Properties.Set("name", string.IsNullOrEmpty(device.Properties.Get<string>("name", string.Empty)) ? "Possible ONVIF" : device.Properties.Get<string>("name", string.Empty));

            System.Diagnostics.Debug.WriteLine(string.Format("IsONVIF {0} result {1}, ping result {2}", device.DeviceURI.ToString(), bRet, bPing));
            return bRet;
        }


    }
}
