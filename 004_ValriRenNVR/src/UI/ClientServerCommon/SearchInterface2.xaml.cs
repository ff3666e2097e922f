/*
 * Browses recorded video: a calendar and a time chart of hour and minute blocks per camera pick a
 * moment, and the image the player backend returns for it is shown with its time, resolution and
 * frame position. A date choice flows from the calendar into GetDays and GetHours to fill the
 * chart. A click on the chart asks Player.GetStartImage for a frame. The player answers through
 * the GotFrame event, and _DisplayImage then updates the picture, labels, chart selection and
 * seconds slider. SelectedCameraID, SelectedTime and the two _last_selected fields decide which
 * camera and time are picked again after a date reload. Initialize must run and Player must be set
 * before InitSearch, because most methods use _tc and Player without null checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ValriRen.NVR.Networking;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.VideoDatabase;
using ValriRen.Utilities;
using System.Diagnostics;
using System.IO;
using System.Windows.Interop;
using System.Windows.Media.Animation;

using ValriRen.WPF.Utilities;
using ValriRen.WCF.Utilities;
using System.Windows.Controls.Primitives;

using ValriRen.NVR.UserAccess;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for SearchInterface2.xaml
    /// </summary>
    public partial class SearchInterface2 : UserControl
    {        
        /// <summary>
        /// Created in Initialize. Every chart read and write in this control goes through it, so
        /// calling InitSearch, ReLoadDate or any calendar handler before Initialize would
        /// dereference null.
        /// </summary>
        private TimeChart _tc                          = null;
        /// <summary>
        /// Links the zoom slider, scroll viewer, scale transform and image grid. It is built in
        /// Initialize and not read again in this class.
        /// </summary>
        private ImageZoomHandler _image_zoom           = null;
        private Constants _constants                   = new Constants();        
        /// <summary>
        /// Captured in Initialize before any highlighting happens, so _ShowPlayerButtonSelected can
        /// restore every play button to its original background.
        /// </summary>
        private Brush _inactive_play_button_colour     = null;

        /// <summary>
        /// Pairs of display position (key) and camera id (value), sorted by position.
        /// NVRCalendar_DateSelected rebuilds it, and the camera selection dialog reads it to list
        /// cameras in the same order as the chart rows.
        /// </summary>
        private List<KeyValuePair<int, int>> _positions_sorted = new List<KeyValuePair<int, int>>();

        public int MaximumSupportedCameras { get; set; }
        
        public IAreaSearchUIHelper AreaSearchUIHelper { get; set; }
        
        public bool SetSearchInterfaceVisible { get; set; }
        
        public IPlayerUIHelper Player { get; set; }

        public bool LocalSearchInterface { get; set; }

        /// <summary>
        /// Like the other Show* properties, the setter switches between Visible and Collapsed. The
        /// getter is true only for Visible, so a button set to Hidden reads as false.
        /// </summary>
        public bool ShowOpenFileButton
        {
            get { return btnOpenFile.Visibility == System.Windows.Visibility.Visible; }
            set { if (value) btnOpenFile.Visibility = System.Windows.Visibility.Visible; else btnOpenFile.Visibility = System.Windows.Visibility.Collapsed; }
        }
        public bool ShowBookmarkButton
        {
            get { return btnBookmark.Visibility == System.Windows.Visibility.Visible; }
            set { if (value) btnBookmark.Visibility = System.Windows.Visibility.Visible; else btnBookmark.Visibility = System.Windows.Visibility.Collapsed; }
        }
        public bool ShowSaveStillButton
        {
            get { return btnSaveStill.Visibility == System.Windows.Visibility.Visible; }
            set { if (value) btnSaveStill.Visibility = System.Windows.Visibility.Visible; else btnSaveStill.Visibility = System.Windows.Visibility.Collapsed; }
        }
        public bool ShowResolutionButton
        {
            get { return btnResolution.Visibility == System.Windows.Visibility.Visible; }
            set { if (value) btnResolution.Visibility = System.Windows.Visibility.Visible; else btnResolution.Visibility = System.Windows.Visibility.Collapsed; }
        }
        public bool ShowSetupButton
        {
            get { return btnSetup.Visibility == System.Windows.Visibility.Visible; }
            set { if (value) btnSetup.Visibility = System.Windows.Visibility.Visible; else btnSetup.Visibility = System.Windows.Visibility.Collapsed; }
        }
        public bool ShowSelectCameraButton
        {
            get { return btnSelectCamera.Visibility == System.Windows.Visibility.Visible; }
            set { if (value) btnSelectCamera.Visibility = System.Windows.Visibility.Visible; else btnSelectCamera.Visibility = System.Windows.Visibility.Collapsed; }
        }
        public bool ShowInfoButton
        {
            get { return btnImageInfo.Visibility == System.Windows.Visibility.Visible; }
            set { if (value) btnImageInfo.Visibility = System.Windows.Visibility.Visible; else btnImageInfo.Visibility = System.Windows.Visibility.Collapsed; }
        }
        public bool ShowCreateClipButton
        {
            get { return btnPlayerCreateClip.Visibility == System.Windows.Visibility.Visible; }
            set { if (value) btnPlayerCreateClip.Visibility = System.Windows.Visibility.Visible; else btnPlayerCreateClip.Visibility = System.Windows.Visibility.Collapsed; }
        }
        public bool ShowInfileBookmarksPanel
        {
            get { return btnViewBookmarks.Visibility == System.Windows.Visibility.Visible; }
            set { if (value) btnViewBookmarks.Visibility = System.Windows.Visibility.Visible; else btnViewBookmarks.Visibility = System.Windows.Visibility.Collapsed; }
        }
        /// <summary>
        /// Besides hiding the slider, the first row of gridSlider is set to 35 or 0, so a hidden
        /// slider leaves no empty band.
        /// </summary>
        public bool ShowSlider
        {
            get { return SecondsSlider.Visibility == System.Windows.Visibility.Visible; }
            set 
            { 
                if (value)
                {
                    SecondsSlider.Visibility = System.Windows.Visibility.Visible;
                    gridSlider.RowDefinitions[0].Height = new GridLength(35);
                }
                else
                {
                    SecondsSlider.Visibility = System.Windows.Visibility.Collapsed;
                    gridSlider.RowDefinitions[0].Height = new GridLength( 0 );
                }
            }
        }
        /// <summary>
        /// Switches between the compact player dock and the full button bar. The date label is
        /// shown only in compact mode.
        /// </summary>
        public bool ShowMiniPlayer
        {
            get { return dockPanelQuickPlayer.Visibility == System.Windows.Visibility.Visible; }
            set
            {
                if (value)
                {
                    dockPanelQuickPlayer.Visibility = System.Windows.Visibility.Visible;
                    stackPanel1.Visibility          = System.Windows.Visibility.Collapsed;
                    labelDateSelector.Visibility    = System.Windows.Visibility.Visible;
                }
                else
                {
                    dockPanelQuickPlayer.Visibility = System.Windows.Visibility.Collapsed;
                    // The full button bar is made Visible; while the control itself is hidden the
                    // bar stays out of sight through the control's own visibility.
                    stackPanel1.Visibility          = System.Windows.Visibility.Visible;
                    labelDateSelector.Visibility    = System.Windows.Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// Maps straight onto SecondsSlider.IsEnabled. HideCalender also writes that flag directly.
        /// </summary>
        public bool SliderEnabled
        {
            get { return SecondsSlider.IsEnabled; }
            set { SecondsSlider.IsEnabled = value; }
        }
        public bool DownloadProgressIsEnabled { get; set; }        
        /// <summary>
        /// A one-shot request. NVRCalendar_DateSelected selects this camera and then sets the
        /// property back to null, so later date changes fall back to the last selected camera.
        /// </summary>
        public int? SelectedCameraID { get; set; }
        /// <summary>
        /// When non-null, InitSearch(date) skips reloading the date. BtnSFullSearch_Click sets it,
        /// and the two-argument InitSearch sets it before delegating.
        /// </summary>
        public DateTime? SelectedTime { get; set; }
        /// <summary>
        /// When true the selected date will be used to show data
        /// </summary>        
        public bool SelectDateOnShow { get; set; }
        /// <summary>
        /// Each of these is raised by a toolbar or slider handler below, and only when a subscriber
        /// is attached.
        /// </summary>
        public event EventHandler<EventArgs> ShowMenu;        
        public event EventHandler<EventArgs> OpenFile;
        public event EventHandler<EventArgs> ViewInFileBookmarks;
        public event EventHandler<BookmarkEventArgs> BookmarkClicked;
        public event EventHandler<SecondsSliderValueChangedEventArgs> SecondsSliderValueChanged;
        public event EventHandler<ImageInformationEventArgs> InformationButtonClicked;
        public event EventHandler<ImageInformationEventArgs> CreateClipButtonClicked;

        /// <summary>
        /// True between a mouse press and release on SecondsSlider. It separates user drags, which
        /// raise SecondsSliderValueChanged, from the position updates made in _DisplayImage, which
        /// are skipped while it is true.
        /// </summary>
        private bool _slider_initiated_valuechange = false;

        /// <summary>
        /// Only sets defaults here. The chart, calendar wiring and colours are created later in
        /// Initialize, which the host must call.
        /// </summary>
        public SearchInterface2()
        {
            InitializeComponent();
                        
            SetSearchInterfaceVisible                  = false;

            MaximumSupportedCameras                    = 0;

            DownloadProgressIsEnabled                  = true;

            SliderEnabled = false;
            
            LocalSearchInterface = true;

            // Hidden, not Collapsed, keeps the info button's layout space, so ShowInfoButton reads
            // false while the toolbar width stays the same.
            btnImageInfo.Visibility                    = System.Windows.Visibility.Hidden;

            btnViewBookmarks.Visibility                = System.Windows.Visibility.Collapsed;

            btnPlayerCreateClip.Visibility             = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Zeroes both calendar columns. MinWidth is cleared as well because in WPF a non-zero
        /// MinWidth would override the zero Width.
        /// </summary>
        public void HideCalender()
        {
            GridSearchBase.ColumnDefinitions[1].Width         = new GridLength(0);
            GridSearchBase.ColumnDefinitions[2].MinWidth      = 0;
            GridSearchBase.ColumnDefinitions[2].Width         = new GridLength(0);

            // Hide the Slider Normaly
            SecondsSlider.IsEnabled = false;
        }

        /// <summary>
        /// Collapses the second row of GridSearch, which holds the separator between the image area
        /// and the time chart.
        /// </summary>
        public void HideHorizontalSeperator()
        {
            GridSearch.RowDefinitions[1].Height     = new GridLength(0);
        }

        /// <summary>
        /// Sets the third row of GridSearch, which holds the time chart, to a fixed height in
        /// device-independent units.
        /// </summary>
        public void SetTimeChartHeight( double height )
        {
            GridSearch.RowDefinitions[2].Height     = new GridLength(height);
        }

        /// <summary>
        /// Must run once before any search call. It builds the time chart, hooks its click event
        /// and the three calendar events, and sets how the selected calendar day is drawn.
        /// </summary>
        public void Initialize()
        {            
            SelectDateOnShow                            = true;

            // Save the normal colour
            _inactive_play_button_colour                = buttonPlay.Background;

            // Builds the chart over TimeChartGrid. All hour and minute block work below goes
            // through this instance.
            _tc                                         = new TimeChart(TimeChartGrid, 256);
            _tc.TimeChartClicked                        += new EventHandler<TimeChart.TimeChartClickedEventArgs>(_tc_TimeChartClicked);
            
            _image_zoom                                 = new ImageZoomHandler(this.SliderZoom, this.scrollViewer, this.scaleTransform, this.grid3);

            // The selected calendar day is drawn white on green with a one-unit white border.
            BasicCalendar.DayAppearanceAttributes atts  = new BasicCalendar.DayAppearanceAttributes();
            atts.Background                             = Brushes.Green;
            atts.Foreground                             = Brushes.White;
            atts.BorderThickness                        = new Thickness(1);
            atts.Border                                 = Brushes.White;

            NVRCalendar.SelectedDayAttributes           = atts;
            
            // Starts from an empty chart, so rows from any earlier state are dropped before the
            // calendar events can fire.
            _tc.ClearMinuteBlocks();
            _tc.ClearHourBlocks();
            _tc.ClearRows();

            (NVRCalendar as BasicCalendar).DateSelected               += new EventHandler<BasicCalendar.DateSelectionChangedEventArgs>(NVRCalendar_DateSelected);
            (NVRCalendar as BasicCalendar).MonthChanged               += new EventHandler<BasicCalendar.DateSelectionChangedEventArgs>(NVRCalendar_MonthChanged);
            (NVRCalendar as BasicCalendar).DateWithNoDataSelected     += new EventHandler<BasicCalendar.DateSelectionChangedEventArgs>(NVRCalendar_DateWithNoDataSelected);

            _tc.HideUnassignedHourRows();

            // The loading overlay starts hidden. _player_BeforeGotFrame shows it while a frame is
            // being fetched.
            GridImageLoading.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Shows the loading overlay when sender is non-null and hides it when sender is null.
        /// _player_GotFrame calls it with null once a frame has been handled.
        /// </summary>
        private void _player_BeforeGotFrame(object sender, SearchFrameInformationArgs e)
        {
            if (!GridImageLoading.Dispatcher.CheckAccess())
            {
                // Player events can arrive off the UI thread. The call is queued on the overlay's
                // dispatcher with the same sender, so the show/hide decision is kept, and returns
                // at once without waiting.
                GridImageLoading.Dispatcher.BeginInvoke(new EventHandler<SearchFrameInformationArgs>(_player_BeforeGotFrame), sender, null);
                return;
            }
            else
            {
                if (sender == null)
                    GridImageLoading.Visibility = Visibility.Hidden;
                else
                    GridImageLoading.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Handles a frame from the player. Frames with empty data are not displayed, but the
        /// loading overlay is hidden in every case.
        /// </summary>
        private void _player_GotFrame(object sender, SearchFrameInformationArgs e)
        {
            if (e.ImageData.Data.Length > 0)
            {
                ImageDisplayInfo image_info     = new ImageDisplayInfo();
                image_info.CameraID             = e.CameraNumber;
                image_info.ImageData            = e.ImageData.Data;
                image_info.Message              = "No Message";
                image_info.Time                 = e.ImageData.Time;
                image_info.State                = e.ImageData.State;
                image_info.DatafileName         = e.DataFilename;
                image_info.MinutePositionInfo   = e.MinutePositionInfo;

                _DisplayImage(image_info);
            }
            // A null sender here means "hide the overlay" in _player_BeforeGotFrame.
            _player_BeforeGotFrame(null, null);
        }        

        /// <summary>
        /// Prepares the control each time the search view is shown. It sets which buttons are
        /// visible, attaches to the player's frame events, and reloads a date unless a time has
        /// already been chosen.
        /// </summary>
        public void InitSearch(DateTime date)
        {
            if (LocalSearchInterface)
                btnResolution.Visibility = System.Windows.Visibility.Collapsed;            
            else
                btnResolution.Visibility = System.Windows.Visibility.Visible;

            if (AreaSearchUIHelper == null)
                btnAreaSearch.Visibility = System.Windows.Visibility.Collapsed;
            else
                btnAreaSearch.Visibility = System.Windows.Visibility.Visible;

            // Removing before adding keeps one subscription of each handler even when InitSearch
            // is called repeatedly. Removing a handler that is not attached does nothing.
            Player.GotFrame -= new EventHandler<ValriRen.NVR.VideoDatabase.SearchFrameInformationArgs>(_player_GotFrame);
            Player.BeforeGotFrame -= new EventHandler<ValriRen.NVR.VideoDatabase.SearchFrameInformationArgs>(_player_BeforeGotFrame);

            Player.GotFrame         += new EventHandler<ValriRen.NVR.VideoDatabase.SearchFrameInformationArgs>(_player_GotFrame);
            Player.BeforeGotFrame   += new EventHandler<ValriRen.NVR.VideoDatabase.SearchFrameInformationArgs>(_player_BeforeGotFrame);
            
            // Cached from the player on each InitSearch. The constructor default is 0.
            MaximumSupportedCameras = Player.GetMaximumSupportedCameras();

            // With no explicit camera or time requested, a previous chart selection wins, and the
            // view returns to the last selected time instead of the supplied date.
            if ((this.SelectedCameraID == null && this.SelectedTime == null) && this._last_selected_camera_id != null)
            {
                this.ReLoadDate(_last_selected_camera_time);
                return;
            }

            // A non-null SelectedTime means a caller has already positioned the view, for example
            // through the two-argument overload, so no reload happens here.
            if (this.SelectedTime == null)
            {
                this.ReLoadDate(date);
            }
        }

        /// <summary>
        /// Opens the view on a specific camera and time. It resets the chart with a throwaway
        /// reload, then uses SelectTime so the player is positioned at the exact time instead of
        /// the start of an hour.
        /// </summary>
        public void InitSearch(DateTime date, int cameraid)
        {
            // Reloading a date one month ahead with camera 0 stops the player and rebuilds the
            // chart. NVRCalendar_DateSelected consumes this SelectedCameraID and resets it to
            // null.
            this.SelectedCameraID   = 0;
            this.SelectedTime       = DateTime.Now.AddMonths(1);
            this.ReLoadDate(DateTime.Now.AddMonths(1));

            // SelectedTime is set before InitSearch(date), so that call only wires events and
            // buttons and skips its own reload. SelectTime then does the actual selection.
            this.SelectedTime       = date;
            this.SelectedCameraID   = cameraid;
            this.InitSearch(date);
            this.SelectTime(cameraid, date);
        }

        /// <summary>
        /// Resets the view to today's date and replaces the picture with a 320x240 black image.
        /// </summary>
        public void ClearInterface()
        {
            this.SelectedCameraID = 0;
            this.SelectedTime = DateTime.Now;
            this.ReLoadDate(DateTime.Now);

            ImageDisplayInfo image_info     = new ImageDisplayInfo();
            image_info.CameraID             = 0;
            // The image is marked MessageImage, so _DisplayImage clears the time and resolution
            // labels and the Tag. That disables save-still, info, clip and slider actions until a
            // real frame arrives.
            image_info.ImageData            = General.CreateImage(new System.Drawing.Size(320, 240), System.Drawing.Color.Black, System.Drawing.Color.Black, string.Empty);
            image_info.Message              = "No Message";
            image_info.Time                 = DateTime.Now;
            image_info.State                = ImageState.MessageImage;
            image_info.DatafileName         = string.Empty;
            image_info.MinutePositionInfo   = null;

            _DisplayImage(image_info);

          }

        private void _player_AttemptToReadPast(object sender, ValriRen.NVR.VideoDatabase.FramePlayer.FrameInformationEventArgs e)
        {            
        }

        /// <summary>
        /// Handles a click on the time chart. An hour click moves to the start of that hour, and a
        /// minute click moves to the clicked time. Either way the player is asked for the first
        /// image there.
        /// </summary>
        void _tc_TimeChartClicked(object sender, TimeChart.TimeChartClickedEventArgs e)
        {
            // Only resets the button highlighting to the pause state. The player itself is not
            // stopped here.
            _StopUIPlay();

            if (e.SelectedChart == TimeChart.ChartType.HourChart)
            {
                // For example, a click on hour 14 of the selected day gives that day at 14:00.
                // That time and camera are remembered so a later date change can return to hour
                // 14.
                DateTime select_date = DateAndTime.DateTimeTime(e.SelectedDate, e.Hour, 0);

                _last_selected_camera_id    = e.CameraID;
                _last_selected_camera_time  = select_date;

                SelectedCameraID            = _last_selected_camera_id;

                // Get the minutes
                _UpdateAndSelectMinuteBlock(e.CameraID, e.Hour);

                _SelectFirstMinuteImage(e.CameraID, select_date);
            }

            // A minute click only updates the remembered time. The remembered camera id stays the
            // one set by the last hour click or camera selection.
            if (e.SelectedChart == TimeChart.ChartType.MinuteChart)
            {
                _last_selected_camera_time = e.SelectedDate;

                Debug.WriteLine("Selected camera : " + e.CameraID.ToString() + ", time selected : " + e.SelectedDate.ToString() + "." + e.SelectedDate.ToString("fff"));

                _SelectFirstMinuteImage(e.CameraID, e.SelectedDate);
            }
        }

        /// <summary>
        /// Rebuilds the minute blocks for one camera and hour, then highlights selected_minute. The
        /// camera name labels are taken from the chart's currently selected camera, so a camera
        /// must already be selected on the chart.
        /// </summary>
        private void _UpdateAndSelectMinuteBlock(int camera_id, int selected_hour, int selected_minute = 0)
        {
            Debug.WriteLine("getting minutes");
            labelCameraName.Content     = _tc.GetCameraName(_tc.GetSelectedCameraID().Value);
            LabelCameraName2.Text       = (string)labelCameraName.Content;

            _tc.ClearMinuteBlocks();

            // The time is built from the calendar's selected date, the chart's selected hour and
            // selected_minute. For example, hour 14 and minute 5 give 14:05 on that date.
            DateTime selected_time      = DateAndTime.DateTimeTime(NVRCalendar.GetSelectedDate(), _tc.GetSelectedHour().Value, selected_minute);
            _tc.UpdateMinuteBlocks(Player.GetMinutes(Player.CurrentUser.Username, camera_id, selected_time));

            // With the default selected_minute of 0, the first minute block of the hour is
            // highlighted.
            _tc.SelectMinuteBlock(selected_minute);
        }

        /// <summary>
        /// Only asks the player for the image at or from this time. The picture arrives later
        /// through the GotFrame event and _player_GotFrame.
        /// </summary>
        private void _SelectFirstMinuteImage(int camera_id, DateTime selected_date)
        {
            Player.GetStartImage(camera_id, selected_date);
        }

        /// <summary>
        /// Rebuilds the whole view for a date. SelectDateOnShow gates it, and the flag is set back
        /// to true afterwards, so a caller can clear it to skip exactly one reload.
        /// </summary>
        public void ReLoadDate(DateTime select_date)
        {
            // Order matters: stop playback, clear the chart, refresh the month's day markers, and
            // select the date silently. Then the DateSelected handler is called directly, so the
            // chart is filled once rather than again by a calendar event.
            if (SelectDateOnShow)
            {
                // Set the Calendar date
                (NVRCalendar as BasicCalendar).SetDisplayedDate(select_date);

                Player.Play(FramePlayer.PlayDirection.Stop);
                _StopUIPlay();
                     
                _tc.ClearHourBlocks();
                _tc.ClearRows();

                _GetCameraNamesAndUpdateRows();

                _GetDays(select_date);

                (NVRCalendar as BasicCalendar).SelectDateWithoutEventTrigger(select_date);

                BasicCalendar.DateSelectionChangedEventArgs args    = new BasicCalendar.DateSelectionChangedEventArgs();
                args.Date                                           = select_date;

                // Calling the handler directly with fresh arguments means AttemptMoveToExactTime
                // keeps its default, so the camera is selected at hour 0 unless a last-selected
                // camera applies.
                NVRCalendar_DateSelected(NVRCalendar, args);
            }

            SelectDateOnShow = true;
        }

        /// <summary>
        /// Unlike most handlers this checks Player for null, so hosts can call it before a player
        /// is assigned.
        /// </summary>
        public void StopPlay()
        {
            if (Player != null)
                Player.Play(FramePlayer.PlayDirection.Stop);

            _StopUIPlay();
        }
        
        /// <summary>
        /// Paging the calendar stops playback and refreshes which days of the new month have
        /// recordings. The hour chart is left as it is.
        /// </summary>
        void NVRCalendar_MonthChanged(object sender, BasicCalendar.DateSelectionChangedEventArgs e)
        {
            Player.Play(FramePlayer.PlayDirection.Stop);
            _StopUIPlay();

            _GetDays(e.Date);
        }

        /// <summary>
        /// Jumps to a camera and exact time. SelectedCameraID makes NVRCalendar_DateSelected pick
        /// this camera, and AttemptMoveToExactTime makes it select the hour, minute and image of
        /// date_time rather than hour 0.
        /// </summary>
        public void SelectTime(int cameraid, DateTime date_time)
        {
            this.SelectedCameraID = cameraid;

            BasicCalendar.DateSelectionChangedEventArgs args    = new BasicCalendar.DateSelectionChangedEventArgs();
            args.Date                                           = date_time;

            // Set the attempt to move to exact time param to true
            // so the video player won't start at the start of the video but also prevent the date change event
            args.AttemptMoveToExactTime                         = true;

            // Event triggering is switched off around SetDisplayedDate so changing the calendar
            // page does not run NVRCalendar_DateSelected with default arguments. The handler is
            // instead called once with the exact-time arguments.
            NVRCalendar.TriggerDateSelectedEvent = false;
            (NVRCalendar as BasicCalendar).SetDisplayedDate(date_time);            
            NVRCalendar.TriggerDateSelectedEvent = true;

            _GetDays(args.Date);
            NVRCalendar_DateSelected(null, args);
        }

        /// <summary>
        /// Clicking a day without recordings empties the hour and minute blocks but keeps the
        /// camera rows.
        /// </summary>
        void NVRCalendar_DateWithNoDataSelected(object sender, BasicCalendar.DateSelectionChangedEventArgs e)
        {
            _tc.ClearHourBlocks();
            _tc.ClearMinuteBlocks();            
        }

        /// <summary>
        /// Fills the chart for a date and then picks a camera. An explicit SelectedCameraID is used
        /// first, then the last selected camera at its last hour and minute, and otherwise the
        /// first row that has hour data.
        /// </summary>
        void NVRCalendar_DateSelected(object sender, BasicCalendar.DateSelectionChangedEventArgs e)
        {
            textBlockDateSelector.Text = e.Date.ToLongDateString();

            Player.Play(FramePlayer.PlayDirection.Stop);
                        
            _StopUIPlay();

            _tc.SelectedDate = e.Date;

            _tc.ClearHourBlocks();
            _tc.ClearMinuteBlocks();

            _GetCameraNamesAndUpdateRows();                        

            // Maps camera id to that camera's hour flags for the date. Cameras missing from this
            // dictionary get no hour blocks.
            Dictionary<int, bool[]> cam_hour_data = _GetHours(e.Date);            
                        
            // Keys are display positions and values are camera ids. Sorting by position adds chart
            // rows in display-grid order. For example, positions {2:7, 0:4, 1:9} produce rows for
            // cameras 4, 9, then 7.
            Dictionary<int, int> temp = Player.GetDisplayPositions();

            _positions_sorted.Clear();

            foreach (KeyValuePair<int, int> value in temp.OrderBy(p => p.Key))
                _positions_sorted.Add(value);

            List<int> used_camera_ids   = new List<int>();

            // Only cameras that have both a display position and hour data get hour tooltips with
            // a sample image in this pass.
            foreach (KeyValuePair<int, int> kv in _positions_sorted)
            {
                int camera_id           = kv.Value;

                if (cam_hour_data.ContainsKey(camera_id))
                {
                    _tc.UpdateHourBlocks(camera_id, cam_hour_data[camera_id]);

                    used_camera_ids.Add(camera_id);

                    _tc.SetHourToolTip(cam_hour_data[camera_id], camera_id,
                        _GetCameraImageToolTipContent(Player.GetCameraName(camera_id), Player.GetSampleImage(camera_id)));
                }
            }

            // Make sure none of the hours have been missed
            foreach (int camera_id in cam_hour_data.Keys)
            {
                // Cameras with hour data but no display position are added after the positioned
                // ones, without hour tooltips.
                if (!used_camera_ids.Contains(camera_id))
                {
                    _tc.UpdateHourBlocks(camera_id, cam_hour_data[camera_id]);
                }
                
            }

            // num counts cameras in dictionary enumeration order, not by camera id. So a nameless
            // camera that is enumerated third is labelled "Camera #3" whatever its id is.
            int num     = 0;
            string cname = string.Empty;

            foreach (int camera_id in cam_hour_data.Keys)
            {
                num++;

                cname = Player.GetCameraName(camera_id);

                if (String.IsNullOrWhiteSpace(cname))
                    cname = "Camera #" + num.ToString();                                            

                _tc.SetCameraName(camera_id, cname);
                _tc.SetCameraNameToolTip(camera_id,
                    _GetCameraImageToolTipContent(Player.GetCameraName(camera_id), Player.GetSampleImage(camera_id)));
            }

            // Check to see if a previously selected camera id exists
            if (SelectedCameraID != null)
            {
                // The explicit request is remembered as the last selection and then cleared, so it
                // applies to one date change only.
                this._last_selected_camera_id   = SelectedCameraID.Value;
                _last_selected_camera_time      = e.Date;
                _SelectCamera(SelectedCameraID.Value, e.Date, e.AttemptMoveToExactTime);
                SelectedCameraID                = null;
            }
            else if (_last_selected_camera_id != null)
            {
                // Keeps the last hour and minute on the new date. For example, a last time of
                // 09:30 on the old day selects 09:30 on e.Date, with exact-time positioning.
                _SelectCamera(_last_selected_camera_id.Value, DateAndTime.DateTimeTime(e.Date, _last_selected_camera_time.Hour, _last_selected_camera_time.Minute), true);                
            }
            else
            {
                // Nothing previously selected, so select the first one with hour data                
                int? row_with_hours = _tc.GetFirstRowWithHourData();

                if (row_with_hours != null)
                {
                    // The row may not map to a camera id, and then nothing is selected and no
                    // image is requested.
                    int? camera_id = _tc.GetCameraIDFromRow(row_with_hours.Value);

                    if (camera_id != null)
                    {
                        _SelectCamera(camera_id.Value, e.Date);
                    }
                }                
            }
        }

        /// <summary>
        /// Currently only clears the chart rows. Rows come back as NVRCalendar_DateSelected adds
        /// hour blocks per camera.
        /// </summary>
        private void _GetCameraNamesAndUpdateRows()
        {
            // Just clear them the old ones, but retain the Camera IDs so they are added back in the same order as before
            _tc.ClearRows();
        }

        /// <summary>
        /// Asks the player which days in the month of selecteddate have recordings, for the current
        /// user, and passes that array to the calendar so it can mark those days.
        /// </summary>
        private void _GetDays(DateTime selecteddate)
        {
            // Get Days used in this date range using the server and update the date control
            bool[] month_data = Player.GetDays(Player.CurrentUser.Username, selecteddate);                        
            (NVRCalendar as BasicCalendar).UpdateDates(selecteddate, month_data, true);
        }

        /// <summary>
        /// Asks the player for per-camera hour flags for the current user on selecteddate, passing
        /// -1 as the camera argument, and returns the result unchanged.
        /// </summary>
        private Dictionary<int, bool[]> _GetHours(DateTime selecteddate)
        {
            Dictionary<int, bool[]> hours   = Player.GetHours(Player.CurrentUser.Username, -1, selecteddate);            
            return hours;
        }

        /// <summary>
        /// Each transport button sends one direction to the player and then mirrors it in the
        /// button highlighting.
        /// </summary>
        private void ButtonPlay_Click(object sender, RoutedEventArgs e)
        {
            Player.Play(FramePlayer.PlayDirection.Forward);

            _ShowPlayerButtonSelected(FramePlayer.PlayDirection.Forward);
        }

        /// <summary>
        /// Keeps both sets of transport buttons, the full bar and the ones suffixed 2, in step. All
        /// ten are reset to the saved colour, then the pair matching direction turns forest green.
        /// Stop highlights the pause pair.
        /// </summary>
        private void _ShowPlayerButtonSelected(FramePlayer.PlayDirection direction)
        {
            Brush selected_colour       = Brushes.ForestGreen;

            buttonPlay.Background       = _inactive_play_button_colour;
            ButtonPlayBack.Background   = _inactive_play_button_colour;
            ButtonPlayPause.Background  = _inactive_play_button_colour;
            ButtonPlaySingleBack.Background = _inactive_play_button_colour;
            ButtonPlaySingleForward.Background = _inactive_play_button_colour;

            buttonPlay2.Background          = _inactive_play_button_colour;
            ButtonPlayBack2.Background      = _inactive_play_button_colour;
            ButtonPlayPause2.Background     = _inactive_play_button_colour;
            ButtonPlaySingleBack2.Background = _inactive_play_button_colour;
            ButtonPlaySingleForward2.Background = _inactive_play_button_colour;

            if (direction == FramePlayer.PlayDirection.Forward)
            {
                buttonPlay.Background       = selected_colour;
                buttonPlay2.Background      = selected_colour;
            }
            if (direction == FramePlayer.PlayDirection.Reverse)
            {
                ButtonPlayBack.Background       = selected_colour;
                ButtonPlayBack2.Background      = selected_colour;
            }
            if (direction == FramePlayer.PlayDirection.SingleForward)
            {
                ButtonPlaySingleForward.Background  = selected_colour;
                ButtonPlaySingleForward2.Background = selected_colour;
            }
            if (direction == FramePlayer.PlayDirection.SingleReverse)
            {
                ButtonPlaySingleBack.Background     = selected_colour;
                ButtonPlaySingleBack2.Background    = selected_colour;
            }
            if (direction == FramePlayer.PlayDirection.Stop)
            {
                ButtonPlayPause.Background      = selected_colour;
                ButtonPlayPause2.Background     = selected_colour;
            }
        }
        
        /// <summary>
        /// Sets the highlighting to the pause pair without touching the player. It can be called
        /// from any thread.
        /// </summary>
        private void _StopUIPlay()
        {
            if (!buttonPlay.Dispatcher.CheckAccess())
            {
                // Invoke, unlike BeginInvoke, waits until the UI thread has updated the buttons
                // before returning.
                buttonPlay.Dispatcher.Invoke((Action)(() => { _ShowPlayerButtonSelected(FramePlayer.PlayDirection.Stop); }));
                return;
            }

            _ShowPlayerButtonSelected(FramePlayer.PlayDirection.Stop);
        }

        private delegate void _DisplayImageDelegate(ImageDisplayInfo image_info);
        /// <summary>
        /// Shows a frame and keeps the chart, labels and slider in step with it. Real frames also
        /// set ImageSnapshot.Tag, which the save-still, info, clip and slider handlers rely on.
        /// </summary>
        private void _DisplayImage(ImageDisplayInfo image_info)
        {
            
            
            // Marshals synchronously to the UI thread, so the player's calling thread waits until
            // the image has been applied.
            if (!ImageSnapshot.Dispatcher.CheckAccess())
            {
                ImageSnapshot.Dispatcher.Invoke(new _DisplayImageDelegate(_DisplayImage), image_info);
                return;
            }

            // Decodes the encoded image bytes from memory, using whatever format WPF detects in
            // the data.
            BitmapImage img                     = new BitmapImage();
            img.BeginInit();
            img.StreamSource = new MemoryStream(image_info.ImageData);
            img.EndInit();

            ImageSnapshot.Source                = img;


            // Message images such as the black placeholder from ClearInterface leave the chart and
            // slider alone and take the else branch, which clears the labels and Tag.
            if (image_info.State != ImageState.MessageImage)
            {
                ImageSnapshot.Tag               = image_info;
                labelTime.Content               = image_info.Time.ToString(new Constants().APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING);
                labelTime2.Text                 = (string)labelTime.Content;
                labelResolution.Content         = img.Width.ToString() + "x" + img.Height.ToString();                

                bool update_camera              = false;

                // Selected hour, minute and camera are read before any reselection, so the
                // comparison below is against what the chart showed before this frame.
                int? selected_hour              = _tc.GetSelectedHour();
                int? selected_minute            = _tc.GetSelectedMinute();

                int? camera_id                  = _tc.GetSelectedCameraID();

                if (selected_hour != null && camera_id != null)
                {
                    // For example, if the chart shows camera 3 at hour 10 and a frame from camera
                    // 3 at 11:02 arrives, the hour differs. The chart then moves to hour 11 and
                    // reloads minute blocks, which lets continuous playback cross hour boundaries.
                    update_camera = camera_id.Value != image_info.CameraID || selected_hour.Value != image_info.Time.Hour;
                }
                else
                    update_camera = true;

                if (update_camera)
                {
                    // First return all the other minutes back to normal state
                    _tc.SelectHourBlock(image_info.CameraID, image_info.Time.Hour, false);

                    // Minute blocks are loaded for the camera id read from the chart earlier, at
                    // the frame's time. With no camera selected, only the hour block is
                    // reselected.
                    if (camera_id != null)
                    {
                        // Load new blocks
                        _tc.UpdateMinuteBlocks(Player.GetMinutes(Player.CurrentUser.Username, camera_id.Value, image_info.Time));
                    }
                }

                // The slider follows playback only while the user is not dragging it, so incoming
                // frames do not fight a drag in progress.
                if (camera_id != null && image_info.MinutePositionInfo != null && !_slider_initiated_valuechange)
                {
                    SecondsSlider.Tag           = image_info.CameraID;

                    // The range is reset only when the frame count changes. For example,
                    // TotalFrames 600 gives a range of 0 to 600, and CurrentPosition 150 puts the
                    // thumb a quarter of the way along.
                    if (SecondsSlider.Maximum != image_info.MinutePositionInfo.TotalFrames)
                    {
                        SecondsSlider.Minimum   = 0;
                        SecondsSlider.Maximum   = (double)image_info.MinutePositionInfo.TotalFrames;
                    }

                    // Positions outside the current range are ignored instead of being clamped, so
                    // the thumb stays where it was.
                    if (image_info.MinutePositionInfo.CurrentPosition >= SecondsSlider.Minimum &&
                        image_info.MinutePositionInfo.CurrentPosition <= SecondsSlider.Maximum)
                    {
                        SecondsSlider.Value = (double)image_info.MinutePositionInfo.CurrentPosition;
                    }
                }

                // Select the new minute block
                _tc.SelectMinuteBlock(image_info.Time.Minute, false);
            }
            else
            {
                // labelTime2 is copied from labelTime in both branches so the compact player shows
                // the same text.
                labelTime.Content               = string.Empty;       
                labelTime2.Text                 = (string)labelTime.Content;
                labelResolution.Content         = string.Empty;
                ImageSnapshot.Tag               = null;
            }
        }

        private void ButtonPlayBack_Click(object sender, RoutedEventArgs e)
        {
            Player.Play(FramePlayer.PlayDirection.Reverse);

            _ShowPlayerButtonSelected(FramePlayer.PlayDirection.Reverse);
        }

        private void ButtonPlayPause_Click(object sender, RoutedEventArgs e)
        {
            Player.Play(FramePlayer.PlayDirection.Stop);

            _ShowPlayerButtonSelected(FramePlayer.PlayDirection.Stop);
        }

        private void ButtonPlaySingleBack_Click(object sender, RoutedEventArgs e)
        {
            Player.Play(FramePlayer.PlayDirection.SingleReverse);

            _ShowPlayerButtonSelected(FramePlayer.PlayDirection.SingleReverse);
        }

        private void ButtonPlaySingleForward_Click(object sender, RoutedEventArgs e)
        {
            Player.Play(FramePlayer.PlayDirection.SingleForward);

            _ShowPlayerButtonSelected(FramePlayer.PlayDirection.SingleForward);
        }

        /// <summary>
        /// The speed is truncated to an integer before it is shown and sent to the player. For
        /// example, 3.7 becomes 3.
        /// </summary>
        private void SliderPlaySpeed_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            TextBlockSpeed.Text         = "Speed : " + ((int)e.NewValue).ToString();
            lblMiniSpeed.Content        = TextBlockSpeed.Text;
            Player.SetPlaySpeed((int)e.NewValue);
        }       

        /// <summary>
        /// Builds a bookmark from the current frame for the host. It needs export permission, a
        /// displayed image, a selected camera, a BookmarkClicked subscriber and a last image of
        /// type ImageData.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            //Bookmark Image Button

            // Check permissions
            if (!Player.UserAuthorization(UserAccess.UserAuthority.ExportVideo, true))
                return;
            if (ImageSnapshot.Source != null)
            {
                // The state is read before playback is stopped, and the bookmark check below uses
                // that captured state.
                ImageState state = Player.LastImage().State;

                Player.Play(FramePlayer.PlayDirection.Stop);

                _StopUIPlay();

                // Only allow bookmarks if the current image is an ImageState.ImageData type and the player was stopped
                if (BookmarkClicked != null && _tc.GetSelectedCameraID() != null && state == ImageState.ImageData)
                {
                    // Start and end are both the last image's time, so the bookmark covers a
                    // single moment.
                    VideoBookmark bookmark      = new VideoBookmark();

                    bookmark.CreatedbyUsername  = Player.CurrentUser.Username;
                    bookmark.CameraName         = _tc.GetCameraName(_tc.GetSelectedCameraID().Value);
                    bookmark.CameraID           = _tc.GetSelectedCameraID().Value;
                    // Stores the player's camera number plus one. For example, a player number of
                    // 0 is stored as 1.
                    bookmark.CameraNumber       = Player.GetCameraNumber(bookmark.CameraID) + 1;
                    bookmark.StartDate          = Player.LastImage().Time;
                    bookmark.EndDate            = Player.LastImage().Time;
                    bookmark.SiteName           = "N/A";

                    ValriRen.WPF.Utilities.GraphicsHelper _gg = new ValriRen.WPF.Utilities.GraphicsHelper();
                    // The thumbnail is scaled to 177x100 from whatever is currently shown in
                    // ImageSnapshot.
                    bookmark.Snapshot           = _gg.ResizeBitmapSource((BitmapSource)ImageSnapshot.Source, new System.Windows.Size(177, 100));

                    BookmarkEventArgs args          = new BookmarkEventArgs();
                    args.Bookmark                   = bookmark;

                    BookmarkClicked(this, args);
                }
            }
            else
                System.Windows.Forms.MessageBox.Show("Select a time");
        }

        /// <summary>
        /// The splitter cursor override is not applied while the control shows the wait cursor, so
        /// a busy indication is not replaced.
        /// </summary>
        private void GridSplitter_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// The cursor direction is picked from the element's Name, so the XAML splitter names must
        /// stay "HorizontalSplitter" and "VerticalSplitter".
        /// </summary>
        private void GridSplitter_MouseEnter(object sender, MouseEventArgs e)
        {
            if ((sender as FrameworkElement).Name == "HorizontalSplitter")
            {
                if (this.Cursor != Cursors.Wait)
                    Mouse.OverrideCursor = Cursors.SizeNS;
            }
            if ((sender as FrameworkElement).Name == "VerticalSplitter")
            {
                if (this.Cursor != Cursors.Wait)
                    Mouse.OverrideCursor = Cursors.SizeWE;
            }
        }

        /// <summary>
        /// Walks up the logical tree from this control's parent until it reaches an element whose
        /// direct base type is Window, and returns it for use as a dialog owner.
        /// </summary>
        private Window GetTopParent()
        {
            DependencyObject parent = this.Parent;

            do
            {
                // The loop moves one level before its first check, so the immediate Parent itself
                // is never returned.
                parent = LogicalTreeHelper.GetParent(parent);
            }
            while (parent.GetType().BaseType != typeof(Window));

            return (parent as Window);
        }

        /// <summary>
        /// Saves the shown frame as a still. It needs export permission and a non-message image,
        /// which is signalled by a non-null Tag.
        /// </summary>
        private void btnSaveStill_Click(object sender, RoutedEventArgs e)
        {
            // Check permissions
            if (!Player.UserAuthorization(UserAccess.UserAuthority.ExportVideo, true))
                return;

            //
            // Save Still Image Button
            //                        
            if (ImageSnapshot.Source != null && ImageSnapshot.Tag != null)
            {
                // Playback stops first, so the saved picture and its Tag metadata describe the
                // same frame.
                Player.Play(FramePlayer.PlayDirection.Stop);

                _StopUIPlay();
                
                // Time and camera come from the Tag stored by _DisplayImage, not from
                // Player.LastImage, so they match the picture on screen.
                ImageDisplayInfo idi        = (ImageDisplayInfo)ImageSnapshot.Tag;

                VideoBookmark bookmark      = new VideoBookmark();
                bookmark.CameraID           = idi.CameraID;
                bookmark.CameraName         = _tc.GetCameraName(idi.CameraID);
                bookmark.CameraNumber       = Player.GetCameraNumber(idi.CameraID) + 1;
                bookmark.EndDate            = idi.Time;
                bookmark.Notes              = string.Empty;
                bookmark.SiteName           = "N/A";
                bookmark.SkippedFrames      = 0;
                bookmark.StartDate          = idi.Time;
                bookmark.CreatedbyUsername  = Player.CurrentUser.Username;

                

                // The zoom slider and scroll viewer are passed along with the image and owner
                // window, so the player helper can take the current zoom view into account.
                Player.SaveStillImage(bookmark, ImageSnapshot.Source, this.GetTopParent(), SliderZoom, scrollViewer);
            }
            else
                System.Windows.Forms.MessageBox.Show("No Image Selected", "Error", System.Windows.Forms.MessageBoxButtons.OK);
        }

        /// <summary>
        /// Stops playback and its highlighting, then raises ShowMenu for the host.
        /// </summary>
        private void btnSetup_Click(object sender, RoutedEventArgs e)
        {
            Player.Play(FramePlayer.PlayDirection.Stop);

            _StopUIPlay();

            EventHandler<EventArgs> handler = ShowMenu;
            if (handler != null)
                ShowMenu(this, new EventArgs());
        }

        /// <summary>
        /// Lets the user pick a viewing resolution for remote search. A negative connection id
        /// means no search connection yet, and then only a prompt to select a time is shown.
        /// </summary>
        private void btnResolution_Click(object sender, RoutedEventArgs e)
        {
            int connection_id = Player.GetConnectionID();

            // The dialog starts with the native resolution reported for the last search image and
            // the currently displayed WxH text from labelResolution.
            if (connection_id >= 0)
            {
                string current_native_resolution = Player.GetLastSearchImageResolution(connection_id);                

                ResolutionWindow h = new ResolutionWindow();
                h.NativeResolution = current_native_resolution;
                h.ViewResolution = (string)labelResolution.Content;

                h.Owner = this.GetTopParent();
                h.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // ShowDialog returns true only when the dialog was accepted. Cancelling leaves the
                // resolution unchanged.
                if (h.ShowDialog().Value)
                {
                    // Update the selected resolution                    
                    Player.SetRemoteSearchViewingResolution(connection_id, h.ViewResolution);

                    // If the system is not playing then reselect the same image, otherise let the player grab the next image
                    // in the selected resolution
                    if (!Player.IsPlaying())
                    {
                        // When paused on a real frame, that frame is requested again so it reloads
                        // at the new resolution. During playback the next frames arrive at the new
                        // resolution anyway.
                        if (_tc.GetSelectedCameraID() != null && Player.LastImage().State == ImageState.ImageData)
                        {
                            // A image is selected so reselect the image again (to reload it in the new resolution), but don't worry if no data was reloaded
                            Player.GetStartImage(_tc.GetSelectedCameraID().Value, Player.LastImage().Time);
                        }
                    }
                }
                            
            }
            else
                System.Windows.Forms.MessageBox.Show("Please select a time first.");
        }

        /// <summary>
        /// Fills the "gridSearchTimeChartToolTip" resource with a camera name and sample image and
        /// returns that grid. It sets the first direct Image child and the first direct TextBlock
        /// child it finds.
        /// </summary>
        private object _GetCameraImageToolTipContent(string title, BitmapSource image)
        {
            Grid tooltip                        = (Grid)this.FindResource("gridSearchTimeChartToolTip");            
            bool found_image                    = false;
            bool found_text                     = false;

            foreach (UIElement ui in tooltip.Children)
            {
                // Exact type comparison is used, so children of derived types are not matched.
                if (ui.GetType() == typeof(System.Windows.Controls.Image))
                {
                    (ui as System.Windows.Controls.Image).Source = image;
                    found_image = true;
                }

                if (ui.GetType() == typeof(TextBlock))
                {
                    (ui as TextBlock).Text      = title;
                    found_text                  = true;
                }

                // Scanning stops as soon as both an image and a text block have been filled.
                if (found_image & found_text)
                {
                    break;
                }                
            }
            return tooltip;
        }
                
        /// <summary>
        /// Opens a borderless, single-click camera picker anchored to the bottom-right corner of
        /// the search grid and selects the chosen camera on the calendar's current date.
        /// </summary>
        private void btnSelectCamera_Click(object sender, RoutedEventArgs e)
        {
            WindowCameraSelection wcs                   = new WindowCameraSelection();
            wcs.Owner                                   = this.GetTopParent();
            wcs.SingleClickSelection                    = true;
            wcs.Height                                  = wcs.Owner.ActualHeight / 2.0;
            wcs.WindowStyle                             = WindowStyle.None;
            wcs.BorderThickness                         = new Thickness(1);

            // PointToScreen gives device pixels. TransformFromDevice converts them to the
            // device-independent units used by window Top and Left.
            Point p                         = GridSearch.PointToScreen(new Point(0, 0));
            PresentationSource presentation = PresentationSource.FromVisual(this);
            Point point_abs_full            = presentation.CompositionTarget.TransformFromDevice.Transform(p);

            // For example, a grid at (100, 50) measuring 800x600, with a 300-high and 400-wide
            // picker, gives Top 350 and Left 500, lining up the picker's corner with the grid's
            // corner.
            wcs.Top                         = point_abs_full.Y + this.GridSearch.ActualHeight - wcs.Height;
            wcs.Left                        = point_abs_full.X + GridSearch.ActualWidth - wcs.Width;

            // Get the sample images for each camera            
            foreach (KeyValuePair<int, int> kv in _positions_sorted)
            {
                // Cameras are listed in display-position order, and any camera without a sample
                // image is left out of the picker.
                BitmapSource image  = Player.GetSampleImage(kv.Value);

                if (image != null)
                    wcs.AddSampleImage(kv.Value, image, Player.GetCameraName(kv.Value), false);
            }

            // ShowDialog returns true only when a camera was picked. Otherwise the current
            // selection stays.
            if (wcs.ShowDialog().Value)
            {
                this._SelectCamera(wcs.SelectedImageID, NVRCalendar.GetSelectedDate());
            }
        }
        
        /// <summary>
        /// Selects a camera on the chart and requests its first image. By default it goes to hour
        /// 0, minute 0 of date. With attempt_move_to_exact_time it goes to the hour and minute of
        /// date and asks for an image at date itself.
        /// </summary>
        private void _SelectCamera(int camera_id, DateTime date, bool attempt_move_to_exact_time = false)
        {            
            // The hour is read back from the chart afterwards rather than trusting the requested
            // value, and nothing further happens if the chart reports no selected hour.
            if (!attempt_move_to_exact_time)
                _tc.SelectHourBlock(camera_id, 0);
            else
                _tc.SelectHourBlock(camera_id, date.Hour);

            // Get the selected hour after the block has been selected
            int? selected_hour              = _tc.GetSelectedHour();
            
            if (selected_hour != null)
            {                        
                // Retreive the minutes blocks for this hour
                _UpdateAndSelectMinuteBlock(camera_id, selected_hour.Value, attempt_move_to_exact_time ? date.Minute : 0);

                if (selected_hour != null)
                {                    
                    // Get the selected minute after the block has been selected
                    int? selected_minute    = _tc.GetSelectedMinute();

                    // When no minute block ends up selected, no image is requested and the
                    // previous picture stays.
                    if (selected_minute != null)
                    {
                        // In exact mode the full time, including seconds, goes to the player.
                        // Otherwise the request is for the start of the selected minute.
                        if (attempt_move_to_exact_time)
                            _SelectFirstMinuteImage(camera_id, date);
                        else
                            _SelectFirstMinuteImage(camera_id, DateAndTime.DateTimeTime(date, selected_hour.Value, selected_minute.Value));
                    }
                }
            }            
        }

        /// <summary>
        /// Stops playback and raises OpenFile for the host. The button highlighting is not reset
        /// here.
        /// </summary>
        private void btnOpenFile_Click(object sender, RoutedEventArgs e)
        {
            Player.Play(FramePlayer.PlayDirection.Stop);

            EventHandler<EventArgs> handler = OpenFile;

            if (handler != null)
            {                
                handler(this, new EventArgs());
            }
        }

        /// <summary>
        /// Stops playback and raises ViewInFileBookmarks for the host.
        /// </summary>
        private void btnViewBookmarks_Click(object sender, RoutedEventArgs e)
        {
            Player.Play(FramePlayer.PlayDirection.Stop);

            EventHandler<EventArgs> handler = ViewInFileBookmarks;

            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        /// <summary>
        /// Raises SecondsSliderValueChanged only for user-driven moves while a frame is shown,
        /// sending the slider value together with the shown frame's time.
        /// </summary>
        private void SliderTrackBar_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            if (_slider_initiated_valuechange && ImageSnapshot.Tag != null)
            {
                if (SecondsSliderValueChanged != null)
                {
                    SecondsSliderValueChangedEventArgs args = new SecondsSliderValueChangedEventArgs();
                    args.SecondsSliderValue     = SecondsSlider.Value;
                    args.Time                   = ((ImageDisplayInfo)ImageSnapshot.Tag).Time;

                    SecondsSliderValueChanged(sender, args);
                }
            }            
        }

        /// <summary>
        /// Preview events fire before the slider handles the press, so the flag is already set when
        /// the resulting ValueChanged arrives.
        /// </summary>
        private void SecondsSlider_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            _slider_initiated_valuechange = true;
        }

        private void SecondsSlider_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            _slider_initiated_valuechange = false;
        }

        /// <summary>
        /// Sends the shown frame's time, camera, picture and data file name to the host. It does
        /// nothing if no real frame is shown.
        /// </summary>
        private void btnImageInfo_Click(object sender, RoutedEventArgs e)
        {
            if (ImageSnapshot.Tag != null)
            {
                if (InformationButtonClicked != null)
                {
                    ImageInformationEventArgs args  = new ImageInformationEventArgs();
                    args.Time                       = ((ImageDisplayInfo)ImageSnapshot.Tag).Time;
                    args.CameraID                   = ((ImageDisplayInfo)ImageSnapshot.Tag).CameraID;
                    args.Snapshot                   = ImageSnapshot.Source;
                    args.DataFilename               = ((ImageDisplayInfo)ImageSnapshot.Tag).DatafileName;

                    InformationButtonClicked(this, args);
                }
            }
        }

        /// <summary>
        /// Like the info button but without the data file name. It needs both a picture and a Tag.
        /// </summary>
        private void btnPlayerCreateClip_Click(object sender, RoutedEventArgs e)
        {
            if (ImageSnapshot.Source != null && ImageSnapshot.Tag != null)
            {
                if (CreateClipButtonClicked != null)
                {
                    ImageInformationEventArgs args  = new ImageInformationEventArgs();
                    args.Time                       = ((ImageDisplayInfo)ImageSnapshot.Tag).Time;
                    args.CameraID                   = ((ImageDisplayInfo)ImageSnapshot.Tag).CameraID;
                    args.Snapshot                   = ImageSnapshot.Source;

                    CreateClipButtonClicked(this, args);
                }
            }
            else
                System.Windows.Forms.MessageBox.Show("No Time Selected", "Error", System.Windows.Forms.MessageBoxButtons.OK);
        }

        /// <summary>
        /// Carries the slider value and the time of the frame shown when the user moved the slider.
        /// </summary>
        public class SecondsSliderValueChangedEventArgs
        {
            public double SecondsSliderValue { get; set; }
            public System.DateTime Time { get; set; }
        }

        /// <summary>
        /// Time starts as null. The handlers here always fill it from the shown frame's Tag.
        /// </summary>
        public class ImageInformationEventArgs
        {
            public ImageInformationEventArgs()
            {
                Time = null;
            }
            public int CameraID { get; set; }
            public DateTime? Time { get; set; }
            public ImageSource Snapshot { get; set; }
            public string DataFilename { get; set; }
        }

        /// <summary>
        /// With an empty name, any open window of type T counts. Otherwise only a window of that
        /// type whose Name matches exactly.
        /// </summary>
        private bool _IsWindowOpen<T>(string name = "") where T : Window
        {
        return string.IsNullOrEmpty(name) ? Application.Current.Windows.OfType<T>().Any() : Application.Current.Windows.OfType<T>().Any(w => w.Name.Equals(name));
        }

        #region Objects
        
        /// <summary>
        /// Everything _DisplayImage needs for one frame. It is kept in ImageSnapshot.Tag while a
        /// real frame is shown.
        /// </summary>
        private class ImageDisplayInfo
        {
            public int CameraID { get; set; }
            public byte[] ImageData { get; set; }            
            public DateTime Time { get; set; }
            public string Message { get; set; }
            public ImageState State { get; set; }
            public string DatafileName { get; set; }
            public MinutePositionInformation MinutePositionInfo { get; set; }
        }
        #endregion

        /// <summary>
        /// A small object to remeber the last camera selected and the time
        /// </summary>
        private class LastSelectedCameraInformation
        {
            public int CameraID { get; set; }
            public DateTime Date { get; set; }
            public int GetHour()
            { return Date.Hour; }
            public int GetMinute()
            { return Date.Minute; }
        }

        /// <summary>
        /// Opens a single non-modal area search window for the selected camera, starting at the
        /// last image's time. It needs a displayed image, a selected camera and a last image of
        /// type ImageData.
        /// </summary>
        private void BtnAreaSearch_Click(object sender, RoutedEventArgs e)
        {
            if (ImageSnapshot.Source != null)
            {
                ImageState state = Player.LastImage().State;

                Player.Play(FramePlayer.PlayDirection.Stop);

                _StopUIPlay();
                if (_tc.GetSelectedCameraID() != null && state == ImageState.ImageData)
                {
                    // Only one window named "WAS" may be open at a time. A second click shows a
                    // message instead.
                    if (!_IsWindowOpen<WindowAreaSearch>("WAS"))
                    {
                        WindowAreaSearch wasearch       = new WindowAreaSearch();
                        wasearch.StartTime              = Player.LastImage().Time;
                        // The search covers 72 hours from the start time.
                        wasearch.Duration               = new TimeSpan(72, 0, 0);                        
                        wasearch.CameraID               = _tc.GetSelectedCameraID().Value;
                        wasearch.AreaSearchUIHelper     = AreaSearchUIHelper;
                        wasearch.GoToTimeSelected       += Was_GoToTimeSelected;
                        wasearch.Owner                  = this.GetTopParent();
                        wasearch.WindowStartupLocation  = WindowStartupLocation.CenterOwner;
                        wasearch.Width                  = 600;
                        wasearch.Topmost                = true;
                        wasearch.WindowStyle            = WindowStyle.ToolWindow;
                        wasearch.ResizeMode             = ResizeMode.CanResizeWithGrip;
                        // Show, not ShowDialog, keeps this control usable while the window is
                        // open. Results come back through Was_GoToTimeSelected.
                        wasearch.Show();                        
                    }
                    else
                        System.Windows.Forms.MessageBox.Show("Area Search Window Already Open.");
                }
            }
            else
                System.Windows.Forms.MessageBox.Show("Select a time");
        }

        /// <summary>
        /// Jumps to the time picked in the area search window for its camera.
        /// </summary>
        private void Was_GoToTimeSelected(object sender, WindowAreaSearch.GotoTimeSelectedEventArgs e)
        {
            // The time is moved back one millisecond before selecting. For example, 10:15:30.000
            // becomes 10:15:29.999, which SelectTime then uses with exact-time positioning.
            this.SelectTime(e.CameraID, e.Time.Subtract(new TimeSpan(0, 0, 0, 0, 1)));
        }

        // Switch The main view to the central server                        
        public event EventHandler<System.Windows.RoutedEventArgs> SwitchToSearchTabEvent;
        /// <summary>
        /// Move to central server in full search view and search the currently selected image
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnSFullSearch_Click(object sender, RoutedEventArgs e)
        {
            // Storing the last image's time here makes the next InitSearch skip its date reload,
            // so the target view can keep this time.
            SelectedTime = Player.LastImage().Time;

            // Copying the event to a local before the null check keeps the check and the call on
            // the same delegate.
            EventHandler<System.Windows.RoutedEventArgs> handler = SwitchToSearchTabEvent;

            if (handler != null)
                SwitchToSearchTabEvent(sender, e);
        }

        private void LabelDate_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
           
        }

        private void LabelDate_MouseLeave(object sender, MouseEventArgs e)
        {
            
        }

        private void LabelDate_MouseEnter(object sender, MouseEventArgs e)
        {
            
        }

        private void Tooltip_MouseLeave(object sender, MouseEventArgs e)
        {
           
        }

        /// <summary>
        /// The calendar is moved out of gridCalendar into the tooltip popup. A WPF element can have
        /// only one logical parent, so it must be removed first.
        /// </summary>
        private void Tooltip_Opened(object sender, EventArgs e)
        {
            gridCalendar.Children.Remove(this.NVRCalendar as BasicCalendar);

            tooltip.Child = this.NVRCalendar as BasicCalendar;

            NVRCalendar.Background = Brushes.White;
        }

        private void LabelDate_GotFocus(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// A click on the date label opens the popup, whose Opened handler moves the calendar into
        /// it.
        /// </summary>
        private void LabelDate_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.tooltip.IsOpen = true;
        }

        /// <summary>
        /// Null until a camera is chosen on the chart. Once set, InitSearch and
        /// NVRCalendar_DateSelected return to this camera.
        /// </summary>
        private int? _last_selected_camera_id = null;
        /// <summary>
        /// Starts as the default DateTime value. Only its hour and minute are reused when a new
        /// date is selected.
        /// </summary>
        private DateTime _last_selected_camera_time = new DateTime();
    }
}
