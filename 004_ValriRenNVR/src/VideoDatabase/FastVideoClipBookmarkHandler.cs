using System;
using System.Linq;
using ValriRen.Utilities;
using ValriRen.NVR.Bookmarks;
using ValriRen.NVR.Networking;
using ValriRen.NVR.Bookmarks.Adorners;
using ValriRen.NVR.Database;
using System.IO;
using ValriRen.NVR.Utilities;

namespace ValriRen.NVR.VideoDatabase
{
    /// <summary>
    /// A near copy of the VideoClipBookmarkHandler that exports clips with the VideoDatabaseFastClipExtractor
    /// </summary>
    public class FastVideoClipBookmarkHandler : LoggingBase, IBookmarkExportHandler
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
        /// The bookmark and progress of the current or last job; progress events write to these, so
        /// they must be set before the extractor starts.
        /// </summary>
        private VideoBookmark _bookmark = null;
        private BookmarkProgress _progress = null;
        private bool _busy = false;
        private bool _cancel = false;

        #endregion

        #region Constructor

        public FastVideoClipBookmarkHandler()
        {
            //our adoener stores our bookmark information
            Adorner = new FastVideoClipBookmarkAdorner();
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
                    // Only one job at a time.
                    if (!_busy)
                    {
                        //store our rel bookmark and progress
                        _bookmark = bookmark;
                        _progress = progress;

                        //set our flags
                        _busy = true;
                        _progress.IsCompleted = false;
                        _progress.IsBusy = true;

                        //  setup image layout
                        if (_bookmark.GetImageLayoutParameters() == null) {
                            _bookmark.SetImageLayoutParameters(new ImageLayoutParameters());
                        }
                        
                        // The output path must be final before the extractor starts, and the
                        // completion handler later reads the file size from this same path.
                        _GetOutputFilename(_bookmark);

                        // Cleared per job so that a Stop aimed at an earlier job does not cancel
                        // this one.
                        _cancel = false;

                        VideoDatabaseFastClipExtractor extractor = new VideoDatabaseFastClipExtractor(bookmark.ID, IOGroup);
                        // A new extractor is made for every job and never unsubscribed. This
                        // handler learns of completion only through this event.
                        extractor.VideoDatabaseFastClipExtractorProgress += extractor_VideoDatabaseFastClipExtractorProgress;
                        extractor.Start(bookmark);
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
        /// Progress event handler for VideoDatabaseBackup.VideoDatabaseFastClipExtractor object
        /// </summary>
        /// <param name="sender">VideoDatabaseBackup.VideoDatabaseFastClipExtractor object</param>
        /// <param name="e">Progress information</param>
        void extractor_VideoDatabaseFastClipExtractorProgress(object sender, VideoDatabaseBackup.DatabaseBackupProgressEventArgs e)
        {
            // Null only if a progress event arrives before any Start has stored a progress object.
            if (_progress != null)
            {
                _progress.Progress = e.Progress;
                _progress.StatusMessage = e.Message;
                // _busy is cleared only on a completed event, so an extractor that never reports
                // completion leaves the handler busy.
                if (e.Completed)
                {
                    if (e.Success)
                    {                       
                        _progress.IsCompleted = true;
                        _WriteToLog(LoggingBase.LogActivityType.Error, "Bookark with id : " + _bookmark.ID + " completed successfully.");

                        // The size is optional metadata: a missing or locked file leaves the
                        // "size" property unset and does not fail the job.
                        try
                        {
                            long fileSize = new System.IO.FileInfo(_bookmark.OutputFilename).Length;
                            _bookmark.Properties.Set("size", ValriRen.Utilities.StringManipulation.SizeMeasurementToStringConversions.FileSizeToString(new FileInfo(_bookmark.OutputFilename).Length));
                        }
                        catch (Exception)
                        {
                            //ignore dont care really
                        }
                    }
                    else _WriteToLog(LoggingBase.LogActivityType.Error, "Bookark with id : " + _bookmark.ID + " failed with error: " + e.Message);
                    _progress.IsBusy = false;
                    _busy = false;
                }
            }
            else
            {
                _WriteToLog(LoggingBase.LogActivityType.Error, "Bookmark with id : " + ((VideoDatabaseFastClipExtractor)sender).ID + " missing from list, cannot update its progress.");
                _busy = false;
            }
            //propagate our cancel request to our extractor. this is a feedback loop
            e.Cancel = _cancel;
        }

        #region Private methods and functions

        /// <summary>
        /// GEt our output filename
        /// </summary>
        /// <param name="bookmark"></param>
        private void _GetOutputFilename(VideoBookmark bookmark)
        {
            // Only the file name of any given path is kept; the folder is always replaced, e.g.
            // "x\clip.avi" becomes "<DefaultOutputFolder>\clip.avi".
            if (string.IsNullOrWhiteSpace(bookmark.OutputFilename)) bookmark.OutputFilename = bookmark.GetDefaulVideoFileName();
            if (!bookmark.PrivateView) bookmark.OutputFilename = System.IO.Path.Combine(Adorner.DefaultOutputFolder, System.IO.Path.GetFileName(bookmark.OutputFilename));
            else
            {
                //otherwise the file goes into the server's private clips folder
                string baseClipsPrivateFolder = General.GetServerPrivateClipsFolder();
                // A failure to create the folder is only logged; the path is still assigned and
                // the extractor reports the write failure.
                try { if (!System.IO.Directory.Exists(baseClipsPrivateFolder)) System.IO.Directory.CreateDirectory(baseClipsPrivateFolder); } catch (Exception ex) { _WriteToLog(LoggingBase.LogActivityType.Error, ex.Message); }
                bookmark.OutputFilename = System.IO.Path.Combine(baseClipsPrivateFolder, System.IO.Path.GetFileName(bookmark.OutputFilename));
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Only sets a flag; the event handler passes it to the extractor. An id that does not
        /// match the current bookmark is ignored.
        /// </summary>
        public void Stop(string bookmark_id)
        {
            if (_bookmark != null && _bookmark.ID == bookmark_id)
                _cancel = true;
        }

        public bool IsBusy()
        {
            return _busy;
        }

        /// <summary>
        /// This applies to databaase backup where an output folder is used rather than an output file
        /// </summary>
        /// <param name="bookmark"></param>
        /// <returns></returns>
        public bool ExportedDataExists(VideoBookmark bookmark)
        {
            // A clip export produces a single file, so this tests for a file, not a folder.
            bool found = false;
            try
            {
                if (!string.IsNullOrEmpty(bookmark.OutputFilename))
                    found = System.IO.File.Exists(bookmark.OutputFilename);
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
