/*
 * Connects to one or more remote recording servers, builds a ChannelParams entry for each camera
 * the user may see, and routes their images through a shared filter pipeline into a WPF camera
 * grid. Callers queue connections with AddConnection, optionally pick cameras per site key, then
 * call Start or StartAsync. _Start asks each server over RemoteProcedureCalls for active devices,
 * properties, names and version, and _StartImageDisplay turns each channel into a local
 * CaptureDevice registered with the DeviceHandler and pipeline and bound to grid surfaces. Grid
 * split changes stop hidden cells, restart visible ones and re-choose the transmit resolution.
 * Per-connection server data is cached in dictionaries keyed by connection key and loaded on first
 * request.
 */
using ValriRen.NVR;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.Networking;
using ValriRen.NVR.UI.ProgressUI;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.VideoCapture;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;

using System.Windows.Media;
using System.Windows.Media.Imaging;
using ValriRen.WPF.Utilities;

namespace ValriRen.RemoteAccess
{

    public class NVRClientMulti
    {
        /// <summary>
        /// Settings for choosing the transmit resolution from the grid split. _DoAutoResolution
        /// sends Resolution when Enabled is true and the numeric split is at or above StartSplit,
        /// and DesiredResolution otherwise. StartSplit is text, like the grid's split names, and is
        /// parsed to an int only when compared.
        /// </summary>
        private class AutoResolutionControl
        {
            public bool Enabled { get; set; }
            public string StartSplit { get; set; }
            public int Resolution { get; set; }
            public int DesiredResolution { get; set; }
            /// <summary>
            /// Defaults: enabled, starting at split "4" with Resolution 2. DesiredResolution stays
            /// 0 until ChangeTransmitResolution sets it.
            /// </summary>
            public AutoResolutionControl()
            {
                Enabled = true;
                StartSplit = "4";
                Resolution = 2;
            }

            /// <summary>
            /// DesiredResolution is not set here and keeps its default of 0.
            /// </summary>
            public AutoResolutionControl(bool enabled, string start_split, int resolution)
            {
                Enabled = enabled;
                StartSplit = start_split;
                Resolution = resolution;
            }
        }

        /// <summary>
        /// Two-level cache: connection key, then remote device ID, then that device's property bag.
        /// It has no locking of its own; the outer class guards it with _sync_properties_get.
        /// </summary>
        private class ConnectionDevicePropertyCollection
        {
            private Dictionary<string, Dictionary<int, BasicPropertyBag>> _device_properties = new Dictionary<string, Dictionary<int, BasicPropertyBag>>();
            /// <summary>
            /// The inner dictionary is created on the first add for a key. Adding the same device
            /// ID again replaces the earlier bag.
            /// </summary>
            public void Add(string connection_key, int device_id, BasicPropertyBag device_properties)
            {
                if (!_device_properties.ContainsKey(connection_key))
                {
                    _device_properties[connection_key] = new Dictionary<int, BasicPropertyBag>();
                }
                _device_properties[connection_key][device_id] = device_properties;
            }

            /// <summary>
            /// A key exists only after at least one device has been added under it. A server that
            /// reports no devices leaves the key absent, so callers reload from the server on every
            /// request.
            /// </summary>
            public bool ConnectionKeyExists(string connection_key)
            {
                return _device_properties.ContainsKey(connection_key);
            }
            /// <summary>
            /// Returns a new empty bag rather than null when the key or the device is missing. For
            /// example, reading CAMERA_NUMBER with a default of -1 from an unknown device yields
            /// -1.
            /// </summary>
            public BasicPropertyBag Get(string connection_key, int device_id)
            {
                BasicPropertyBag x = new BasicPropertyBag();
                if (_device_properties.ContainsKey(connection_key) && _device_properties[connection_key].ContainsKey(device_id))
                {
                    x = _device_properties[connection_key][device_id];
                }
                return x;
            }
            /// <summary>
            /// Copies the inner dictionary, so callers can add or remove entries without touching
            /// the cache, but the bags are the cached instances. An unknown key gives an empty
            /// dictionary.
            /// </summary>
            public Dictionary<int, BasicPropertyBag> Get(string connection_key)
            {
                Dictionary<int, BasicPropertyBag> x = new Dictionary<int, BasicPropertyBag>();
                if (_device_properties.ContainsKey(connection_key))
                {
                    foreach (int i in _device_properties[connection_key].Keys)
                    {
                        x[i] = _device_properties[connection_key][i];
                    }
                }
                return x;
            }
        }

        /// <summary>
        /// One displayed channel: the connection and remote device it came from, cached properties
        /// and name, server version, and the local CaptureDevice made for it. Channel is used both
        /// as the local device ID and as the grid's default position. DeviceID is -1 for
        /// placeholder entries made when a server reports no active devices.
        /// </summary>
        public class ChannelParams
        {
            public ConnectionInformation Connection { get; set; }
            public int Channel { get; set; }
            public int DeviceID { get; set; }
            public BasicPropertyBag DeviceProperties { get; set; }
            public string CameraName { get; set; }
            public int CameraNumber { get; set; }
            public double Version { get; set; }
            public CaptureDevice ClientChannelDevice { get; set; }
            public int MaxSupportedCameras { get; set; }
        }

        /// <summary>
        /// _Start sets SingleSite when exactly one connection is queued and MultiSite otherwise.
        /// The mode decides channel numbering, toolbar sizing and whether placeholders are drawn.
        /// </summary>
        public enum ConnectionMode
        {
            SingleSite = 0,
            MultiSite = 1,
        }

        /// <summary>
        /// Set true at the end of _StartImageDisplay and false in Stop. Split changes are ignored
        /// while it is false.
        /// </summary>
        private bool _connection_started;
        private ConnectionMode _connection_mode;
        /// <summary>
        /// Created with no schedule. _StartImageDisplay arms it when there are channels, with the
        /// first tick after 25 seconds and then every 5 seconds. Stop disarms it.
        /// </summary>
        private System.Threading.Timer _t;
        private Constants _constants = new Constants();
        private Pipeline _pipeline = new Pipeline();
        /// <summary>
        /// The constructor registers these shared filter instances in the pipeline.
        /// _ConfigureFilter and _StartCapture then set them per local device ID.
        /// </summary>
        private DisplayImageFilter2 _filter_display = new DisplayImageFilter2();
        private ImageStatisticsFilter _filter_stats = new ImageStatisticsFilter();
        private FPSFilter _filter_fps = new FPSFilter();
        private VideoLossFilter _filter_videoloss = new VideoLossFilter();
        private ImageCaptioningFilter _filter_captioning = new ImageCaptioningFilter();
        private PropertyInjectorFilter _filter_propertyinjector = new PropertyInjectorFilter();
        private ImageGrabFilter _filter_imagegrab = new ImageGrabFilter();
        /// <summary>
        /// Holds the local CaptureDevices and their capture engines, keyed by local device ID,
        /// which is the channel number.
        /// </summary>
        private DeviceHandler _device_handler = new DeviceHandler();
        /// <summary>
        /// Filled by AddConnection and walked in order by _Start. In MultiSite the order decides
        /// the global channel numbers.
        /// </summary>
        private List<ConnectionInformation> _connections_to_add = new List<ConnectionInformation>();
        /// <summary>
        /// Local devices that finished _StartCapture, keyed by local ID. Cleared at the start of
        /// each _Start.
        /// </summary>
        private Dictionary<int, CaptureDevice> _devices = new Dictionary<int, CaptureDevice>();
        private object _sync_stop = new object();
        /// <summary>
        /// Guards the property and camera-name caches. The public property getters take it, and
        /// Terminate takes it while replacing the property cache.
        /// </summary>
        private object _sync_properties_get = new object();
        /// <summary>
        /// Caption layout applied to each device by _ConfigureFilter and UpdateCaptionLayout,
        /// together with _site_name and _ilp_notes.
        /// </summary>
        private ImageLayoutParameters _ilp = new ImageLayoutParameters();
        private string _site_name = string.Empty;
        private string _ilp_notes = string.Empty;
        private AutoResolutionControl _auto_res_control = new AutoResolutionControl();
        private ConnectionDevicePropertyCollection _device_properties_collection = new ConnectionDevicePropertyCollection();
        /// <summary>
        /// Connection key to remote device ID to camera name, fetched once per key by
        /// _ReloadCameraNamesCollection.
        /// </summary>
        private Dictionary<string, Dictionary<int, string>> _camera_names_collection = new Dictionary<string, Dictionary<int, string>>();
        /// <summary>
        /// One FIFOLock handed to every capture engine configured in a start. _Start replaces it,
        /// so engines from a new start share a fresh instance.
        /// </summary>
        private FIFOLock _ImageGrabberSyncObject = new FIFOLock();
        /// <summary>
        /// Server version per connection key, fetched once by GetServerVersion and read directly by
        /// _Start.
        /// </summary>
        private Dictionary<string, double> _version = new Dictionary<string, double>();
        /// <summary>
        /// Built by _Start and used by _StartImageDisplay and the lookup methods. GetChannels
        /// returns this list itself, not a copy.
        /// </summary>
        private List<ChannelParams> _channel_params = new List<ChannelParams>();
        /// <summary>
        /// The setter subscribes to AfterSplitChange, so split changes on the assigned grid drive
        /// capture start and stop.
        /// </summary>
        public ValriRen.NVR.UI.LiveView.CameraGrid CameraGrid
        {
            get
            {
                return _CameraGrid;
            }

            set
            {
                _CameraGrid = value;
                _CameraGrid.AfterSplitChange += _CameraGrid_AfterSplitChange;
            }
        }
        public ValriRen.NVR.UI.LiveView.ToolBar Toolbar { get; set; }
        /// <summary>
        /// In seconds. It sets the video loss filter timeout and the engines' reconnect timeout;
        /// the initial reconnect timeout is this value plus 5. Defaults to 30.
        /// </summary>
        public int CommunicationLostTimeout { get; set; }
        /// <summary>
        /// When true, a cell hidden by a split change keeps its last sampled image as the video
        /// loss message image; when false, an empty image is set.
        /// </summary>
        public bool CacheLastImageInCameraGrid { get; set; }
        public bool MonitorCPUandMemory { get; set; }
        /// <summary>
        /// _Start overwrites this per connection: true when the server's bookmark version is below
        /// 2. With several connections, the last one queued decides.
        /// </summary>
        public bool LegacyBookmarking { get; set; }
        private ValriRen.NVR.UI.LiveView.CameraGrid _CameraGrid;
        /// <summary>
        /// Remote device IDs chosen per site key. A missing or empty list means all of that
        /// server's active devices are used.
        /// </summary>
        private Dictionary<string, List<int>> _selected_cameras = new Dictionary<string, List<int>>();
        public string MultiSiteName { get; set; }
        /// <summary>
        /// Set to 1 by the timer callback through Interlocked.CompareExchange and reset to 0 at the
        /// end of _StartImageDisplay.
        /// </summary>
        private int _is_busy = 0;
        /// <summary>
        /// Matches capture to visibility for every local device. A hidden cell stops its device and
        /// drops its remote ID from the image grab filter's list for that connection. A visible
        /// cell starts its device if needed and adds its remote ID. The filter's split is set from
        /// the new split.
        /// </summary>
        private void _CameraGrid_AfterSplitChange(object sender, ValriRen.NVR.UI.LiveView.CameraGrid.SplitChangeEventArgs e)
        {
            if (_connection_started)
            {
                List<int> current_ids = _device_handler.GetDeviceID();
                var cleared_keys = new HashSet<string>();
                foreach (int id in current_ids)
                {
                    _CameraGrid.GetDisplayElementFromContentID(id).CacheLastImage = CacheLastImageInCameraGrid;
                    // The key is the client's IP address text followed directly by the port
                    // digits, with no separator. GetConnection finds the connection by local
                    // device ID.
                    string key = GetConnection(id).Client.IPAddress + GetConnection(id).Client.Port.ToString();
                    int? remote_device_id = null;
                    if (!_CameraGrid.GetDisplayElementFromContentID(id).IsContentVisible())
                    {
                        if (CacheLastImageInCameraGrid)
                        {
                            _filter_videoloss.SetMessageImage(id, _filter_display.SampleImages.GetSampleBytes(id));
                        }
                        else
                        {
                            _filter_videoloss.SetMessageImage(id, new byte[] { });
                        }
                        _device_handler.IsRunning(id);
                        if (_device_handler.IsRunning(id))
                        {
                            _device_handler.Stop(id);
                        }
                        if (_filter_imagegrab.ActiveDeviceIDs.ContainsKey(key))
                        {
                            remote_device_id = GetRemoteDeviceID(id);
                            if (remote_device_id != null)
                            {
                                _filter_imagegrab.ActiveDeviceIDs[key].Remove((int)remote_device_id);
                            }
                        }
                    }
                    else
                    {
                        if (!_device_handler.IsRunning(id))
                        {
                            _device_handler.Start(id);
                        }
                        // A non-numeric split such as "Filmstrip 36" sets the filter's split to
                        // 16; "9" sets it to 9.
                        int split = 0;
                        if (int.TryParse(e.NewSplit, out split))
                        {
                            _filter_imagegrab.Split = split;
                        }
                        else
                        {
                            _filter_imagegrab.Split = 16;
                        }
                        if (!_filter_imagegrab.ActiveDeviceIDs.ContainsKey(key))
                        {
                            _filter_imagegrab.ActiveDeviceIDs[key] = new List<int>();
                        }
                        // Each key's list is cleared once in this pass, at its first visible
                        // camera.
                        if(cleared_keys.Add(key))
                        {
                            // Clearing before the first add leaves the list holding only remote
                            // IDs visible after this change, not entries from the previous split.
                            _filter_imagegrab.ActiveDeviceIDs[key].Clear();
                        }
                        remote_device_id = GetRemoteDeviceID(id);
                        if (remote_device_id != null)
                        {
                            _filter_imagegrab.ActiveDeviceIDs[key].Add((int)remote_device_id);
                        }
                    }
                }
                // Placeholder channels, with DeviceID -1, have no running device. Their drawn
                // surfaces are made visible again when the new split shows their cell.
                foreach (ChannelParams cp in _channel_params)
                {
                    if (cp.DeviceID == -1)
                    {
                        ValriRen.NVR.UI.LiveView.CameraGrid.ContainerElement element = _CameraGrid.GetDisplayElementFromContentID(cp.DeviceID);
                        if (element.IsContentVisible() && element.DisplaySurface.Visibility != Visibility.Visible)
                        {
                            element.DisplaySurface.Visibility = Visibility.Visible;
                        }
                    }
                }
                // The resolution is re-chosen after every split change because the automatic
                // choice depends on the split.
                _DoAutoResolution(e.NewSplit);
            }
        }
        /// <summary>
        /// Does nothing when there are no engines. When auto control is off or the first engine is
        /// not an ImageGrabber, DesiredResolution is sent. Otherwise, with StartSplit "4", a split
        /// of "9" sends Resolution and "1" sends DesiredResolution, while a non-numeric split such
        /// as "Filmstrip 36" sends nothing.
        /// </summary>
        private void _DoAutoResolution(string current_split)
        {
            List<ImageCaptureBase> engines = _device_handler.GetCaptureEngine();
            if (engines.Count > 0)
            {
                if (_auto_res_control.Enabled && engines[0] is ImageGrabber)
                {
                    int current_split_int = 0;
                    int start_split_int = 0;
                    // An unparsable StartSplit becomes 0, so every numeric split then counts as at
                    // or above it.
                    if (!int.TryParse(_auto_res_control.StartSplit, out start_split_int))
                    {
                        start_split_int = 0;
                    }

                    //These error conditions are unlikely, but at least check to make sure
                    //This prevents any casting exceptions from happening
                    if (int.TryParse(current_split, out current_split_int))
                    {
                        if (current_split_int >= start_split_int)
                        {
                            _ChangeTransmitResolution(_auto_res_control.Resolution);
                            return;
                        }
                        _ChangeTransmitResolution(_auto_res_control.DesiredResolution);
                        return;
                    }
                }
                else
                {
                    _ChangeTransmitResolution(_auto_res_control.DesiredResolution);
                }

            }
        }
        public bool UseM4VStreaming { get; set; }
        /// <summary>
        /// Exposes the shared display filter instance registered in the pipeline.
        /// </summary>
        public DisplayImageFilter2 DisplayFilter {
            get
            {
                return _filter_display;
            }
        }
        /// <summary>
        /// _Start overwrites this from the number of queued connections, so a value set before a
        /// start does not last through it.
        /// </summary>
        public ConnectionMode SiteConnectionMode
        {
            get { return _connection_mode; }
            set
            {
                _connection_mode = value;
            }
        }

        /// <summary>
        /// Sets defaults and registers the filters in the order listed: property injector, image
        /// grab, video loss, FPS, display, statistics, captioning. It then starts the pipeline with
        /// a buffer limit of 140. The timer is created here but not scheduled.
        /// </summary>
        public NVRClientMulti()
        {
            LegacyBookmarking = true;
            UseM4VStreaming = false;
            CommunicationLostTimeout = 30;
            _filter_videoloss.Background = System.Drawing.Color.Pink;
            _filter_videoloss.DisplayMessage = "Connection Lost";
            _filter_display.UseDefaultDisplayResolution = false;
            _pipeline.RegisterOperation(_filter_propertyinjector);
            _pipeline.RegisterOperation(_filter_imagegrab);
            _pipeline.RegisterOperation(_filter_videoloss);
            _pipeline.RegisterOperation(_filter_fps);
            _pipeline.RegisterOperation(_filter_display);
            _pipeline.RegisterOperation(_filter_stats);
            _pipeline.RegisterOperation(_filter_captioning);
            _pipeline.SetBufferLimit(140);
            _pipeline.Start();
            _t = new System.Threading.Timer(_t_cb);



        }

        /// <summary>
        /// Maps each grid position from 0 to MaximumPositionsToDisplay minus 1 to the content ID
        /// shown there.
        /// </summary>
        public Dictionary<int, int> GetCameraIDPositions()
        {
            Dictionary<int, int> positions = new Dictionary<int, int>();
            for (int i = 0; i < CameraGrid.MaximumPositionsToDisplay; i++)
            {
                positions[i] = CameraGrid.GetDisplayElementFromCurrentPosition(i).ContentID;
            }
            return positions;
        }

        /// <summary>
        /// The first request for a connection key loads every device's properties from the server;
        /// later requests read the cache. An unknown device yields an empty bag.
        /// </summary>
        public BasicPropertyBag GetDeviceProperties(ConnectionInformation connection, int device_id)
        {
            BasicPropertyBag props = new BasicPropertyBag();
            lock (_sync_properties_get)
            {
                if (!_device_properties_collection.ConnectionKeyExists(connection.GetKey()))
                {
                    _ReloadDevicePropertyCollection(connection);
                }
                props = _device_properties_collection.Get(connection.GetKey(), device_id);
            }
            return props;
        }

        public CaptureDevice GetDevice(ConnectionInformation connection, int device_id)
        {
            CaptureDevice device = null;
            lock (_sync_properties_get)
            {
                if (!_device_properties_collection.ConnectionKeyExists(connection.GetKey()))
                {
                    _ReloadDevicePropertyCollection(connection);
                }
            }
            return device;
        }

        /// <summary>
        /// Fetches the names for the connection's user once per key. Later calls reuse the stored
        /// dictionary.
        /// </summary>
        private void _ReloadCameraNamesCollection(ConnectionInformation connection)
        {
            lock (_sync_properties_get)
            {
                if (!_camera_names_collection.ContainsKey(connection.GetKey()))
                {
                    RemoteProcedureCalls rpc = new RemoteProcedureCalls(null, connection);
                    _camera_names_collection[connection.GetKey()] = rpc.GetCameraNames(connection.User.Username);
                }
            }
        }
        /// <summary>
        /// Returns an empty string for a device the server gave no name.
        /// </summary>
        private string _GetCameraName(ConnectionInformation connection, int deviceid)
        {
            _ReloadCameraNamesCollection(connection);
            if (!_camera_names_collection[connection.GetKey()].ContainsKey(deviceid))
            {
                return string.Empty;
            }
            return _camera_names_collection[connection.GetKey()][deviceid];
        }
        /// <summary>
        /// Every shown caller holds _sync_properties_get around this call. It stores each device
        /// the server lists under the connection key, with the device ID as the inner key.
        /// </summary>
        private void _ReloadDevicePropertyCollection(ConnectionInformation connection)
        {
            List<CaptureDevice> properties = new RemoteProcedureCalls(null, connection).LoadDevicesNoProgressUI();
            foreach (CaptureDevice p in properties)
            {
                _device_properties_collection.Add(connection.GetKey(), p.ID, p.Properties);
            }
        }
        /// <summary>
        /// Uses the same lazy load as the single-device overload and returns a copy of the cached
        /// inner dictionary.
        /// </summary>
        public Dictionary<int, BasicPropertyBag> GetDeviceProperties(ConnectionInformation connection)
        {
            lock (_sync_properties_get)
            {
                Dictionary<int, BasicPropertyBag> device_properties = new Dictionary<int, BasicPropertyBag>();
                if (!_device_properties_collection.ConnectionKeyExists(connection.GetKey()))
                {
                    _ReloadDevicePropertyCollection(connection);
                }
                return _device_properties_collection.Get(connection.GetKey());
            }
        }

        private void _t_cb(object state)
        {

            // CompareExchange lets a tick through only while _is_busy is 0 and sets it to 1 as it
            // does so. Only _StartImageDisplay sets it back to 0.
            if (System.Threading.Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
            {
                lock (_sync_stop)
                {

                }

            }

        }


        private void _CheckAndAddnewDevicesToConnection(ConnectionInformation connection)
        {
            RemoteProcedureCalls rpc = new RemoteProcedureCalls(null, connection);
            Dictionary<int, int> server_devices = rpc.GetActiveDevicess();

        }
        /// <summary>
        /// Only queues the connection. Nothing is contacted until Start or StartAsync, which also
        /// decide the mode from the queue's count.
        /// </summary>
        public void AddConnection(ConnectionInformation connection_info)
        {
            _connections_to_add.Add(connection_info);
        }

        /// <summary>
        /// Runs _Start inside a progress dialog and passes the window as state so _Start reports
        /// progress. Display setup then runs on the calling thread whatever the result.
        /// </summary>
        public bool StartAsync(System.Windows.Window owner)
        {
            bool success = AsyncProgressDialog.ShowDialog(owner, _Start, owner);
            _StartImageDisplay();
            return success;
        }

        /// <summary>
        /// Runs synchronously with null state, so _Start never calls the progress callback.
        /// </summary>
        public bool Start()
        {
            bool success = _Start(null, null);
            _StartImageDisplay();
            return success;
        }

        /// <summary>
        /// Appends to an existing list for the key; otherwise it stores the caller's list object
        /// itself. Duplicate IDs are kept.
        /// </summary>
        public void AddMultiSiteCameraSelection(string site_key, List<int> camera_ids)
        {
            if (_selected_cameras.ContainsKey(site_key) && _selected_cameras[site_key] != null)
            {
                _selected_cameras[site_key].AddRange(camera_ids);
            }
            else
            {
                _selected_cameras[site_key] = camera_ids;
            }
        }

        /// <summary>
        /// Resets pipeline sources, the device map and the channel list, then asks each queued
        /// server for its active devices. A device becomes a channel when it is selected, its
        /// camera number is known, and the user may access that camera or has authority level None.
        /// Returns true whenever it finishes; exceptions from server calls propagate.
        /// </summary>
        private bool _Start(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            System.Windows.Window wnd = state as System.Windows.Window;

            _pipeline.RemoveAllSources();
            _ImageGrabberSyncObject = new FIFOLock();
            _devices.Clear();
            // Applies the resolution choice for the grid's current split to whatever engines the
            // device handler holds at this point.
            _DoAutoResolution(_CameraGrid.GetSplit());

            _channel_params.Clear();
            _filter_imagegrab.Split = 16;
            _filter_display.RestrictToRenderedSize = false;
            int global_channel = 0;
            // Starting at -1 makes the first increment produce channel 0.
            global_channel = -1;
            foreach (ConnectionInformation connection_info in _connections_to_add)
            {
                // Progress text uses SiteName, or Host when SiteName is empty.
                string site_name = string.IsNullOrEmpty(connection_info.SiteName) ? connection_info.Host : connection_info.SiteName;
                // Progress is reported only when a window was passed as state, which happens only
                // through StartAsync.
                if (wnd != null)
                {
                    async_cb($"{site_name}, retreiving details");
                }
                if (_connections_to_add.Count == 1)
                {
                    _connection_mode = ConnectionMode.SingleSite;
                }
                else
                {
                    _connection_mode = ConnectionMode.MultiSite;
                }
                Dictionary<int, int> devices = new Dictionary<int, int>();
                List<int> selection = new List<int>();
                if (_selected_cameras.ContainsKey(connection_info.GetKey()))
                {
                    selection = _selected_cameras[connection_info.GetKey()];
                }
                RemoteProcedureCalls rpc = new RemoteProcedureCalls(null, connection_info);
                // Keys are remote device IDs; in SingleSite the values become the channel numbers.
                devices = rpc.GetActiveDevicess();
                LegacyBookmarking = rpc.GetBookmarksVersion() < 2;
                int max_supported_cameras = 0;
                // Only SingleSite asks for the maximum; MultiSite channels keep 0.
                if (_connection_mode == ConnectionMode.SingleSite)
                {
                    max_supported_cameras = rpc.GetMaximumSupportedCameras();
                }
                // Fills the version cache, which the ChannelParams initializers below read by
                // indexer.
                GetServerVersion(connection_info);
                foreach (KeyValuePair<int, int> device in devices)
                {
                    if (selection.Count == 0 || selection.Contains(device.Key))
                    {

                        if (wnd != null)
                        {
                            async_cb($"{site_name}, retreiving camera information");
                        }

                        // The camera number falls back to -1 when the property is missing, and the
                        // device is then skipped.
                        int camera_number = GetDeviceProperties(connection_info, device.Key).Get(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NUMBER, -1);
                        if (camera_number > -1)
                        {
                            if (connection_info.User.GetCameraAccess(camera_number) || connection_info.User.AuthorityLevel == ValriRen.NVR.UserAccess.UserLevel.None)
                            {
                                // In MultiSite, channels are numbered across all connections in
                                // queue order: two sites with 3 and 2 cameras get channels 0 to 2
                                // and 3 to 4. In SingleSite the server's own channel is used.
                                ++global_channel;
                                ChannelParams cp = new ChannelParams()
                                {
                                    Channel = (_connection_mode == ConnectionMode.MultiSite ? global_channel : device.Value),
                                    Connection = connection_info,
                                    DeviceID = device.Key,
                                    DeviceProperties = GetDeviceProperties(connection_info, device.Key),
                                    CameraNumber = camera_number,
                                    CameraName = _GetCameraName(connection_info, device.Key),
                                    Version = _version[connection_info.GetKey()],
                                    MaxSupportedCameras = max_supported_cameras

                                };
                                _channel_params.Add(cp);
                            }
                        }
                    }
                }
                // A server with no active devices still gets placeholder channels: one per
                // selected ID, or a single one when nothing was selected. Each has DeviceID -1 and
                // the next global channel number.
                if (devices.Count == 0)
                {
                    if (selection.Count == 0)
                    {
                        // A new list, so the list stored in _selected_cameras is left as is.
                        selection = new List<int> { 0 };
                    }
                    foreach (int id in selection)
                    {
                        ++global_channel;
                        // MaxSupportedCameras is requested from the server for each placeholder,
                        // in either mode.
                        ChannelParams cp = new ChannelParams()
                        {
                            Channel = global_channel,
                            Connection = connection_info,
                            DeviceID = -1,
                            DeviceProperties = new BasicPropertyBag(),
                            CameraNumber = -1,
                            CameraName = string.Empty,
                            Version = _version[connection_info.GetKey()],
                            MaxSupportedCameras = rpc.GetMaximumSupportedCameras()
                        };
                        _channel_params.Add(cp);
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Shows every button, then hides split sizes larger than the camera count. With 5 cameras,
        /// "9", "10", "16" and "36" are hidden and "4" and "6" stay. The hide blocks overlap, so a
        /// small count passes through several of them.
        /// </summary>
        private void _SetupToolBar(int total_cameras)
        {
            Toolbar.ShowAll();
            if (total_cameras == 1)
            {
                // With a single camera, the "4" split is hidden as well.
                Toolbar.Hide("4");
            }
            if (total_cameras <= 4)
            {
                Toolbar.Hide("6");
                Toolbar.Hide("9");
                Toolbar.Hide("10");
                Toolbar.Hide("16");
                Toolbar.Hide("36");
            }
            if (total_cameras <= 6)
            {
                Toolbar.Hide("9");
                Toolbar.Hide("10");
                Toolbar.Hide("16");
                Toolbar.Hide("36");
            }
            if (total_cameras <= 9)
            {
                Toolbar.Hide("10");
                Toolbar.Hide("16");
                Toolbar.Hide("36");
            }
            if (total_cameras <= 10)
            {
                Toolbar.Hide("16");
                Toolbar.Hide("36");
            }
            if (total_cameras <= 16)
            {
                Toolbar.Hide("36");
            }
            // Above 16 cameras, ShowContext is given the "36" split plus filmstrip names that grow
            // with the count; for example, 50 cameras add "Filmstrip 64".
            if (total_cameras > 16 && total_cameras <= 36)
            {
                Toolbar.ShowContext(new string[] { "36", "Filmstrip 36" });
            }
            if (total_cameras > 36 && total_cameras <= 64)
            {
                Toolbar.ShowContext(new string[] { "36", "Filmstrip 36", "Filmstrip 64" });
            }
            if (total_cameras > 64 && total_cameras <= 128)
            {
                Toolbar.ShowContext(new string[] { "36", "Filmstrip 36", "Filmstrip 64", "Filmstrip 128" });
            }
            if (total_cameras > 128)
            {
                Toolbar.ShowContext(new string[] { "36", "Filmstrip 36", "Filmstrip 64", "Filmstrip 128", "Filmstrip 256" });
            }
        }
        /// <summary>
        /// Starts capture for each real channel. In MultiSite, each placeholder cell instead shows
        /// a red 800x600 image with the site name, key and "Connection Error"; SingleSite
        /// placeholders are skipped. It then arms the timer, marks the connection started and, when
        /// the first channel's server supports over 16 cameras, switches the grid to "Filmstrip
        /// 36".
        /// </summary>
        private void _StartImageDisplay()
        {
            bool first = false;
            int temp_split = 0;
            if (int.TryParse(_CameraGrid.GetSplit(), out temp_split))
            {
                _filter_imagegrab.Split = temp_split;
            }
            _filter_display.SampleImages.Clear();
            _filter_imagegrab.ActiveDeviceIDs.Clear();
            // The toolbar is sized by channel count in MultiSite, but by the first channel's
            // maximum supported cameras in SingleSite, or 0 with no channels.
            _SetupToolBar(_connection_mode == ConnectionMode.MultiSite ? _channel_params.Count : (_channel_params.Count > 0 ? _channel_params[0].MaxSupportedCameras : 0));
            foreach (ChannelParams channel_params in _channel_params)
            {

                if (channel_params.DeviceID != -1)
                {
                    channel_params.ClientChannelDevice = _CreateNewDevice(channel_params);
                    _StartCapture(channel_params);
                    // first is false only for the first real channel, so the 100 ms pause happens
                    // once, right after that channel starts.
                    if (!first)
                    {
                        System.Threading.Thread.Sleep(100); //Wait for a little bit so that all connections are not made at the same time
                    }
                    first = true;
                }
                else if (_connection_mode == ConnectionMode.MultiSite)
                {
                    channel_params.ClientChannelDevice = _CreateNewDevice(channel_params);
                    string key = channel_params.Connection.GetKey();
                    // A placeholder's local device ID is its channel number, the same as for real
                    // channels.
                    int device_id = channel_params.Channel;
                    CameraGrid.ClearDisplay(device_id, true);
                    ValriRen.NVR.UI.LiveView.CameraGrid.ContainerElement container = CameraGrid.GetDisplayElementFromDefaultPosition(channel_params.Channel);
                    // Content ID -1 is what the split-change handler looks up when re-showing
                    // placeholders.
                    container.ContentID = channel_params.DeviceID;
                    string text = channel_params.Connection.SiteName + "\r\n" + channel_params.Connection.GetKey() + "\r\nConnection Error";
                    GraphicsHelper graphics = new GraphicsHelper();
                    BitmapSource bmp = graphics.CreateImageSource(new Size(800, 600), Brushes.Red);
                    bmp = graphics.WriteOnBitmapSource(bmp, new Point(10, 20), new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(System.Windows.SystemFonts.CaptionFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), 40, Brushes.White));
                    container.DisplaySurface.Source = bmp;
                    container.SetContentsVisibility(System.Windows.Visibility.Visible);
                }

            }
            if (_channel_params.Count > 0)
            {
                _t.Change(25000, 5000);
            }
            _connection_started = true;
            // The check reads only the first channel's maximum, which is nonzero only for
            // SingleSite channels and placeholders.
            if (_channel_params.Count > 0 && _channel_params[0].MaxSupportedCameras > 16)
            {
                string split_value = _CameraGrid.GetSplit();
                _CameraGrid.SetSplit("Filmstrip 36");
            }
            _is_busy = 0;
        }
        /// <summary>
        /// The first call per connection key asks the server; later calls return the cached value.
        /// </summary>
        public double GetServerVersion(ConnectionInformation connection)
        {
            if (!_version.ContainsKey(connection.GetKey()))
            {
                RemoteProcedureCalls rpc = new RemoteProcedureCalls(null, connection);
                _version[connection.GetKey()] = rpc.GetVersionDouble();
            }
            return _version[connection.GetKey()];
        }

        /// <summary>
        /// Returns the names only when the client reports it is connected, and an empty dictionary
        /// when it is not or when any exception is thrown.
        /// </summary>
        private Dictionary<int, string> _GetCameraNames(ConnectionInformation connection_info)
        {
            Dictionary<int, string> x = new Dictionary<int, string>();
            try
            {
                if (connection_info.Client.IsConnected())
                {
                    x = connection_info.Client.TheService.GetNames(connection_info.User.Username);
                }
            }
            catch (Exception)
            {
                x = new Dictionary<int, string>();
            }
            return x;
        }

        /// <summary>
        /// Under _sync_stop, clears the started flag so split changes are ignored, disarms the
        /// timer with -1 periods, and stops and removes each channel's local device. The channel
        /// list is kept.
        /// </summary>
        public void Stop()
        {
            lock (_sync_stop)
            {
                _connection_started = false;
                _t.Change(-1, -1);
                foreach (ChannelParams channel_params in _channel_params)
                {
                    _StopCapture(channel_params.Channel);
                }
            }
        }

        /// <summary>
        /// After Stop, drops the channels, the queued connections and the property cache. The
        /// camera-name and version caches are kept.
        /// </summary>
        public void Terminate()
        {
            Stop();
            _channel_params.Clear();
            _connections_to_add.Clear();
            lock (_sync_properties_get)
            {
                _device_properties_collection = new ConnectionDevicePropertyCollection();
            }
        }

        private CaptureDevice _CreateNewDevice(ChannelParams channel_param)
        {
            CaptureDevice client_device = new CaptureDevice();
            DeviceMediaStream stream = new DeviceMediaStream();
            stream.MediaStream = new Uri($"http://{channel_param.Connection.Client.IPAddress}:{channel_param.Connection.Client.Port.ToString()}");
            double version = 10.027;
            if (channel_param.Version >= version)
            {
                stream.CaptureType = new ImageGrabNotifierType();
            }
            else
            {
                stream.CaptureType = new ImageGrabberType();
            }
            client_device.MediaStreams.Add(stream);
            client_device.ID = channel_param.Channel;
            if (channel_param.DeviceProperties != null)
            {
                client_device.Properties.Add(channel_param.DeviceProperties);
            }
            client_device.Properties.Set("camera", channel_param.CameraNumber);
            client_device.Properties.Set("position", channel_param.Channel);
            return client_device;
        }
        /// <summary>
        /// Runs synchronously on the grid's dispatcher because it touches UI elements. It binds the
        /// display and caption surfaces for the local ID at its default grid position and sets
        /// persistent injector values for site name, notes, camera name and number. Existing
        /// surfaces for the ID are removed first, so a restart does not stack them.
        /// </summary>
        private void _ConfigureFilter(ChannelParams channel_params)
        {
            CameraGrid.MainGrid().Dispatcher.Invoke(() =>
            {
                string key = channel_params.Connection.GetKey();
                int device_id = channel_params.ClientChannelDevice.ID;
                CameraGrid.ClearDisplay(device_id, true);
                _filter_display.RemoveDisplaySurface(device_id);
                _filter_display.SetDisplaySizeToNative(device_id);
                ValriRen.NVR.UI.LiveView.CameraGrid.ContainerElement container = CameraGrid.GetDisplayElementFromDefaultPosition(channel_params.Channel);
                container.ContentID = device_id;
                _filter_display.AddDisplaySurface(device_id, container.DisplaySurface);
                channel_params.ClientChannelDevice.FriendlyName = channel_params.CameraName;
                _filter_captioning.RemoveCaptionSurface(device_id);
                _filter_captioning.AssignCaptionSurface(device_id, container.CaptionSurface);
                _filter_videoloss.Timeout = CommunicationLostTimeout;
                container.PlaceholerVisibility(System.Windows.Visibility.Hidden);
                CameraGrid.MaintainAspectRatio(device_id, channel_params.ClientChannelDevice.Properties.Get(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.MAINTAIN_ASPECT_RATIO, false));
                _filter_captioning.SetCaptionLayoutParameters(device_id, _ilp);
                _filter_propertyinjector.AddPersistant(device_id, "site_name", _site_name);
                _filter_propertyinjector.AddPersistant(device_id, "notes", _ilp_notes);
                _filter_propertyinjector.AddPersistant(device_id, _constants.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NAME, channel_params.ClientChannelDevice.FriendlyName);
                _filter_propertyinjector.AddPersistant(device_id, _constants.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NUMBER, channel_params.CameraNumber);
                _filter_stats.MonitorPerformance = MonitorCPUandMemory;
            });
        }

        /// <summary>
        /// Stores the values for devices configured later and applies them at once to every device
        /// currently in the handler. Camera names are left unchanged.
        /// </summary>
        public void UpdateCaptionLayout(ImageLayoutParameters ilp, string site_name, string notes)
        {
            _ilp = ilp;
            _ilp_notes = notes;
            _site_name = site_name;
            List<CaptureDevice> devices = _device_handler.GetDevices();
            foreach (CaptureDevice device in devices)
            {
                _filter_captioning.SetCaptionLayoutParameters(device.ID, ilp);
                _filter_propertyinjector.AddPersistant(device.ID, "site_name", site_name);
                _filter_propertyinjector.AddPersistant(device.ID, "notes", notes);

            }
        }


        /// <summary>
        /// The new settings are applied immediately using the grid's current split.
        /// </summary>
        public void UpdateAutoResolutionControl(bool enable, string start_split, int resolution)
        {
            _auto_res_control.Enabled = enable;
            _auto_res_control.StartSplit = start_split;
            _auto_res_control.Resolution = resolution;
            _DoAutoResolution(_CameraGrid.GetSplit());
        }

        /// <summary>
        /// Takes a local channel number and returns the server's device ID: -1 for a placeholder,
        /// null when no channel matches.
        /// </summary>
        public int? GetRemoteDeviceID(int position)
        {
            int? device_id = null;
            ChannelParams channel_params = _channel_params.Find(c => c.Channel == position);
            if (channel_params != null)
            {
                device_id = channel_params.DeviceID;
            }
            return device_id;
        }

        /// <summary>
        /// Only devices that finished _StartCapture are found; others give null.
        /// </summary>
        public CaptureDevice GetDevice(int position)
        {
            CaptureDevice device = null;
            if (_devices.ContainsKey(position))
            {
                device = _devices[position];
            }
            return device;
        }

        public List<CaptureDevice> GetDevices()
        {
            return _devices.Values.ToList();
        }
        /// <summary>
        /// Returns the started devices whose channel shares the given channel's connection object,
        /// compared by reference.
        /// </summary>
        public List<CaptureDevice> GetDevices(ChannelParams channel_info)
        {
            List<CaptureDevice> active_devices = new List<CaptureDevice>();
            foreach (ChannelParams channel in _channel_params.Where(c => c.Connection == channel_info.Connection).ToList())
            {
                if (_devices.ContainsKey(channel.Channel))
                {
                    active_devices.Add(_devices[channel.Channel]);
                }
            }
            return active_devices;
        }
        /// <summary>
        /// Matches on the local device ID; returns null when no channel matches.
        /// </summary>
        public ConnectionInformation GetConnection(int device_id)
        {
            ConnectionInformation connection = null;
            ChannelParams channel_params = _channel_params.Find(c => c.ClientChannelDevice.ID == device_id);
            if (channel_params != null)
            {
                connection = channel_params.Connection;
            }

            return connection;
        }

        /// <summary>
        /// Removes any earlier device with the same local ID from the handler and pipeline, then
        /// adds the device so the handler supplies its engine. It configures the UI and sets the
        /// engine's client, timeouts, remote ID and shared lock before adding it to the pipeline
        /// and starting it. TransmitResolution starts at 1 until the next _DoAutoResolution.
        /// </summary>
        private void _StartCapture(ChannelParams channel_params)
        {
            _StopCapture(channel_params.ClientChannelDevice.ID);
            _device_handler.RemoveDevice(channel_params.ClientChannelDevice.ID);
            _pipeline.RemoveSource(channel_params.ClientChannelDevice.ID);
            _device_handler.Add(channel_params.ClientChannelDevice);
            _ConfigureFilter(channel_params);

            if (_device_handler.GetCaptureEngine(channel_params.ClientChannelDevice.ID) is ImageGrabber)
            {
                ((ImageGrabber)_device_handler.GetCaptureEngine(channel_params.ClientChannelDevice.ID)).Client = channel_params.Connection.Client;
                ((ImageGrabber)_device_handler.GetCaptureEngine(channel_params.ClientChannelDevice.ID)).InitialReconnectTimeoutSeconds = CommunicationLostTimeout + 5;
                ((ImageGrabber)_device_handler.GetCaptureEngine(channel_params.ClientChannelDevice.ID)).ReconnectTimeoutSeconds = CommunicationLostTimeout;
                ((ImageGrabber)_device_handler.GetCaptureEngine(channel_params.ClientChannelDevice.ID)).TransmitResolution = 1;
                ((ImageGrabber)_device_handler.GetCaptureEngine(channel_params.ClientChannelDevice.ID)).RemoteDeviceID = channel_params.DeviceID;
                ((ImageGrabber)_device_handler.GetCaptureEngine(channel_params.ClientChannelDevice.ID)).SyncObject = _ImageGrabberSyncObject;
            }
            // A notifier engine also gets the image grab filter as loopback and a URL mode chosen
            // by UseM4VStreaming.
            if (_device_handler.GetCaptureEngine(channel_params.ClientChannelDevice.ID) is ImageGrabberNotifier)
            {
                ((ImageGrabberNotifier)_device_handler.GetCaptureEngine(channel_params.ClientChannelDevice.ID)).ImageGrabFilterLoopback = _filter_imagegrab;
                ((ImageGrabberNotifier)_device_handler.GetCaptureEngine(channel_params.ClientChannelDevice.ID)).Client = channel_params.Connection.Client;
                ((ImageGrabberNotifier)_device_handler.GetCaptureEngine(channel_params.ClientChannelDevice.ID)).InitialReconnectTimeoutSeconds = CommunicationLostTimeout + 5;
                ((ImageGrabberNotifier)_device_handler.GetCaptureEngine(channel_params.ClientChannelDevice.ID)).ReconnectTimeoutSeconds = CommunicationLostTimeout;
                ((ImageGrabberNotifier)_device_handler.GetCaptureEngine(channel_params.ClientChannelDevice.ID)).TransmitResolution = 1;
                ((ImageGrabberNotifier)_device_handler.GetCaptureEngine(channel_params.ClientChannelDevice.ID)).RemoteDeviceID = channel_params.DeviceID;
                ((ImageGrabberNotifier)_device_handler.GetCaptureEngine(channel_params.ClientChannelDevice.ID)).SyncObject = _ImageGrabberSyncObject;
                ((ImageGrabberNotifier)_device_handler.GetCaptureEngine(channel_params.ClientChannelDevice.ID)).Mode = (int)(UseM4VStreaming ? ImageGrabberNotifier.ImageNotifierMode.ClientRequestsUrls : ImageGrabberNotifier.ImageNotifierMode.ServerProvidesUrls);
            }

            _pipeline.AddSource(_device_handler.GetCaptureEngine(channel_params.ClientChannelDevice.ID));
            _device_handler.Start(channel_params.ClientChannelDevice.ID);
            _devices[channel_params.ClientChannelDevice.ID] = channel_params.ClientChannelDevice;
        }
        /// <summary>
        /// Records the requested resolution and re-evaluates it. With auto control enabled and a
        /// split at or above StartSplit, the auto Resolution still wins.
        /// </summary>
        public void ChangeTransmitResolution(int resolution)
        {
            _auto_res_control.DesiredResolution = resolution;
            _DoAutoResolution(_CameraGrid.GetSplit());
        }
        /// <summary>
        /// Sets the resolution on every handled device whose engine is one of the three grabber
        /// types; other engine types are left alone.
        /// </summary>
        private void _ChangeTransmitResolution(int resolution)
        {
            foreach (CaptureDevice device in _device_handler.GetDevices())
            {
                if (_device_handler.GetCaptureEngine(device.ID) is ImageGrabber source)
                {
                    source.TransmitResolution = resolution;
                }
                else if (_device_handler.GetCaptureEngine(device.ID) is ImageGrabberNotifier source2)
                {
                    source2.TransmitResolution = resolution;
                }
                else if (_device_handler.GetCaptureEngine(device.ID) is PacketGrabber source3)
                {
                    source3.TransmitResolution = resolution;
                }

            }
        }
        /// <summary>
        /// Reads only the first device's engine. Returns 0 when there are no devices or that engine
        /// is neither an ImageGrabber nor an ImageGrabberNotifier.
        /// </summary>
        public int GetTransmitResolution()
        {
            int resolution = 0;
            List<CaptureDevice> devices = _device_handler.GetDevices();
            if (devices.Count > 0 && _device_handler.GetCaptureEngine(devices[0].ID) is ImageGrabber)
            {
                resolution = ((ImageGrabber)_device_handler.GetCaptureEngine(devices[0].ID)).TransmitResolution;
            }
            if (devices.Count > 0 && _device_handler.GetCaptureEngine(devices[0].ID) is ImageGrabberNotifier)
            {
                resolution = ((ImageGrabberNotifier)_device_handler.GetCaptureEngine(devices[0].ID)).TransmitResolution;
            }
            return resolution;

        }
        /// <summary>
        /// Returns true in every case.
        /// </summary>
        private bool _StopCapture(int id)
        {
            _device_handler.Stop(id);
            _device_handler.RemoveDevice(id);
            return true;
        }
        /// <summary>
        /// Returns the image currently shown for the first local device ID, or null when there is
        /// none.
        /// </summary>
        public ImageSource GetFirstAvailableCameraImage()
        {
            ImageSource img = null;
            List<int> ids = _device_handler.GetDeviceID();
            if (ids.Count > 0 && CameraGrid.GetDisplayElementFromContentID(ids[0]).DisplaySurface.Source != null)
            {
                img = CameraGrid.GetDisplayElementFromContentID(ids[0]).DisplaySurface.Source;
            }
            return img;
        }

        public ChannelParams GetChannelInformation(int channel)
        {
            return _channel_params.Find(c => c.Channel == channel);
        }
        public List<ChannelParams> GetChannels()
        {
            return _channel_params;
        }
        /// <summary>
        /// The channel comes from the selected grid position's default index. When nothing is
        /// selected, SingleSite with the flag set returns the first channel.
        /// </summary>
        public ChannelParams GetSelectedChannelInformation(bool get_any_on_null_if_single_site = true)
        {
            ChannelParams channel_info = null;
            int? selected_channel = _GetSelectedChannel();
            if (selected_channel != null)
            {
                channel_info = GetChannelInformation((int)selected_channel);
            }
            else if (get_any_on_null_if_single_site && _connection_mode == ConnectionMode.SingleSite)
            {
                channel_info = _channel_params.FirstOrDefault();
            }
            return channel_info;
        }
        /// <summary>
        /// Only an assigned position counts as a selection; otherwise the result is null.
        /// </summary>
        private int? _GetSelectedChannel()
        {
            int? channel = null;
            if (CameraGrid.IsAnAssignedPositionSelected())
            {
                channel = CameraGrid.GetSelected().DefaultIndex;
            }
            return channel;
        }

        /// <summary>
        /// Connection objects are compared by reference, so an equal but separate
        /// ConnectionInformation does not match.
        /// </summary>
        public int? GetChannel(ConnectionInformation connection, int device_id)
        {
            int? channel = null;
            int index = _channel_params.FindIndex(c => c.Connection == connection && c.DeviceID == device_id);
            if (index > -1)
            {
                channel = _channel_params[index].Channel;
            }
            return channel;
        }
    }
}
