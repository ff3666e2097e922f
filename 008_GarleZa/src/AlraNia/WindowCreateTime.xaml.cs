/*
 * A WPF dialog collects when a clip should be created and when it should be downloaded or
 * uploaded. It checks those times against the clock and writes the results into a property bag
 * that the caller reads once DialogResult is true. The caller sets CreateParameters and IsServer
 * before showing the window, because the Loaded handler reads both to hide option groups and
 * resize. On OK, a future time is stored as a delay and "never" becomes a delay far in the future.
 * For a local download that is not an upload, a save dialog also records the output name and
 * folder. BookmarkDisplay wraps a video bookmark for data binding, passing most properties through
 * to it and raising notifications so the action button label follows progress and scheduling.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.ComponentModel;


using ValriRen.Utilities;
using ValriRen.Utilities.File;

using ValriRen.NVR.Utilities;

using System.Windows.Forms;
using ValriRen.NVR.VideoDatabase;
using Xceed.Wpf.Toolkit;

namespace AlraNia
{
    /// <summary>
    /// Interaction logic for WindowCreateTime.xaml
    /// </summary>
    public partial class WindowCreateTime : Window
    {
        /// <summary>
        /// Shared with the caller in both directions. It is read for the "downloadonly",
        /// "uploadonly" and "outputfilename" hints, and written with "createdelay",
        /// "downloaddelay", "outputfilename" and "localpath". A bag assigned after Loaded has fired
        /// is not checked for the hints.
        /// </summary>
        public BasicPropertyBag CreateParameters { get; set; }
        /// <summary>
        /// When true, the download options are hidden and no save-as dialog is shown on OK.
        /// </summary>
        public bool IsServer { get; set; } //Local or video server

        public WindowCreateTime()
        {
            InitializeComponent();

            CreateParameters = new BasicPropertyBag();
            IsServer = true; //default

            // Setup waits for Loaded so that CreateParameters and IsServer values assigned after
            // construction but before the window is shown are taken into account.
            Loaded += WindowCreateTime_Loaded;
        }

        private void WindowCreateTime_Loaded(object sender, RoutedEventArgs e)
        {
            // Both groups start on "now". The date checks in ButtonOk_Click only run for a group
            // whose "later" radio is picked.
            RadioCreateNow.IsChecked = true;
            RadioDownloadNow.IsChecked = true;

            // server = cant choose download option
            if (IsServer == true) 
            {
                GridDownloadOptions.Visibility = Visibility.Hidden;
                // If downloadonly or uploadonly is also set, the block below overrides this with
                // 235.
                this.Height = 205;
            }

            // determine of upload or download
            if (CreateParameters.Get<bool>("downloadonly", false) || CreateParameters.Get<bool>("uploadonly", false))
            {
                // For transfer-only requests the create step does not apply, and "never" is hidden
                // so either now or later must be chosen.
                GridCreateOptions.Visibility = Visibility.Hidden;
                labelThen.Visibility = Visibility.Hidden;
                RadioDownloadNever.Visibility = Visibility.Hidden;
                this.Height = 235;

                if (CreateParameters.Get<bool>("uploadonly", false))
                {
                    RadioDownloadNow.Content = "Upload Now";
                    RadioDownloadLater.Content = "Upload Later";
                }

                // remove the transfer manager hint
                CreateParameters.Remove("downloadonly");
            }

            // initial calendar values
            PickerCreateStartDate.DisplayDate = DateTime.Now;
            PickerCreateStartDate.Text = DateTime.Now.ToString();
            PickerCreateStartTime.Value = DateTime.Now;

            PickerDownloadStartDate.DisplayDate = DateTime.Now;
            PickerDownloadStartDate.Text = DateTime.Now.ToString();
            PickerDownloadStartTime.Value = DateTime.Now;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a modal window and hands false back to the caller.
            this.DialogResult = false;
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // Failures are gathered across all checks, so both invalid times can each show a
            // message in one click while the window stays open.
            bool bad = false;

            //create clip now or later

            // create time radio option
            if ((bool)RadioCreateLater.IsChecked)
            {
                // Each empty picker falls back to the current moment, so the .Value reads in the
                // DateTimeTime call do not throw.
                if (!PickerCreateStartTime.Value.HasValue)
                {
                    PickerCreateStartTime.Value = DateTime.Now;
                }

                if (!PickerCreateStartDate.SelectedDate.HasValue)
                {
                    PickerCreateStartDate.SelectedDate = DateTime.Now;
                }
                // The date comes from the date picker and only the hour and minute from the time
                // picker; a picked 14:30:45 contributes just 14 and 30.
                DateTime startTime = ValriRen.Utilities.DateAndTime.DateTimeTime(PickerCreateStartDate.SelectedDate.Value, PickerCreateStartTime.Value.Value.Hour, PickerCreateStartTime.Value.Value.Minute, 0);

                // Only a strictly later time is stored. An earlier or equal one leaves createdelay
                // unset and keeps the dialog open.
                if (startTime > DateTime.Now)
                {
                    CreateParameters.Set("createdelay", startTime);
                }
                else
                {
                    bad = true;
                    System.Windows.Forms.MessageBox.Show("Create delay time invalid.\r\nMust be greater than present time.", "Invalid Time");
                }
            }

            // download (cloud upload) time radio option
            if ((bool)RadioDownloadLater.IsChecked)
            {
                if (!PickerDownloadStartTime.Value.HasValue)
                {
                    PickerDownloadStartTime.Value = DateTime.Now;
                }

                if (!PickerDownloadStartDate.SelectedDate.HasValue)
                {
                    PickerDownloadStartDate.SelectedDate = DateTime.Now;
                }
                DateTime startTime = ValriRen.Utilities.DateAndTime.DateTimeTime(PickerDownloadStartDate.SelectedDate.Value, PickerDownloadStartTime.Value.Value.Hour, PickerDownloadStartTime.Value.Value.Minute, 0);

                if (startTime > DateTime.Now)
                {
                    // The same key is used when uploadonly is set, since in that case only the
                    // radio labels change.
                    CreateParameters.Set("downloaddelay", startTime);
                }
                else
                {
                    bad = true;
                    System.Windows.Forms.MessageBox.Show("Download delay time invalid.\r\nMust be greater than present time.", "Invalid Time");
                }
            }

            if ((bool)RadioDownloadNever.IsChecked)
            {
                // "Never" is written as a downloaddelay 100 years ahead, with no separate flag in
                // the bag.
                CreateParameters.Set("downloaddelay", DateTime.Now.AddYears(100));
            }

            if (!bad)
            {
                // chosen path for where to download clip or use existing downloaded file
                if (!(bool)RadioDownloadNever.IsChecked && !IsServer && !CreateParameters.Get<bool>("uploadonly", false))
                {
                    bad = string.IsNullOrWhiteSpace(GetSaveAsFilename());
                }
            }

            if (!bad)
            {
                this.DialogResult = true;
            }
        }

        /// <summary>
        /// Shows a save-file dialog seeded from "outputfilename". On confirmation it stores the
        /// cleaned file name and its folder separately as "outputfilename" and "localpath" and
        /// returns the name. It returns an empty string when cancelled.
        /// </summary>
        public string GetSaveAsFilename()
        {
            string filename = string.Empty;

            // Configure save file dialog box
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            // Existence checks are off because the chosen file is a target to be written.
            dlg.CheckFileExists = false;
            dlg.CheckPathExists = false;

            // use filename passed in
            dlg.FileName = CreateParameters.Get<string>("outputfilename", string.Empty);

            string extension = System.IO.Path.GetExtension(dlg.FileName);

            if (string.IsNullOrEmpty(extension))
            {
                // For example, "clip.MP4" gives ".MP4", lowered to ".mp4", and selects filter 1.
                // "clip" has no extension, becomes ".*" and selects filter 2, the All Files entry.
                extension = ".*";
            }
            extension = extension.ToLower();
            if (extension.Contains("mp4"))
            {
                dlg.DefaultExt = "*.mp4";
                dlg.FilterIndex = 1;
            }
            else
            {
                dlg.DefaultExt = "*.*";
                dlg.FilterIndex = 2;
            }
            // FilterIndex is 1-based, so the order of these two entries must match the indexes
            // chosen above.
            dlg.Filter       = "MPEG4 Video Files (.mp4)|*.mp4|All Files (.*)|*.*";
            dlg.OverwritePrompt = true;

            // Show save file dialog box
            Nullable<bool> result = dlg.ShowDialog();

            if (result == true)
            {
                string  local;

                filename = System.IO.Path.GetFileName(dlg.FileName);
                // Only the name part is cleaned; the folder is taken unchanged from the dialog's
                // path.
                filename = FileTools.RemoveInvalidFileNameChars(filename);

                // A name that cleans down to whitespace leaves the bag untouched but is still
                // returned, and ButtonOk_Click then treats it as a failure.
                if (!string.IsNullOrWhiteSpace(filename))
                {
                    local = System.IO.Path.GetDirectoryName(dlg.FileName);

                    CreateParameters.Set("outputfilename", filename);
                    CreateParameters.Set("localpath", local);
                }
            }

            return filename;
        }
    }


    /// <summary>
    /// Binding wrapper around a VideoBookmark. Most properties read and write the bookmark
    /// directly, while scheduling, status and progress live only in this object.
    /// </summary>
    [Serializable]
    public class BookmarkDisplay : INotifyPropertyChanged
    {
        /// <summary>
        /// The event's backing field is excluded from serialization, so subscribers are not
        /// serialized with the object.
        /// </summary>
        [field:NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        private VideoBookmark   _bookmark;
        private bool            _IsScheduled;
        private bool            _IsTransferManagerApp;
        private string          _CreateStatus;
        private int             _CreateProgress;

        public VideoBookmark Bookmark
        {
            get { return _bookmark; }
            set { _bookmark = value;  }
        }

        public System.Windows.Media.ImageSource Snapshot
        {
            get { return _bookmark.Snapshot; }
            set { _bookmark.Snapshot = value; }
        }

        public string CameraName
        {
            get { return _bookmark.CameraName; }
            set { _bookmark.CameraName = value; }
        }

        public int CameraNumber
        {
            // Shows a 1-based number: a stored 0 displays as 1. The setter writes its value with
            // no offset.
            get { return _bookmark.CameraNumber + 1; }
            set { _bookmark.CameraNumber = value; }
        }
        
 
        public string StartDate
        {
            // Formatted fresh from the bookmark on each read. The empty setters make the
            // assignments in the constructor have no effect.
            get { return _bookmark.StartDate.ToString("ddd, MMM dd, yyyy"); }
            set { }
        }
        public string EndDate
        {
            get { return _bookmark.EndDate.ToString("ddd, MMM dd, yyyy"); }
            set { }
        }

        public string StartTime
        {
            get { return _bookmark.StartDate.ToString("HH:mm:ss.fff"); }
            set { }
        }
        public string EndTime
        {
            get { return _bookmark.EndDate.ToString("HH:mm:ss.fff"); }
            set { }
        }

        public string ID
        {
            get { return _bookmark.ID; }
            set { _bookmark.ID = value; }
        }

        public string SiteName
        {
            get { return _bookmark.SiteName; }
            set { _bookmark.SiteName = value; }
        }

        public string Notes
        {
            get { return _bookmark.Notes; }
            set { _bookmark.Notes = value; }
        }

        public bool PrivateView
        {
            get { return _bookmark.PrivateView; }
            set { _bookmark.PrivateView = value; }
        }

        public bool IsScheduled
        {
            get { return _IsScheduled; }
            set 
            { 
                _IsScheduled = value;
                // IsScheduled changes what ActionDownload returns, so only that name is announced;
                // no notification is raised for IsScheduled itself.
                NotifyPropertyChanged("ActionDownload");
            }
        }

        public bool IsTransferManagerApp
        {
            get { return _IsTransferManagerApp; }
            set { _IsTransferManagerApp = value; }
        }

        public bool UseCustomLayout
        {
            get { return _bookmark.UseCustomImageLayout; }
            set { _bookmark.UseCustomImageLayout = value; }
        }


        public string CreateStatus
        {
            get { return _CreateStatus; }
            set 
            {
                _CreateStatus = value; 
                NotifyPropertyChanged("CreateStatus");
                // Status and progress changes also announce ActionDownload, because the button
                // label depends on InProgress.
                NotifyPropertyChanged("ActionDownload");
            }
        }

        public int CreateProgress
        {
            get { return _CreateProgress; }
            set 
            {
                _CreateProgress = value;
                NotifyPropertyChanged("CreateProgress");
                NotifyPropertyChanged("ActionDownload");
            }
        }

        public string ActionDownload
        {
            get
            {
                // For example, progress 50 gives the cancel label. Progress 0 or 100 with no
                // schedule gives the create label.
                if (InProgress())
                    return this.ActionButtonTextCancelCreateClip;

                
                
                return this.ActionButtonTextCreateClip;
            }
            set  {}
        }

        public string ActionButtonTextCreateClip
        {
            get 
            {
                // Outside the transfer manager app the label is always "Get Clip". Inside it, the
                // label depends on whether the bookmark's properties hold "uploadfilename".
                if (_IsTransferManagerApp != true)
                    return "Get Clip";

                if (!this._IsUpload())
                    return "Download";

                return "Upload";
            }
        }

        public string ActionButtonTextCancelCreateClip
        {
            get
            {
                if (_IsTransferManagerApp != true)
                    return "Cancel Create";

                return "Cancel";
            }
        }

        public BookmarkDisplay(VideoBookmark bookmark)
        {
            // The field must be set first, since the assignments below go through setters that
            // dereference it. Those assignments write the bookmark's own values back into it.
            _bookmark = bookmark;

            Snapshot    = bookmark.Snapshot;
            CameraName  = bookmark.CameraName;
            CameraNumber = bookmark.CameraNumber;

            StartDate = bookmark.StartDate.ToString("ddd, MMM dd, yyyy");
            StartTime = bookmark.StartDate.ToString("HH:mm:ss.fff");
            EndDate   = bookmark.EndDate.ToString("ddd, MMM dd, yyyy");
            EndTime   = bookmark.EndDate.ToString("HH:mm:ss.fff");

            ID = bookmark.ID;

            // A missing site name is replaced with "N/A" on the underlying bookmark itself, not
            // just for display.
            if (string.IsNullOrWhiteSpace(this.SiteName))
            {
                this.SiteName = "N/A";
            }

            // Fields are set directly, so no change notifications fire during construction.
            _CreateProgress = 0;
            _CreateStatus   = string.Empty;
            _IsScheduled    = false;

            _IsTransferManagerApp = false; //not an extended app
        }

        public bool InProgress()
        {
            // Progress strictly between 0 and 100 counts as running, so 0 (not started) and 100
            // (finished) do not. A scheduled item counts as in progress whatever its progress.
            return ( (_CreateProgress >  0 && _CreateProgress < 100) || _IsScheduled );
        }

        private bool _IsUpload()
        {
            bool answer = false;
            // A bookmark without a property collection counts as a download.
            if (_bookmark.Properties != null)
            {
                // check for upload booking access only
                answer = _bookmark.Properties.Exists("uploadfilename");
            }
            return answer;
        }
    }
}
