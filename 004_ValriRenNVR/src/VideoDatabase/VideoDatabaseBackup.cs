using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ValriRen.NVR.Database;
using ValriRen.NVR.Database.LowLevel;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.VideoCapture.VideoIndexing;
using static ValriRen.NVR.Database.LowLevel.IndexIO;

namespace ValriRen.NVR.VideoDatabase
{
    /// <summary>
    /// Copies the recordings of a bookmark's cameras and date range out of the video database into
    /// a folder that opens as a database of its own: the data files under their own names, their
    /// day tables and a player.index with the backup's details.
    /// </summary>
    public class VideoDatabaseBackup : LoggingBase
    {
        #region Nested Types
        /// <summary>
        /// Progress of a backup. A listener sets Cancel to stop it; Completed marks the last event.
        /// </summary>
        public class DatabaseBackupProgressEventArgs : EventArgs
        {
            public bool Success { get; set; }
            public bool Completed { get; set; }
            public bool Cancel { get; set; }
            public int Progress { get; set; }
            public string Message { get; set; }
        }
        #endregion

        #region Declarations
        private Constants _constants = new Constants();
        private object _sync = new object();
        private bool _running = false;
        private bool _cancel = false;
        #endregion

        #region Properties
        public string ID { get; set; }
        public IVideoDatabaseAccess DatabaseAccessMethod { get; set; }

        /// <summary>
        /// When set, a backup that does not fit on the destination's free space is not started.
        /// </summary>
        public bool VerifyDestinationFreeSpace { get; set; }

        /// <summary>
        /// When set, the backup goes into a subfolder of the bookmark's output folder.
        /// </summary>
        public bool CreateSubfolder { get; set; }

        /// <summary>
        /// Bytes of the data files of the last backup.
        /// </summary>
        public long BackupSize { get; private set; }
        #endregion

        #region Events
        public event EventHandler<DatabaseBackupProgressEventArgs> DatabaseBackupProgress;
        #endregion

        #region Constructor
        public VideoDatabaseBackup(string reference_id, IORequestGroup iorequest_group)
        {
            ID = reference_id;
            if (iorequest_group != null)
                DatabaseAccessMethod = new VideoDatabaseDefaultAccess(iorequest_group);
            VerifyDestinationFreeSpace = true;
            CreateSubfolder = true;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Reads the frame index appended to a data file.
        /// </summary>
        public static bool GetIndexFromFile(string filename, out VideoFileFrameIndexTable index)
        {
            return new VideoFileIndexer().ExtractIndex(filename, out index);
        }

        public bool IsRunning()
        {
            lock (_sync)
            {
                return _running;
            }
        }

        /// <summary>
        /// Catalogs the recordings of every camera in the bookmark's BACKUP_CAMERAID_LIST between its
        /// StartDate and EndDate, with each entry's data file. False when nothing was found or a
        /// listener cancelled.
        /// </summary>
        public bool GetCatalog(VideoBookmark bookmark, out Dictionary<long, CameraRecordCatalog> catalog)
        {
            catalog = new Dictionary<long, CameraRecordCatalog>();
            _cancel = false;
            List<int> camera_ids = bookmark.Properties.Get<List<int>>(_constants.PLAYER.FOLDERPLAYER.BACKUP_CAMERAID_LIST, new List<int>());

            VideoCatalogBuilder catalog_builder = new VideoCatalogBuilder(ID, null);
            catalog_builder.DatabaseAccessMethod = DatabaseAccessMethod;
            // A bookmark's start need not fall on a recording: the catalog starts at the first one
            // after it.
            catalog_builder.StartDateMustExist = false;
            catalog_builder.CatalogProgress += _CatalogProgress;

            foreach (int camera_id in camera_ids)
            {
                Dictionary<long, CameraRecordCatalog> camera_catalog;
                // A camera without recordings in the range adds nothing.
                if (catalog_builder.CreateCatalogIndex(camera_id, bookmark.StartDate, bookmark.EndDate, out camera_catalog))
                {
                    foreach (KeyValuePair<long, CameraRecordCatalog> entry in camera_catalog)
                    {
                        catalog[entry.Key] = entry.Value;
                    }
                }

                if (_cancel)
                    break;
            }

            bool success = catalog.Count > 0 && !_cancel;
            if (success)
                success = catalog_builder.GetFileInformation(catalog) && !_cancel;

            _WriteToLog(success ? LogActivityType.Information : LogActivityType.Error, "GetCatalog", "Cameras : " + camera_ids.Count.ToString() + ", entries : " + catalog.Count.ToString() + ", success : " + success.ToString());
            return success;
        }

        /// <summary>
        /// Starts the backup of the bookmark into bookmark.OutputFilename on a thread of its own;
        /// DatabaseBackupProgress reports it.
        /// </summary>
        public void Start(VideoBookmark bookmark)
        {
            lock (_sync)
            {
                if (_running)
                {
                    _WriteToLog(LogActivityType.Error, "Start", "A backup is already running, " + ID);
                    return;
                }

                _running = true;
            }

            Thread thread = new Thread(() => _Backup(bookmark));
            thread.IsBackground = true;
            thread.Start();
        }
        #endregion

        #region Private Methods
        private void _Backup(VideoBookmark bookmark)
        {
            bool success = false;
            string message = string.Empty;
            int files_copied = 0;
            BackupSize = 0;
            try
            {
                Dictionary<long, CameraRecordCatalog> catalog;
                if (string.IsNullOrWhiteSpace(bookmark.OutputFilename))
                    message = "No output folder given.";
                else if (!GetCatalog(bookmark, out catalog))
                    message = _cancel ? "Backup cancelled." : "No recordings found for the cameras and dates given.";
                else
                {
                    string output_folder = bookmark.OutputFilename;
                    if (CreateSubfolder)
                        output_folder = Path.Combine(output_folder, "NVR DB Backup - " + bookmark.StartDate.ToString(_constants.APPLICATION.DATETIMEDISPLAY.DATE_SHORT_FILESAFE_FORMATSTRING + " " + _constants.APPLICATION.DATETIMEDISPLAY.TIME_WITH_SECONDS_FILESAFE_FORMATSTRING));
                    Directory.CreateDirectory(output_folder);

                    List<string> files = catalog.Values.Select(c => c.DataFilePath).Where(f => !string.IsNullOrEmpty(f)).Distinct().ToList();
                    BackupSize = files.Sum(f => new FileInfo(f).Length);

                    long free_space = VerifyDestinationFreeSpace ? new FileSystemIO().GetFreeSpace(output_folder) : long.MaxValue;
                    if (free_space < BackupSize)
                        message = "Not enough free space in " + output_folder + ", needed " + ValriRen.Utilities.StringManipulation.SizeMeasurementToStringConversions.FileSizeToString(BackupSize) + ", available " + ValriRen.Utilities.StringManipulation.SizeMeasurementToStringConversions.FileSizeToString(free_space);
                    else
                    {
                        for (int i = 0; i < files.Count && !_cancel; i++)
                        {
                            File.Copy(files[i], Path.Combine(output_folder, Path.GetFileName(files[i])), true);
                            files_copied++;
                            _DoProgress(true, false, (i + 1) * 100 / files.Count, "Copied file " + (i + 1).ToString() + " of " + files.Count.ToString() + " : " + Path.GetFileName(files[i]));
                        }

                        if (_cancel)
                            message = "Backup cancelled.";
                        else
                        {
                            _WriteDatabaseFiles(bookmark, catalog, output_folder, files.Count);
                            success = true;
                            message = "Backup completed, " + files_copied.ToString() + " files, " + ValriRen.Utilities.StringManipulation.SizeMeasurementToStringConversions.FileSizeToString(BackupSize);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                message = "Backup failed, " + e.Message;
            }

            _WriteToLog(success ? LogActivityType.Information : LogActivityType.Error, "_Backup", ID + ", " + message);
            lock (_sync)
            {
                _running = false;
            }

            _DoProgress(success, true, 100, message);
        }

        /// <summary>
        /// Saves the day tables of the catalog's recordings (split at midnight as the database
        /// does) under output_folder, and writes player.index with the backup's details.
        /// </summary>
        private void _WriteDatabaseFiles(VideoBookmark bookmark, Dictionary<long, CameraRecordCatalog> catalog, string output_folder, int file_count)
        {
            Dictionary<DateTime, DayTable> day_tables = new Dictionary<DateTime, DayTable>();
            DateTime start = DateTime.MaxValue, end = DateTime.MinValue;
            foreach (CameraRecordCatalog entry in catalog.Values)
            {
                DatafileInfo info = entry.DataFileInformation;
                DateTime record_start = info != null ? info.StartTime : entry.CameraRecord.StartTime;
                DateTime record_end = info != null ? info.EndTime : entry.CameraRecord.EndTime;
                start = record_start < start ? record_start : start;
                end = record_end > end ? record_end : end;

                DayTable first_day = new DayTable();
                List<DayTable> pieces;
                first_day.Add(entry.CameraRecord.CameraID, record_start, record_end, entry.DataID, out pieces);
                pieces.Add(first_day);
                foreach (DayTable piece in pieces.Where(p => p.Date.HasValue))
                {
                    DayTable day_table;
                    if (!day_tables.TryGetValue(piece.Date.Value, out day_table))
                        day_tables[piece.Date.Value] = day_table = new DayTable();
                    day_table.Add(piece);
                }
            }

            long daytable_id = 1;
            foreach (DateTime date in day_tables.Keys.OrderBy(d => d))
            {
                day_tables[date].DataID = daytable_id++;
            }

            new DayTableFileManager(output_folder).SaveDayTable(day_tables.Values.ToList());

            BasicPropertyBag catalog_properties = new BasicPropertyBag();
            catalog_properties.Set(_constants.PLAYER.FOLDERPLAYER.FOLDER_SIZE, BackupSize);
            catalog_properties.Set(_constants.PLAYER.FOLDERPLAYER.START_DATE, start);
            catalog_properties.Set(_constants.PLAYER.FOLDERPLAYER.END_DATE, end);
            catalog_properties.Set(_constants.PLAYER.FOLDERPLAYER.FILE_COUNT, file_count);
            catalog_properties.Set(_constants.PLAYER.FOLDERPLAYER.DAY_COUNT, day_tables.Count);
            if (!FolderPlayerIndexIO.Write(bookmark, catalog_properties, output_folder))
                throw new IOException("Failed to write " + _constants.PLAYER.FOLDERPLAYER.FILENAME_INDEX + " in " + output_folder);
        }

        /// <summary>
        /// Passes catalog progress on; a listener's cancel stops the catalog.
        /// </summary>
        private void _CatalogProgress(object sender, VideoCatalogBuilder.CatalogProgressEventArgs e)
        {
            e.Cancel = _DoProgress(e.Success, false, e.Percentage, e.Message);
        }

        /// <summary>
        /// Raises DatabaseBackupProgress; true when a listener asked to cancel.
        /// </summary>
        private bool _DoProgress(bool success, bool completed, int progress, string message)
        {
            DatabaseBackupProgressEventArgs e = new DatabaseBackupProgressEventArgs();
            e.Success = success;
            e.Completed = completed;
            e.Progress = progress;
            e.Message = message;
            EventHandler<DatabaseBackupProgressEventArgs> handler = DatabaseBackupProgress;
            if (handler != null)
                handler(this, e);
            if (e.Cancel)
                _cancel = true;
            return e.Cancel;
        }
        #endregion
    }
}
