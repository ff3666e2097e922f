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
    /// Exports a bookmark as one video file. The extractor writes to its own output file, and on
    /// completion that file is moved to the bookmark's output path.
    /// </summary>
    public class VideoClipBookmarkHandler : LoggingBase, IBookmarkExportHandler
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

        private VideoBookmark _bookmark = null;
        private BookmarkProgress _progress = null;
        private bool _busy = false;
        private bool _cancel = false;
        private VideoSectionExtractionHelper _extractor = null;

        #endregion

        #region Constructor

        public VideoClipBookmarkHandler()
        {
            //our adoener stores our bookmark information
            Adorner = new VideoClipBookmarkAdorner();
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
                    // The bookmark and progress are stored only after the busy check, so a
                    // rejected Start leaves the running job's state alone. The rejection message
                    // goes to the rejected Start's own progress.
                    if (!_busy)
                    {
                        //set our flags
                        _busy = true;

                        //store our rel bookmark and progress
                        _bookmark = bookmark;
                        _progress = progress;

                        _progress.IsBusy = true;
                        _progress.IsCompleted = false;

                        // setup image layout
                        if (bookmark.GetImageLayoutParameters() == null){
                            bookmark.SetImageLayoutParameters(new ImageLayoutParameters());
                        }

                        // This must run before the extractor starts, because the completion move
                        // targets this path.
                        _GetOutputFilename(bookmark);

                        _cancel = false;

                        VideoSectionExtractionHelper extractor = new VideoSectionExtractionHelper(bookmark.ID, IOGroup);
                        _extractor = extractor;
                        extractor.ExtractionProgress += _extractor_ExtractionProgress;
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

        void _extractor_ExtractionProgress(object sender, VideoSegmentExtractor.ExtractionProgressEventArgs e)
        {
            // Events from an extractor other than the current job's are ignored.
            if (!ReferenceEquals(sender, _extractor)) return;

            if (_progress != null)
            {
                // A completed event always shows 100% and "Completed", whatever percentage the
                // extractor reported.
                _progress.Progress = (e.Completed) ? 100 : e.Percentage;
                _progress.StatusMessage = (e.Completed) ? "Completed" : e.Message;
                if (!string.IsNullOrEmpty(e.Message))
                {
                    // A message containing "cancelled", in any letter case, overrides the
                    // "Completed" text so a cancelled job is not shown as finished.
                    if (e.Message.ToLower().Contains("cancelled")) _progress.StatusMessage = e.Message;
                }

                // A failure counts as completion, so the move, logging and busy reset below also
                // run for a failed job.
                if (!e.Success) e.Completed = true;

                if (e.Completed)
                {
                    if (_bookmark != null)
                    {
                        // move now that video has completed save
                        if (!string.IsNullOrWhiteSpace(_bookmark.OutputFilename))
                        {
                            try
                            {
                                // File.Move throws if the target exists, so when a new output exists an
                                // earlier export with the same name is deleted first and the new one overwrites it.
                                if (File.Exists(_bookmark.OutputFilename) && File.Exists(((VideoSectionExtractionHelper) sender).VideoOutputFile)){
                                    File.Delete(_bookmark.OutputFilename);
                                }

                                File.Move(((VideoSectionExtractionHelper) sender).VideoOutputFile,
                                          _bookmark.OutputFilename);

                                // After a successful move the source is gone. This delete only
                                // matters for a partial state left by another process; if the move
                                // throws, the catch below skips it.
                                if (File.Exists(((VideoSectionExtractionHelper) sender).VideoOutputFile)){
                                    File.Delete(((VideoSectionExtractionHelper) sender).VideoOutputFile);
                                }

                            }
                            catch (Exception ex)
                            {
                                _WriteToLog(LoggingBase.LogActivityType.Error, ex.Message);
                            }
                        }

                        if (e.Success)
                        {
                            _progress.IsCompleted = true;
                            _WriteToLog(LoggingBase.LogActivityType.Error,
                                        "Bookark with id : " + e.ID + " completed successfully. Filename : " +
                                        _bookmark.OutputFilename);

                            try
                            {
                                // The size is optional; an error here leaves "size" unset and does
                                // not change the job's result.
                                long fileSize =
                                    new System.IO.FileInfo(_bookmark.OutputFilename).Length;
                                _bookmark.Properties.Set("size",
                                                         ValriRen.Utilities.StringManipulation.SizeMeasurementToStringConversions.
                                                             FileSizeToString(
                                                                 new FileInfo(_bookmark.OutputFilename).Length));
                            }
                            catch (Exception)
                            {
                                //ignore dont care really
                            }
                        }
                        else
                            _WriteToLog(LoggingBase.LogActivityType.Error,
                                        "Bookark with id : " + e.ID + " failed with error:" + e.Message);
                    }
                    else _WriteToLog(LoggingBase.LogActivityType.Error, "Bookmark with id : " + e.ID + " missing from list, cannot update its progress.");

                    _busy = false;
                    _progress.IsBusy = false;
                }
            }
            else
            {
                _WriteToLog(LoggingBase.LogActivityType.Error, "Progress with id : " + e.ID + " missing from list, cannot update bookmark.");
                _busy = false;
                // _progress is null in this branch, so this assignment throws.
                _progress.IsBusy = false;
            }

            // Cancellation is pushed by calling Cancel on the sender, not by a flag in the event
            // arguments. It repeats on every event while _cancel stays set.
            if(_cancel)
            {
                ((VideoSectionExtractionHelper)sender).Cancel();
                _busy = false;
                _progress.IsBusy = false;
            }
        }

        #region Private methods and functions

        /// <summary>
        /// GEt our output filename
        /// </summary>
        /// <param name="bookmark"></param>
        private void _GetOutputFilename(VideoBookmark bookmark)
        {
            // Any folder in the given name is dropped; only the file name is placed under the
            // shared or private folder.
            if (string.IsNullOrWhiteSpace(bookmark.OutputFilename)) bookmark.OutputFilename = bookmark.GetDefaulVideoFileName();

            // ensure we save to the appropriate directory
            if (!bookmark.PrivateView) bookmark.OutputFilename = System.IO.Path.Combine(Adorner.DefaultOutputFolder, System.IO.Path.GetFileName(bookmark.OutputFilename));
            else
            {
                //private path is inside the server's private clips folder
                string baseClipsPrivateFolder = General.GetServerPrivateClipsFolder();
                // A failure to create the folder is only logged; the move at completion then fails
                // and is logged.
                try { if (!System.IO.Directory.Exists(baseClipsPrivateFolder)) System.IO.Directory.CreateDirectory(baseClipsPrivateFolder); } catch (Exception ex) { _WriteToLog(LoggingBase.LogActivityType.Error, ex.Message); }
                bookmark.OutputFilename = System.IO.Path.Combine(baseClipsPrivateFolder, System.IO.Path.GetFileName(bookmark.OutputFilename));
            }
        }

        #endregion

        #region Public Methods

        public void Stop(string bookmark_id)
        {
            // Has effect only while a bookmark is stored; the next progress event acts on it.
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
