/*
 * Stores recorded video files in a database and frees disk space by deleting the oldest recorded
 * days when the store is full. Add converts a property bag into a DatafileInfo, saves it through
 * SynchronousDatabaseHandler, and retries when space runs out. After a successful save, the entry
 * is added to the day table cache. DayTableCache is used as a static type, and the constructor
 * must run first because it registers the datapath callback and file managers that the cache later
 * uses. A video buffer table, created on first use, holds property bags queued outside the
 * database.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ValriRen.NVR.Database;
using ValriRen.NVR.Database.LowLevel;
using static ValriRen.NVR.Database.LowLevel.IndexIO;
using ValriRen.NVR.Utilities;
using ValriRen.Utilities.StringManipulation;

namespace ValriRen.NVR.VideoDatabase
{
    public class VideoDatabaseHandler : LoggingBase, IVideoDatabaseHandler
    {
        #region Construction

        /// <summary>
        /// Key in an AddData result's properties holding the new entry's numeric ID; read as a
        /// long, with 0 when absent.
        /// </summary>
        private string RESULT_PROPERTIE_KEY_DATAID = "data_id";
        /// <summary>
        /// Key in a DeleteData result's properties holding the bytes freed; the cleanup sums it
        /// across deletions.
        /// </summary>
        private string RESULT_PROPERTIE_KEY_SIZEDELETED = "size_deleted";

        private Constants _constants = new Constants();
        private IORequestGroup _iogroup = null;
        private SynchronousDatabaseHandler _database_handler = null;
        private DayTable _current_daytable = null;
        private VideoDatabaseWriteStateNotification _db_state_notifiction = new VideoDatabaseWriteStateNotification();
        /// <summary>
        /// Maps a calendar day to the local time the database last confirmed that day exists;
        /// DateExistInDB uses it to skip repeat database lookups for up to 24 hours.
        /// </summary>
        private Dictionary<DateTime, DateTime> _dates_in_db = new Dictionary<DateTime, DateTime>();
        /// <summary>
        /// Stays null until AddToVideBufferRecord first runs, so the other buffer methods must
        /// check for null.
        /// </summary>
        private IVideoBufferTable _video_buffer_table = null;

        public VideoDatabaseHandler(IORequestGroup iogroup)
        {
            // RetryAttempts of 10 lets Add's loop make up to 11 save attempts, because the loop
            // test is retries <= RetryAttempts and retries is incremented before each attempt.
            ForceDaytableCollectionRebuild = false;
            RetryAttempts = 10;
            _iogroup = iogroup;
            _database_handler = new SynchronousDatabaseHandler(_iogroup);

            // Each IO group gets its own day table folder, named by its DatabaseID, under the
            // common video database folder.
            string data_directory = System.IO.Path.Combine(_constants.DATABASE.FILENAMES.VIDEO_DATABASE_FOLDER, _iogroup.DatabaseID);

            IDescreteDatapathDayTableManager format_manager = new DiscreteDatapathDayTableManager();
            IDaytableFilemanager file_manager = new DayTableFileManager(data_directory);
            // Registers _GetDatapaths as the callback the cache uses to get datapaths. This
            // happens in the constructor, so the callback is in place before any Add or
            // DayTableCollection call.
            DayTableCache.SetCallbacks(format_manager, _GetDatapaths, file_manager, false);
        }

        public int RetryAttempts { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Add a file to the database
        /// </summary>
        /// <param name="image_properties"></param>
        /// <returns></returns>
        public IOResult Add(BasicPropertyBag image_properties)
        {
            // vfile_outputname is read only for logging; a missing key logs an empty name.
            _WriteToLog(LoggingBase.LogActivityType.DebugData, "Add", "Request to add file to db, " + image_properties.Get<string>("vfile_outputname", string.Empty));
            IOResult result = new IOResult();
            int retries = 0;
            Nullable<long> id = null;
            DatafileInfo dfi = null;

            // Notify that we are starting a new write process
            _db_state_notifiction.NotifyAddState(image_properties.Get<int>("vfile_cameraid", -1), VideoDatabaseWriteStateNotification.DatabaseWriteDataState.Starting, image_properties);

            // Each pass saves once; an insufficient-space pass deletes old data and lets the next
            // pass try the save again. Retries are counted on every pass, including space-freeing
            // passes, so a disk that never frees enough space still ends the loop.
            while (!result.IsSuccess && retries <= RetryAttempts)
            {
                retries++;

                // Save file to database
                result = _SaveToDB(image_properties, out id, out dfi);

                // A copy error whose value is "source" is marked successful with Set(true), so the
                // loop stops without retrying. Because the copyerror key is still present, the
                // success branch below is skipped, and no day table entry or write notifications
                // are produced.
                if (result.Result != IOResult.DatabaseResult.Success && result.Properties.GetAsString("copyerror", string.Empty) == "source")
                    result.Set(true);

                if (result.Result == IOResult.DatabaseResult.Error)
                {
                    // Pushing retries past RetryAttempts ends the loop at once; a general error is
                    // not retried.
                    retries = RetryAttempts + 1;
                    _WriteToLog(LoggingBase.LogActivityType.Error, "Add", "Failed to add file to db, " + image_properties.Get<string>("vfile_outputname", string.Empty));
                }

                else if (result.Result == IOResult.DatabaseResult.InsufficientSpace)
                {
                    // Delete oldest items until enough space exists
                    _WriteToLog(LoggingBase.LogActivityType.Information, "Add", "Starting delete of daytable info to free space");
                    long size_deleted = 0;
                    int max_retries = 100;
                    int actual_attempts = 1;
                    
                    // Runs cleanup passes until one reports freed bytes or 100 passes have run. A
                    // pass that deletes nothing, such as when no day table is found, returns 0 and
                    // triggers another pass.
                    do
                    {
                        // Times each pass; its elapsed milliseconds, time and attempt number are
                        // written into image_properties for whoever reads the bag after Add.
                        System.Diagnostics.Stopwatch stp = new System.Diagnostics.Stopwatch();
                        stp.Start();
                        _DeleteOldestDateInfomation(image_properties, out size_deleted);
                        image_properties.Set("database_lastdeletespeed", stp.ElapsedMilliseconds);
                        image_properties.Set("database_lastdeletetime", DateTime.Now);
                        image_properties.Set("database_lastdeleteattemptcount", actual_attempts);
                        max_retries--;
                        actual_attempts++;
                        if (actual_attempts > 1)
                            _WriteToLog(LoggingBase.LogActivityType.Error, string.Format("Delete retries : {0}", actual_attempts));
                    }
                    while (size_deleted == 0 && max_retries > 0);

                    _WriteToLog(LoggingBase.LogActivityType.DebugData, "Add", "Out of space, amount of old data deleted : " + SizeMeasurementToStringConversions.FileSizeToString(size_deleted) + ", delete attempts : " + actual_attempts);

                }

                else if (result.Result == IOResult.DatabaseResult.Success && !result.Properties.Exists("copyerror"))
                {
                    // Only one dictionary is built, and it is shared by both notifications below,
                    // carrying the stored DatafileInfo and its new database ID.
                    Dictionary<string, object> properties = new Dictionary<string, object>();
                    properties["datafileinfo"] = dfi;
                    properties["dataid"] = id;

                    // Notify that the data has been written to the database table
                    _db_state_notifiction.NotifyAddState(dfi.CameraNumber, VideoDatabaseWriteStateNotification.DatabaseWriteDataState.WrittenToDB, properties);

                    // The datapath comes from the save result's properties, so the cache entry
                    // points at the storage location the database actually chose.
                    bool new_day = DayTableCache.AddDataFileInfo(id.Value, dfi, result.Properties.Get<string>("datapath", string.Empty), true);
                    _db_state_notifiction.NotifyAddState(dfi.CameraNumber, VideoDatabaseWriteStateNotification.DatabaseWriteDataState.WrittenToDaytable, properties);
                    image_properties.Set("database_entrysize", SizeMeasurementToStringConversions.FileSizeToString(dfi.FileSize));
                }

                _WriteToLog(LoggingBase.LogActivityType.DebugData, "Add", "File Add Result : " + result.Result.ToString() + ", file : " + image_properties.Get<string>("vfile_outputname", string.Empty));
                _WriteToLog(LoggingBase.LogActivityType.DebugData, "Add", "Retries : " + retries.ToString());
            }

            _WriteToLog(LoggingBase.LogActivityType.DebugData, "Add", "Request result : " + result.IsSuccess.ToString());

            return result;
        }

        public bool ForceDaytableCollectionRebuild { get; set; }

        /// <summary>
        /// Never returns null; when the cache holds no collection, an empty DayTableCollection is
        /// returned, so callers need no null check.
        /// </summary>
        public DayTableCollection DayTableCollection
        {
            get
            {
                DayTableCollection dtc = null;
                DayTableCache.GetDayTableCollection(out dtc);

                if (dtc == null)
                    dtc = new DayTableCollection();
                
                return dtc;
            }
        }

        #endregion

        #region Database Access

        /// <summary>
        /// Used as the DayTableCache datapath callback. It returns an empty list rather than null
        /// when the database lookup fails.
        /// </summary>
        private List<DatapathInformation> _GetDatapaths()
        {
            List<DatapathInformation> datapaths = new List<DatapathInformation>();
            List<DatapathInformation> found_datapaths;

            if (_database_handler.GetDatapaths(out found_datapaths).IsSuccess)
                datapaths.AddRange(found_datapaths);

            return datapaths;
        }

        /// <summary>
        /// Sets data_id and dfi to null first, so on failure the caller sees nulls and only the
        /// returned result.
        /// </summary>
        private IOResult _SaveToDB(BasicPropertyBag image_properties, out Nullable<long> data_id, out DatafileInfo dfi)
        {
            IOResult result = new IOResult();
            dfi = null;
            data_id = null;
            result.Set(ConvertToDataFileInfo(image_properties, out dfi));

            if (result.IsSuccess)
            {
                result = _database_handler.AddData(dfi);
                if (result.IsSuccess)
                {
                    // data_id falls back to 0 if the success result lacks the key; Add then uses
                    // id.Value with that 0.
                    data_id = result.Properties.Get<long>(RESULT_PROPERTIE_KEY_DATAID, 0);
                    string datapath = result.Properties.Get<string>("datapath", string.Empty);
                    image_properties.Set("database_datapath", datapath);
                    image_properties.Set("database_datafile", result.Properties.Get<string>("datafile", string.Empty));
                    image_properties.Set("database_dataid", Convert.ToString(result.Properties.Get<long>("data_id", 0)));
                    // Both start and end times are recorded, so a file spanning midnight registers
                    // both days for its datapath.
                    LegacyDateCache.Add(datapath, dfi.StartTime);
                    LegacyDateCache.Add(datapath, dfi.EndTime);
                }
                else
                {
                    string error_copy = ",copyerror : nocopyerror"; ;
                    if (result.Properties.Exists("copyerror"))
                    {
                        error_copy = ",copyerror : " + result.Properties.Get<string>("copyerror", "n/a");
                    }
                    // Logged as information rather than error, because Add treats insufficient
                    // space as recoverable and frees room before retrying.
                    _WriteToLog(LoggingBase.LogActivityType.Information, "_SaveToDB", "Failed to save datafile to db, error : " + result.Message + error_copy + ", datafile : " + dfi.Datafilename);
                    _WriteToLog(LoggingBase.LogActivityType.Information, "_SaveToDB", "Not an error unless free space cannot be made available");
                }
            }
            else
                _WriteToLog(LoggingBase.LogActivityType.Error, "_SaveToDB", "Failed to convert propertybag to datafileinfo, " + result.Message);

            return result;
        }

        /// <summary>
        /// Only positive answers are cached. A day the database reports missing is queried again on
        /// every call. Example: a day confirmed at 09:00 is trusted until just after 09:00 the next
        /// day. A call at 10:00 the next day finds 25 hours elapsed, drops the entry and asks the
        /// database again.
        /// </summary>
        private bool DateExistInDB(DateTime date)
        {
            bool date_exists = false;

            // Lookups use date.Date, so any time within a day maps to the same entry.
            if (_dates_in_db.Keys.Contains(date.Date))
            {
                // Make sure that the timespan is not greater than a day
                if (DateTime.Now.Subtract(_dates_in_db[date.Date]).TotalHours > 24)
                    _dates_in_db.Remove(date.Date);
                else
                    date_exists = true;
            }

            if (!date_exists)
            {
                IOResult result = _database_handler.DateExists(date.Date);
                date_exists = result.IsSuccess;
                if (date_exists)
                    _dates_in_db[date.Date] = DateTime.Now;
            }

            return date_exists;
        }

        /// <summary>
        /// Frees space by deleting the oldest entries of the oldest day table in the cached
        /// collection. The bytes actually freed are reported through size_of_deleted_items, which
        /// stays 0 when nothing was deleted. Progress is written into image_properties for
        /// monitoring.
        /// </summary>
        private void _DeleteOldestDateInfomation(BasicPropertyBag image_properties, out long size_of_deleted_items)
        {
            size_of_deleted_items = 0;
            DayTable daytable = null;
            Nullable<long> oldest_id = null;

            DayTableCollection dtc = null;
            // If the cache has no collection, oldest_id stays null and the method only logs.
            if (DayTableCache.GetDayTableCollection(out dtc))
                oldest_id = dtc.GetOldestDateID();

            if (oldest_id != null)
            {
                _WriteToLog(LoggingBase.LogActivityType.Information, "_DeleteOldestDateInfomation", "oldest date id from daytable collection : " + oldest_id.Value.ToString());
                IOResult result = new IOResult(IOResult.DatabaseResult.Success, string.Empty);
                result.Set(LoadDayTable(oldest_id.Value, out daytable));

                if (result.IsSuccess)
                {
                    // Set(false) on a missing date skips deletion and falls to the branch that
                    // drops this day table from the collection.
                    result.Set(daytable.Date != null);
                    if (result.IsSuccess)
                    {
                        // The day must also be confirmed by the database; a day table whose date
                        // the database does not know is removed from the collection instead of
                        // being processed.
                        result.Set(DateExistInDB(daytable.Date.Value));

                        if (!result.IsSuccess)
                            _WriteToLog(LoggingBase.LogActivityType.Error, "_DeleteOldestDateInfomation", "Oldest Daytable date not found in database, " + daytable.Date.Value.ToString());
                    }
                }
                    

                if (result.IsSuccess)
                {
                    // Only the IDs that GetOldestMinuteDataIDs returns for argument 5 are
                    // processed per call, so one pass frees a limited amount. Add's outer loop
                    // repeats passes as needed.
                    List<long> daytable_data_ids = daytable.GetOldestMinuteDataIDs(5); // Reduced the range for better performence
                    _WriteToLog(LoggingBase.LogActivityType.Information, "_DeleteOldestDateInfomation", "# of Id's selected to delete : " + daytable_data_ids.Count.ToString());

                    foreach (long _id in daytable_data_ids)
                    {
                        // A missing camera record yields "Unknown" through ?. and ??, so the
                        // progress property is always set.
                        image_properties.Set("database_deletingfiledated", daytable.GetCameraRecord(_id)?.StartTime.ToString(_constants.APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING)??"Unknown");
                        image_properties.Set("database_deletingfileid", _id);
                        // Checks the index before deleting, so an ID with no database entry takes
                        // the cleanup-only branch below.
                        result.Set(_database_handler.Exists(_id));

                        if (result.IsSuccess)
                        {
                            result = _database_handler.DeleteData(_id, true);

                            if (result.IsSuccess)
                            {
                                size_of_deleted_items = size_of_deleted_items + result.Properties.Get<long>(RESULT_PROPERTIE_KEY_SIZEDELETED, 0);
                                // Every ID is removed from the day table cache whether the delete
                                // succeeded, failed or found nothing. This keeps later passes from
                                // selecting the same ID again.
                                DayTableCache.RemoveDataID(daytable.DataID.Value, _id);
                                _WriteToLog(LoggingBase.LogActivityType.Information, "_DeleteOldestDateInfomation", "deleted daytable id : " + _id.ToString());
                                // A null day table date is recorded as DateTime's default value
                                // rather than left unset.
                                image_properties.Set("database_deletingdatafromday", daytable.Date??new DateTime());
                                image_properties.Set("database_sizedeleted", SizeMeasurementToStringConversions.FileSizeToString(size_of_deleted_items));
                            }
                            else
                            {
                                _WriteToLog(LoggingBase.LogActivityType.Error, "_DeleteOldestDateInfomation", "Delete failed, " + result.Message);
                                // Removing the ID even after a failed delete lets cleanup move
                                // past an entry that cannot be deleted, at the cost of leaving
                                // that entry in the database.
                                DayTableCache.RemoveDataID(daytable.DataID.Value, _id);
                                _WriteToLog(LoggingBase.LogActivityType.Error, "_DeleteOldestDateInfomation", "file find in index/delete failed, but removed daytable id : " + _id.ToString());
                            }
                        }
                        else
                        {
                            DayTableCache.RemoveDataID(daytable.DataID.Value, _id);
                            _WriteToLog(LoggingBase.LogActivityType.Error, "_DeleteOldestDateInfomation", "Daytable id : " + _id.ToString() + ", not found in database, removed from daytable");
                            result.Set(true);
                        }
                    }

                    // Both branches set success. A day with no remaining data is taken out of the
                    // collection so that the next pass moves on to the next oldest day.
                    if (!daytable.DayHasData())
                    {
                        DayTableCache.RemoveDayTable(oldest_id.Value);
                        result.Set(true);
                    }
                    else
                    {
                        result.Set(true);
                    }
                }
                else
                {
                    // This branch also covers a loaded day table with no date or with a date the
                    // database lacks. Dropping it from the collection lets the next pass pick the
                    // next oldest day.
                    _WriteToLog(LoggingBase.LogActivityType.Error, "_DeleteOldestDateInfomation", "failed to load selected daytable");
                    _WriteToLog(LoggingBase.LogActivityType.Error, "_DeleteOldestDateInfomation", "oldest date id : " + oldest_id.Value.ToString() + " was not found in the daytable index , so removeing it from the daytable collection");
                    DayTableCache.RemoveDayTable(oldest_id.Value);
                }
            }
            else
                _WriteToLog(LoggingBase.LogActivityType.Error, "_DeleteOldestDateInfomation", "No daytables found, cannot delete oldest info");
        }

        #endregion

        #region Conversions

        /// <summary>
        /// Reads through DayTableCache, which uses the file manager registered in the constructor.
        /// </summary>
        public bool LoadDayTable(long id, out DayTable daytable)
        {
            return DayTableCache.GetDayTable(id, out daytable);
        }

        /// <summary>
        /// Keys that are missing just leave default values in dfi, so the conversion succeeds
        /// either way. File size defaults to 0.
        /// </summary>
        public static bool ConvertToDataFileInfo(BasicPropertyBag properties, out DatafileInfo dfi)
        {
            bool no_errors = false;
            Constants c = new Constants();
            dfi = new DatafileInfo();
            // A missing output filename becomes an empty string rather than null.
            dfi.Datafilename = properties.Get<string>(c.DATABASE.VIDEO_BUFFERING.OUTPUT_FILENAME, string.Empty);

            no_errors = properties.ValueExists(c.DATABASE.VIDEO_BUFFERING.STARTTIME);
            if (no_errors)
                dfi.StartTime = properties.Get<DateTime>(c.DATABASE.VIDEO_BUFFERING.STARTTIME, DateTime.Now);

            no_errors = properties.ValueExists(c.DATABASE.VIDEO_BUFFERING.ENDTIME);
            if (no_errors)
                dfi.EndTime = properties.Get<DateTime>(c.DATABASE.VIDEO_BUFFERING.ENDTIME, DateTime.Now);

            no_errors = properties.ValueExists(c.DATABASE.VIDEO_BUFFERING.TOTAL_FRAMES);
            if (no_errors)
                dfi.TotalFrames = properties.Get<int>(c.DATABASE.VIDEO_BUFFERING.TOTAL_FRAMES, 0);

            no_errors = properties.ValueExists(c.DATABASE.VIDEO_BUFFERING.RESOLUTION);
            if (no_errors)
                dfi.FrameSize = properties.Get<string>(c.DATABASE.VIDEO_BUFFERING.RESOLUTION, string.Empty);

            no_errors = properties.ValueExists(c.DATABASE.VIDEO_BUFFERING.CAMERAID);
            if (no_errors)
                dfi.CameraNumber = properties.Get<int>(c.DATABASE.VIDEO_BUFFERING.CAMERAID, -1);

            no_errors = properties.ValueExists(c.DATABASE.VIDEO_BUFFERING.CODEC);
            if (no_errors)
            {
                // Codec 1 is chosen when the text contains H264 ignoring case, otherwise 0. For
                // example, "h264 main" gives 1 and "MJPEG" gives 0.
                string tmp = properties.Get<string>(c.DATABASE.VIDEO_BUFFERING.CODEC, string.Empty);
                dfi.Codec = 0;
                if (tmp.ToUpper().Contains("H264"))
                    dfi.Codec = 1;
            }
            // FileSize is read without an existence check and falls back to 0.
            dfi.FileSize = properties.Get<long>(c.DATABASE.VIDEO_BUFFERING.FILESIZE, 0);
            // Every converted entry is marked as video, whatever the bag contains.
            dfi.FileType = DatafileTypes.Video;

            return true;
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Get all camera id's from all days in database
        /// </summary>
        /// <returns></returns> 
        public List<int> GetAllCameraIDs()
        {
            // Return all camera id's (unique)
            List<int> all_camera_ids = new List<int>();

            DayTableCollection dtc = null;
            if (DayTableCache.GetDayTableCollection(out dtc))
            {
                // For each day, only the first day table ID from GetDayTableID is loaded; camera
                // IDs in any further tables for that day are not read.
                DateTime[] all_days = dtc.GetDates();
                
                foreach (DateTime d in all_days)
                {
                    // Load daytable index
                    List<long> tableids = dtc.GetDayTableID(d);

                    DayTable dt;
                    // Days with no table ID, or whose table fails to load, are skipped silently.
                    if (tableids.Count > 0 && LoadDayTable(tableids[0], out dt))
                    {
                        List<int> cameraids = dt.GetCameraIDs();
                        foreach (int c in cameraids)
                        {
                            // The Contains check removes duplicates, so each camera ID appears
                            // once, in the order it was first found scanning days from GetDates.
                            if (!all_camera_ids.Contains(c))
                            {
                                all_camera_ids.Add(c);
                            }
                        }
                    }
                }
            }

            // Returns an empty list when the cache holds no collection.
            return all_camera_ids;
        }

        #endregion

        /// <summary>
        /// Saving goes through Add, so it follows the same retry and space-freeing logic and
        /// returns the same result.
        /// </summary>
        public IOResult AddToDatabase(BasicPropertyBag image_properties)
        {
            // Save frame to database and datafile
            return Add(image_properties);
        }

        /// <summary>
        /// The first call creates the FileNameIndexedVideoBuffering table. Until then the other
        /// buffer methods do nothing and report zero or empty values.
        /// </summary>
        public long AddToVideBufferRecord(BasicPropertyBag image_properties)
        {
            long id = -1;

            if (_video_buffer_table == null)
            {
                _video_buffer_table = new FileNameIndexedVideoBuffering();
            }


            id = _video_buffer_table.Add(image_properties);

            return id;
        }

        /// <summary>
        /// Does nothing while no record has ever been added, because the buffer table does not
        /// exist yet.
        /// </summary>
        public void RemoveFromVideoBufferRecord(long id)
        {
            if (_video_buffer_table != null)
                _video_buffer_table.Delete(id);
        }

        /// <summary>
        /// Returns 0 both when the buffer table has not been created and when it is empty.
        /// </summary>
        public long GetVideoBufferRecordCount() 
        {
            long recordCount = 0;
            if (_video_buffer_table != null)
                recordCount = _video_buffer_table.GetRecordCount();
            return recordCount;
        }


        /// <summary>
        /// Returns a new empty property bag, never null, when there is no table or no records.
        /// Callers should check the bag's contents rather than test for null.
        /// </summary>
        public BasicPropertyBag GetNextFromVideoBuffer()
        {
            BasicPropertyBag properties = new BasicPropertyBag();
            if (_video_buffer_table != null && _video_buffer_table.GetRecordCount() > 0)
            {
                 properties = _video_buffer_table.FindNext();
            }

            return properties;
        }
    }
}
