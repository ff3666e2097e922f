/*
 * Dialog that asks when to create a bookmark's output and what to do with it afterwards, and
 * writes the answers into CreateParameters. The caller sets CreateParameters and the mode flags
 * before showing it. The Loaded handler shapes the form from them. The OK handler checks the
 * chosen times, may open a folder browser or a save dialog, and closes with true only when nothing
 * was rejected.
 */
using ValriRen.NVR.UI.InternalScheduler;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.VideoDatabase;
using ValriRen.Utilities;
using ValriRen.Utilities.File;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace ValriRen.NVR.Bookmarks
{
    /// <summary>
    /// Interaction logic for WindowCreateTime.xaml
    /// </summary>
    public partial class WindowCreateTime : Window
    {
        /// <summary>
        /// This bag is shared with the caller in both directions. Flags such as DOWNLOAD_ONLY,
        /// UPLOAD_ONLY and OUTPUT_FILENAME are read from it, and delays, paths and the output name
        /// are written back.
        /// </summary>
        public Utilities.BasicPropertyBag CreateParameters { get; set; }

        public bool ShowDownloadOptions
        {
            get { return _ShowDownloadOptions; }
            // Turning one mode on turns the other off. Turning it off leaves the other unchanged,
            // so both can be false.
            set { _ShowDownloadOptions = value; if (_ShowDownloadOptions) _ShowCopyOptions=false; }
        }
        public bool ShowCopyOptions
        {
            get { return _ShowCopyOptions; }
            set { _ShowCopyOptions = value; if (_ShowCopyOptions) _ShowDownloadOptions=false; }
        }

        Constants _constants= new Constants();
        private bool _ShowDownloadOptions = false;
        private bool _ShowCopyOptions = true;

        public WindowCreateTime()
        {
            InitializeComponent();

            CreateParameters = new Utilities.BasicPropertyBag();

            this.ShowDownloadOptions = false;
            this.ShowCopyOptions = true;

            Loaded += WindowCreateTime_Loaded;
        }

        #region Events
        void WindowCreateTime_Loaded(object sender, RoutedEventArgs e)
        {
            RadioCreateNow.IsChecked = true;
            RadioDownloadNow.IsChecked = true;

            if (ShowCopyOptions)
            {
                RadioDownloadLater.Visibility = Visibility.Collapsed;
                PickerDownloadStartDate.Visibility = Visibility.Collapsed;
                PickerDownloadStartTime.Visibility = Visibility.Collapsed;
                // In copy mode the same radio buttons are reused with new labels. "Now" stands for
                // saving for later, and "never" stands for copying to a removable drive, which the
                // OK handler turns into a folder choice.
                RadioDownloadNow.Content = "Save For Later";
                RadioDownloadNever.Content = "Copy To Removable Drive";
            }
            else if (!ShowDownloadOptions || !ShowDownloadOptions)
            {
                GridDownloadOptions.Visibility = Visibility.Collapsed;
                this.Height = 205;
            }

            if (CreateParameters.Get(_constants.BOOKMARKING.DOWNLOAD_ONLY, false) || CreateParameters.Get(_constants.BOOKMARKING.UPLOAD_ONLY, false))
            {
                GridCreateOptions.Visibility = Visibility.Collapsed;
                labelThen.Visibility = Visibility.Collapsed;
                RadioDownloadNever.Visibility = Visibility.Collapsed;
                this.Height = 235;
                if (CreateParameters.Get(_constants.BOOKMARKING.UPLOAD_ONLY,false))
                {
                    RadioDownloadNow.Content = "Upload Now";
                    RadioDownloadLater.Content = "Upload Later";
                }
                // Only DOWNLOAD_ONLY is taken out of the bag here. UPLOAD_ONLY stays, because the
                // OK handler reads it again to skip the save dialog.
                CreateParameters.Remove(_constants.BOOKMARKING.DOWNLOAD_ONLY);
            }

            PickerCreateStartDate.DisplayDate = DateTime.Now;
            PickerCreateStartDate.Text = DateTime.Now.ToString();
            PickerCreateStartTime.Value = DateTime.Now;

            PickerDownloadStartDate.DisplayDate = DateTime.Now;
            PickerDownloadStartDate.Text = DateTime.Now.ToString();
            PickerDownloadStartTime.Value = DateTime.Now;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            bool cancel = false;

            if (RadioCreateLater.IsChecked.Value)
            {
                if (PickerCreateStartTime.Value.HasValue == false) PickerCreateStartTime.Value = DateTime.Now;
                if (!PickerCreateStartDate.SelectedDate.HasValue) PickerCreateStartDate.SelectedDate = DateTime.Now;

                // The picked time's seconds are passed as zero, so picking the current minute
                // fails the check below. For example, 14:45 picked at 14:45:20 is not later than
                // now.
                DateTime createDelay = DateAndTime.DateTimeTime(PickerCreateStartDate.SelectedDate.Value, PickerCreateStartTime.Value.Value.Hour, PickerCreateStartTime.Value.Value.Minute, 0);
                if (createDelay > DateTime.Now)
                    CreateParameters.Set(_constants.BOOKMARKING.CREATE_DELAY,
                                         createDelay);
                else
                {
                    // A rejected time does not return early. The remaining steps still run, but
                    // cancel keeps the window open.
                    cancel = true;
                    System.Windows.Forms.MessageBox.Show("Create delay time invalid.\r\nMust be greater than present time.", "Invalid Time");
                }
            }

            // DOWNLOAD_DELAY always gets a value, now by default, and later choices overwrite it.
            // CREATE_DELAY is set only for a valid later time.
            CreateParameters.Set(_constants.BOOKMARKING.DOWNLOAD_DELAY, DateTime.Now);
            if (RadioDownloadLater.IsChecked.Value)
            {
                if (PickerDownloadStartTime.Value.HasValue == false) PickerDownloadStartTime.Value = DateTime.Now;
                if (!PickerDownloadStartDate.SelectedDate.HasValue) PickerDownloadStartDate.SelectedDate = DateTime.Now;

                DateTime downloadDelay = DateAndTime.DateTimeTime(PickerDownloadStartDate.SelectedDate.Value, PickerDownloadStartTime.Value.Value.Hour, PickerDownloadStartTime.Value.Value.Minute, 0);
                if (downloadDelay > DateTime.Now)
                    CreateParameters.Set(_constants.BOOKMARKING.DOWNLOAD_DELAY, downloadDelay);
                else
                {
                    cancel = true;
                    System.Windows.Forms.MessageBox.Show("Download delay time invalid.\r\nMust be greater than present time.", "Invalid Time");
                }
            }

            // Outside copy mode, "never" is stored as a download delay one hundred years ahead.
            if (RadioDownloadNever.IsChecked.Value && !ShowCopyOptions)
                CreateParameters.Set(_constants.BOOKMARKING.DOWNLOAD_DELAY, DateTime.Now.AddYears(100));

            if (RadioDownloadNever.IsChecked.Value && ShowCopyOptions)
            {
                System.Windows.Forms.FolderBrowserDialog browserDialog = new System.Windows.Forms.FolderBrowserDialog();
                browserDialog.ShowNewFolderButton = true;
                // If the folder browser is cancelled, COPY_TO_PATH is not set, and the dialog can
                // still close with true.
                if (browserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    CreateParameters.Set(_constants.BOOKMARKING.COPY_TO_PATH, browserDialog.SelectedPath);
                }
            }

            if (!cancel && !RadioDownloadNever.IsChecked.Value)
            {
                // The save dialog appears only in download mode and not for uploads. A blank name
                // keeps the window open, including a name left blank after invalid characters are
                // removed.
                if (ShowDownloadOptions && !CreateParameters.Get(_constants.BOOKMARKING.UPLOAD_ONLY, false))
                {
                    string name = GetSaveAsFilename();
                    cancel = string.IsNullOrWhiteSpace(name);
                }
            }

            if (!cancel) this.DialogResult = true;
        }

        /// <summary>
        /// Shows a save dialog seeded with OUTPUT_FILENAME. It returns the chosen name without its
        /// folder and with invalid characters removed, or an empty string on cancel. A non-blank
        /// result is also stored, as OUTPUT_FILENAME with its folder as LOCAL_PATH.
        /// </summary>
        public string GetSaveAsFilename()
        {
            string fileName = string.Empty;
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.CheckFileExists = false;
            dialog.CheckPathExists = false;
            dialog.FileName = CreateParameters.Get(_constants.BOOKMARKING.OUTPUT_FILENAME, string.Empty);

            string extension = System.IO.Path.GetExtension(dialog.FileName);
            if (string.IsNullOrEmpty(extension))
                extension = ".*";
            // The lowercased extension picks the branch. A seeded "Clip.MP4" gives ".mp4" and the
            // MPEG4 branch, while a name with no extension becomes ".*" and takes the all-files
            // branch.
            extension = extension.ToLower();
            if (extension.Contains("mp4"))
            {
                dialog.DefaultExt = "*.mp4";
                dialog.FilterIndex = 0;
            }
            else
            {
                dialog.DefaultExt = "*.*";
                dialog.FilterIndex = 1;
            }

            dialog.Filter = "MPEG4 Video Files (.mp4)|*.mp4|All Files (.*)|*.*";
            dialog.OverwritePrompt = true;
            bool? dialogReturn = dialog.ShowDialog();

            if (dialogReturn == true)
            {
                // Only the name part is cleaned. The folder is taken from the dialog's full path
                // unchanged.
                fileName = System.IO.Path.GetFileName(dialog.FileName);
                fileName = FileTools.RemoveInvalidFileNameChars(fileName);
                
                if (!string.IsNullOrWhiteSpace(fileName))
                {
                    CreateParameters.Set(_constants.BOOKMARKING.OUTPUT_FILENAME, fileName);
                    CreateParameters.Set(_constants.BOOKMARKING.LOCAL_PATH, System.IO.Path.GetDirectoryName(dialog.FileName));
                }
            }

            return fileName;
        }

        #endregion Events
    }
}
