// Stand-in for the NVR server's cameras and their live images: the device list (at first start one standard device
// per sub-folder of the frames setting, then kept in SystemStorage), live frames served from the JPEG files of each
// camera's sub-folder in name order as a loop, image settings, masks, motion points and highlighting, and PTZ
// sessions and presets (no PTZ device is commanded: movements are logged).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using ValriRen.NVR;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.Logging;
using ValriRen.NVR.Networking;
using ValriRen.NVR.UI.PTZ;
using ValriRen.NVR.UserAccess;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.VideoCapture;
using ValriRen.Utilities.XML.Binary;
using PTZDirection = ValriRen.NVR.DeviceDiscovery.PTZCommands.PTZDirection;
using Point = System.Windows.Point;

namespace NVRServer
{
    public class CameraHandlers
    {
        #region Private Fields
        private const string DEVICES_SETTING = "NVRServer.Devices";
        private const string FRAMES_PROPERTY = "frames";
        private NVRServerHost _host;
        private Constants.VideoCapture.DeviceProperties _properties;
        private Serialize _serializer = new Serialize();
        private List<CaptureDevice> _devices;
        private Dictionary<int, int> _frames_served = new Dictionary<int, int>();
        private HashSet<int> _stopped = new HashSet<int>();
        private Dictionary<int, int> _positions = new Dictionary<int, int>();
        private Dictionary<int, byte[]> _image_settings = new Dictionary<int, byte[]>();
        private Dictionary<int, List<Point>> _motion_points = new Dictionary<int, List<Point>>();
        private Dictionary<int, MotionSensingCompartment.MotionSensor> _highlighting = new Dictionary<int, MotionSensingCompartment.MotionSensor>();
        private Dictionary<int, Dictionary<int, string>> _presets = new Dictionary<int, Dictionary<int, string>>();
        private HashSet<int> _ptz_sessions = new HashSet<int>();
        private int _grid_packet_id = 0;
        private object _sync = new object();
        #endregion

        #region Constructor
        public CameraHandlers(NVRServerHost host)
        {
            _host = host;
            _properties = host.Constants.VIDEOCAPTURE.DEVICE.PROPERTIES;
            byte[] stored = SystemStorage.GetPrivate<byte[]>(DEVICES_SETTING, null);
            _devices = stored != null ? (List<CaptureDevice>)_serializer.FromArray(stored) : _CreateDevices();
            _SaveDevices();

            DataRequest r = host.Request;
            r.LoadDevicesEvent += () => { lock (_sync) return _serializer.ToArray(_devices); };
            r.SaveDevicesEvent += data => { lock (_sync) _devices = (List<CaptureDevice>)_serializer.FromArray(data); _SaveDevices(); };
            r.GetActiveCameraNumbersEvent += () => GetActiveDevices().Select(d => CameraNumber(d)).ToList();
            r.GetActiveDevicesEvent += _GetActiveDevices;
            r.GetNamesEvent += GetNames;
            r.GetQuickSetupTemplatesEvent += _GetQuickSetupTemplates;
            r.SwapCameraPositionsEvent += positions => { lock (_sync) _positions = new Dictionary<int, int>(positions); };
            r.LoadImageSettingsEvent += camera_id => { lock (_sync) return _image_settings.ContainsKey(camera_id) ? _image_settings[camera_id] : new byte[0]; };
            r.SaveImageSettingsEvent += (camera_id, data) => { lock (_sync) _image_settings[camera_id] = data; return true; };
            r.RestartCaptureEvent += ids => _SetCapture(ids, true);
            r.StopCaptureEvent += ids => _SetCapture(ids, false);
            r.GetChannelStatisticsEvent += camera_id => Log.StaticTableLog.GetAsDictionaryToString(camera_id);
            r.GetVideoLossEvent += () => GetDevices().Where(d => _HasVideoLoss(d, _Frames(d))).Select(d => d.ID).ToList();
            r.GetMaskAreasEvent += camera_id => Device(camera_id).Properties.Get(_properties.MASK_AREAS, string.Empty);
            r.SetMaskAreasEvent += _SetMaskAreas;
            r.GetMotionPointsEvent += camera_id => { lock (_sync) return _motion_points.ContainsKey(camera_id) ? new List<Point>(_motion_points[camera_id]) : new List<Point>(); };
            r.SetMotionPointsEvent += _SetMotionPoints;
            r.SetMotionHighlightingEvent += _SetMotionHighlighting;
            r.GetHighlightedMotionFrameEvent += _GetHighlightedMotionFrame;

            r.GetNextFrameEvent += (mode, resolution, camera_id, last_packet_id) => _LiveFrame(mode, resolution, camera_id, served => served == last_packet_id);
            r.GetNextFramesEvent += _GetNextFrames;
            r.GetSampleImageEvent += (camera_id, resolution) => _LiveFrame(1, resolution, camera_id, served => false);
            r.GetHeaderEvent += (camera_id, resolution) => new byte[0];

            r.PTZStartSessionEvent += _PTZStartSession;
            r.PTZEndSessionEvent += device_id => { lock (_sync) _ptz_sessions.Remove(device_id); _PTZRecord("PTZEndSession", device_id, "session ended"); };
            r.PTZMoveContinousEvent += (device_id, direction, speed) => _PTZRecord("PTZMoveContinous", device_id, "move " + direction + " at speed " + speed);
            r.PTZZoomContinousEvent += (device_id, zoom, speed) => _PTZRecord("PTZZoomContinous", device_id, "zoom " + zoom + " at speed " + speed);
            r.PTZFocusContinousEvent += (device_id, focus, speed) => _PTZRecord("PTZFocusContinous", device_id, "focus " + focus + " at speed " + speed);
            r.PTZStopEvent += device_id => _PTZRecord("PTZStop", device_id, "stop");
            r.PTZGotoPresetEvent += (device_id, number, name, speed) => _PTZRecord("PTZGotoPreset", device_id, "go to preset " + number + " (" + name + ") at speed " + speed);
            r.PTZLoadPresetsEvent += device_id => { lock (_sync) return new Dictionary<int, string>(_Presets(device_id)); };
            r.PTZSavePresetsEvent += (device_id, presets) => { lock (_sync) _presets[device_id] = new Dictionary<int, string>(presets); };
            r.PTZDeletePresetEvent += (device_id, number) => { lock (_sync) _Presets(device_id).Remove(number); };
            r.PTZSetPresetEvent += _PTZSetPreset;
            r.PTZGetMinMaxDefaultSpeedEvent += _PTZGetMinMaxDefaultSpeed;
            r.PTZGetFreePresetNumberEvent += (device_id, presets) => _FreePresetNumber(presets);
            r.PTZGetTemplateEvent += filename => File.Exists(_TemplateFile(filename)) ? File.ReadAllText(_TemplateFile(filename)) : string.Empty;
            r.PTZSetTemplateEvent += (filename, template) => { File.WriteAllText(_TemplateFile(filename), template); return true; };
        }
        #endregion

        #region Devices
        public List<CaptureDevice> GetDevices()
        {
            lock (_sync)
                return (List<CaptureDevice>)_serializer.CloneObject(_devices);
        }

        public List<CaptureDevice> GetActiveDevices()
        {
            return GetDevices().Where(d => d.Properties.Get(_properties.ACTIVE, false)).ToList();
        }

        /// <summary>
        /// The device with the id, to read; an unknown id fails the call.
        /// </summary>
        public CaptureDevice Device(int device_id)
        {
            CaptureDevice device;
            lock (_sync)
                device = _devices.FirstOrDefault(d => d.ID == device_id);
            if (device == null)
                throw new ArgumentException("No camera with id " + device_id);
            return device;
        }

        public string CameraName(CaptureDevice device)
        {
            return device.FriendlyName;
        }

        /// <summary>
        /// Device id to name of the active cameras the user may see (all of them for a name that is no user's).
        /// </summary>
        public Dictionary<int, string> GetNames(string username)
        {
            UserInformation user = _host.Server.GetUser(username);
            return GetActiveDevices().Where(d => user == null || user.GetCameraAccess(CameraNumber(d))).ToDictionary(d => d.ID, d => CameraName(d));
        }

        public int CameraNumber(CaptureDevice device)
        {
            return device.Properties.Get(_properties.CAMERA_NUMBER, device.ID);
        }

        private List<CaptureDevice> _CreateDevices()
        {
            List<CaptureDevice> devices = new List<CaptureDevice>();
            string frames = _host.Setting("frames");
            if (Directory.Exists(frames))
            {
                foreach (string folder in Directory.GetDirectories(frames).OrderBy(f => f, StringComparer.Ordinal))
                {
                    string name = Path.GetFileName(folder);
                    CaptureDevice device = CaptureDevice.CreateStandardDevice(devices.Count, "rtsp://localhost/" + Uri.EscapeDataString(name), string.Empty, string.Empty);
                    device.FriendlyName = name;
                    device.Properties.Set(_properties.NAME, name);
                    device.Properties.Set(_properties.CAMERA_NAME, name);
                    device.Properties.Set(_properties.CAMERA_NUMBER, devices.Count);
                    device.Properties.Set(_properties.ACTIVE, true);
                    device.Properties.Set(FRAMES_PROPERTY, name);
                    devices.Add(device);
                }
            }
            return devices;
        }

        private void _SaveDevices()
        {
            lock (_sync)
                SystemStorage.SetPrivate(DEVICES_SETTING, _serializer.ToArray(_devices));
            SystemStorage.Commit();
        }

        /// <summary>
        /// Device id to display position: the camera number, or the position last sent by a client when the server
        /// settings keep the current camera order.
        /// </summary>
        private Dictionary<int, int> _GetActiveDevices()
        {
            bool keep_order = _host.GetServerSettings().UseCurrentCameraOrder;
            lock (_sync)
                return GetActiveDevices().ToDictionary(d => d.ID, d => keep_order && _positions.ContainsKey(d.ID) ? _positions[d.ID] : CameraNumber(d));
        }

        private Dictionary<string, byte[]> _GetQuickSetupTemplates()
        {
            Dictionary<string, byte[]> templates = new Dictionary<string, byte[]>();
            string folder = _host.Constants.APPLICATION.FOLDERS.SYSTEM_CONFIG_FOLDER;
            string encoder = Path.Combine(folder, _host.Constants.APPLICATION.FILENAMES.QUICKSETUP_ENCODER_CONFIG);
            string rtsp = Path.Combine(folder, _host.Constants.APPLICATION.FILENAMES.QUICKSETUP_RTSPCAM_CONFIG);
            templates["encoder"] = File.Exists(encoder) ? File.ReadAllBytes(encoder) : null;
            templates["rtsp"] = File.Exists(rtsp) ? File.ReadAllBytes(rtsp) : null;
            return templates;
        }

        private void _SetCapture(List<int> device_ids, bool capture)
        {
            lock (_sync)
            {
                if (capture)
                    _stopped.ExceptWith(device_ids);
                else
                    _stopped.UnionWith(device_ids);
            }
            _host.Record(capture ? "RestartCapture" : "StopCapture", "Cameras " + string.Join(",", device_ids));
        }

        private void _SetMaskAreas(int camera_id, string mask_command)
        {
            Device(camera_id);
            lock (_sync)
                _devices.First(d => d.ID == camera_id).Properties.Set(_properties.MASK_AREAS, mask_command);
            _SaveDevices();
        }
        #endregion

        #region Live Images
        /// <summary>
        /// The camera's JPEG files in name order.
        /// </summary>
        private string[] _Frames(CaptureDevice device)
        {
            string folder = Path.Combine(_host.Setting("frames"), device.Properties.Get(FRAMES_PROPERTY, string.Empty));
            if (string.IsNullOrEmpty(_host.Setting("frames")) || !Directory.Exists(folder))
                return new string[0];
            return Directory.GetFiles(folder).Where(f => f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase))
                            .OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }

        private bool _HasVideoLoss(CaptureDevice device, string[] frames)
        {
            lock (_sync)
                return frames.Length == 0 || _stopped.Contains(device.ID);
        }

        /// <summary>
        /// The camera's current image, or the following one when none was served yet or next says so for the number
        /// served. PacketID counts the images served; video loss when the camera has none.
        /// </summary>
        private FrameData _LiveFrame(int mode, int resolution, int camera_id, Func<int, bool> next)
        {
            CaptureDevice device = Device(camera_id);
            string[] frames = _Frames(device);
            int served;
            lock (_sync)
            {
                if (_HasVideoLoss(device, frames))
                    return new FrameData { VideoLoss = true };
                _frames_served.TryGetValue(camera_id, out served);
                if (served == 0 || next(served))
                    _frames_served[camera_id] = ++served;
            }
            Log.WriteToTableLog(camera_id.ToString(), "frames_served", served);
            Log.WriteToTableLog(camera_id.ToString(), "last_mode", mode);
            Log.WriteToTableLog(camera_id.ToString(), "last_resolution", resolution);
            return Frame(File.ReadAllBytes(frames[Math.Max(served - 1, 0) % frames.Length]), resolution, served);
        }

        /// <summary>
        /// The JPEG scaled down to the live resolution code (kept when the code names none), with its size.
        /// </summary>
        public static FrameData Frame(byte[] jpeg, int resolution, int packet_id)
        {
            Size size;
            if (!General.TryParseResolution(General.GetSupportedResolution(resolution), out size))
                size = new Size(int.MaxValue, int.MaxValue);
            FrameData frame = new FrameData { PacketID = packet_id };
            frame.Data.Add(General.ResizeImage(jpeg, size, true, out size, true));
            frame.Width = size.Width;
            frame.Height = size.Height;
            return frame;
        }

        /// <summary>
        /// One camera: its next image. Several with a split: one grid image of their images (the next ones when the
        /// client holds the current grid), with the rectangle of each camera in MetaData (what ImageGrabFilter crops).
        /// </summary>
        private FrameData _GetNextFrames(int mode, int split, int resolution, List<int> camera_ids, int last_packet_id)
        {
            if (camera_ids == null || camera_ids.Count == 0)
                return new FrameData();
            if (split <= 1 || camera_ids.Count == 1)
                return _LiveFrame(mode, resolution, camera_ids[0], served => served == last_packet_id);
            bool next;
            int packet_id;
            lock (_sync)
            {
                next = last_packet_id == _grid_packet_id;
                packet_id = next ? ++_grid_packet_id : _grid_packet_id;
            }
            ImageGridMaker.ImageGridSource source = new ImageGridMaker.ImageGridSource();
            foreach (int camera_id in camera_ids)
            {
                FrameData frame = _LiveFrame(mode, 0, camera_id, served => next);
                source.AddImage(camera_id, frame.VideoLoss ? General.CreateVideoLossImage() : frame.Data[0], CameraName(Device(camera_id)));
            }
            FrameData grid = new ImageGridMaker(source).BuildGrid(split, camera_ids, new List<int>());
            grid.PacketID = packet_id;
            return grid;
        }
        #endregion

        #region Motion
        private void _SetMotionPoints(int camera_id, List<Point> points)
        {
            lock (_sync)
            {
                _motion_points[camera_id] = new List<Point>(points);
                if (_highlighting.ContainsKey(camera_id))
                    _highlighting[camera_id].UpdateMotionTriggerPoints(points, _highlighting[camera_id].GetMotionTriggerAmount());
            }
        }

        private void _SetMotionHighlighting(int camera_id, bool enable)
        {
            lock (_sync)
            {
                if (!enable)
                    _highlighting.Remove(camera_id);
                else if (!_highlighting.ContainsKey(camera_id))
                {
                    _highlighting[camera_id] = new MotionSensingCompartment.MotionSensor(new Size(32, 32));
                    if (_motion_points.ContainsKey(camera_id))
                        _highlighting[camera_id].UpdateMotionTriggerPoints(_motion_points[camera_id], _highlighting[camera_id].GetMotionTriggerAmount());
                }
            }
        }

        /// <summary>
        /// The camera's next image with the motion grid highlighted (against the image before it); empty while
        /// highlighting is off or the camera has video loss.
        /// </summary>
        private byte[] _GetHighlightedMotionFrame(int camera_id)
        {
            MotionSensingCompartment.MotionSensor sensor;
            lock (_sync)
                if (!_highlighting.TryGetValue(camera_id, out sensor))
                    return new byte[0];
            FrameData frame = _LiveFrame(1, 0, camera_id, served => true);
            if (frame.VideoLoss)
                return new byte[0];
            using (MemoryStream ms = new MemoryStream(frame.Data[0]))
            using (Bitmap bitmap = new Bitmap(ms))
            using (Bitmap image = new Bitmap(bitmap))
            {
                lock (sensor)
                    sensor.MotionDetector.ProcessFrame(image);
                return new ValriRen.Utilities.UI.Graphics().BitmapToJpegToBuffer(image);
            }
        }
        #endregion

        #region PTZ
        /// <summary>
        /// Refused for a camera without a PTZ protocol.
        /// </summary>
        private bool _PTZStartSession(int device_id)
        {
            bool started = PTZProtocolSelector.SelectProtocol(Device(device_id)) != null;
            if (started)
                lock (_sync)
                    _ptz_sessions.Add(device_id);
            _PTZRecord("PTZStartSession", device_id, started ? "session started" : "refused: the camera has no PTZ protocol");
            return started;
        }

        private void _PTZRecord(string operation, int device_id, string message)
        {
            bool in_session;
            lock (_sync)
                in_session = _ptz_sessions.Contains(device_id);
            _host.Record(operation, "Camera " + device_id + (in_session ? "" : " (no session)") + ": " + message);
        }

        private Dictionary<int, string> _Presets(int device_id)
        {
            lock (_sync)
            {
                if (!_presets.ContainsKey(device_id))
                    _presets[device_id] = new Dictionary<int, string>();
                return _presets[device_id];
            }
        }

        private int _PTZSetPreset(int device_id, string name)
        {
            lock (_sync)
            {
                int number = _FreePresetNumber(_Presets(device_id));
                _Presets(device_id)[number] = name;
                return number;
            }
        }

        private static int _FreePresetNumber(Dictionary<int, string> presets)
        {
            int number = 1;
            while (presets.ContainsKey(number))
                number++;
            return number;
        }

        /// <summary>
        /// Minimum, maximum and default speed of the camera's PTZ protocol (the null protocol's when it has none).
        /// </summary>
        private List<int> _PTZGetMinMaxDefaultSpeed(int device_id)
        {
            IPTZProtocol protocol = PTZProtocolSelector.SelectProtocol(Device(device_id)) ?? new NullPTZProtocol();
            return new List<int> { protocol.MinimumSpeed, protocol.MaximumSpeed, protocol.DefaultSpeed };
        }

        private string _TemplateFile(string filename)
        {
            Directory.CreateDirectory(_host.Constants.APPLICATION.FOLDERS.SYSTEM_CONFIG_FOLDER);
            return Path.Combine(_host.Constants.APPLICATION.FOLDERS.SYSTEM_CONFIG_FOLDER, Path.GetFileName(filename));
        }
        #endregion
    }
}
