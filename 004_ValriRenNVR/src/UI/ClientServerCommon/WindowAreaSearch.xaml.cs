/*
 * Runs a motion search over one camera's recorded video inside a time range, driven by an
 * area-search helper object. On load it fills the skip and interval combos, computes the range
 * from StartTime and Duration, hands the image grid and undo button to the helper, subscribes to
 * its image events and shows the first frame. Save starts a scan from _start_time to _end_time.
 * Each image event updates the time label, lists the time if motion was found and advances
 * _start_time. Picking a listed time stops the scan and shows that frame; Go To raises
 * GoToTimeSelected, and closing stops and disposes the helper.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for WindowAreaSearch.xaml
    /// </summary>
    public partial class WindowAreaSearch : Window
    {
        /// <summary>
        /// Must be assigned before the window loads, because the Loaded and Closing handlers use it
        /// without a null check.
        /// </summary>
        public IAreaSearchUIHelper AreaSearchUIHelper { get; set; }
        public event EventHandler<GotoTimeSelectedEventArgs> GoToTimeSelected;
        public DateTime StartTime { get; set;}
        public TimeSpan Duration { get; set;}
        public int CameraID {get; set; }
        public bool ShowUndoButton {get; set;}
        /// <summary>
        /// Marks where the next scan begins; each image event moves it forward, while _end_time is
        /// fixed at load.
        /// </summary>
        private DateTime _start_time;
        private DateTime _end_time;
    
        public WindowAreaSearch()
        {
            InitializeComponent();
            ShowUndoButton = false;
            this.Loaded += new RoutedEventHandler(WindowAreaSearch_Loaded);

            listboxMotionTimes.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(ListboxMotionTimes_SelectionChanged);
            // Hooked to Closing, so the helper is stopped and disposed before the window actually
            // closes.
            this.Closing += new System.ComponentModel.CancelEventHandler(WindowAreaSearch_Closed);

        }
        private void WindowAreaSearch_Closed(object sender, EventArgs e)
        {
            AreaSearchUIHelper.Stop();        
            AreaSearchUIHelper.DisposeOf();
        }

        /// <summary>
        /// Image events may arrive off the UI thread. The method re-invokes itself synchronously on
        /// the dispatcher, so the second call takes the else branch.
        /// </summary>
        private void AreaSearchUIHelper_GotImageEvent(object sender, MotionImageDisplayInfoEventArgs e) 
        {
            if (!this.labelTime.Dispatcher.CheckAccess())
            {
                this.labelTime.Dispatcher.Invoke(new Action<object, MotionImageDisplayInfoEventArgs>(AreaSearchUIHelper_GotImageEvent), sender, e);
            }
            else
            {
                this.labelTime.Content = e.Time.ToString(new Constants().APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING);
                if (e.MotionDetected)
                    this.listboxMotionTimes.Items.Add(new ListBoxtimeItem(e.Time));
                // Because _start_time follows the last frame seen, a later Save resumes from there
                // instead of restarting at the range start.
                _start_time = e.Time;
            }
        }

        private void WindowAreaSearch_Loaded(object sender, RoutedEventArgs e)
        {            
            // ShowUndoButton is read only here, so it must be set before the window is shown.
            this.ButtonUndo.Visibility = this.ShowUndoButton ? Visibility.Visible : Visibility.Collapsed;
            //comboSkip
            for (int i = 0; i < 30; ++i)
            {
                comboSkip.Items.Add(i);
            }
            comboSkip.SelectedIndex = 0;
            //comboMotionInterval
            for (int i = 0; i < 121; ++i)
            {
                comboMotionInterval.Items.Add(i);
            }
            comboMotionInterval.SelectedIndex = 0;
            _start_time = this.StartTime;
            _end_time = this.StartTime.Add(Duration);
            
            // The helper receives the window, its UI elements and the event subscription before
            // its points are cleared and the start image is requested.
            this.AreaSearchUIHelper.SetOwnerWindow(this);
            this.AreaSearchUIHelper.SetUIElements(this.GridImageSurface, this.ButtonUndo);
            this.AreaSearchUIHelper.GotImageEvent += new EventHandler<MotionImageDisplayInfoEventArgs>(AreaSearchUIHelper_GotImageEvent);
            this.AreaSearchUIHelper.ClearAllMotionPoints();
            this.AreaSearchUIHelper.SetStartImage(CameraID, _start_time);
            this.listboxMotionTimes.Items.Clear();
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            // Answering No keeps the existing entries, and new detections are appended after them.
            if (listboxMotionTimes.Items.Count > 0)
            {
                if (MessageBox.Show(this,"Clear Motion Time List?", "Restart", MessageBoxButton.YesNo, MessageBoxImage.Question)== MessageBoxResult.Yes)
                {
                    this.listboxMotionTimes.Items.Clear();                
                }
            }
            // Disables the buttons while scanning; Stop, choosing a list entry and Go To enable
            // them again. The Stop button is not in this set, so it stays usable during a scan.
            _EnableButtons(false);
            // Copies the current combo values into the helper before starting, so the scan uses
            // what the combos show even if no change event fired.
            this.AreaSearchUIHelper.SkipFrames = comboSkip.SelectedItem == null ? 0 : (int)comboSkip.SelectedItem;
            this.AreaSearchUIHelper.MotionIntervalDelaySeconds = comboMotionInterval.SelectedItem == null ? new TimeSpan(0) : new TimeSpan(0, 0, (int)comboMotionInterval.SelectedItem);
            this.AreaSearchUIHelper.UpdateMotionTriggerPoints(null, 0.06f);
            // The duration is whatever remains of the range. For example, with a range of
            // 10:00–11:00 and frames already seen up to 10:20, the scan starts at 10:20 and runs
            // for 40 minutes.
            this.AreaSearchUIHelper.Start(CameraID, _start_time, _end_time.Subtract(_start_time));
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ButtonClear_Click(object sender, RoutedEventArgs e)
        {
            this.AreaSearchUIHelper.ClearAllMotionPoints();
        }

        private void ButtonSelectAll_Click(object sender, RoutedEventArgs e)
        {
            this.AreaSearchUIHelper.SelectAllMotionPoints();
        }

        
        private void ButtonUndo_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ListboxMotionTimes_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (listboxMotionTimes.SelectedItem != null)
            {
                this.AreaSearchUIHelper.Stop();
                this.AreaSearchUIHelper.SetStartImage(this.CameraID, ((ListBoxtimeItem)listboxMotionTimes.SelectedItem).Time);
                _EnableButtons(true);
            }
        }
        private void ButtonGoTo_Click(object sender, RoutedEventArgs e)
        {
            // Re-runs the selection logic with null arguments so the selected frame is shown. The
            // event is raised only when it has a subscriber and an entry is selected.
            ListboxMotionTimes_SelectionChanged(null, null);
            // Copies the delegate locally so the null check and the call see the same handler.
            EventHandler<GotoTimeSelectedEventArgs> handler = GoToTimeSelected;
            if ((handler != null) && (listboxMotionTimes.SelectedItem != null))
            {
                _EnableButtons(true);
                GotoTimeSelectedEventArgs args = new GotoTimeSelectedEventArgs(this.CameraID, ((ListBoxtimeItem)listboxMotionTimes.SelectedItem).Time);
                handler(this, args);
            }
        }
        private void ListboxMotionTimes_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (listboxMotionTimes.SelectedItem != null)
            {
                this.AreaSearchUIHelper.Stop();
                this.AreaSearchUIHelper.SetStartImage(this.CameraID, ((ListBoxtimeItem)listboxMotionTimes.SelectedItem).Time);
                _EnableButtons(true);
            }
        }

        private void ButtonExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ButtonStop_Click(object sender, RoutedEventArgs e)
        {
            this.AreaSearchUIHelper.Stop();
            _EnableButtons(true);
        }

        private void _EnableButtons(bool enable)
        {
            ButtonSave.IsEnabled = enable;
            ButtonClear.IsEnabled = enable;
            ButtonSelectAll.IsEnabled = enable;
            ButtonUndo.IsEnabled = enable;
        }

        /// <summary>
        /// Keeps the DateTime for navigation, while ToString gives the list text in the same format
        /// as the time label.
        /// </summary>
        private class ListBoxtimeItem
        {
            public DateTime Time {get; set;}
            public ListBoxtimeItem(DateTime time)
            {
                Time = time;
            }
            public override string ToString()
            {
                return Time.ToString(new Constants().APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING);
            }
        }

        /// <summary>
        /// Pushes a new skip count to the helper as soon as the selection changes, not only when
        /// Save is clicked.
        /// </summary>
        private void ComboSkip_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboSkip.SelectedItem != null)
            {
                this.AreaSearchUIHelper.SkipFrames = (int)comboSkip.SelectedItem;
            }
        }

        private void ComboMotionInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboMotionInterval.SelectedItem != null)
            {
                this.AreaSearchUIHelper.MotionIntervalDelaySeconds = new TimeSpan(0, 0, (int)comboMotionInterval.SelectedItem);
            }
        }

        /// <summary>
        /// Carries the camera and the chosen time to GoToTimeSelected subscribers.
        /// </summary>
        public class GotoTimeSelectedEventArgs : EventArgs
        {
            public int CameraID { get; set;}
            public DateTime Time { get; set;}
            public GotoTimeSelectedEventArgs(int cameraid, DateTime time)
            {
                this.CameraID = cameraid;
                this.Time = time;
            }
        }
    }
}
