/*
 * Shows a popup that hosts a SearchUI control set up as a compact search view for one camera and
 * time. On load a progress dialog runs a setup callback, which configures the control on its
 * dispatcher. When the control asks to switch to the search tab, the window stops playback, copies
 * back the selected time and closes with DialogResult true.
 */
using System;
using System.Windows;
using ValriRen.NVR.VideoDatabase;
using ValriRen.NVR.UI.ProgressUI;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for WindowPopupSearch.xaml
    /// </summary>
    public partial class WindowPopupSearch : Window
    {
        /// <summary>
        /// Callers set these and Player before showing the window, because the setup callback reads
        /// them.
        /// </summary>
        public int? SelectedCameraID { get; set; }
        public DateTime? SelectedTime { get; set; }
        public bool SwitchToSearchTab {get; set;}
        public IPlayerUIHelper Player {get; set;}

        public WindowPopupSearch()
        {
            InitializeComponent();
            SwitchToSearchTab = false;
            this.Loaded += new RoutedEventHandler(WindowPopupSearch_Loaded);
        }

        private void WindowPopupSearch_Loaded(object sender, RoutedEventArgs e)
        {
            bool result = AsyncProgressDialog.ShowDialog(this, new ProgressCallbackDelegate(_AsyncSwitchToSearchInterface), null);
        }

        /// <summary>
        /// Reports "Loading..." first, then performs all setup synchronously through Invoke at
        /// Input priority. It always returns true.
        /// </summary>
        private bool _AsyncSwitchToSearchInterface(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            bool result = true;
            async_cb("Loading...");
            Action a = new Action(() =>
            {
                SearchUI.HideCalender();
                SearchUI.ShowSlider = false;
                SearchUI.ShowMiniPlayer = true;
                SearchUI.HideHorizontalSeperator();
                SearchUI.SetTimeChartHeight(100);
                SearchUI.Initialize();
                SearchUI.Player = Player;
                SearchUI.SelectedCameraID = this.SelectedCameraID;
                SearchUI.SelectedTime = this.SelectedTime;
                SearchUI.InitSearch(DateTime.Now);
                SearchUI.SetSearchInterfaceVisible = true;
                SearchUI.SwitchToSearchTabEvent += SearchUI_SwitchToSearchTabEvent; 
            });
            SearchUI.Dispatcher.Invoke(a, System.Windows.Threading.DispatcherPriority.Input);
            return result;

        }

        /// <summary>
        /// Setting DialogResult closes a window opened with ShowDialog, and callers can then read
        /// SwitchToSearchTab and SelectedTime.
        /// </summary>
        void SearchUI_SwitchToSearchTabEvent(object sender, RoutedEventArgs e)
        {
            this.SwitchToSearchTab = true;
            this.SearchUI.StopPlay();
            this.SelectedTime = SearchUI.SelectedTime;
            this.DialogResult = true;
        }
    }
}
