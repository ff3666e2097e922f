/*
 * Extracts a bookmarked video clip from a local database folder while a progress dialog reports
 * its progress. DatabaseFolderAccessMethod wraps LocalDatabaseFolderPlayer so the extractors can
 * find data files and day tables in the player's folder. ExtractClip opens the dialog, and the
 * dialog calls _AsyncExtractClip with the parameters as its state. That method picks the fast or
 * the sectioned extractor from the bookmark's "fastclip" property, starts it, and blocks on an
 * AutoResetEvent. A progress handler releases that event once it sees Completed and has stored the
 * outcome. The callback, event and success flag are fields shared between the waiting method and
 * the handlers.
 */
using ValriRen.NVR.UI.ProgressUI;
using ValriRen.NVR.VideoDatabase;
using System;
using System.Threading;
using System.Windows;
using Vd = ValriRen.NVR.VideoDatabase;
using Database = ValriRen.NVR.Database;
using Utilities = ValriRen.NVR.Utilities;

namespace GarvoDor
{
    /// <summary>
    /// Lets the extractors read video data straight from the folder that the wrapped player has
    /// open.
    /// </summary>
    public class DatabaseFolderAccessMethod : Vd.IVideoDatabaseAccess
    {
        LocalDatabaseFolderPlayer _player;

        public DatabaseFolderAccessMethod(LocalDatabaseFolderPlayer player)
        {
            _player = player;
        }

        /// <summary>
        /// The data file is found by the index part of the id. The result starts as an error and
        /// becomes the parse outcome once a file is found. On success, the "datapath" property
        /// holds the file's full path. When no file matches, the error result comes back and
        /// datafileInfo stays null.
        /// </summary>
        public Database.IOResult FindData(long dataid, out Database.LowLevel.IndexIO.DatafileInfo datafileInfo)
        {
            datafileInfo = null;

            Database.IOResult result = new Database.IOResult(Database.IOResult.DatabaseResult.Error, string.Empty);

            int windowid;
            int index;

            Utilities.General.ConvertFromDataID(dataid, out windowid, out index);

            Database.V2DataFileFormat format = new Database.V2DataFileFormat();

            string filename = format.FindDataFile(_player.Folder, index);

            bool success = !String.IsNullOrEmpty(filename);

            if (success)
            {
                // The found name is joined onto the folder, so parsing and the "datapath" property
                // both see a full path.
                filename = System.IO.Path.Combine(_player.Folder, filename);

                if (success)
                {
                    success = format.ParseDataFilename(filename, out datafileInfo, false);

                    result.Set(success);

                    if (success)
                    {
                        result.Properties.Set("datapath", filename);
                    }
                }
            }

            return result;
        }

        public Database.DayTableCollection GetDayTableCollection()
        {
            return _player.GetDayTableCollection();
        }

        /// <summary>
        /// The id is first mapped to a date through the player's day table collection. The return
        /// value reflects only whether that mapping exists. When it does not, dt stays null and
        /// false is returned.
        /// </summary>
        public bool LoadDayTable(long id, out Database.DayTable dt)
        {
            dt = null;

            var date = _player.GetDayTableCollection().GetDate(id);

            var success = date.HasValue;

            if (success)
            {
                _player.GetDayTable(date.Value.Date, out dt);
            }

            return success;
        }
    }

    public class PlayerClipExtractionHelperV2
    {
        /// <summary>
        /// Passed to the progress dialog as its state and handed back to _AsyncExtractClip.
        /// </summary>
        public class PlayerClipExtractionHelperV2Params
        {
            public Window OwnerWindow{ get; set;}
            /// <summary>
            /// _AsyncExtractClip overwrites this from the bookmark's "fastclip" property, so a
            /// value set by the caller does not decide the method.
            /// </summary>
            public bool FastMethod{ get; set; }
            public VideoBookmark Bookmark { get; set; }
        }

        LocalDatabaseFolderPlayer _player;
        /// <summary>
        /// Progress text sink from the dialog, kept so the event handlers can report through it.
        /// </summary>
        ProgressUIUpdateCallbackDelegate _catalog_async_cb;
        /// <summary>
        /// Signalled by a progress handler when extraction completes, which releases the waiting
        /// dialog callback.
        /// </summary>
        AutoResetEvent _autoreset;
        /// <summary>
        /// Written by the handler before it signals, then read by _AsyncExtractClip after it wakes.
        /// </summary>
        bool _extraction_success;

        public PlayerClipExtractionHelperV2(LocalDatabaseFolderPlayer player)
        {
            _player = player;
        }

        /// <summary>
        /// Cancellation is switched off, so the dialog stays open until _AsyncExtractClip returns,
        /// and it shows the success or failure message that matches the returned value.
        /// </summary>
        public void ExtractClip(PlayerClipExtractionHelperV2Params extraction_params)
        {
            AsyncProgressDialog.ShowDialog(new ProgressDialogInitArgs {
                SupportsCancellation = false,
                State = extraction_params,
                WindowSize = new Size(280, 280),
                Owner = extraction_params.OwnerWindow,

                DisplayFailureMessage = true,
                FailureMessage = "Failed To Process Folder",

                DisplaySuccessMessage = true,
                SuccessMessage = "Clip Created Successfully.",

                CancellationMessage = "Operation cancelled by user.",

                Callback = _AsyncExtractClip,
                DisplayCancellationMessage = true,
            });
        }

        /// <summary>
        /// Returns true only when the running extractor reported completion with success.
        /// </summary>
        bool _AsyncExtractClip(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            _catalog_async_cb = async_cb;

            PlayerClipExtractionHelperV2Params extraction_params = (PlayerClipExtractionHelperV2Params)state;

            VideoDatabaseFastClipExtractor vfse = new VideoDatabaseFastClipExtractor("none", null);

            VideoSectionExtractionHelper vseh = new VideoSectionExtractionHelper("none", null);

            // A bookmark without the "fastclip" property is treated as fast, because the default
            // passed is true.
            extraction_params.FastMethod = extraction_params.Bookmark.Properties.Get<bool>("fastclip", true);

            if (extraction_params.FastMethod)
            {
                vfse.DatabaseAccessMethod = new DatabaseFolderAccessMethod(_player);

                vfse.VideoDatabaseFastClipExtractorProgress += Vfse_VideoDatabaseFastClipExtractorProgress;
            }
            else
            {
                vseh.DatabaseAccessMethod = new DatabaseFolderAccessMethod(_player);

                vseh.ExtractionProgress += Vseh_ExtractionProgress;

                // The sectioned extractor is given default layout parameters when the bookmark
                // carries none.
                if (extraction_params.Bookmark.GetImageLayoutParameters() == null)
                {
                    extraction_params.Bookmark.SetImageLayoutParameters(new Utilities.ImageLayoutParameters());
                }
            }

            bool result = true;

            // The event is created unsignalled before Start is called, so a completion raised at
            // any point after Start is not lost.
            _autoreset = new AutoResetEvent(false);

            extraction_params.Bookmark.CreatedbyUsername = "ValriRen Player";

            if (extraction_params.FastMethod)
            {
                vfse.Start(extraction_params.Bookmark);
            }
            else
            {
                vseh.Start(extraction_params.Bookmark);
            }

            // There is no timeout here, so this returns only after a handler sees Completed.
            _autoreset.WaitOne();

             return result && _extraction_success;
        }

        private void Vseh_ExtractionProgress(object sender, VideoSegmentExtractor.ExtractionProgressEventArgs e)
        {
            // The percentage is capped for display, so a message with 104 is shown as "... 100%".
            _catalog_async_cb(e.Message + " " + (e.Percentage > 100 ? 100 : e.Percentage) + "%");

            if (e.Completed)
            {
                // Success is stored before Set, so the woken thread reads the final value.
                _extraction_success = e.Success;
                _autoreset.Set();
            }
        }

        private void Vfse_VideoDatabaseFastClipExtractorProgress(object sender, VideoDatabaseBackup.DatabaseBackupProgressEventArgs e)
        {
            // Same capping and completion handling as the sectioned handler, applied to the fast
            // extractor's progress events.
            _catalog_async_cb(e.Message + " " + (e.Progress > 100 ? 100 : e.Progress) + "%");

            if (e.Completed)
            {
                _extraction_success = e.Success;
                _autoreset.Set();
            }
        }
    }
}
