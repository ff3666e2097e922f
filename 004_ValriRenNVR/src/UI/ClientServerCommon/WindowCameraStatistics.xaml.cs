/*
 * Shows a live statistics table for one chosen channel in a dialog. On load, the channel list is
 * built from a fixed "logging" entry plus the helper's channels, keyed by their ID as text. The
 * entry given to SetCameraID, by default "logging", is then selected. A timer first fires after
 * UpdateStart and then every UpdateInterval. Each tick and each channel change reloads the table
 * for the current channel. The timer stops when the window closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Shows the statistics of one channel (or of "logging") as a key/value table, refreshed on a
    /// timer: first after UpdateStart, then every UpdateInterval.
    /// </summary>
    public partial class WindowCameraStatistics : Window
    {
        #region Constants
        private const string LOGGING_ID = "logging";
        #endregion

        #region Properties
        public IChannelStatisticsUIHelper ChannelStatisticsUIHelper { get; set; }
        public TimeSpan UpdateStart { get; set; }
        public TimeSpan UpdateInterval { get; set; }
        #endregion

        #region Fields
        private DispatcherTimer _timer = new DispatcherTimer();
        /// <summary>
        /// Holds the channel to show; SetCameraID may change it before load, and the load handler
        /// then selects it.
        /// </summary>
        private string _camera_id = LOGGING_ID;
        #endregion

        #region Constructor
        public WindowCameraStatistics()
        {
            InitializeComponent();
            UpdateStart = new TimeSpan(0, 0, 1);
            UpdateInterval = new TimeSpan(0, 0, 5);
            _timer.Tick += _timer_Tick;
            this.Loaded += WindowCameraStatistics_Loaded;
            // Stopped on close so the timer does not keep querying the helper for a closed window.
            this.Closed += (sender, e) => _timer.Stop();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Selects the channel to show: "logging" or a content ID as text.
        /// </summary>
        public void SetCameraID(string camera_id)
        {
            _camera_id = camera_id;
            // Before load, the list has no items yet, so the ID is only stored and applied in the
            // load handler.
            if (IsLoaded)
                comboBoxChannels.SelectedValue = camera_id;
        }
        #endregion

        #region Event Handlers
        private void WindowCameraStatistics_Loaded(object sender, RoutedEventArgs e)
        {
            List<KeyValuePair<string, string>> channels = new List<KeyValuePair<string, string>>();
            channels.Add(new KeyValuePair<string, string>(LOGGING_ID, "Logging"));
            // Channel keys are turned to text, so SetCameraID must pass the ID in the same text
            // form to match.
            channels.AddRange(ChannelStatisticsUIHelper.GetChannels().Select(c => new KeyValuePair<string, string>(c.Key.ToString(), c.Value)));
            comboBoxChannels.ItemsSource = channels;
            comboBoxChannels.SelectedValue = _camera_id;

            // The first refresh comes after the short start delay; the tick handler then switches
            // to the regular interval.
            _timer.Interval = UpdateStart;
            _timer.Start();
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            // Set on every tick, so a change to UpdateInterval takes effect from the next tick.
            _timer.Interval = UpdateInterval;
            _Refresh();
        }

        private void comboBoxChannels_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null value, such as no matching entry, leaves the current channel and table as
            // they are.
            if (comboBoxChannels.SelectedValue != null)
            {
                _camera_id = (string)comboBoxChannels.SelectedValue;
                _Refresh();
            }
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion

        #region Private Methods
        private void _Refresh()
        {
            // The result is copied into a list so the table binds to a fixed snapshot per refresh.
            dataGridStatistics.DataContext = ChannelStatisticsUIHelper.GetChannelStatistics(_camera_id).ToList();
        }
        #endregion
    }
}
