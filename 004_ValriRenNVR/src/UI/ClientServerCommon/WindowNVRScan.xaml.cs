/*
 * Runs a search for NVRs and returns the ones the user logs in to. Discovery starts on a pool
 * thread, which then arms a one-second timer. Each tick polls the helper, copies any devices into
 * the grid through the dispatcher, and stops the search once a poll comes back empty and the
 * helper is no longer discovering. The Refresh button's caption doubles as the search state.
 * Select stops the search before any login dialog opens, so no tick runs while the dialogs are up.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.Networking;
using ValriRen.NVR.UserAccess;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Searches for ValriRen NVRs (discovery type 3). For each NVR checked, asks for a login and
    /// reads its installed devices ("devices") and site name ("name") into the NVR's properties.
    /// </summary>
    public partial class WindowNVRScan : Window
    {
        #region Nested Types
        /// <summary>
        /// Grid row. Host, Port and Name are read through to Device on every read, so Device must
        /// be set before the grid binds the row.
        /// </summary>
        public class NVRDisplay
        {
            public bool Selected { get; set; }
            public string Host => Device.DeviceURI.Host;
            public int Port => Device.DeviceURI.Port;
            public string Name => Device.FriendlyName;
            public CaptureDevice Device { get; set; }
        }
        #endregion

        #region Constants
        private const int DISCOVER_NVRS = 3;
        #endregion

        #region Properties
        public IDiscoveryUIHelper DeviceDiscoveryUIHelper { get; set; }

        /// <summary>
        /// The NVRs checked, after OK.
        /// </summary>
        public List<CaptureDevice> SelectedNVRs { get; set; }
        #endregion

        #region Fields
        /// <summary>
        /// The Timer(callback) constructor leaves the timer idle. Only _StartDiscovery arms it, and
        /// Change(-1, -1) in _StopDiscovery disarms it again.
        /// </summary>
        private Timer _t;
        /// <summary>
        /// 0 when idle and 1 while a tick is polling. A tick that finds it at 1 does nothing, so a
        /// slow poll is never overlapped by the next tick.
        /// </summary>
        private int _is_busy = 0;
        /// <summary>
        /// Changed only on the UI thread: cleared in _StartDiscovery, and filled by dispatched
        /// actions from the timer thread.
        /// </summary>
        private ObservableCollection<NVRDisplay> _nvrs = new ObservableCollection<NVRDisplay>();
        #endregion

        #region Constructor
        public WindowNVRScan()
        {
            InitializeComponent();
            SelectedNVRs = new List<CaptureDevice>();
            _t = new Timer(_t_cb);
            this.Loaded += (sender, e) =>
            {
                // The grid is bound to the collection only after load, and the search starts in
                // the same handler.
                DataGridNVRs.DataContext = _nvrs;
                _StartDiscovery();
            };
        }
        #endregion

        #region Discovery
        private void _StartDiscovery()
        {
            _nvrs.Clear();
            ButtonRefresh.Content = "Stop";
            ProgressBarSearching.IsIndeterminate = true;
            TextBlockSearching.Text = "Searching...";
            ThreadPool.QueueUserWorkItem(state =>
            {
                DeviceDiscoveryUIHelper.StartDiscovery(DISCOVER_NVRS);
                // The timer is armed only after StartDiscovery returns, so no poll runs before the
                // search has begun.
                _t.Change(1000, 1000);
            });
        }

        /// <summary>
        /// Polls the discovered NVRs until an empty poll finds discovery finished.
        /// </summary>
        private void _t_cb(object state)
        {
            if (Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
            {
                List<CaptureDevice> devices = DeviceDiscoveryUIHelper.GetDiscoveredDevices();
                // A non-empty poll is copied into the grid. An empty poll ends the search only
                // when the helper also reports it is no longer discovering.
                if (devices.Count > 0)
                {
                    // The callback runs on a pool thread, so the collection and text are updated
                    // through the dispatcher.
                    Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        foreach (CaptureDevice device in devices)
                            _nvrs.Add(new NVRDisplay { Device = device });
                        TextBlockSearching.Text = "Searching...Found " + _nvrs.Count.ToString() + " NVRs.";
                    }));
                }
                else if (!DeviceDiscoveryUIHelper.IsDiscovering())
                {
                    _StopDiscovery();
                }
                // Released on every path, including after _StopDiscovery, so a later search can
                // poll again.
                _is_busy = 0;
            }
        }

        private void _StopDiscovery()
        {
            _t.Change(-1, -1);
            DeviceDiscoveryUIHelper.StopDiscovery();
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                ProgressBarSearching.IsIndeterminate = false;
                ProgressBarSearching.Value = 100;
                TextBlockSearching.Text = "Complete.";
                ButtonRefresh.Content = "Refresh";
            }));
        }
        #endregion

        #region Event Handlers
        private void ButtonSelect_Click(object sender, RoutedEventArgs e)
        {
            _StopDiscovery();
            SelectedNVRs = new List<CaptureDevice>();
            foreach (NVRDisplay nvr in _nvrs.Where(n => n.Selected))
            {
                WindowUserPass login = new WindowUserPass();
                login.Title = nvr.Host + ", " + nvr.Name;
                login.Owner = this;
                login.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // Cancelling a login skips that NVR, and it is left out of SelectedNVRs.
                if (login.ShowDialog().Value)
                {
                    ConnectionInformation connection = new ConnectionInformation();
                    connection.Host = nvr.Host;
                    connection.Port = nvr.Port;
                    connection.User = new UserInformation { Username = login.User, Password = login.Pass };

                    nvr.Device.Properties.Set("devices", DeviceDiscoveryUIHelper.GetNVRDevices(connection));
                    ServerGeneralSettings settings = DeviceDiscoveryUIHelper.GetNVRSettings(connection);
                    if (settings != null)
                        nvr.Device.Properties.Set("name", settings.SiteName);
                    SelectedNVRs.Add(nvr.Device);
                }
            }
            // Setting DialogResult closes the dialog, and the caller can then read SelectedNVRs.
            DialogResult = true;
        }

        private void ButtonRefresh_Click(object sender, RoutedEventArgs e)
        {
            // The caption changes to "Refresh" only when _StopDiscovery's dispatched update runs.
            // A click in between is treated as Stop.
            if ((string)ButtonRefresh.Content == "Refresh")
                _StartDiscovery();
            else
                _StopDiscovery();
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            _StopDiscovery();
            DialogResult = false;
        }
        #endregion
    }
}
