/*
 * Lets the user pick discovered network cameras and video encoders to add to or remove from this
 * NVR, then builds the resulting device list for the caller. On load it fills a grid of
 * DeviceDisplay rows from the discovery cache, or starts a live search. During a live search a
 * one-second thread-pool timer polls for results and marshals them onto the UI thread, with
 * duplicates removed by host. A row is marked installed when its host matches ExistingDevices or a
 * device reported by NVRs picked in the NVR scan window. Accept turns ticked rows into new devices
 * built from the two quick-setup templates and the free camera numbers, queues unticked configured
 * ones for deletion, shows a report, and on confirmation fills DevicesToSave for
 * GetModifiedDevices and GetDeletedDevices to describe.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Configuration;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using ValriRen.NVR.DeviceDiscovery;
using static ValriRen.NVR.DeviceDiscovery.AnalogEncoder;
using ValriRen.Utilities;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for WindowQuickCameraSetup.xaml
    /// </summary>
    public partial class WindowQuickCameraSetup : Window
    {
        /// <summary>
        /// Grid row wrapping one CaptureDevice. Install is the user's checkbox and decides what
        /// Accept does; Installed and NVRName only report where the device already runs. User and
        /// Pass read and write the device's own property bag, so grid edits go straight into the
        /// CaptureDevice that Accept later copies from.
        /// </summary>
        public class DeviceDisplay : INotifyPropertyChanged
        {
            /// <summary>
            /// The host part of DeviceURI serves as the device's identity everywhere in this
            /// window: duplicate checks, installed checks and deletions all compare it.
            /// </summary>
            public string IP => Device.DeviceURI.Host;
            public string URL => Device.DeviceURI.ToString();
            public string Name
            {
                get
                {
                    // Appends a backslash and the manufacturer when that property is not blank, so
                    // name "Cam1" with manufacturer "M" gives "Cam1\M"; a device carrying an
                    // "encoder" property drops the manufacturer and shows "Cam1 (Encoder)"
                    // instead.
                    string name = Device.Properties.Get("name", "No Name") + (string.IsNullOrWhiteSpace(Device.Properties.Get("manufacturer", string.Empty)) ? string.Empty : "\\" + Device.Properties.Get("manufacturer", string.Empty));
                    if (Device.Properties.Exists("encoder"))
                        name = Device.Properties.Get("name", "No Name") + " (Encoder)";
                    
                    return name;
                }
                
            }
            public string MACAddress => Device.Properties.Get("macaddress", "");

            /// <summary>
            /// Starts false; both discovery paths then set it from _AlreadyInstalled, so only rows
            /// whose host is already configured begin ticked.
            /// </summary>
            bool _Install;

            private bool _Installed = false;
            private string _NVRName = string.Empty;
            public bool Install
            {
                get
                {
                    return _Install;
                }
                set
                {
                    _Install = value;
                    NotifyPropertyChanged("Install");
                }
            }
            public bool Installed
            {
                get
                {
                    return _Installed;
                }
                set
                {
                    _Installed = value;
                    NotifyPropertyChanged("Installed");
                }
            }
            public string NVRName
            {
                get
                {
                    return _NVRName;
                }
                set
                {
                    _NVRName = value;
                    NotifyPropertyChanged("NVRName");
                }
            }
            public string User
            {
                get
                {
                    return Device.Properties.Get("username", "");
                }
                set
                {
                    Device.Properties.Set("username", value);
                    NotifyPropertyChanged("User");
                }
            }
            public string Pass
            {
                get
                {
                    return Device.Properties.Get("password", "");
                }
                set
                {
                    Device.Properties.Set("password", value);
                    NotifyPropertyChanged("Pass");
                }
            }
            /// <summary>
            /// The constructor stores the reference and rows never replace it, so ID and property
            /// changes made through a row land on the discovered object itself.
            /// </summary>
            public CaptureDevice Device { get; set; }
            public DeviceDisplay(CaptureDevice device)
            {
                Device = device;
                
            }
            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// Lets the bound grid cell refresh; every setter calls it, even when the value is
            /// unchanged.
            /// </summary>
            private void NotifyPropertyChanged(string info)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(info));
                }
            }
        }
        /// <summary>
        /// Polling timer; created stopped in the constructor, started by _InitConnection and
        /// stopped by _StopDiscovery.
        /// </summary>
        private System.Threading.Timer _t;
        /// <summary>
        /// Devices built by the last Accept; it stays null until Accept runs.
        /// </summary>
        private List<CaptureDevice> _new_devices;

        /// <summary>
        /// Discovery filter passed to the helper; the titles set on load read 0 as network cameras,
        /// 1 as video encoders and 2 as all devices.
        /// </summary>
        public int FindDevicesOfType { get; set; }

        /// <summary>
        /// Used on load and in Accept with no null check, so the caller must assign it before the
        /// window loads.
        /// </summary>
        public IDiscoveryUIHelper DeviceDiscoveryUIHelper { get; set; }
        /// <summary>
        /// Devices already configured on this NVR; matching hosts against it decides Install,
        /// Installed and deletions.
        /// </summary>
        public List<CaptureDevice> ExistingDevices { get; set; }

        /// <summary>
        /// Result for the caller, filled only when the report dialog is confirmed.
        /// </summary>
        public List<CaptureDevice> DevicesToSave { get; set; }

        /// <summary>
        /// These strings must equal the grid column headers, because copy picks the field by
        /// comparing the selected column's header text.
        /// </summary>
        private String COLUMN_HEADER_INSTALL = "Install";
        private String COLUMN_HEADER_USERNAME = "Username";
        private String COLUMN_HEADER_PASSWORD = "Password";
        /// <summary>
        /// 1 while a timer tick is working; taken with Interlocked.CompareExchange so a tick that
        /// fires during a slow one is skipped instead of overlapping it.
        /// </summary>
        private int _is_busy = 0;
        /// <summary>
        /// Number of new hosts found since the current search started, shown in the status text.
        /// </summary>
        private int _count = 0;
        /// <summary>
        /// Grid rows; added on the UI thread and read elsewhere as array snapshots taken under
        /// _sync_observable_list.
        /// </summary>
        private ObservableCollection<DeviceDisplay> _dl = new ObservableCollection<DeviceDisplay>();

        private enum CopyType { Install, Username, Password };
        /// <summary>
        /// Single-slot clipboard for copy and paste; null until a cell in a recognised column is
        /// copied, and paste does nothing while it is null.
        /// </summary>
        private CopyData _copy_data = null;
        /// <summary>
        /// IDs of configured devices to remove, rebuilt by each Accept and handed out by
        /// GetDeletedDevices.
        /// </summary>
        private List<int> _devices_to_delete = new List<int>();
        private object _sync_observable_list = new object();
        /// <summary>
        /// Guards _DeviceIPsInstalledNVRs while the NVR scan appends to it and while the marking
        /// pass reads it.
        /// </summary>
        private object _sync = new object();
        /// <summary>
        /// Pairs from the NVR scan: the key is the other NVR's label "name(host)", the value is the
        /// host of a device installed on it. Entries are only ever appended.
        /// </summary>
        private List<KeyValuePair<String, string>> _DeviceIPsInstalledNVRs = new List<KeyValuePair<String, string>>();

        /// <summary>
        /// Camera numbers run from 0 to this value minus 1; Accept cannot add more devices than
        /// there are numbers left free.
        /// </summary>
        public int MaximumSupportedCameras { get; set; }

        /// <summary>
        /// Template whose properties, FPS and decode resolution are copied into each new encoder
        /// channel. Both templates must be set, or the window disables searching and Accept on
        /// load.
        /// </summary>
        public CaptureDevice QuickSetupConfigEncoder { get; set; }

        /// <summary>
        /// Template applied the same way to each new ONVIF camera.
        /// </summary>
        public CaptureDevice QuickSetupConfigRTSPCamera { get; set; }

        /// <summary>
        /// Defaults to searching all device types with one camera number. The caller sets the
        /// public properties after construction but before the window loads, because the Loaded
        /// handler reads them. The timer is created without a due time, so it does not fire until
        /// Change is called.
        /// </summary>
        public WindowQuickCameraSetup()
        {
            InitializeComponent();
            ExistingDevices = new List<CaptureDevice>();
            DevicesToSave = new List<CaptureDevice>();
            FindDevicesOfType = 2;
            MaximumSupportedCameras = 1;
            _t = new System.Threading.Timer(_t_cb);
            this.Loaded += WindowQuickCameraSetup_Loaded;
        }

        private void WindowQuickCameraSetup_Loaded(object sender, RoutedEventArgs e)
        {
            // Binding here lets rows added later appear through the ObservableCollection's change
            // notifications.
            DataGridDevices.DataContext = _dl;
            
            // Any value other than 0, 1 or 2 keeps the title defined in the XAML.
            if (FindDevicesOfType == 0)
                this.Title = "Search For Network Cameras";
            if (FindDevicesOfType == 1)
                this.Title = "Search For Video Encoders";
            if (FindDevicesOfType == 2)
                this.Title = "Search For Devices";

            // Without both templates no new device can be built, so the cache is not loaded and
            // only closing remains useful.
            if (QuickSetupConfigEncoder == null || QuickSetupConfigRTSPCamera == null)
            {
                System.Windows.Forms.MessageBox.Show("Quick Setup Templates Missing, Create These Before Continuing", "Error", System.Windows.Forms.MessageBoxButtons.OK);
                ButtonAccept.IsEnabled = false;
                ButtonRefresh.IsEnabled = false;
            }
            else
            {
                _GetDiscoveryCache(FindDevicesOfType);
            }
        }

        /// <summary>
        /// Fills the grid from the helper's cached results for the given type without starting a
        /// search. Each row whose host is already configured is ticked, labelled "This NVR", and
        /// given that configuration's ID in its Device, which is what the delete path in Accept
        /// compares. A live search starts only when the cache is empty; otherwise the user
        /// refreshes by hand.
        /// </summary>
        private void _GetDiscoveryCache(int device_discover_type)
        {
            List<CaptureDevice> cl = DeviceDiscoveryUIHelper.GetDeviceDiscoveryCache(device_discover_type);
            foreach (CaptureDevice c in cl)
            {
                DeviceDisplay dd = new DeviceDisplay(c);
                int id = 0;
                dd.Install = _AlreadyInstalled(c, out id);
                dd.Installed = dd.Install;
                if (dd.Installed)
                    dd.NVRName = "This NVR";
                if (dd.Install)
                    dd.Device.ID = id;
                lock (_sync_observable_list)
                {
                    _dl.Add(dd);
                }
                // Clearing and resetting DataContext forces the grid to rebind after every added
                // row.
                DataGridDevices.DataContext = null;
                DataGridDevices.DataContext = _dl;

            }
            if (cl.Count == 0)
                _StartDiscovery();
            else
                TextBlockSearching.Text = cl.Count.ToString() + " Devices. Press Refresh to update the list.";
        }

        /// <summary>
        /// Clears the grid and the count and switches the button text to "Stop", which
        /// ButtonRefresh_Click reads to choose between starting and stopping. It then hands the
        /// helper call to the thread pool so the UI thread keeps responding.
        /// </summary>
        private void _StartDiscovery()
        {
            _count = 0;
            lock (_sync_observable_list)
            {
                _dl.Clear();
            }
            ButtonRefresh.Content = "Stop";
            ProgressBarSearching.IsIndeterminate = true;
            TextBlockSearching.Visibility = System.Windows.Visibility.Visible;
            TextBlockSearching.Text = "Searching...";
            ThreadPool.QueueUserWorkItem(_InitConnection);
        }

        private void _InitConnection(object state)
        {
            DeviceDiscoveryUIHelper.StartDiscovery(FindDevicesOfType);
            // Polling starts only after the helper's StartDiscovery returns: the first tick comes
            // one second later, then one every second.
            _t.Change(1000, 1000);
        }

        /// <summary>
        /// Timer tick on a thread-pool thread. It fetches newly discovered devices; only when none
        /// arrived does it ask whether discovery is still running, and it stops the search when it
        /// is not. Found devices are added on the UI thread, skipping hosts already in the grid, so
        /// repeated reports of one camera give a single row.
        /// </summary>
        private void _t_cb(object state)
        {
            if (Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
            {
                List<CaptureDevice> cl = new List<CaptureDevice>();
                bool discovering = false;
                cl = DeviceDiscoveryUIHelper.GetDiscoveredDevices();
                if (cl.Count == 0)
                    discovering = DeviceDiscoveryUIHelper.IsDiscovering();

                if (cl.Count > 0)
                {
                    // BeginInvoke queues the adds and returns at once, so the marking pass below
                    // can run before these rows exist; they are marked on a later tick while
                    // polling continues.
                    this.Dispatcher.BeginInvoke(new MethodInvoker(delegate ()
                    {
                        foreach (CaptureDevice c in cl)
                        {
                            if (!_IPExists(c.DeviceURI.Host))
                            {
                                _count++;
                                TextBlockSearching.Text = "Searching...Found " + _count.ToString() + " Devices.";
                                TextBlockSearching.UpdateLayout();
                                DeviceDisplay dd = new DeviceDisplay(c);
                                int id = 0;
                                dd.Install = _AlreadyInstalled(c, out id);
                                if (dd.Install)
                                    dd.Device.ID = id;
                                lock (_sync_observable_list)
                                {
                                    _dl.Add(dd);
                                }
                            }
                        }
                    }));

                }
                else
                {
                    if (!discovering)
                        _StopDiscovery();
                }
                _MarkAlreadyInstalledDevices();
                // Released only after all the work above, including the marking pass, so the next
                // tick can enter.
                _is_busy = 0;
            }
        }

        /// <summary>
        /// Recomputes Installed and NVRName for every row from ExistingDevices and the NVR scan
        /// pairs. NVRName is "[n]," followed by the distinct labels, where n counts every match,
        /// repeats included. For example, an IP with two configured channels here and one entry
        /// from NVR "N(H)" collects three pairs, so the row shows "[3],This NVR,N(H),"; a single
        /// match shows "[1],This NVR".
        /// </summary>
        private void _MarkAlreadyInstalledDevices()
        {
            if (_dl.Count > 0)
            {
                lock (_sync)
                {
                    for (int i = _dl.Count - 1; i >= 0; i--)
                    {
                        List<KeyValuePair<string, string>> intallednvrnames = new List<KeyValuePair<string, string>>();
                        // Each row is reset first, so a device that no longer matches loses its
                        // earlier label.
                        _dl[i].Installed = false;
                        _dl[i].NVRName = String.Empty;
                        foreach (CaptureDevice d in ExistingDevices)
                        {
                            if (d.DeviceURI.Host == _dl[i].IP)
                            {
                                intallednvrnames.Add(new KeyValuePair<string, string>("This NVR", _dl[i].IP));
                            }
                        }

                        if (_DeviceIPsInstalledNVRs.Count > 0)
                        {
                            // Distinct drops exact repeats of a label and host pair, such as those
                            // added by scanning the same NVR twice.
                            intallednvrnames.AddRange(
                                _DeviceIPsInstalledNVRs.Where(d => d.Value == _dl[i].IP)
                                    .ToList()
                                    .Distinct()
                                    .ToList());
                        }


                        if (intallednvrnames.Count > 0)
                        {
                            string nvrnamelist = string.Empty;
                            List<string> _already_added_connected_to_names = new List<string>();
                            foreach (KeyValuePair<string,string> dp in intallednvrnames)
                            {
                                if (!_already_added_connected_to_names.Contains(dp.Key))
                                {
                                    _already_added_connected_to_names.Add(dp.Key);
                                    nvrnamelist += dp.Key;
                                    // A comma follows each distinct name whenever more than one
                                    // pair matched, so multi-match lists end with a comma.
                                    if (intallednvrnames.Count>1)
                                        nvrnamelist += ",";
                                }
                            }
                            
                                
                            _dl[i].Installed = true;
                            _dl[i].NVRName = "[" + intallednvrnames.Count.ToString()+"]," + nvrnamelist;

                        }
                            
                       
                    }
                }
            }
        }

        /// <summary>
        /// Returns whether any row already has this host. It scans a copy of the rows taken under
        /// the lock, so the loop runs over a fixed array while adds continue elsewhere.
        /// </summary>
        private bool _IPExists(string ipaddress)
        {
            bool exists = false;
            DeviceDisplay[] dl = new DeviceDisplay[0];
            lock (_sync_observable_list)
            {
                dl = new DeviceDisplay[_dl.Count];
                _dl.CopyTo(dl, 0);
            }
            foreach (DeviceDisplay d in dl)
            {
                exists = (d.Device.DeviceURI.Host == ipaddress);
                if (exists) 
                {
                    break;
                }
            }
            return exists;
        }

        /// <summary>
        /// Disables the timer (-1 is Timeout.Infinite), tells the helper to stop, and resets the
        /// status controls. It is called from the timer thread when discovery ends and from the UI
        /// thread by the buttons, which is why the reset goes through _SetRefreshButton.
        /// </summary>
        private void _StopDiscovery()
        {
            _t.Change(-1, -1);
            DeviceDiscoveryUIHelper.StopDiscovery();
            _SetRefreshButton(null);
            
        }

        /// <summary>
        /// Re-posts itself to the UI thread when called from another thread; state is there only to
        /// fit the WaitCallback signature.
        /// </summary>
        private void _SetRefreshButton(object state)
        {
            if (!ButtonRefresh.Dispatcher.CheckAccess())
            {
                ButtonRefresh.Dispatcher.BeginInvoke(new WaitCallback(_SetRefreshButton), state);
            }
            else
            {
                ProgressBarSearching.IsIndeterminate = false;
                ProgressBarSearching.Value = 100;
                TextBlockSearching.Text = "Complete.";
                ButtonRefresh.Content = "Refresh";

            }
            

        }
        /// <summary>
        /// The button text holds the search state: "Refresh" starts a new search, and any other
        /// text ends the current one. The button is disabled only while this handler runs.
        /// </summary>
        private void ButtonRefresh_Click(object sender, RoutedEventArgs e)
        {
            ButtonRefresh.IsEnabled = false;
            if ((string)ButtonRefresh.Content == "Refresh")
            {
                _StartDiscovery();

            }
            else
            {
                _StopDiscovery();
            }
            ButtonRefresh.IsEnabled = true;

        }

        /// <summary>
        /// Stops any search first; setting DialogResult to false closes the dialog and gives the
        /// caller false.
        /// </summary>
        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            _StopDiscovery();
            DialogResult = false;

        }

        /// <summary>
        /// One copied cell: the field it came from, and its value boxed as bool for Install and as
        /// string for the others.
        /// </summary>
        private class CopyData
        {
            public CopyType DataType { get; set; }

            public Object DataValue { get; set; }
        }

        /// <summary>
        /// Copies the first selected cell's value when its column header is Install, Username or
        /// Password; a cell in any other column leaves the previous copy in place.
        /// </summary>
        private void buttonCopy_Click(object sender, RoutedEventArgs e)
        {
            if (DataGridDevices.SelectedCells.Count > 0)
            {
                DeviceDisplay dev = (DeviceDisplay)DataGridDevices.SelectedCells[0].Item;
                var cell = DataGridDevices.CurrentCell;
                if ((String)DataGridDevices.SelectedCells[0].Column.Header == COLUMN_HEADER_INSTALL)
                {
                    _copy_data = new CopyData();
                    _copy_data.DataType = CopyType.Install;
                    _copy_data.DataValue = dev.Install;
                }
                if ((String)DataGridDevices.SelectedCells[0].Column.Header == COLUMN_HEADER_USERNAME)
                {
                    _copy_data = new CopyData();
                    _copy_data.DataType = CopyType.Username;
                    _copy_data.DataValue = dev.User;
                }
                if ((String)DataGridDevices.SelectedCells[0].Column.Header == COLUMN_HEADER_PASSWORD)
                {
                    _copy_data = new CopyData();
                    _copy_data.DataType = CopyType.Password;
                    _copy_data.DataValue = dev.Pass;
                }


            }

        }

        /// <summary>
        /// Pastes into the row that owns the first selected cell.
        /// </summary>
        private void buttonPaste_Click(object sender, RoutedEventArgs e)
        {
            if (DataGridDevices.SelectedCells.Count > 0)
            {
                DeviceDisplay dev = (DeviceDisplay)DataGridDevices.SelectedCells[0].Item;
                _PastCopyData(dev);


            }
        }

        /// <summary>
        /// Writes the copied value into the same field of this row, whatever column the target cell
        /// is in; the DataType recorded at copy time matches the cast used here.
        /// </summary>
        private void _PastCopyData(DeviceDisplay device_display)
        {
            if (_copy_data != null)
            {
                switch (_copy_data.DataType)
                {
                    case CopyType.Install:
                        device_display.Install = (bool)_copy_data.DataValue;
                        break;
                    case CopyType.Username:
                        device_display.User = (String)_copy_data.DataValue;
                        break;
                    case CopyType.Password:
                        device_display.Pass = (String)_copy_data.DataValue;
                        break;

                }
            }

        }

        /// <summary>
        /// Applies the copied value to every row over a snapshot of the grid, for example setting
        /// one password on all discovered cameras at once.
        /// </summary>
        private void buttonPasteAll_Click(object sender, RoutedEventArgs e)
        {
            DeviceDisplay[] dl = new DeviceDisplay[0];
            lock (_sync_observable_list)
            {
                dl = new DeviceDisplay[_dl.Count];
                _dl.CopyTo(dl, 0);
            }
            foreach (DeviceDisplay dev in dl)
            {
                _PastCopyData(dev);
            }
        }

        /// <summary>
        /// Returns, in ascending order, the camera numbers from 0 to MaximumSupportedCameras - 1
        /// that no existing device uses. A device without the number property reads as -1 and
        /// claims none. For example, a maximum of 4 with existing devices on 0 and 2 gives [1, 3].
        /// </summary>
        private List<int> _GetUnassignedNVRCameraNumbers()
        {
            Constants _constants = new Constants();
            List<int> unassignednumbers = new List<int>();
            for (int i = 0; i < MaximumSupportedCameras; i++)
            {
                bool exists = false;
                foreach (CaptureDevice d in ExistingDevices)
                {
                    exists = (d.Properties.Get<int>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NUMBER, -1) == i);
                    if (exists)
                    {
                        break;
                    }
                }
                if (!exists)
                    unassignednumbers.Add(i);
            }
            return unassignednumbers;
        }

        private bool _AlreadyInstalled(CaptureDevice device)
        {
            int id = 0;
            return _AlreadyInstalled(device, out id);
        }

        /// <summary>
        /// Matches by host only, so any existing device on the same IP counts. id receives the ID
        /// of the first such device and stays 0 when none matches.
        /// </summary>
        private bool _AlreadyInstalled(CaptureDevice device, out int id)
        {
            id = 0;
            bool alreadyInstalled = false;
            foreach (CaptureDevice d in ExistingDevices)
            {
                alreadyInstalled = (d.DeviceURI.Host == device.DeviceURI.Host);
                if (alreadyInstalled)
                {
                    id = d.ID;
                    break;
                }
            }
            return alreadyInstalled;
        }


        /// <summary>
        /// Builds the changes from the grid. A row that is ticked, not yet configured and still has
        /// a free camera number becomes one new device, or one per channel for an encoder. An
        /// unticked row removes matching configured devices. Ticked rows already configured change
        /// nothing, and ticked rows reached after the numbers run out get no report. Results are
        /// stored only when the report window returns true; otherwise this window stays open and a
        /// later Accept rebuilds both lists.
        /// </summary>
        private void ButtonAccept_Click(object sender, RoutedEventArgs e)
        {
            _new_devices = new List<CaptureDevice>();
            _devices_to_delete = new List<int>();
            Constants _constants = new Constants();
            // Stops polling before the rows are read.
            _StopDiscovery();
            WindowQuickCameraSetupReport report_window = new WindowQuickCameraSetupReport();
            report_window.Owner = this;
            report_window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Numbers are taken from the front of this list and removed as used, so new devices
            // receive the lowest free numbers in grid order.
            List<int> unassignednumbers = _GetUnassignedNVRCameraNumbers();
            
            
            
            DeviceDisplay[] dl = new DeviceDisplay[0];
            lock (_sync_observable_list)
            {
                dl = new DeviceDisplay[_dl.Count];
                _dl.CopyTo(dl, 0);
            }
            foreach (DeviceDisplay d in dl)
            {
                if (d.Install && !_AlreadyInstalled(d.Device) && unassignednumbers.Count > 0)
                {
                    
                    CaptureDevice _new_device = null;
                    WindowQuickCameraSetupReport.SetupReport report = new WindowQuickCameraSetupReport.SetupReport();
                    report.IP = d.IP;
                    report.MACAddress = d.MACAddress;
                    report.Name = d.Name;

                    //ONVIF MEDIA STREAM DEVICE
                    if (d.Device.Standard == DeviceStandard.ONVIF)
                    {

                        // Asks the helper for the camera's media streams; a null result or one
                        // with no streams is reported as "Add Failed" and uses no camera number.
                        _new_device = DeviceDiscoveryUIHelper.GetDeviceSteams(d.Device, false, this);



                        if (_new_device != null && _new_device.MediaStreams.Count > 0)
                        {
                            int new_camera_number = unassignednumbers[0];

                            //Select the Non-MJPEG Version if it Exists
                            _new_device.SelectNonMjpegRTSPStream();

                            _new_device.ID = new_camera_number;
                            // The template's "services" entry is removed before its properties are
                            // merged, so it is not copied into the new device.
                            QuickSetupConfigRTSPCamera.Properties.Remove("services");
                            _new_device.Properties.Add(QuickSetupConfigRTSPCamera.Properties);
                            report.Success = true;
                            report.Result = "Added Successfully";
                            _new_device.FPS = QuickSetupConfigRTSPCamera.FPS;
                            _new_device.DecodeResolution = QuickSetupConfigRTSPCamera.DecodeResolution;

                            unassignednumbers.Remove(new_camera_number);
                            // These Set calls come after the template merge and give each device
                            // its own active flag, camera number and the row's credentials.
                            _new_device.Properties.Set(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.ACTIVE, true);
                            _new_device.Properties.Set(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NUMBER, new_camera_number);
                            _new_device.FriendlyName = d.IP;
                            _new_device.Properties.Set("username", d.User);
                            _new_device.Properties.Set("password", d.Pass);
                            // Cameras reporting a "ptz" capability are given the ONVIF PTZ
                            // protocol.
                            if (_new_device.HasCapability("ptz"))
                            {
                                _new_device.Properties.Set(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, _constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_ONVIF);
                            }

                            _new_devices.Add(_new_device);


                        }
                        else
                        {
                            report.Result = "Add Failed";
                        }



                    }

                    //RTSP ENCODER DEVICE
                    if (d.Device.Standard == DeviceStandard.Encoder)
                    {
                        // Each encoder channel becomes its own device, with a one-based channel
                        // number, a stream URL from the template's GetURL and its own camera
                        // number. Channels left over once numbers run out count as failures; for
                        // example, a four-channel encoder with two free numbers adds channels 1
                        // and 2 and reports "Failed To Add 2 of 4 Encoder Channels".
                        EncoderTemplate et = d.Device.Properties.Get<EncoderTemplate>("encoder", null);
                        int failure_count = 0;
                        for (int i = 0; i < et.Channels; i++)
                        {
                            if (unassignednumbers.Count > 0)
                            {
                                int new_camera_number = unassignednumbers[0];
                                _new_device = new CaptureDevice();
                                _new_device.ID = new_camera_number;
                                _new_device.Properties.Add(QuickSetupConfigEncoder.Properties);
                                _new_device.Standard = DeviceStandard.Encoder;
                                _new_device.Properties.Set(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.ENCODER_CHANNEL, i + 1);
                                _new_device.Properties.Set(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.ENCODER, et);
                                _new_device.Properties.Set(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.MAC_ADDRESS, et.MACAddress);
                                _new_device.FriendlyName = d.IP + ", Encoder Ch " + (i + 1).ToString();
                                _new_device.Properties.Set(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.ACTIVE, true);

                                DeviceMediaStream _device_media_stream = CaptureDevice.CreateMediaStream(et.GetURL(i + 1));

                                _new_device.MediaStreams.Add(_device_media_stream);
                                // The single stream created above becomes the device's selected
                                // stream.
                                _new_device.SelectedMediaStreamID = _device_media_stream.ID;
                                _new_device.FPS = QuickSetupConfigEncoder.FPS;
                                _new_device.DecodeResolution = QuickSetupConfigEncoder.DecodeResolution;



                                unassignednumbers.Remove(new_camera_number);
                                _new_device.Properties.Set(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NUMBER, new_camera_number);
                                _new_devices.Add(_new_device);


                            }
                            else
                                failure_count++;
                        }
                        if (failure_count == 0)
                        {
                            report.Success = true;
                            report.Result = "Added " + et.Channels.ToString() + " Encoder Channels Successfully";
                        }
                        else
                        {
                            report.Success = false;
                            report.Result = "Failed To Add " + failure_count + " of " + et.Channels.ToString() + " Encoder Channels";
                        }
                    }
                    // A device whose standard is neither ONVIF nor Encoder still gets a report,
                    // with only its IP, MAC address and name filled here.
                    report_window.Reports.Add(report);




                }
                else if (!d.Install)
                {
                    // Unticked rows never add devices; a report is added only when something is
                    // removed, so a row with nothing configured produces none.
                    WindowQuickCameraSetupReport.SetupReport report = new WindowQuickCameraSetupReport.SetupReport();
                    report.IP = d.IP;
                    report.MACAddress = d.MACAddress;
                    report.Name = d.Name;
                    List<string> _already_deleted_encoders = new List<string>();
                    // Unticking an encoder deletes every existing encoder on that IP, which is all
                    // its channels, with one report for it. Any other device is matched by the ID
                    // copied in when it was loaded, and only when its host is already installed.
                    foreach (CaptureDevice _cd in ExistingDevices)
                    {
                        if (d.Device.Standard == DeviceStandard.Encoder && _cd.Standard == DeviceStandard.Encoder)
                        {
                            if (d.IP == _cd.DeviceURI.Host)
                            {
                                _devices_to_delete.Add(_cd.ID);
                                if (!_already_deleted_encoders.Contains(d.IP))
                                {
                                    _already_deleted_encoders.Add(d.IP);
                                    report.Success = true;
                                    report.Result = "Removed All Encoder Channels Successfully";
                                    report_window.Reports.Add(report);
                                }
                            }
                        }
                        else
                        {
                            if (d.Device.ID == _cd.ID && _AlreadyInstalled(d.Device))
                            {
                                _devices_to_delete.Add(_cd.ID);
                                report.Success = true;
                                report.Result = "Removed Device Successfully";
                                report_window.Reports.Add(report);
                            }
                        }

                    }
                }
            }

            // ShowDialog returns a nullable bool, and Value is true only when the report window is
            // confirmed.
            if (report_window.ShowDialog().Value)
            {

                // The new devices come first and are followed by the existing ones that were not
                // deleted. This list is a copy of _new_devices, so GetModifiedDevices returns
                // only the new devices.
                DevicesToSave = new List<CaptureDevice>(_new_devices);

                foreach (CaptureDevice d in ExistingDevices)
                {
                    if (!_devices_to_delete.Contains(d.ID))
                    {
                        DevicesToSave.Add(d);
                    }
                }

                // Closes this window and gives the caller true.
                this.DialogResult = true;
            }




        }

        /// <summary>
        /// Returns the IDs of the devices created by the last Accept, which equal their assigned
        /// camera numbers. _new_devices is assigned only in Accept, so call this after the window
        /// has closed with true.
        /// </summary>
        public List<int> GetModifiedDevices()
        {
            List<int> device_ids = new List<int>();
            foreach (CaptureDevice d in _new_devices)
            {
                device_ids.Add(d.ID);
            }
            return device_ids;
        }

        /// <summary>
        /// Returns the stored list itself, not a copy.
        /// </summary>
        public List<int> GetDeletedDevices()
        {
            return _devices_to_delete;
        }

        /// <summary>
        /// Stops the search and lets the user pick other NVRs in WindowNVRScan. Every device host
        /// those NVRs list in their "devices" property is recorded under the NVR's label
        /// "name(host)", or "Unknown(host)" when the NVR has no name. The grid is then re-marked so
        /// rows show which other NVRs already use them. Pairs pile up across scans, and the marking
        /// pass drops exact repeats.
        /// </summary>
        private void buttonNVRScan_Click(object sender, RoutedEventArgs e)
        {
            _StopDiscovery();

            WindowNVRScan ws = new WindowNVRScan();
            ws.Owner = this;
            ws.DeviceDiscoveryUIHelper = DeviceDiscoveryUIHelper;
            ws.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (ws.ShowDialog().Value)
            {
                if (ws.SelectedNVRs.Count>0)
                {
                    Constants _constants = new Constants();
                    
                    lock (_sync)
                    {

                        foreach (CaptureDevice nvr in ws.SelectedNVRs)
                        {
                            List<CaptureDevice> installed_devices = nvr.Properties.Get<List<CaptureDevice>>("devices", new List<CaptureDevice>());
                            
                            foreach (CaptureDevice installed_device in installed_devices)
                            {
                                //Installed Devices
                                _DeviceIPsInstalledNVRs.Add(new KeyValuePair<String,string>(nvr.Properties.Get<String>("name","Unknown")+"("+nvr.DeviceURI.Host+")", installed_device.DeviceURI.Host));
                            }


                        }
                    }
                    _MarkAlreadyInstalledDevices();




                }
                
            }
        }
    }
}
