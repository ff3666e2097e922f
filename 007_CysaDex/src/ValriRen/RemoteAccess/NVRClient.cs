/*
 * Shows live video from remote recording servers in a camera grid, one capture device per active
 * remote camera. AddConnection queues connections; Start queries them, builds one
 * ConnectionInformation copy per permitted device in _connections (keyed by device ID), creates
 * the devices and feeds their capture engines into one filter pipeline bound to grid cells. In
 * single-site mode a timer re-polls the first connection every few seconds, starting newly active
 * devices and stopping vanished ones. Grid split changes start or stop devices by cell visibility
 * and re-pick the transmit resolution. _sync_connections guards _connections, _sync_properties_get
 * guards the property cache, and _sync_stop keeps Stop and the timer callback apart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Drawing;
using System.Windows;

using ValriRen.NVR;
using ValriRen.NVR.VideoCapture;
using ValriRen.NVR.Networking;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.UI.LiveView;
using ValriRen.NVR.UserAccess;


namespace ValriRen.RemoteAccess
{
    public class NVRClient
    {
        #region "Properties"
        public enum ConnectionMode
        {
            SingleSite = 0,
            MultiSite = 1
        };

        /// <summary>
        /// Source of the property key names used to read camera number, name and aspect-ratio
        /// settings from device property bags.
        /// </summary>
        Constants _constants = new Constants();

        /// <summary>
        /// Upper bound on the camera position the timer accepts: a reported position of 31 is
        /// added, 32 or more is skipped.
        /// </summary>
        private int MAX_CHANNELS = 32;

        /// <summary>
        /// Set at the end of Start and cleared by Stop; split changes on the grid are ignored while
        /// it is false.
        /// </summary>
        private bool _connection_started = false;

        /// <summary>
        /// Built and started once in the constructor; Start only swaps its sources, and Stop and
        /// Terminate here leave it running.
        /// </summary>
        private Pipeline _pipeline = new Pipeline();
        private DisplayImageDataSourceFilter _filter_display = new DisplayImageDataSourceFilter();
        private ImageStatisticsFilter _filter_stats = new ImageStatisticsFilter();
        private FPSFilter _filter_fps = new FPSFilter();
        private VideoLossFilter _filter_videoloss = new VideoLossFilter();
        private ImageCaptioningFilter _filter_captioning = new ImageCaptioningFilter();
        private PropertyInjectorFilter _filter_propertyinjector = new PropertyInjectorFilter();
        private ImageGrabFilter _filter_imagegrab = new ImageGrabFilter();


        private DeviceHandler _device_handler = new DeviceHandler();
        /// <summary>
        /// Active connections keyed by remote device ID, each a copy of a queued connection
        /// carrying that device's camera number and position.
        /// </summary>
        private Dictionary<int, ConnectionInformation> _connections = new Dictionary<int, ConnectionInformation>();
        /// <summary>
        /// Connections queued by AddConnection; they take effect only on the next Start.
        /// </summary>
        private List<ConnectionInformation> _connections_to_add = new List<ConnectionInformation>();
        
        /// <summary>
        /// Every device started since the last Start, by ID; _StopCapture does not remove entries,
        /// so stopped devices stay listed.
        /// </summary>
        private Dictionary<int, CaptureDevice> _devices = new Dictionary<int, CaptureDevice>();

        /// <summary>
        /// Server-supplied names looked up by device ID in _ConfigureFilter; blank names fall back
        /// to the camera number.
        /// </summary>
        private Dictionary<int, string> _camera_names = new Dictionary<int, string>();

        private ConnectionMode _connection_mode = ConnectionMode.SingleSite;

        /// <summary>
        /// Created without a due time, so it does not fire until Start arms it with Change.
        /// </summary>
        private Timer _t = null;

        private object _sync_stop = new object();
        private object _sync_connections = new object();
        private object _sync_properties_get = new object();
        /// <summary>
        /// Caption layout, site name and notes kept so that devices configured later get the same
        /// values UpdateCaptionLayout last applied.
        /// </summary>
        private ImageLayoutParameters _ilp = new ImageLayoutParameters();
        private string _site_name = string.Empty;
        private string _ilp_notes = string.Empty;


        private CameraGrid _CameraGrid;
        public CameraGrid CameraGrid
        {
            get { return _CameraGrid; }
            // Each assignment subscribes the split-change handler, which is what starts and stops
            // devices as the layout changes.
            set
            { 
                _CameraGrid = value;
                _CameraGrid.AfterSplitChange += _CameraGrid_AfterSplitChange;
            }
        }

        /// <summary>
        /// Runs after the grid layout changes: devices whose cells are hidden are stopped, visible
        /// ones are started, and the image-grab filter is told the new split and which device IDs
        /// are on screen, grouped by server.
        /// </summary>
        void _CameraGrid_AfterSplitChange(object sender, CameraGrid.SplitChangeEventArgs e)
        {
            // Before Start completes there is nothing to start or stop.
            if (_connection_started)
            {
                List<int> device_ids = _device_handler.GetDeviceID();
                bool on_first = true;
                foreach (int d_id in device_ids)
                {
                    // A hidden content holder means the device is not on screen in the new layout,
                    // so its stream is stopped rather than left running.
                    if(_CameraGrid.GetDisplayElementFromContentID(d_id).ContentHolder.Visibility != Visibility.Visible)
                    {
                        if (_device_handler.IsRunning(d_id))
                            _device_handler.Stop(d_id);
                    }
                    else
                    {
                        if (!_device_handler.IsRunning(d_id))
                        {
                            // Showing the last sampled frame keeps the cell from going blank while
                            // the restarted stream reconnects.
                            if (CacheLastImageInCameraGrid)
                            {
                                BitmapSource image = _filter_display.SampleImages.GetSample(d_id);
                                if (image != null)
                                    _CameraGrid.GetDisplayElementFromContentID(d_id).DisplaySurface.Source = image;
                            }
                            _device_handler.Start(d_id);
                        }
                        //need to update imagegrab filters
                        _filter_imagegrab.Split = 16;
                        // Split falls back to 16 when the new split text is not a number, for
                        // example a named layout.
                        int current_split = 0;
                        if (Int32.TryParse(e.NewSplit, out current_split))
                            _filter_imagegrab.Split = current_split;
                        // The key joins the server address and port as plain strings, so all
                        // devices from the same server share one list.
                        if (!_filter_imagegrab.ActiveDeviceIDs.ContainsKey(GetConnection(d_id).Client.IPAddress + GetConnection(d_id).Client.Port.ToString()))
                            _filter_imagegrab.ActiveDeviceIDs[GetConnection(d_id).Client.IPAddress + GetConnection(d_id).Client.Port.ToString()] = new List<int>();
                        // Only the first visible device's list is cleared in a pass, so the lists
                        // are rebuilt from the current visible devices rather than appended to old
                        // ones.
                        if (on_first)
                        {
                            _filter_imagegrab.ActiveDeviceIDs[GetConnection(d_id).Client.IPAddress + GetConnection(d_id).Client.Port.ToString()].Clear();
                            on_first = false;
                        }
                        _filter_imagegrab.ActiveDeviceIDs[GetConnection(d_id).Client.IPAddress + GetConnection(d_id).Client.Port.ToString()].Add(d_id);
                    }
                }
                //OK, now adjust the resolution ...
                _DoAutoResolution(e.NewSplit);
            }
        }
        


        public bool CacheLastImageInCameraGrid { get; set; }

        /// <summary>
        /// Picks the transmit resolution for the given split. With auto control enabled and the
        /// first engine an ImageGrabber, a numeric split at or above StartSplit uses the reduced
        /// Resolution and a smaller one uses DesiredResolution; for example, with StartSplit "4"
        /// and Resolution 2, split "9" gives 2 and split "1" gives DesiredResolution. A non-numeric
        /// split leaves resolution unchanged.
        /// </summary>
        private void _DoAutoResolution(string current_split)
        {
            List<ImageCaptureBase> sources = _device_handler.GetCaptureEngine();
            // With no devices there is nothing to change.
            if (sources.Count > 0)
            {
                if (_auto_res_control.Enabled && (sources[0] is ImageGrabber))
                {
                    int split = 0;
                    int start_split = 0;
                    // An unparseable StartSplit becomes 0, so every numeric split then selects the
                    // reduced Resolution.
                    if (!Int32.TryParse(_auto_res_control.StartSplit, out start_split))
                        start_split = 0;
                    if (Int32.TryParse(current_split, out split))
                    {
                        if (split >= start_split)
                        {
                            _ChangeTransmitResolution(_auto_res_control.Resolution);
                        }
                        else
                            _ChangeTransmitResolution(_auto_res_control.DesiredResolution);
                    }
                }
                else
                {
                    // When auto control is off, or the first engine is not an ImageGrabber, the
                    // user's DesiredResolution is applied regardless of split.
                    _ChangeTransmitResolution(_auto_res_control.DesiredResolution);
                }
            }
        }

        /// <summary>
        /// Copied to the statistics filter each time a device is configured.
        /// </summary>
        public bool MonitorCPUandMemory { get; set; }
        /// <summary>
        /// Only consulted for servers at or above the version threshold in _CreateNewDevice; when
        /// set, those devices use packet capture instead of image notification.
        /// </summary>
        public bool UseM4VStreaming { get; set; }

        public DisplayImageDataSourceFilter DisplayFilter
        {
            get { return _filter_display; }
        }

        public ConnectionMode SiteConnectionMode
        {
            get { return _connection_mode; }
            set { _connection_mode = value; }
        }

        /// <summary>
        /// Overwritten by Start from each queried server's bookmark version: true when it is below
        /// 2.
        /// </summary>
        public bool LegacyBookmarking { get; set; }


        
        private object _sync_lock = new object();
        /// <summary>
        /// 1 while a timer callback is running, so overlapping ticks are skipped; reset by the
        /// callback and by Start.
        /// </summary>
        private int _is_busy = 0;

        /// <summary>
        /// Seconds without data before the video-loss filter reports loss; also feeds the engines'
        /// reconnect timeouts.
        /// </summary>
        public int CommunicationLostTimeout { get; set; }

        /// <summary>
        /// Class NVRClient constructor
        /// </summary>
        /// 
        public NVRClient()
        {
            // Defaults before any server is queried; Start replaces LegacyBookmarking.
            LegacyBookmarking = true;
            UseM4VStreaming = false;
            CommunicationLostTimeout = 30;
            // Pink background with a text message is what the video-loss filter draws when a
            // stream stops.
            _filter_videoloss.Background = System.Drawing.Color.Pink;
            _filter_videoloss.DisplayMessage = "Connection Lost";
            _filter_display.UseDefaultDisplayResolution = false;
            // Every filter instance is shared by all devices, so per-device settings inside them
            // are keyed by device ID.
            _pipeline.RegisterOperation(_filter_propertyinjector);
            _pipeline.RegisterOperation(_filter_imagegrab);
            _pipeline.RegisterOperation(_filter_videoloss);
            _pipeline.RegisterOperation(_filter_fps);
            _pipeline.RegisterOperation(_filter_display);
            _pipeline.RegisterOperation(_filter_stats);
            _pipeline.RegisterOperation(_filter_captioning);
            _pipeline.SetBufferLimit(140);
            _pipeline.Start();
            // Callback is _t_cb; Start arms it and Stop disarms it.
            _t = new Timer(_t_cb);
        }
        #endregion

        /// <summary>
        /// Maps each grid position from 0 up to MaximumPositionsToDisplay - 1 to the device ID
        /// shown there.
        /// </summary>
        public Dictionary<int, int> GetCameraIDPositions()
        {
            Dictionary<int, int> camera_pos_id = new Dictionary<int, int>();
            for (int i = 0; i < CameraGrid.MaximumPositionsToDisplay; i++)
            {
                camera_pos_id[i] = CameraGrid.GetDisplayElementFromCurrentPosition(i).ContentID;
            }
            return camera_pos_id;
        }

        /// <summary>
        /// Returns a device's property bag, loading all devices of that connection from the server
        /// the first time the connection's key is seen; an unknown device yields an empty bag,
        /// never null.
        /// </summary>
        public BasicPropertyBag GetDeviceProperties(ConnectionInformation connection, int device_id)
        {
            BasicPropertyBag _properties = new BasicPropertyBag();
            // The lock is held across the remote load so two callers cannot load the same
            // connection at once.
            lock (_sync_properties_get)
            {
                if (!_properties_collection.ConnectionKeyExists(connection.GetKey()))
                {
                    _ReloadDevicePropertyCollection(connection);
                }
                _properties = _properties_collection.Get(connection.GetKey(), device_id);
            }
            return _properties;
        }

        /// <summary>
        /// Asks the server for its device list and caches every device's properties under the
        /// connection key; callers hold _sync_properties_get. Entries are added or overwritten,
        /// never removed.
        /// </summary>
        private void _ReloadDevicePropertyCollection(ConnectionInformation connection)
        {

            List<CaptureDevice> devices = new RemoteProcedureCalls(null, connection).LoadDevicesNoProgressUI();
            foreach (CaptureDevice device in devices)
            {
                _properties_collection.Add(connection.GetKey(), device.ID, device.Properties);
            }
        }

        /// <summary>
        /// Same lazy load as the single-device overload; returns a new dictionary sharing the
        /// cached bags.
        /// </summary>
        public Dictionary<int, BasicPropertyBag> GetDeviceProperties(ConnectionInformation connection)
        {
            lock (_sync_properties_get)
            {
                if (!_properties_collection.ConnectionKeyExists(connection.GetKey()))
                {
                    _ReloadDevicePropertyCollection(connection);
                }
                return _properties_collection.Get(connection.GetKey());
            }
        }

        /// <summary>
        /// Timer callback: in single-site mode, asks the first connection's server which devices
        /// are active (device ID to camera position), starts permitted new ones and stops ones that
        /// went away.
        /// </summary>
        private void _t_cb(object state)
        {
            //check to see if we're busy ...
            if (Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
            {
                // Holding _sync_stop lets Stop wait for a running pass and keeps this pass from
                // running while Stop tears down devices.
                lock (_sync_stop)
                {
                    if (_connection_mode == ConnectionMode.SingleSite && _connections.Count > 0)
                    {
                        //first connection is a master
                        Dictionary<int, int> active_devices = new RemoteProcedureCalls(null, _connections.First().Value).GetActiveDevicesEx();
                        if (active_devices != null)
                        {
                            bool find_first_device = false;
                            // Properties are reloaded at most once per pass, on the first new
                            // device, so new devices get fresh properties and not a stale cache.
                            bool updated_properties = false;
                            foreach (KeyValuePair<int, int> kv in active_devices)
                            {
                                //add any that are missing ...
                                if (_connections.Count > 0 && !_connections.Keys.Contains(kv.Key))
                                {
                                    // Access is checked below on the camera number.
                                    // Administrators bypass that check.

                                    if (!updated_properties)
                                    {
                                        lock (_sync_properties_get)
                                        {
                                            _ReloadDevicePropertyCollection(_connections.First().Value);
                                            updated_properties = true;
                                        }
                                    }

                                    if (kv.Value < MAX_CHANNELS)
                                    {
                                        BasicPropertyBag device_properties = GetDeviceProperties(_connections.First().Value, kv.Key);

                                        // -1 means the camera number property is missing; such
                                        // devices are skipped.
                                        int camera_number = device_properties.Get<int>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NUMBER, -1);

                                        if (camera_number > -1)
                                        {
                                            if (!_connections.First().Value.User.GetCameraAccess(camera_number) &&
                                                _connections.First().Value.User.AuthorityLevel != UserLevel.Administrator)
                                                continue;

                                            // The new entry is copied from the first connection
                                            // and given this device's number, position and ID, the
                                            // same way Start builds entries.
                                            ConnectionInformation newCI = new ConnectionInformation(_connections.First().Value);
                                            newCI.CameraNumber = camera_number;
                                            newCI.CameraPosition = kv.Value;
                                            newCI.DeviceID = kv.Key;

                                            lock (_sync_connections)
                                            {
                                                _connections[newCI.DeviceID] = newCI;
                                            }

                                            this._StartCapture(_CreateNewDevice(newCI.DeviceID, _connections[newCI.DeviceID].CameraNumber, _connections[newCI.DeviceID],
                                                device_properties),
                                                _connections[newCI.DeviceID]);

                                            // Only the first device started in a pass waits 100
                                            // ms, letting the connection settle before the rest
                                            // start back to back.
                                            if (!find_first_device)
                                                Thread.Sleep(100);

                                            find_first_device = true;
                                        }
                                    }
                                }
                            }

                            //any that are no longer available need to be removed ..
                            List<int> remove_ids = new List<int>();
                            // IDs are collected here and removed after the loop, because removing
                            // from _connections while enumerating its keys would throw.
                            foreach (int id in _connections.Keys)
                            {
                                if (!active_devices.ContainsKey(id))
                                {
                                    this._StopCapture(id);
                                    remove_ids.Add(id);
                                    // The grid belongs to the UI thread, so the placeholder is
                                    // shown through the dispatcher. BeginInvoke queues it without
                                    // blocking this timer thread.
                                    this.CameraGrid.MainGrid().Dispatcher.BeginInvoke(new Action(() =>
                                                                                    {
                                                                                        CameraGrid.ContainerElement elem = this.CameraGrid.GetDisplayElementFromContentID(id);
                                                                                        if(elem != null)
                                                                                        {

                                                                                            elem.PlaceholerVisibility(Visibility.Visible);
                                                                                        }
                                                                                    }));
                                }
                            }
                            lock (_sync_connections)
                            {
                                foreach (int id in remove_ids)
                                {
                                    _connections.Remove(id);
                                }
                            }

                        }
                    }
                }

                // Released without Interlocked; the next tick's CompareExchange sees 0 and may
                // run.
                _is_busy = 0;
            }
        }

        private void _CheckAndAddnewDevicesToConnection(ConnectionInformation connection)
        {
            new RemoteProcedureCalls(null, connection).GetActiveDevicess();
        }

        /// <summary>
        /// Queues the connection without contacting it; Start processes the queue.
        /// </summary>
        public void AddConnection(ConnectionInformation connection_info)
        {
            _connections_to_add.Add(connection_info);
        }

        /// <summary>
        /// Rebuilds everything from the queued connections: clears sources, devices and
        /// connections, queries each server, fills _connections, starts one device per entry, arms
        /// the refresh timer and marks the client started. Returns true in every path shown.
        /// </summary>
        public bool Start()
        {
            _pipeline.RemoveAllSources();
            // A fresh FIFOLock is shared by all capture engines created in this run.
            _ImageGrabberSyncObject = new FIFOLock();
            _devices.Clear();
            _camera_names.Clear();

            _DoAutoResolution(_CameraGrid.GetSplit());


            // _connections is cleared without _sync_connections; the timer is not yet armed at
            // this point in a Start following Stop.
            _connections.Clear();
            _filter_imagegrab.Split = 16;


            _filter_display.RestrictToRenderedSize = false;

            foreach (ConnectionInformation connection_info in _connections_to_add)
            {
                RemoteProcedureCalls r = new RemoteProcedureCalls(null, connection_info);
                Dictionary<int, int> active_device = r.GetActiveDevicess();
                LegacyBookmarking = r.GetBookmarksVersion() < 2;
                
                // The first recorded version for a connection key is kept; _CreateNewDevice reads
                // it and needs an entry for the device's connection key.
                if (!_version.ContainsKey(connection_info.GetKey()))
                    _version[connection_info.GetKey()] = r.GetVersionDouble();
           
                // Entries in _connections are only created in this single-connection branch; with
                // more queued connections each one is queried and the mode becomes MultiSite.
                if (_connections_to_add.Count == 1)
                {
                    _connection_mode = ConnectionMode.SingleSite;
                    _camera_names = r.GetCameraNames(connection_info.User.Username);
                    foreach (KeyValuePair<int, int> device_cameraposition in active_device)
                    {

                        // Devices without a camera number, or whose camera the user may not view
                        // unless an administrator, get no entry.
                        int camera_number = GetDeviceProperties(connection_info, device_cameraposition.Key).Get<int>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NUMBER, -1);
                        if (camera_number > -1)
                        {
                            if (!connection_info.User.GetCameraAccess(camera_number) &&
                                connection_info.User.AuthorityLevel != UserLevel.Administrator)

                                continue;


                            ConnectionInformation newCI = new ConnectionInformation(connection_info);
                            newCI.CameraNumber = camera_number;
                            newCI.CameraPosition = device_cameraposition.Value;
                            newCI.DeviceID = device_cameraposition.Key;

                            _connections[newCI.DeviceID] = newCI;
                        }
                    }
                    
                    //SINGLE SITE MODE
                    break;
                }

                _connection_mode = ConnectionMode.MultiSite;

            }

            //only sleep after we start the first camera ... to let the connection get established ... then the others
            //can start instantly.

            bool sleep = false;
            int current_split = 0;
            if (Int32.TryParse(_CameraGrid.GetSplit(), out current_split))
                _filter_imagegrab.Split = current_split;
            // Cleared here and refilled by the split-change handler as devices become visible.
            _filter_imagegrab.ActiveDeviceIDs.Clear();
            foreach (int d_id in _connections.Keys)
            {
                BasicPropertyBag device_properties = GetDeviceProperties(_connections[d_id], d_id);

                _StartCapture(_CreateNewDevice(d_id, _connections[d_id].CameraNumber, _connections[d_id], device_properties),
                            _connections[d_id]);
                if(!sleep)
                    Thread.Sleep(100);
                sleep = true;
            }

        
            if (_connections.Count > 0)
            {
                // First refresh after 25 s, then every 5 s; not armed when no device entries were
                // created.
                _t.Change(25000, 5000);
            }


            _connection_started = true;
            _is_busy = 0;
            return true;
        }

        private Dictionary<string, double> _version = new Dictionary<string, double>();

        /// <summary>
        /// Returns the server's camera names for the user, or an empty dictionary when the client
        /// is not connected or the call throws.
        /// </summary>
        private Dictionary<int, string> _GetCameraNames(ConnectionInformation connection_info)
        {
            Dictionary<int, string> camera_names = new Dictionary<int, string>();
            try
            {
                if (connection_info.Client.IsConnected())
                    camera_names = connection_info.Client.TheService.GetNames(connection_info.User.Username);
            }
            catch (Exception)
            {
                camera_names = new Dictionary<int, string>();
            }

            return camera_names;
        }

        /// <summary>
        /// Disarms the timer and stops every device in _connections; the entries and the queue
        /// stay, so Start can be called again.
        /// </summary>
        public void Stop()
        {
            lock (_sync_stop)
            {
                _connection_started = false;
                // -1 for both due time and period disables the timer.
                _t.Change(-1, -1);

                foreach (int id in _connections.Keys)
                {
                    this._StopCapture(id);
                }
            }
        }

        /// <summary>
        /// Full reset: after Stop, clears connections and the queue, and replaces the property
        /// cache so the next lookup reloads from the server. AddConnection is needed before the
        /// next Start.
        /// </summary>
        public void Terminate()
        {
            Stop();
            _connections.Clear();
            _connections_to_add.Clear();
            lock (_sync_properties_get)
            {
                _properties_collection = new ConnectionDevicePropertyCollection();
            }
        }
        


        /// <summary>
        /// Builds a device whose single media stream points at the server's HTTP address; the
        /// capture type depends on the server version recorded by Start.
        /// </summary>
        private CaptureDevice _CreateNewDevice(int device_id, int camera_number, ConnectionInformation connection_info, BasicPropertyBag device_properties = null)
        {
            CaptureDevice device = new CaptureDevice();

            DeviceMediaStream media_stream = new DeviceMediaStream();
            media_stream.MediaStream = new Uri(@"http://" + connection_info.Client.IPAddress + ":" + connection_info.Client.Port.ToString());

            // Version threshold compared against the value recorded in _version for the connection
            // key.
            double ver_4_0_10_0 = 10.027;

            if (_version[connection_info.GetKey()] >= ver_4_0_10_0)
            {
                if(UseM4VStreaming)
                    media_stream.CaptureType = new PacketGrabNotifierType();
                else
                    media_stream.CaptureType = new ImageGrabNotifierType();
            }
            else
            {
                media_stream.CaptureType = new ImageGrabberType();
            }

            device.MediaStreams.Add(media_stream);
            device.ID = device_id;

            if (device_properties != null)
            {
                device.Properties.Add(device_properties);
            }

            // "camera" and "position" are read back by _ConfigureFilter for the caption text and
            // the grid cell.
            device.Properties.Set("camera", camera_number);
            device.Properties.Set("position", connection_info.CameraPosition);



            return device;

        }

        /// <summary>
        /// Binds a device to its grid cell and filters. Runs with Dispatcher.Invoke, so the calling
        /// thread waits until the UI thread has done the work.
        /// </summary>
        private void _ConfigureFilter(CaptureDevice device)
        {
            CameraGrid.MainGrid().Dispatcher.Invoke(() =>
            {

                // Any previous surface for this ID is dropped first so the device is not drawn to
                // two cells.
                this.CameraGrid.ClearDisplay(device.ID, true);
                _filter_display.RemoveDisplaySurface(device.ID);
                int pos = device.Properties.Get<int>("position", -1);
                this._filter_display.SetDisplaySizeToNative(device.ID);
                // A missing "position" property gives -1 here.
                CameraGrid.ContainerElement ce = this.CameraGrid.GetDisplayElementFromDefaultPosition(pos);
                ce.ContentID = device.ID;

                _filter_display.AddDisplaySurface(device.ID, ce.DisplaySurface);

                // Default caption text is the camera number; a non-blank server name replaces it,
                // and FriendlyName is only assigned when a server name entry exists.
                string friendly_name = @"camera # " + device.Properties.Get<int>("camera", -1).ToString();
                if (_camera_names.ContainsKey(device.ID))
                {
                    friendly_name = string.IsNullOrWhiteSpace(_camera_names[device.ID]) ? friendly_name : _camera_names[device.ID];
                    device.FriendlyName = friendly_name;

                }

                _filter_captioning.RemoveCaptionSurface(device.ID);
                _filter_captioning.AssignCaptionSurface(device.ID, ce.CaptionSurface);

                // The video-loss filter has one timeout for all devices, so the latest configured
                // device sets it.
                _filter_videoloss.Timeout = this.CommunicationLostTimeout;

                // Hides the placeholder that the timer shows when a device disappears.
                ce.PlaceholerVisibility(Visibility.Hidden);

                this.CameraGrid.MaintainAspectRatio(device.ID, device.Properties.Get<bool>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.MAINTAIN_ASPECT_RATIO, false));
               
                    _filter_captioning.SetCaptionLayoutParameters(device.ID, _ilp);
                    // Persistent values stay attached to this device's frames, so caption text can
                    // include site name and notes.
                    _filter_propertyinjector.AddPersistant(device.ID, "site_name", _site_name);
                    _filter_propertyinjector.AddPersistant(device.ID, "notes", _ilp_notes);

                _filter_propertyinjector.AddPersistant(device.ID, _constants.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NAME, device.FriendlyName);
                // Camera number falls back to the grid position when the property is missing.
                _filter_propertyinjector.AddPersistant(device.ID, _constants.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NUMBER,
                    device.Properties.Get<int>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NUMBER, pos));

                _filter_stats.MonitorPerformance = this.MonitorCPUandMemory;


            });
        }

        /// <summary>
        /// Stores the layout and text for devices configured later and applies them to every
        /// current device.
        /// </summary>
        public void UpdateCaptionLayout(ImageLayoutParameters ilp, string site_name, string notes)
        {
            _ilp = ilp;
            _ilp_notes = notes;
            _site_name = site_name;

            foreach (CaptureDevice device in _device_handler.GetDevices())
            {
                _filter_captioning.SetCaptionLayoutParameters(device.ID, ilp);
                _filter_propertyinjector.AddPersistant(device.ID, "site_name", site_name);
                _filter_propertyinjector.AddPersistant(device.ID, "notes", notes);
            }
        }

        /// <summary>
        /// Applies new auto-resolution settings and re-evaluates them against the grid's current
        /// split at once.
        /// </summary>
        public void UpdateAutoResolutionControl(bool enable, string start_split, int resolution)
        {
            _auto_res_control.Enabled = enable;
            _auto_res_control.StartSplit = start_split;
            _auto_res_control.Resolution = resolution;
            _DoAutoResolution(_CameraGrid.GetSplit());
        }

        public CaptureDevice GetDevice(int device_id)
        {
            CaptureDevice device = null;
            if (_devices.ContainsKey(device_id))
                device = _devices[device_id];

            return device;
        }

        public List<CaptureDevice> GetDevices()
        {
            return _devices.Values.ToList();
        }

        /// <summary>
        /// Returns null when the device has no connection entry.
        /// </summary>
        public ConnectionInformation GetConnection(int device_id)
        {
            ConnectionInformation connection = null;

            lock (_sync_connections)
            {
                if (_connections.ContainsKey(device_id))
                    connection = _connections[device_id];
            }

            return connection;
        }

        /// <summary>
        /// Starts capture for a device, replacing any earlier device with the same ID: the old one
        /// is stopped and removed and its pipeline source dropped before the new one is added,
        /// configured, wired to the server and started.
        /// </summary>
        private void _StartCapture(CaptureDevice device, ConnectionInformation connection_info)
        {


            this._StopCapture(device.ID);
            _device_handler.RemoveDevice(device.ID);

            this._pipeline.RemoveSource(device.ID);

            _device_handler.Add(device);

            // Configured before the engine runs so the first frames already have a display surface
            // and caption target.
            this._ConfigureFilter(device);

            if (_device_handler.GetCaptureEngine(device.ID) is ImageGrabber)
            {
                (_device_handler.GetCaptureEngine(device.ID) as ImageGrabber).Client = connection_info.Client;
                (_device_handler.GetCaptureEngine(device.ID) as ImageGrabber).InitialReconnectTimeoutSeconds = (CommunicationLostTimeout + 5);
                (_device_handler.GetCaptureEngine(device.ID) as ImageGrabber).ReconnectTimeoutSeconds = CommunicationLostTimeout;
                (_device_handler.GetCaptureEngine(device.ID) as ImageGrabber).TransmitResolution = 1;
                (_device_handler.GetCaptureEngine(device.ID) as ImageGrabber).RemoteDeviceID = device.ID;
                (_device_handler.GetCaptureEngine(device.ID) as ImageGrabber).SyncObject = _ImageGrabberSyncObject;
            }
            if (_device_handler.GetCaptureEngine(device.ID) is ImageGrabberNotifier)
            {
                (_device_handler.GetCaptureEngine(device.ID) as ImageGrabberNotifier).ImageGrabFilterLoopback = _filter_imagegrab;
                (_device_handler.GetCaptureEngine(device.ID) as ImageGrabberNotifier).Client = connection_info.Client;
                (_device_handler.GetCaptureEngine(device.ID) as ImageGrabberNotifier).InitialReconnectTimeoutSeconds = (CommunicationLostTimeout + 5);
                (_device_handler.GetCaptureEngine(device.ID) as ImageGrabberNotifier).ReconnectTimeoutSeconds = CommunicationLostTimeout;
                (_device_handler.GetCaptureEngine(device.ID) as ImageGrabberNotifier).TransmitResolution = 1;
                (_device_handler.GetCaptureEngine(device.ID) as ImageGrabberNotifier).RemoteDeviceID = device.ID;
                (_device_handler.GetCaptureEngine(device.ID) as ImageGrabberNotifier).SyncObject = _ImageGrabberSyncObject;
            }
           

            

            
          
            // The engine is added to the pipeline before it starts, so frames go through the
            // filters from the start.
            _pipeline.AddSource(_device_handler.GetCaptureEngine(device.ID));
            _device_handler.Start(device.ID);
            _devices[device.ID] = device;

        }

        /// <summary>
        /// Records the user's resolution; _DoAutoResolution decides whether it or the reduced auto
        /// resolution is applied.
        /// </summary>
        public void ChangeTransmitResolution(int resolution)
        {
            _auto_res_control.DesiredResolution = resolution;
            _DoAutoResolution(_CameraGrid.GetSplit());
        }

        /// <summary>
        /// Sets the resolution on each device whose engine is an ImageGrabber, ImageGrabberNotifier
        /// or PacketGrabber; other engines are left alone.
        /// </summary>
        private void _ChangeTransmitResolution(int resolution)
        {
            foreach (CaptureDevice device in _device_handler.GetDevices())
            {
                ImageGrabber ig1 = (_device_handler.GetCaptureEngine(device.ID) as ImageGrabber);

                if (ig1 != null)
                {
                    ig1.TransmitResolution = resolution;
                }
                else
                {
                    ImageGrabberNotifier ig2 = (_device_handler.GetCaptureEngine(device.ID) as ImageGrabberNotifier);
                    if (ig2 != null)
                    {
                        ig2.TransmitResolution = resolution;
                    }
                    else
                    {
                        PacketGrabber pg = _device_handler.GetCaptureEngine(device.ID) as PacketGrabber;
                        if (pg != null)
                            pg.TransmitResolution = resolution;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the first device's engine only; returns 0 when there are no devices or that engine
        /// is of another kind.
        /// </summary>
        public int GetTransmitResolution()
        {
            int current_resolution = 0;
            List<CaptureDevice> devices = _device_handler.GetDevices();
            if (devices.Count > 0 && _device_handler.GetCaptureEngine(devices[0].ID) is ImageGrabber)
            {
                current_resolution = (_device_handler.GetCaptureEngine(devices[0].ID) as ImageGrabber).TransmitResolution;
            }
            if (devices.Count > 0 && _device_handler.GetCaptureEngine(devices[0].ID) is ImageGrabberNotifier)
            {
                current_resolution = (_device_handler.GetCaptureEngine(devices[0].ID) as ImageGrabberNotifier).TransmitResolution;
            }
            return current_resolution;
        }
        

        /// <summary>
        /// Stops the engine and drops the device from the handler; _devices and _connections are
        /// left as they are. Returns true in every path shown.
        /// </summary>
        private bool _StopCapture(int id)
        {
            _device_handler.Stop(id);
            _device_handler.RemoveDevice(id);
            return true;
        }

        /// <summary>
        /// Returns what the first device's cell is showing, or null when there are no devices or no
        /// frame has arrived yet.
        /// </summary>
        public ImageSource GetFirstAvailableCameraImage()
        {
            ImageSource image = null;
            List<int> device_ids = this._device_handler.GetDeviceID();
            if (device_ids.Count > 0 && this.CameraGrid.GetDisplayElementFromContentID(device_ids[0]).DisplaySurface.Source != null)
            {
                image = this.CameraGrid.GetDisplayElementFromContentID(device_ids[0]).DisplaySurface.Source;
            }
            return image;
        }

        #region "Channel Information"
        public class ChannelInformation
        {
            public int DeviceID { get; set; }
            public ConnectionInformation ConnectionParameters { get; set; }
        }

        /// <summary>
        /// The channel is the device ID used as the key of _connections; returns null when there is
        /// no such entry.
        /// </summary>
        public ChannelInformation GetChannelInformation(int channel)
        {
            ChannelInformation channel_info = null;

            lock (_sync_connections)
            {
                if (_connections.ContainsKey(channel))
                {
                    channel_info = new ChannelInformation();
                    channel_info.ConnectionParameters = _connections[channel];
                }
            }

            return channel_info;
        }

        /// <summary>
        /// Returns false, with null output, when there are no connection entries.
        /// </summary>
        private bool GetFirstChannelInformation(out ChannelInformation channel_info)
        {
            channel_info = null;

            lock (_sync_connections)
            {
                if (_connections.Count > 0)
                {
                    channel_info = new ChannelInformation();
                    channel_info.ConnectionParameters = _connections.First().Value;
                }
            }

            return channel_info != null;

        }

        /// <summary>
        /// Falls back from the selected cell's device to the first connection entry, then, in
        /// single-site mode before Start has added entries, to the first queued connection; may
        /// still return null.
        /// </summary>
        public ChannelInformation GetChannelInformation()
        {
            ChannelInformation channel_info = GetSelectedChannelInformation();

            if (channel_info == null)
            {
                GetFirstChannelInformation(out channel_info);
            }

            if (channel_info == null && _connection_mode == ConnectionMode.SingleSite && _connections_to_add.Count > 0)
            {
                channel_info = new ChannelInformation();
                channel_info.ConnectionParameters = _connections_to_add[0];
            }

            return channel_info;

        }

        public ChannelInformation GetSelectedChannelInformation()
        {
            ChannelInformation channel_info = null;
            int? device_id = _GetSelectedDeviceID();
            if (device_id.HasValue)
                channel_info = GetChannelInformation(device_id.Value);
            return channel_info;
        }
        #endregion

        /// <summary>
        /// Null when the grid selection is not an assigned position.
        /// </summary>
        private int? _GetSelectedDeviceID()
        {
            int? device_id = null;

            if (this.CameraGrid.IsAnAssignedPositionSelected())
                device_id = this.CameraGrid.GetSelected().ContentID;

            return device_id;
        }

        #region AutoResolutionControl
        /// <summary>
        /// Auto-resolution settings. DesiredResolution is the user's choice and stays 0 until
        /// ChangeTransmitResolution sets it; Resolution is used from StartSplit upward.
        /// </summary>
        private class AutoResolutionControl
        {
            public bool Enabled { get; set; }
            public string StartSplit { get; set; }
            public int Resolution { get; set; }
            public int DesiredResolution { get; set; }
            public AutoResolutionControl()
            {
                Enabled = true;
                StartSplit = "4";
                Resolution = 2;
            }

            public AutoResolutionControl(bool enabled, string start_split, int resolution)
            {
                Enabled = enabled;
                StartSplit = start_split;
                Resolution = resolution;
            }
        }

        AutoResolutionControl _auto_res_control = new AutoResolutionControl();
        #endregion

        #region "Device Properties Collection"
        /// <summary>
        /// Cache of device property bags in two levels, connection key then device ID. It has no
        /// locking; the client holds _sync_properties_get around every use.
        /// </summary>
        private class ConnectionDevicePropertyCollection
        {
            public void Add(string connection_key, int device_id, BasicPropertyBag device_properties)
            {
                if (!_device_properties.ContainsKey(connection_key))
                    _device_properties[connection_key] = new Dictionary<int, BasicPropertyBag>();
                // Re-adding a device replaces its previous bag.
                _device_properties[connection_key][device_id] = device_properties;
            }

            public bool ConnectionKeyExists(string connection_key)
            {
                return _device_properties.ContainsKey(connection_key);
            }

            public BasicPropertyBag Get(string connection_key, int device_id)
            {
                // Missing connection or device gives a new empty bag, so callers never get null.
                BasicPropertyBag _properties = new BasicPropertyBag();

                if (_device_properties.ContainsKey(connection_key) && _device_properties[connection_key].ContainsKey(device_id))
                {
                    _properties = _device_properties[connection_key][device_id];
                }
                return _properties;
            }

            public Dictionary<int, BasicPropertyBag> Get(string connection_key)
            {
                // Returns a new dictionary holding the same bag references, so changing the
                // dictionary does not touch the cache.
                Dictionary<int, BasicPropertyBag> _properties = new Dictionary<int, BasicPropertyBag>();

                if (_device_properties.ContainsKey(connection_key))
                {
                    foreach (int key in _device_properties[connection_key].Keys)
                        _properties[key] = _device_properties[connection_key][key];
                }
                return _properties;
            }

            private Dictionary<string, Dictionary<int, BasicPropertyBag>> _device_properties = new Dictionary<string, Dictionary<int, BasicPropertyBag>>();
        }
        private ConnectionDevicePropertyCollection _properties_collection = new ConnectionDevicePropertyCollection();
        #endregion


        /// <summary>
        /// Passed as SyncObject to every ImageGrabber and ImageGrabberNotifier; Start replaces it,
        /// so each run's engines share their own lock.
        /// </summary>
        FIFOLock _ImageGrabberSyncObject = new FIFOLock();

       

    }
}
