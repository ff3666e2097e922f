/*
 * Creates a video clip for a bookmark's camera and time range behind a cancellable progress
 * dialog. Both entry points do their work in the dialog's callback. First the day tables and data
 * file references are cataloged into records for the range. The catalog then goes either to
 * VideoSegmentExtractor, whose completion is awaited through an AutoResetEvent, or to
 * VideoDatabaseFastClipExtractor, whose Start result is the outcome. The progress callback, reset
 * event and success flag are instance fields shared between the worker and the event handlers, so
 * an instance holds state for only one extraction at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using ValriRen.NVR.Database;
using ValriRen.NVR.UI.ProgressUI;
using ValriRen.NVR.VideoDatabase;

namespace GarvoDor
{
    public class PlayerClipExtractionHelper
    {
        public class PlayerClipExtractionHelperParams
        {
            public Window OwnerWindow { get; set; }
            public DayTableCollection DaytableCollection { get; set; }
            public Dictionary<long, DayTable> DayTableRecords { get; set; }
            public Dictionary<long, DataFileReference> DataFileReferences { get; set; }
            public VideoBookmark Bookmark { get; set; }
        }

        /// <summary>
        /// Dialog progress callback saved for the event handlers; in vse_ExtractionProgress a true
        /// return from it stops the extraction.
        /// </summary>
        ProgressUIUpdateCallbackDelegate _catalog_async_cb;
        System.Threading.AutoResetEvent _autoreset;
        bool _extraction_success;

        public void ExtractClip(PlayerClipExtractionHelperParams extraction_params)
        {
            AsyncProgressDialog.ShowDialog(
                new ProgressDialogInitArgs()
                {
                    SupportsCancellation = true,
                    State = extraction_params,
                    WindowSize = new Size(280, 280),
                    Owner = extraction_params.OwnerWindow,
                    DisplayFailureMessage = true,
                    FailureMessage = "Failed To Process Folder",
                    DisplaySuccessMessage = true,
                    SuccessMessage = "Clip Created Successfully.",
                    CancellationMessage = "Operation cancelled by user.",
                    Callback = _AsyncExtractClip,
                    DisplayCancellationMessage = true
                });
        }

        /// <summary>
        /// Returns the dialog's success result. A failed catalog step skips extraction; otherwise
        /// both Start's result and the Completed report's success must be true.
        /// </summary>
        bool _AsyncExtractClip(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            _catalog_async_cb = async_cb;

            // do all the work here
            PlayerClipExtractionHelperParams extraction_params = (PlayerClipExtractionHelperParams)state;

            CatalogBuilder cbuilder = new CatalogBuilder("na");
            cbuilder.CatalogProgress += cb_CatalogProgress;

            Dictionary<long, CameraRecordCatalog> records;
            bool success = cbuilder.CreateCatalogIndex(
                extraction_params.Bookmark.CameraID, extraction_params.Bookmark.StartDate, extraction_params.Bookmark.EndDate, out records, 
                extraction_params.DaytableCollection, extraction_params.DayTableRecords, extraction_params.DataFileReferences);

            if (success)
            {
                // Created before Start, so a completion raised during Start still finds the event.
                // WaitOne then blocks until vse_ExtractionProgress sets it.
                _autoreset = new System.Threading.AutoResetEvent(false);
                _extraction_success = false;
                // now export the clip
                extraction_params.Bookmark.CreatedbyUsername = "ValriRen Player";
                VideoSegmentExtractor vse = new VideoSegmentExtractor(records, extraction_params.Bookmark);
                vse.ExtractionProgress += vse_ExtractionProgress;
                success = vse.Start(extraction_params.Bookmark.StartDate, extraction_params.Bookmark.EndDate);
                _autoreset.WaitOne();
                success = success && _extraction_success;
            }

            return (success);
        }

        /// <summary>
        /// Reports the percentage to the dialog and stops the extractor if the dialog asks. On
        /// Completed it records the result, moves the output to the bookmark's file name when one
        /// is given, and releases the waiting worker.
        /// </summary>
        void vse_ExtractionProgress(object sender, VideoSegmentExtractor.ExtractionProgressEventArgs e)
        {
            if (_catalog_async_cb("Creating Clip... " + e.Percentage + "%"))
            {
                ((VideoSegmentExtractor)sender).SignalStopExtraction(true);
            }

            if (e.Percentage == 100)
            {
                _catalog_async_cb("Finished creating Clip." + e.Percentage + "%");
            }

            if (e.Completed)
            {
                _extraction_success = e.Success;

                if (e.Success)
                {
                    var bm = ((VideoSegmentExtractor) sender).BookMark;
                    if (!string.IsNullOrWhiteSpace(bm.OutputFilename))
                    {
                        try
                        {
                            // File.Move fails when the target exists, so an existing file at the
                            // chosen path is deleted first; a failure here is reported as a
                            // failed extraction.
                            if (File.Exists(bm.OutputFilename))
                            {
                                File.Delete(bm.OutputFilename);
                            }

                            // move to specified location
                            File.Move(((VideoSegmentExtractor)sender).VideoOutputFile, bm.OutputFilename);

                            // Removes the temporary output if it still exists after the move.
                            if (File.Exists(((VideoSegmentExtractor)sender).VideoOutputFile))
                            {
                                File.Delete(((VideoSegmentExtractor)sender).VideoOutputFile);
                            }     
                        }
                        catch (Exception)
                        {
                            _extraction_success = false;
                        }
                    }
                }

                // Set after the file move, so the waiting worker returns only once the output
                // has been moved.
                _autoreset.Set();
            }
        }

        void cb_CatalogProgress(object sender, VideoCatalogBuilder.CatalogProgressEventArgs e)
        {
            _catalog_async_cb("Searching... " + e.Percentage + "%");
        }

        public void ExtractClipFast(PlayerClipExtractionHelperParams extraction_params)
        {
            AsyncProgressDialog.ShowDialog(
                new ProgressDialogInitArgs()
                {
                    SupportsCancellation = true,
                    State = extraction_params,
                    WindowSize = new Size(280, 280),
                    Owner = extraction_params.OwnerWindow,
                    DisplayFailureMessage = true,
                    FailureMessage = "Failed To Process Folder",
                    DisplaySuccessMessage = true,
                    SuccessMessage = "Clip Created Successfully.",
                    CancellationMessage = "Operation cancelled by user.",
                    Callback = _AsyncExtractClipFast,
                    DisplayCancellationMessage = true
                });
        }

        /// <summary>
        /// Same catalog step as _AsyncExtractClip, but the fast extractor's Start result is
        /// returned directly, with no completion wait.
        /// </summary>
        bool _AsyncExtractClipFast(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            _catalog_async_cb = async_cb;

            // do all the work here
            PlayerClipExtractionHelperParams extraction_params = (PlayerClipExtractionHelperParams)state;

            CatalogBuilder cbuilder = new CatalogBuilder("na");
            cbuilder.CatalogProgress += cb_CatalogProgress;

            Dictionary<long, CameraRecordCatalog> records;
            bool success = cbuilder.CreateCatalogIndex(
                extraction_params.Bookmark.CameraID, extraction_params.Bookmark.StartDate, extraction_params.Bookmark.EndDate, out records,
                extraction_params.DaytableCollection, extraction_params.DayTableRecords, extraction_params.DataFileReferences);

            if (success)
            {
                // now export the clip
                extraction_params.Bookmark.CreatedbyUsername = "ValriRen Player";
                VideoDatabaseFastClipExtractor vse = new VideoDatabaseFastClipExtractor("player", (IORequestGroup)null);
                vse.VideoDatabaseFastClipExtractorProgress += vdfse_VideoDatabaseFastClipExtractorProgress;
                success = vse.Start(extraction_params.Bookmark, records);
            }

            return (success);
        }

        void vdfse_VideoDatabaseFastClipExtractorProgress(object sender, VideoDatabaseBackup.DatabaseBackupProgressEventArgs e)
        {
            // Progress is capped for display, so a report of 130 shows as 100%.
            _catalog_async_cb(e.Message + " " + (e.Progress > 100 ? 100 : e.Progress) + "%");
        }
    }
}
