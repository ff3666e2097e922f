/*
 * Copies a file with WebClient.DownloadFileAsync from a source path or URI to a destination and
 * shows the percentage done in a dialog. Loading the window starts the copy, so FileSource,
 * FileDestination, OverWrite and CloseWhenDone must be set before it is shown. The Close/Cancel
 * button only sets a flag. The progress handler reads that flag and cancels the transfer. The
 * completion handler deletes a partial file after a cancel and, when asked to, closes the dialog
 * through DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Security.Permissions;

namespace ValriRen.NVR.UI.FileCopy
{
    /// <summary>
    /// Interaction logic for WindowFileCopyProgress.xaml
    /// </summary>
    public partial class WindowFileCopyProgress : Window
    {
        /// <summary>
        /// Passed to new Uri when loading, so it must be an absolute path or URI; a relative path
        /// throws UriFormatException from the Loaded handler.
        /// </summary>
        public string FileSource { get; set; }
        public string FileDestination { get; set; }
        public bool OverWrite { get; set; }
        /// <summary>
        /// When true, the completion handler closes the dialog itself: DialogResult false on cancel
        /// or error, true on success.
        /// </summary>
        public bool CloseWhenDone { get; set; }


        public WindowFileCopyProgress()
        {
            InitializeComponent();

            // Events
            this.Loaded += new RoutedEventHandler(WindowFileCopyProgress_Loaded);
        }

        private void WindowFileCopyProgress_Loaded(object sender, RoutedEventArgs e)
        {
            //set progressbar value to 0
            ProgressBarPercentageDone.Value = 0;

            System.Net.WebClient webclient = new System.Net.WebClient();

            // Set Up Events
            webclient.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler(webclient_DownloadProgressChanged);
            // WebClient raises both events through the synchronization context of the thread that
            // started the call, here the UI thread, so the handlers can touch controls directly.
            webclient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(webclient_DownloadFileCompleted);

            // Overwrite
            if (OverWrite)
            {
                try
                {
                    // The old destination is removed only when the source exists as a local file;
                    // any delete error is swallowed and the copy is started anyway.
                    if (File.Exists(FileSource))
                    {
                        // Delete First
                        if (File.Exists(FileDestination))
                        {
                            File.Delete(FileDestination);
                        }
                    }
                }
                catch (Exception) { }
            }

            // Download Async
            webclient.DownloadFileAsync(new Uri(FileSource), FileDestination);
        }

        private void webclient_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // Cancel
            if (e.Cancelled)
            {
                try
                {
                    // A cancelled transfer can leave a partly written destination file, so it is
                    // removed; delete errors are ignored.
                    if (File.Exists(FileDestination))
                    {
                        File.Delete(FileDestination);
                    }
                }
                catch (Exception) { }
            }

            // End
            if (this.CloseWhenDone && this.IsVisible && (e.Cancelled || e.Error != null))
                this.DialogResult = false;
            // Setting DialogResult closes the window and is only allowed on a visible dialog
            // opened with ShowDialog, hence the IsVisible check in both branches.
            if (this.CloseWhenDone && this.IsVisible && !e.Cancelled && e.Error == null)
                this.DialogResult = true;
        }

        // Progress Update
        private void webclient_DownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            // Update Progress Bar
            this.LabelMessage.Text = "Copying Video Clip... " + e.ProgressPercentage.ToString() + "%";
            this.ProgressBarPercentageDone.Value = e.ProgressPercentage;

            // The button's cancel request takes effect here, on the next progress event;
            // CancelAsync then ends the transfer with Cancelled set, which the completion handler
            // uses to delete the partial file.
            if (_cancel)
            {
                this.LabelMessage.Text = "Copy Cancelled";
                ((System.Net.WebClient)sender).CancelAsync();
            }

            // When The Copy Is Done
            if (e.ProgressPercentage == 100)
            {
                // At 100 percent this text replaces any cancel message, and the button now reading
                // Close makes the next click close the dialog instead of asking to cancel.
                this.ButtonClose.Content = "Close";
                this.LabelMessage.Text = "File Copy Finished.";
            }
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            // The button's text doubles as its state: Cancel while copying, Close once the copy
            // finished or a cancel was confirmed.
            if ((string)ButtonClose.Content == "Cancel")
            {
                if (System.Windows.Forms.MessageBox.Show("Cancel Copy ?", "Confirm",System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                {
                    // After a confirmed cancel the next click takes the else branch and closes
                    // with DialogResult false; a finished copy closes with true.
                    this._cancel = true;
                    ButtonClose.Content = "Close";
                }
            }
            else
                this.DialogResult = !_cancel;
        }

        /// <summary>
        /// Written only by the button handler and read only by the progress handler; both run on
        /// the UI thread.
        /// </summary>
        private bool _cancel = false;
    }
}
