/*
 * Edits a working copy of a video server's device list in one dialog, and hands back the kept
 * devices plus the IDs of added, changed and deleted ones. On load, each device in DevicesToEdit
 * is wrapped in a list row with its sample image split off, and its ID is recorded as one the
 * server already had. Selecting a row fills the editor through _ShowDevice, and each editor change
 * is written straight back to that device by Editor_Changed. The add buttons (discovered, virtual,
 * remote-server cameras) all end in _AddDevice, which picks an ID and a camera number, then marks
 * and selects the new device. OK checks that active camera numbers are unique and valid before
 * filling DevicesToSave.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.Networking;
using ValriRen.NVR.UI.PTZ;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.VideoCapture;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Edits the NVR's devices: name, activation, camera number, stream, resolutions, aspect ratio
    /// and PTZ protocol; adds cameras found on the network, virtual cameras and cameras routed from
    /// another NVR; deletes devices.
    /// </summary>
    public partial class WindowCameraSetup : Window
    {
        #region Nested Types
        /// <summary>
        /// Filled in by the RemoteNVRParamsRequested handler: the connection to the other server
        /// and what it reports about its cameras.
        /// </summary>
        public class RemoteNVRParamsEventArgs : EventArgs
        {
            public ConnectionInformation Connection { get; set; }
            /// <summary>
            /// Set by the handler to stop the remote-server add with nothing changed.
            /// </summary>
            public bool Cancel { get; set; }

            /// <summary>
            /// "activecameras", "cameranames", "sampleimages", "serialnumber" and "sitename".
            /// </summary>
            public Dictionary<string, object> RemoteNVRParams { get; set; }

            public RemoteNVRParamsEventArgs()
            {
                // Starts empty, so without a handler the "sampleimages" check in
                // buttonAddRemoteNVR_Click ends the add.
                RemoteNVRParams = new Dictionary<string, object>();
            }
        }

        public class VirtualCameraParamsEventArgs : EventArgs
        {
            /// <summary>
            /// The virtual:// command of the new camera; null cancels.
            /// </summary>
            public Uri VirtualCommand { get; set; }
        }

        /// <summary>
        /// A row of the device list.
        /// </summary>
        private class DeviceDisplay
        {
            public CaptureDevice Device { get; set; }
            public BitmapSource Sample { get; set; }

            /// <summary>
            /// Builds the list label; for example, camera number 2 on an inactive device named Door
            /// gives "Camera # 3 : Door (Inactive)", and a device without a number (-1) gets no
            /// prefix.
            /// </summary>
            public override string ToString()
            {
                Constants constants = new Constants();
                int camera_number = Device.Properties.Get<int>(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NUMBER, -1);
                bool active = Device.Properties.Get<bool>(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.ACTIVE, false);
                return (camera_number > -1 ? "Camera # " + (camera_number + 1).ToString() + " : " : string.Empty) + Device.FriendlyName + (active ? string.Empty : " (Inactive)");
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised by the remote-server add button; the handler must fill the connection and, when
        /// it sets "sampleimages", also "sitename" and "serialnumber", which are read without a
        /// check.
        /// </summary>
        public event EventHandler<RemoteNVRParamsEventArgs> RemoteNVRParamsRequested;
        /// <summary>
        /// Raised by the virtual-camera button; without a subscriber VirtualCommand stays null and
        /// nothing is added.
        /// </summary>
        public event EventHandler<VirtualCameraParamsEventArgs> VirtualCameraParamsRequested;
        #endregion

        #region Properties
        /// <summary>
        /// The devices to edit; active ones may carry a sample image in the SNAPSHOT property.
        /// </summary>
        public List<CaptureDevice> DevicesToEdit { get; set; }

        /// <summary>
        /// All kept devices after OK, without the sample images.
        /// </summary>
        public List<CaptureDevice> DevicesToSave { get; set; }

        public bool HideDecodeResolution { get; set; }
        public bool HideDisplayResolution { get; set; }
        public bool HideRecordResolution { get; set; }

        /// <summary>
        /// The device (by ID, else by camera number) selected at start.
        /// </summary>
        public int? SelectedCameraNumberOrID { get; set; }

        /// <summary>
        /// The most devices that may be active; camera numbers run from 0 to this minus 1.
        /// </summary>
        public int MaximumSupportedCameras { get; set; }

        /// <summary>
        /// Passed on to the stream, find-device and PTZ editor windows opened from here.
        /// </summary>
        public IDiscoveryUIHelper DeviceDiscoveryUIHelper { get; set; }
        #endregion

        #region Fields
        private Constants _constants = new Constants();
        private List<DeviceDisplay> _devices = new List<DeviceDisplay>();
        /// <summary>
        /// IDs the devices had when the window loaded; a deleted ID counts as deleted only if it is
        /// in this list.
        /// </summary>
        private List<int> _original_ids = new List<int>();
        /// <summary>
        /// IDs of added or edited devices, kept without duplicates by _MarkModified.
        /// </summary>
        private List<int> _modified = new List<int>();
        /// <summary>
        /// IDs of deleted devices that were loaded; _AddDevice also takes them into account so new
        /// IDs never reuse them.
        /// </summary>
        private List<int> _deleted = new List<int>();
        /// <summary>
        /// True while _ShowDevice fills the editor, so Editor_Changed ignores the control events
        /// this causes.
        /// </summary>
        private bool _loading = false;
        #endregion

        #region Constructor
        public WindowCameraSetup()
        {
            InitializeComponent();
            DevicesToEdit = new List<CaptureDevice>();
            DevicesToSave = new List<CaptureDevice>();
            this.Loaded += WindowCameraSetup_Loaded;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// IDs of the added and changed devices.
        /// </summary>
        public List<int> GetModifiedDevices()
        {
            // Returns a copy, so callers cannot change the window's own tracking list.
            return new List<int>(_modified);
        }

        /// <summary>
        /// IDs of the deleted devices that the NVR had.
        /// </summary>
        public List<int> GetDeletedDevices()
        {
            return new List<int>(_deleted);
        }
        #endregion

        #region Event Handlers
        private void WindowCameraSetup_Loaded(object sender, RoutedEventArgs e)
        {
            rowDecodeResolution.Visibility = HideDecodeResolution ? Visibility.Collapsed : Visibility.Visible;
            rowDisplayResolution.Visibility = HideDisplayResolution ? Visibility.Collapsed : Visibility.Visible;
            rowRecordResolution.Visibility = HideRecordResolution ? Visibility.Collapsed : Visibility.Visible;

            // Offers numbers 0 to MaximumSupportedCameras - 1, shown one higher; with 4 the
            // entries are "Camera # 1" to "Camera # 4" for values 0 to 3.
            comboBoxCameraNumber.ItemsSource = Enumerable.Range(0, MaximumSupportedCameras).Select(n => new KeyValuePair<int, string>(n, "Camera # " + (n + 1).ToString())).ToList();
            List<string> resolutions = General.GetSupportedResolutions(false);
            comboBoxDecodeResolution.ItemsSource = resolutions;
            comboBoxDisplayResolution.ItemsSource = resolutions;
            comboBoxRecordResolution.ItemsSource = resolutions;
            Constants.PanTiltZoom.Protocols protocols = _constants.PTZ.PROTOCOLS;
            comboBoxPTZ.ItemsSource = new List<string> { protocols.PTZ_PROTOCOL_NONE, protocols.PTZ_PROTOCOL_ONVIF, protocols.PTZ_PROTOCOL_RS485PELCOD, protocols.PTZ_PROTOCOL_RS485PELCOP,
                protocols.PTZ_PROTOCOL_RS485PELCOD_IP, protocols.PTZ_PROTOCOL_RS485PELCOP_IP, protocols.PTZ_PROTOCOL_ACTI_IP, protocols.PTZ_PROTOCOL_HTTP_GENERIC };

            // The sample images are for display only: they are taken out of the properties, which
            // go back to the NVR.
            foreach (CaptureDevice device in DevicesToEdit)
            {
                BitmapSource sample = device.Properties.Get(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.SNAPSHOT, null) as BitmapSource;
                device.Properties.Remove(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.SNAPSHOT);
                _devices.Add(new DeviceDisplay { Device = device, Sample = sample });
                // Recorded so buttonDelete_Click can tell loaded devices from ones added in this
                // session.
                _original_ids.Add(device.ID);
            }
            listBoxDevices.ItemsSource = _devices;

            if (SelectedCameraNumberOrID.HasValue)
            {
                // An ID match wins; only if no device has that ID is the value tried as a camera
                // number, and with no match at all nothing is selected.
                listBoxDevices.SelectedItem = _devices.FirstOrDefault(d => d.Device.ID == SelectedCameraNumberOrID.Value)
                    ?? _devices.FirstOrDefault(d => d.Device.Properties.Get<int>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NUMBER, -1) == SelectedCameraNumberOrID.Value);
            }
        }

        private void listBoxDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection, for example after a delete, disables the editor in _ShowDevice.
            _ShowDevice((DeviceDisplay)listBoxDevices.SelectedItem);
        }

        /// <summary>
        /// Any edit writes the editor back to the selected device and marks it modified.
        /// </summary>
        private void Editor_Changed(object sender, RoutedEventArgs e)
        {
            DeviceDisplay display = (DeviceDisplay)listBoxDevices.SelectedItem;
            if (_loading || display == null)
                return;

            CaptureDevice device = display.Device;
            bool was_active = device.Properties.Get<bool>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.ACTIVE, false);
            // The limit is checked only when a device is switched on; _ActiveCount still counts it
            // as inactive, so with a limit of 4 and 4 active, checking a fifth unchecks it before
            // the values are stored.
            if (checkBoxActive.IsChecked == true && !was_active && _ActiveCount() >= MaximumSupportedCameras)
            {
                checkBoxActive.IsChecked = false;
                SelectionMenuHelper.ShowDialogOk(this, "No more than " + MaximumSupportedCameras.ToString() + " cameras can be active.");
            }

            // Every editor field is written on any change, not only the one that changed.
            device.FriendlyName = textBoxName.Text;
            device.Properties.Set(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.ACTIVE, checkBoxActive.IsChecked == true);
            device.Properties.Set(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.MAINTAIN_ASPECT_RATIO, checkBoxAspectRatio.IsChecked == true);
            // Null selections are skipped, which leaves the stored value as it was.
            if (comboBoxCameraNumber.SelectedValue != null)
                device.Properties.Set(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NUMBER, (int)comboBoxCameraNumber.SelectedValue);
            if (comboBoxDecodeResolution.SelectedItem != null)
                device.DecodeResolution = (string)comboBoxDecodeResolution.SelectedItem;
            if (comboBoxDisplayResolution.SelectedItem != null)
                device.Properties.Set(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.RESOLUTION_DISPLAY, comboBoxDisplayResolution.SelectedItem);
            if (comboBoxRecordResolution.SelectedItem != null)
                device.Properties.Set(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.RESOLUTION_RECORD, comboBoxRecordResolution.SelectedItem);
            if (comboBoxPTZ.SelectedItem != null)
                device.Properties.Set(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, comboBoxPTZ.SelectedItem);
            _MarkModified(device);
        }

        /// <summary>
        /// Queries the camera for its streams and takes the one chosen.
        /// </summary>
        private void buttonStreams_Click(object sender, RoutedEventArgs e)
        {
            DeviceDisplay display = (DeviceDisplay)listBoxDevices.SelectedItem;
            if (display == null)
                return;

            WindowSelectStream window = new WindowSelectStream();
            window.DeviceDisoveryUIHelper = DeviceDiscoveryUIHelper;
            // The stream window works on a copy, so a cancelled dialog leaves the device
            // untouched; on OK only the streams and the chosen stream ID are copied back.
            window.Device = (CaptureDevice)new ValriRen.Utilities.XML.Binary.Serialize().CloneObject(display.Device);
            window.Owner = this;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (window.ShowDialog().Value)
            {
                display.Device.MediaStreams = window.Device.MediaStreams;
                display.Device.SelectedMediaStreamID = window.Device.SelectedMediaStreamID;
                _MarkModified(display.Device);
                // Redisplayed so the stream text shows the newly chosen stream.
                _ShowDevice(display);
            }
        }

        /// <summary>
        /// Opens the settings editor of the device's PTZ protocol; the only place it opens.
        /// </summary>
        private void buttonPTZConfigure_Click(object sender, RoutedEventArgs e)
        {
            DeviceDisplay display = (DeviceDisplay)listBoxDevices.SelectedItem;
            if (display == null)
                return;

            IPTZProtocolEditor editor = PTZProtocolSelector.SelectProtocolEditor(display.Device);
            if (editor == null)
            {
                SelectionMenuHelper.ShowDialogOk(this, "This PTZ protocol has no settings.");
                return;
            }
            editor.DeviceDiscoveryUIHelper = DeviceDiscoveryUIHelper;
            // The device is marked modified only when the editor reports true.
            if (editor.ShowDialog(display.Device, this))
                _MarkModified(display.Device);
        }

        private void buttonAddCamera_Click(object sender, RoutedEventArgs e)
        {
            WindowFindDevice window = new WindowFindDevice();
            window.FindDevicesOfType = 2;
            window.DeviceDiscoveryUIHelper = DeviceDiscoveryUIHelper;
            window.Owner = this;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (window.ShowDialog().Value && window.SelectedDevice != null)
            {
                CaptureDevice device = window.SelectedDevice;
                // A found camera that reports the "ptz" capability starts with the ONVIF protocol;
                // others get no PTZ property here.
                if (device.HasCapability("ptz"))
                    device.Properties.Set(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, _constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_ONVIF);
                _AddDevice(device, null);
            }
        }

        private void buttonAddVirtual_Click(object sender, RoutedEventArgs e)
        {
            VirtualCameraParamsEventArgs args = new VirtualCameraParamsEventArgs();
            if (VirtualCameraParamsRequested != null)
                VirtualCameraParamsRequested(this, args);
            if (args.VirtualCommand == null)
                return;

            CaptureDevice device = new CaptureDevice();
            // The virtual command becomes the device's only stream and is selected as its stream.
            DeviceMediaStream stream = CaptureDevice.CreateMediaStream(args.VirtualCommand.ToString());
            device.MediaStreams.Add(stream);
            device.SelectedMediaStreamID = stream.ID;
            device.FriendlyName = "Virtual Camera";
            _AddDevice(device, null);
        }

        /// <summary>
        /// Logs in to another NVR (through the caller) and routes its chosen cameras to free
        /// camera numbers here.
        /// </summary>
        private void buttonAddRemoteNVR_Click(object sender, RoutedEventArgs e)
        {
            RemoteNVRParamsEventArgs args = new RemoteNVRParamsEventArgs();
            if (RemoteNVRParamsRequested != null)
                RemoteNVRParamsRequested(this, args);
            // Ends the add when the handler cancelled, gave no connection, or returned no sample
            // images.
            if (args.Cancel || args.Connection == null || !args.RemoteNVRParams.ContainsKey("sampleimages"))
                return;

            List<SampleImageSource> samples = (List<SampleImageSource>)args.RemoteNVRParams["sampleimages"];
            string site_name = (string)args.RemoteNVRParams["sitename"];
            List<string> resolutions = General.GetSupportedResolutions(false);
            List<RemoteNVRChannelAssigmentDataSource> assignments = new List<RemoteNVRChannelAssigmentDataSource>();
            // One assignment row per camera number free here, so remote cameras can only land on
            // free numbers; the row's ID and server number are both that number.
            foreach (int camera_number in _FreeCameraNumbers())
            {
                RemoteNVRChannelAssigmentDataSource assignment = new RemoteNVRChannelAssigmentDataSource(samples, resolutions);
                assignment.ID = camera_number;
                assignment.SetNVRCameraNumber(camera_number);
                assignments.Add(assignment);
            }

            WindowRemoteNVRManager window = new WindowRemoteNVRManager();
            window.RemoteNVRSampleImages = samples;
            window.RemoteNVRHost = args.Connection.Host;
            window.RemoteNVRUser = args.Connection.User != null ? args.Connection.User.Username : string.Empty;
            window.RemoteNVRName = site_name;
            window.CameraAssigments = assignments;
            window.Owner = this;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (!window.ShowDialog().Value)
                return;

            // Rows with no remote camera chosen (ID -1) are skipped; each chosen one becomes a new
            // device on its row's camera number.
            foreach (RemoteNVRChannelAssigmentDataSource assignment in assignments.Where(a => a.GetSelectedRemoteNVRCameraID() != -1))
                _AddDevice(_CreateRoutedDevice(args, assignment.RemoteNVRCamera, site_name), assignment.GetNVRCameraNumber());
        }

        private void buttonDelete_Click(object sender, RoutedEventArgs e)
        {
            DeviceDisplay display = (DeviceDisplay)listBoxDevices.SelectedItem;
            if (display == null)
                return;

            // A result of 0 is taken as the confirming answer.
            if (SelectionMenuHelper.ShowDialogYesNo(this, "Delete " + display.Device.FriendlyName + " ?") == 0)
            {
                _devices.Remove(display);
                // A device added in this session and then deleted leaves no trace: it drops out of
                // the modified IDs, and since it is not in _original_ids it is not reported as
                // deleted.
                _modified.Remove(display.Device.ID);
                if (_original_ids.Contains(display.Device.ID))
                    _deleted.Add(display.Device.ID);
                // _devices is a plain List, so the list box is refreshed by hand after removals.
                listBoxDevices.Items.Refresh();
            }
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // Only active devices are checked, so inactive ones may share a number or have none;
            // for example, active numbers [0, 2, 2] give 3 entries but 2 distinct ones, and OK is
            // refused.
            List<int> numbers = _devices.Where(d => d.Device.Properties.Get<bool>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.ACTIVE, false))
                .Select(d => d.Device.Properties.Get<int>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NUMBER, -1)).ToList();
            if (numbers.Count != numbers.Distinct().Count() || numbers.Contains(-1))
            {
                SelectionMenuHelper.ShowDialogOk(this, "Every active camera needs its own camera number.");
                return;
            }

            // Every remaining device is saved, inactive ones included, without the sample images
            // removed at load.
            DevicesToSave = _devices.Select(d => d.Device).ToList();
            this.DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
        #endregion

        #region Private Methods
        private void _ShowDevice(DeviceDisplay display)
        {
            _loading = true;
            // With no selection the editor is disabled and its fields keep their last values.
            stackPanelEditor.IsEnabled = display != null;
            if (display != null)
            {
                CaptureDevice device = display.Device;
                DeviceMediaStream stream = device.GetSelectedMediaStream();
                imageSample.Source = display.Sample;
                textBoxName.Text = device.FriendlyName;
                checkBoxActive.IsChecked = device.Properties.Get<bool>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.ACTIVE, false);
                comboBoxCameraNumber.SelectedValue = device.Properties.Get<int>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NUMBER, -1);
                textBlockStream.Text = stream != null && stream.MediaStream != null ? stream.MediaStream.ToString() : string.Empty;
                comboBoxDecodeResolution.SelectedItem = device.DecodeResolution;
                comboBoxDisplayResolution.SelectedItem = device.Properties.Get<string>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.RESOLUTION_DISPLAY, null);
                comboBoxRecordResolution.SelectedItem = device.Properties.Get<string>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.RESOLUTION_RECORD, null);
                checkBoxAspectRatio.IsChecked = device.Properties.Get<bool>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.MAINTAIN_ASPECT_RATIO, false);
                // A device without a PTZ property shows the "none" protocol.
                comboBoxPTZ.SelectedItem = device.Properties.Get<string>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, _constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_NONE);
            }
            _loading = false;
        }

        private void _MarkModified(CaptureDevice device)
        {
            if (!_modified.Contains(device.ID))
                _modified.Add(device.ID);
            // Refreshed so the list labels pick up changes to name, active state or camera number.
            listBoxDevices.Items.Refresh();
        }

        /// <summary>
        /// Adds a new device with a fresh ID (never one of a deleted device), active on the given
        /// or the first free camera number while the limit allows, and selects it.
        /// </summary>
        private void _AddDevice(CaptureDevice device, int? camera_number)
        {
            // The new ID is one above the highest of the current and deleted IDs; for example, IDs
            // 0, 1, 3 with 5 deleted give 6, and an empty window gives -1 + 1 = 0.
            device.ID = _devices.Select(d => d.Device.ID).Concat(_deleted).DefaultIfEmpty(-1).Max() + 1;
            // Without a given number, the first free one is used, or -1 when all numbers are
            // taken.
            int number = camera_number ?? _FreeCameraNumbers().DefaultIfEmpty(-1).First();
            // The device becomes active only with a valid number and room under the limit;
            // otherwise it is added inactive but still keeps its number.
            bool active = number > -1 && _ActiveCount() < MaximumSupportedCameras;
            device.Properties.Set(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.ACTIVE, active);
            device.Properties.Set(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NUMBER, number);

            DeviceDisplay display = new DeviceDisplay { Device = device };
            _devices.Add(display);
            _MarkModified(device);
            // Selecting the new row raises SelectionChanged, which shows it in the editor.
            listBoxDevices.SelectedItem = display;
        }

        /// <summary>
        /// A camera of another NVR, pulled from it as NVRClientMulti pulls its channels: an HTTP
        /// stream to the NVR grabbed by ImageGrabNotifierType for the remote device.
        /// </summary>
        private CaptureDevice _CreateRoutedDevice(RemoteNVRParamsEventArgs args, SampleImageSource remote_camera, string site_name)
        {
            CaptureDevice device = new CaptureDevice();
            DeviceMediaStream stream = new DeviceMediaStream();
            stream.MediaStream = new Uri("http://" + args.Connection.Host + ":" + args.Connection.Port.ToString());
            // The capture type carries the remote server's device ID and camera number, so the
            // local device addresses that one camera.
            stream.CaptureType = new ImageGrabNotifierType { RemoteDeviceID = remote_camera.ID, RemoteCameraNumber = remote_camera.CameraNumber };
            device.MediaStreams.Add(stream);
            device.SelectedMediaStreamID = stream.ID;
            device.FriendlyName = site_name + " - " + remote_camera.Name;
            // Also stores the remote camera number and the remote server's serial number as plain
            // properties of the device.
            device.Properties.Set("camera", remote_camera.CameraNumber);
            device.Properties.Set("serialnumber", args.RemoteNVRParams["serialnumber"]);
            if (args.Connection.User != null)
            {
                device.Properties.Set("username", args.Connection.User.Username);
                device.Properties.Set("password", args.Connection.User.Password);
            }
            return device;
        }

        private int _ActiveCount()
        {
            // Counts the stored ACTIVE flags, not the editor's check box.
            return _devices.Count(d => d.Device.Properties.Get<bool>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.ACTIVE, false));
        }

        /// <summary>
        /// Camera numbers from 0 to MaximumSupportedCameras - 1 that no device holds.
        /// </summary>
        private List<int> _FreeCameraNumbers()
        {
            // Numbers held by inactive devices are also taken; for example, with a limit of 4 and
            // held numbers [0, -1, 2], the free ones are [1, 3].
            List<int> used = _devices.Select(d => d.Device.Properties.Get<int>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NUMBER, -1)).ToList();
            return Enumerable.Range(0, MaximumSupportedCameras).Where(n => !used.Contains(n)).ToList();
        }
        #endregion
    }
}
