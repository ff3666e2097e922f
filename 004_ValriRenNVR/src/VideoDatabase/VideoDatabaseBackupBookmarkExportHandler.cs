using System;
using System.Linq;
using ValriRen.Utilities;
using ValriRen.NVR.Bookmarks;
using ValriRen.NVR.Networking;
using ValriRen.NVR.Bookmarks.Adorners;
using ValriRen.NVR.Database;
using System.IO;

namespace ValriRen.NVR.VideoDatabase
{
    /// <summary>
    /// This is a wrapper around VideoDatabaseBackup.VideoDatabaseBackup to export contiguous periods of video and associated data.
    /// No encryption is possible when exporting. Use regular backup instead.
    /// </summary>
    public class VideoDatabaseBackupBookmarkExportHandler : LoggingBase, IBookmarkExportHandler
    {
        #region Public properties
        /// <summary>
        /// Get and set the database IO request manager this handler uses to export bookmarks
        /// </summary>
        public IORequestGroup IOGroup { get; set; }

        /// <summary>
        /// The BookmarkAdorner this handler uses to identify the handler type and other properties(EG: description, visual appearance)
        /// </summary>
        public BookmarkAdorner Adorner { get; set; }
        #endregion

        #region Private properties
        /// <summary>
        /// VideoDatabaseBackup object to perform our export
        /// </summary>
        private VideoDatabaseBackup _vdbackup = null;

        /// <summary>
        /// Unlike the clip handlers, busy state comes from _vdbackup.IsRunning() rather than a flag
        /// kept here.
        /// </summary>
        private VideoBookmark _bookmark = null;
        private BookmarkProgress _progress = null;
        private bool _cancel = false;
        #endregion

        #region Constructor

        public VideoDatabaseBackupBookmarkExportHandler()
        {
            //our adoener stores our bookmark information
            Adorner = new VideoDatabaseBackupBookmarkAdorner();
        }

        #endregion

        /// <summary>
        /// Start an export job
        /// </summary>
        /// <param name="bookmark">Bookmark with description of what to export</param>
        /// <param name="progress">BookmarkProgress object to report progress on</param>
        public void Start(VideoBookmark bookmark, BookmarkProgress progress)
        {
            if (IOGroup != null)
            {
                //we can only process this type of bookmark
                if (bookmark.GetHandlerType().ToLower() == Adorner.HandlerType.ToLower())
                {
                    // A single backup object is made once and reused for every job, so the event
                    // is subscribed only once.
                    if (_vdbackup == null)
                    {
                        _vdbackup = new VideoDatabaseBackup("notimportant", IOGroup);
                        _vdbackup.DatabaseBackupProgress += _vdbackup_DatabaseBackupProgress;
                        //verify the backup will fit on the destination device
                        _vdbackup.VerifyDestinationFreeSpace = true;
                        //we dont need a subfolder for our export. It has its own folder anyway
                        _vdbackup.CreateSubfolder = false;
                        
                    }

                    // _bookmark and _progress are kept for the running job when busy, so its
                    // remaining events still update its own progress.
                    if (!_vdbackup.IsRunning())
                    {
                        //store our rel bookmark and progress
                        _bookmark = bookmark;
                        _progress = progress;
                        _cancel = false;
                        _progress.IsCompleted = false;
                        _progress.IsBusy = true;
                        // The ID is set per job because Stop compares against it to pick the job
                        // to cancel.
                        _vdbackup.ID = bookmark.ID;

                        // Unlike the clip handlers, a given output path is kept as it is,
                        // including its folder, and the private-view setting is not used.
                        _GetOutputFolder(bookmark);
                        _vdbackup.Start(bookmark);
                    }
                    else
                    {
                        progress.StatusMessage = "Another bookmark is in progress";
                        _WriteToLog(LoggingBase.LogActivityType.Error, "Attempt to start a job while another has not completed.");
                    }
                }
            }
            else _WriteToLog(LoggingBase.LogActivityType.Error, "Database.IORequestGroup is null.");
        }

        /// <summary>
        /// GEt our output folder
        /// </summary>
        /// <param name="bookmark"></param>
        private void _GetOutputFolder(VideoBookmark bookmark)
        {
            //if output folder is empty, get from the handler
            if (string.IsNullOrWhiteSpace(bookmark.OutputFilename))
            {
                // The folder is named from the local time to the second, e.g. "NVR DB Backup -
                // <date> <time>", so two exports within one second would share a folder.
                string folder = "NVR DB Backup - " + DateTime.Now.ToString(new ValriRen.NVR.Constants().APPLICATION.DATETIMEDISPLAY.DATE_SHORT_FILESAFE_FORMATSTRING + " " + new ValriRen.NVR.Constants().APPLICATION.DATETIMEDISPLAY.TIME_WITH_SECONDS_FILESAFE_FORMATSTRING);
                bookmark.OutputFilename = System.IO.Path.Combine(Adorner.DefaultOutputFolder, folder);
            }
        }

        /// <summary>
        /// Progress event handler for VideoDatabaseBackup.VideoDatabaseBackup object
        /// </summary>
        /// <param name="sender">VideoDatabaseBackup.VideoDatabaseBackup object</param>
        /// <param name="e">Progress information</param>
        void _vdbackup_DatabaseBackupProgress(object sender, VideoDatabaseBackup.DatabaseBackupProgressEventArgs e)
        {
            if (_progress != null)
            {
                _progress.Progress = e.Progress;
                _progress.StatusMessage = e.Message;
                if (e.Completed)
                {
                    if (e.Success) _progress.IsCompleted = true;
                    _progress.IsBusy = false;
                    // The size comes from the backup's own total, because the output is a folder
                    // rather than one file. It is set whether or not the job succeeded.
                    _bookmark.Properties.Set("size", ValriRen.Utilities.StringManipulation.SizeMeasurementToStringConversions.FileSizeToString(((VideoDatabaseBackup)sender).BackupSize));
                }                
            }
            else
            {
                // _progress is null in this branch, so this assignment throws.
                _progress.IsBusy = false;
                _WriteToLog(LoggingBase.LogActivityType.Error, "Bookmark with id : " + _vdbackup.ID + " missing from list, cannot update its progress.");
            }
            //propagate our cancel request to the _vbackup object. this is a feedback loop
            e.Cancel = _cancel;

        }

        #region Public Methods

        /// <summary>
        /// Stop an export job
        /// </summary>
        /// <param name="bookmark_id">ID of bookmark currently being exported</param>
        public void Stop(string bookmark_id)
        {
            if (_vdbackup != null && _vdbackup.ID == bookmark_id)
            {
                _cancel = true;
            }
        }

        /// <summary>
        /// Is this bookmark handle available to start another export
        /// </summary>
        /// <returns>True if busy</returns>
        public bool IsBusy()
        {
            bool isBusy = false;
            if (_vdbackup != null)
                isBusy = _vdbackup.IsRunning();
            return isBusy;
        }

        /// <summary>
        /// This applies to databaase backup where an output folder is used rather than an output file
        /// </summary>
        /// <param name="bookmark"></param>
        /// <returns></returns>
        public bool ExportedDataExists(VideoBookmark bookmark)
        {
            bool found = false;
            try
            {
                // The output here is a folder, so Directory.Exists is used where the clip handlers
                // check for a file.
                if (!string.IsNullOrEmpty(bookmark.OutputFilename))
                    found = System.IO.Directory.Exists(bookmark.OutputFilename);
            }
            catch (Exception)
            {
                //ignore. probably Access denied
            }
            return found;
        }

        


        #endregion

    }
}
