/*
 * Keeps one open OleDb connection per datapath to that path's index database file and reads and
 * writes the rows that describe recorded data files. Every public operation first calls
 * `_BeginAction`, which trims and upper-cases the datapath, uses it as the key into
 * `_dbconnection_paths`, and opens a new connection only when the index file already exists. Adds
 * also go through `_InitializeDataPathTable`, which builds the insert query once per record type
 * and path, keeps it in `_query_cache`, and puts it back on the shared wrapper on later calls.
 * Most lookups and the delete ask `V2DataFileFormat` first and fall back to the legacy table, and
 * the listing methods merge results from both. `DatafileInfo` rows go to the database through
 * `_ConvertToHastableRecord` and come back through `_ConvertFromDataRow`, with milliseconds kept
 * in separate fields. Connections stay open until `CloseConnection` is called for that path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Data.OleDb;


using ValriRen.Utilities;
using ValriRen.Database;

using ValriRen.NVR.Database;
using ValriRen.Utilities.XML.Binary;
using System.Linq;

namespace ValriRen.NVR.Database.LowLevel
{
    /// <summary>
    /// Each instance holds its own connection map and query cache, so two `IndexIO` objects on the
    /// same datapath open separate connections.
    /// </summary>
    public class IndexIO : LoggingBase
    {
        /// <summary>
        /// Supplies the table and field names, the default index filename, the default file size
        /// and the display format strings used throughout.
        /// </summary>
        private Constants _constants = new Constants();

        /// <summary>
        /// One row of the datapath file-info table, in memory; the legacy table and
        /// `V2DataFileFormat` both produce these.
        /// </summary>
        [Serializable]
        public class DatafileInfo
        {
            /// <summary>
            /// Filled from the table's ID field by `_ConvertFromDataRow`;
            /// `_ConvertToHastableRecord` leaves it out, so `Add` does not write it and
            /// `ModifyDataFileEntry` uses it only to pick the row to update.
            /// </summary>
            public int DBRecordID { get; set; }
            public DatafileTypes FileType { get; set; }
            public int CameraNumber { get; set; }
            public DateTime StartTime { get; set; }
            public DateTime EndTime { get; set; }
            public int TotalFrames { get; set; }
            /// <summary>
            /// `ToDictionary` shows 0 as MPEG4 and any other value as H264.
            /// </summary>
            public byte Codec { get; set; }
            public string FrameSize { get; set; }
            /// <summary>
            /// The listing methods add this to free space when `FileType` is Placeholder and to
            /// used space otherwise.
            /// </summary>
            public long FileSize { get; set; }
            public string Datafilename { get; set; }

            public string FreeSpaceReservationKey { get; set; }

            public override string ToString()
            {
                // Both times use the millisecond display format, so two records that differ only
                // below one second still print differently.
                return "RecordID : " + this.DBRecordID.ToString() + ", Datafile name : " + this.Datafilename + ", Filesize : " + this.FileSize.ToString() + " , File Type : " + this.FileType.ToString() + ", StartTime : " + this.StartTime.ToString(new Constants().APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING) + ", EndTime : " + this.EndTime.ToString(new Constants().APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING);
            }

            /// <summary>
            /// Builds display-label keys for showing one record; each call creates a new
            /// dictionary, so callers may change it freely.
            /// </summary>
            public Dictionary<string, string> ToDictionary()
            {
                Dictionary<string, string> values = new Dictionary<string, string>();
                values["RecordID"] = this.DBRecordID.ToString();
                values["File Type"] = FileType.ToString();
                values["CameraID"] = this.CameraNumber.ToString();
                values["Start Time"] = this.StartTime.ToString(new Constants().APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING);
                values["End Time"] = this.EndTime.ToString(new Constants().APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING);

                values["Total Frames"] = this.TotalFrames.ToString();
                // For example, Codec 0 gives "MPEG4", and Codec 1 or 2 both give "H264".
                values["Codec"] = (this.Codec == (byte)0) ? "MPEG4" : "H264";
                values["Frame Size"] = this.FrameSize;
                values["File Name"] = this.Datafilename;
                return values;
            }

        }

        /// <summary>
        /// Marked Serializable because `Copy` clones it through `Serialize`.
        /// </summary>
        [Serializable]
        public class SystemTable
        {
            public string DatabaseID { get; set; }
            public int DatapathID { get; set; }
            public long MaximumSize { get; set; }
            public long UsedSpace { get; set; }
            public long PlaceHoldersExist { get; set; }

            public ValriRen.NVR.Utilities.BasicPropertyBag Properties { get; set; }

            /// <summary>
            /// `Properties` starts as an empty bag, so a freshly built table never has a null bag;
            /// `DatapathID` starts at 0.
            /// </summary>
            public SystemTable()
            {
                this.DatapathID = 0;
                this.Properties = new ValriRen.NVR.Utilities.BasicPropertyBag();
            }

            /// <summary>
            /// The copy comes from `Serialize.CloneObject`, and the cast assumes that call hands
            /// back a `SystemTable`.
            /// </summary>
            public IndexIO.SystemTable Copy()
            {
                Serialize seri = new Serialize();
                return (IndexIO.SystemTable)seri.CloneObject(this);
            }
            /// <summary>
            /// `PlaceHoldersExist` and `Properties` are not part of this text.
            /// </summary>
            public override string ToString()
            {
                return "DatabaseID:" + this.DatabaseID + ", DatapathID:" + this.DatapathID.ToString() + ", MaximumSize:" + this.MaximumSize.ToString() + ", UsedSpace:" + this.UsedSpace.ToString();
            }
        }

        //wants to keep this class hidden for caching purposes only, we use this to only build the query string for the open database connection once
        private class OleDBAddQueryCache
        {
            /// <summary>
            /// Insert query text taken from `db.QueryString` after `BuildAddQuery` has run for one
            /// type and path.
            /// </summary>
            public string QueryString { get; set; }
            /// <summary>
            /// The setter merges the given entries into the existing dictionary and does not
            /// replace it, so keys missing from the new value keep their old types.
            /// </summary>
            public Dictionary<string, OleDbType> FieldsSchema
            {
                get
                {
                    return this._FieldsSchema;
                }
                set
                {
                    foreach (string key in value.Keys)
                    {
                        this._FieldsSchema[key] = value[key];
                    }
                }
            }
            /// <summary>
            /// Created once with the object, so the getter never returns null.
            /// </summary>
            private Dictionary<string, OleDbType> _FieldsSchema = new Dictionary<string, OleDbType>();

            /// <summary>
            /// Copies the schema entries into its own dictionary, so later changes to the wrapper's
            /// `FieldsSchema` do not alter what is cached.
            /// </summary>
            public OleDBAddQueryCache(string query, Dictionary<string, OleDbType> schema)
            {
                this.QueryString = query;

                foreach (string key in schema.Keys)
                {
                    this._FieldsSchema[key] = schema[key];
                }
            }
        }

        /// <summary>
        /// Holds one opened wrapper so the connection map can store it by datapath.
        /// </summary>
        private class OpenedDataConnection
        {
            public OleDbWrapperEx Database { get; set; }
        }

        /// <summary>
        /// Keys are already trimmed and upper-cased by `_ValidatDataPath`, so " d:\video" and
        /// "D:\VIDEO" share one connection.
        /// </summary>
        private Dictionary<string, OpenedDataConnection> _dbconnection_paths = new Dictionary<string, OpenedDataConnection>();    //key is datapath, value is open database connection
        /// <summary>
        /// The key has the form "[&lt;type name&gt;]&lt;DATAPATH&gt;", for example
        /// "[ValriRen.NVR.Database.LowLevel.IndexIO+DatafileInfo]D:\VIDEO" for file-info adds on
        /// D:\VIDEO.
        /// </summary>
        private Dictionary<string, OleDBAddQueryCache> _query_cache = new Dictionary<string, OleDBAddQueryCache>(); //key is combination of dtype and datapath variables

        public string DatabaseIdentification { get; set; }
        /// <summary>
        /// When non-empty, this replaces the default index filename in
        /// `GetDatapathIndexDBFileNamePath`, both for opening and for the existence checks.
        /// </summary>
        public string CustomDBIndexFilename { get; set; }

        /// <summary>
        /// Both strings start empty, so the default index filename is used until a caller sets one.
        /// </summary>
        public IndexIO()
        {
            this.DatabaseIdentification = String.Empty;
            this.CustomDBIndexFilename = string.Empty;
        }

        #region Add DatafileInfo

        /// <summary>
        /// Opens or reuses the path's connection, then readies the insert query for the given
        /// record type; `datapath` comes back to the caller already normalized.
        /// </summary>
        private bool _BeginAdd(ref string datapath, System.Type table, out OleDbWrapperEx db)
        {
            db = null;  //set out parameters first

            bool result = false;

            result = _BeginAction(ref datapath, out db);

            // This must follow `_BeginAction`, because `_InitializeDataPathTable` finds the
            // connection only under the normalized key that `_BeginAction` stored.
            if (result)
                result = _InitializeDataPathTable(datapath, table);

            if (!result)
                this._WriteToLog(LoggingBase.LogActivityType.Error, "_BeginAdd, Failed");

            return result;
        }

        /// <summary>
        /// Adds a datafile record to the DataPathInfo table
        /// </summary>
        /// <param name="datapath"></param>
        /// <param name="datafile_info"></param>
        /// <returns></returns>
        public bool Add(string datapath, DatafileInfo datafile_info)
        {
            OleDbWrapperEx db;
            // The record's runtime type picks which insert query `_InitializeDataPathTable`
            // prepares, so `datafile_info` must not be null.
            bool result = this._BeginAdd(ref datapath, datafile_info.GetType(), out db);

            if (result)
            {
                // The row is inserted through the query text and field schema that
                // `_InitializeDataPathTable` left on this shared wrapper.
                Hashtable record = _ConvertToHastableRecord(datafile_info);

                result = db.Add(record);

                if (!result)
                {
                    this._WriteToLog(LoggingBase.LogActivityType.Error, "Add, OleDBError[DatafileInfo], " + db.ErrorMessage);
                }
            }

            return result;
        }

        /// <summary>
        /// Closes the path's connection and removes it from the map, so the next call for that path
        /// opens a new one; an empty path only logs and an unknown path does nothing.
        /// </summary>
        public void CloseConnection(string datapath)
        {
            if (_ValidatDataPath(ref datapath))
            {
                if (_dbconnection_paths.ContainsKey(datapath))
                {
                    OleDbWrapperEx db = _dbconnection_paths[datapath].Database;
                    db.CloseConnection();

                    // The `_query_cache` entries for this path are kept, so after a reopen
                    // `_InitializeDataPathTable` restores the cached query rather than building it
                    // again.
                    _dbconnection_paths.Remove(datapath);
                }
            }
        }

        /// <summary>
        /// Normalizes the path in place through ref, for example " d:\video " becomes "D:\VIDEO";
        /// only null or empty gives false, so a path of spaces passes and becomes an empty string.
        /// </summary>
        private bool _ValidatDataPath(ref string datapath)
        {
            bool returnvalue = false;

            if (!string.IsNullOrEmpty(datapath))
            {
                datapath = datapath.Trim().ToUpper();
                returnvalue = true;
            }
            else
            {
                this._WriteToLog(LoggingBase.LogActivityType.Error, "_ValidatDataPath, DataPath parameter empty");
            }

            return returnvalue;
        }

        /// <summary>
        /// Checks only that the folder exists, not that an index file is inside it;
        /// `DataPathIndexDBFileExists` checks the file, and any exception gives false.
        /// </summary>
        public bool Exists(string datapath)   //use to test for invalid database
        {
            // The validation result is overwritten by the directory check, so its only lasting
            // effect is the log entry; an empty path gives false from Directory.Exists.
            // The folder is checked as given: its upper-cased key names no folder on a case-sensitive file system.
            string folder = datapath;
            bool result = this._ValidatDataPath(ref datapath);

            try
            {
                result = System.IO.Directory.Exists(folder);
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Returns the cached connection when the path is already open; otherwise it opens one only
        /// if the index file exists, and it returns null on a missing file or an exception.
        /// </summary>
        private OleDbWrapperEx _OpenDataPathConnection(string datapath)
        {
            OleDbWrapperEx db = null;

            try
            {
                if (!_dbconnection_paths.ContainsKey(datapath))
                {
                    db = new OleDbWrapperEx();
                    db.DatabaseFile = GetDatapathIndexDBFileNamePath(datapath);
                    // No index file is created here, so every operation on a path without one
                    // fails at `_BeginAction`.
                    if (System.IO.File.Exists(db.DatabaseFile))
                    {
                        db.OpenConnection();
                        // The wrapper is stored only after `OpenConnection` returns; if that
                        // throws, the catch returns null and nothing is cached, so the next call
                        // tries again.
                        _dbconnection_paths[datapath] = new OpenedDataConnection();
                        _dbconnection_paths[datapath].Database = db;
                    }
                    else
                    {
                        this._WriteToLog(LoggingBase.LogActivityType.Error, "_OpenDataPathConnection, Index file not found.");
                        db = null;
                    }
                }
                else
                {
                    db = _dbconnection_paths[datapath].Database;
                }
            }
            catch (Exception e)
            {
                _WriteToLog(LogActivityType.Error, "_OpenDataPathConnection, " + e.Message);
                db = null;
            }

            return db;
        }

        /// <summary>
        /// Reads the connection that `_BeginAction` cached, then builds the insert query once per
        /// type and path, or copies the cached one back onto the wrapper.
        /// </summary>
        private bool _InitializeDataPathTable(string datapath, System.Type table)
        {
            bool initialized = false;
            OleDbWrapperEx db = null;

            //check existing db connections
            if (_dbconnection_paths.ContainsKey(datapath))
            {
                db = _dbconnection_paths[datapath].Database;
            }
            else
                this._WriteToLog(LoggingBase.LogActivityType.Error, "_InitializeDataPathTable, No existing OleDb connection found, " + table.ToString());

            if (db != null)
            {
                // The key joins the type name and the normalized path, so each datapath keeps its
                // own query even when the record type is the same.
                string cachekey = "[" + table.ToString() + "]" + datapath;

                if (!_query_cache.ContainsKey(cachekey))   //build a base query for this key
                {
                    // A `SystemTable` add needs no insert query, so it counts as ready and gets a
                    // cache entry with empty text and schema.
                    if (table == typeof(IndexIO.SystemTable))
                    {
                        initialized = true; //this does not use a query at this time, added here to keep code 'clean' :)
                    }
                    else if (table == typeof(IndexIO.DatafileInfo))
                    {
                        //init the query
                        IndexIO.DatafileInfo datafile_info = new IndexIO.DatafileInfo();
                        // These placeholder values only give `BuildAddQuery` the field names and
                        // value types to build from; no row is written here.
                        datafile_info.Codec = 0;
                        datafile_info.Datafilename = "NA";
                        // The start and end times use 1900-01-01 00:00:01 only so both date fields
                        // carry a real `DateTime` while the query is built.
                        datafile_info.StartTime = new DateTime(1900, 1, 1, 0, 0, 1);
                        datafile_info.FileSize = this._constants.DATABASE.DATA_FILESIZE;
                        datafile_info.FrameSize = "NA";
                        datafile_info.TotalFrames = 0;
                        datafile_info.EndTime = new DateTime(1900, 1, 1, 0, 0, 1);

                        Hashtable setupQueryTable = _ConvertToHastableRecord(datafile_info);

                        // The cache entry below reads `db.QueryString` and `db.FieldsSchema` right
                        // after this call, so the built query must still be on the wrapper at that
                        // point.
                        initialized = db.BuildAddQuery(_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.NAME, setupQueryTable);   //builds query string

                    }

                    //cache the query so don't have to build it next call
                    if (initialized && table == typeof(IndexIO.SystemTable))
                        _query_cache[cachekey] = new OleDBAddQueryCache(string.Empty, new Dictionary<string, OleDbType>());
                    else
                        _query_cache[cachekey] = new OleDBAddQueryCache(db.QueryString, db.FieldsSchema);

                    if (!initialized)
                        _WriteToLog(LogActivityType.Error, "_InitializeDataPathTable, BuildAddQuery failed, " + table.ToString() + ", " + db.ErrorMessage);
                }
                else //initialize the db.QueryString from cache
                {
                    // The same wrapper serves every call for this path, so the cached query and
                    // schema are copied back before each add.
                    db.QueryString = _query_cache[cachekey].QueryString;
                    db.FieldsSchema = _query_cache[cachekey].FieldsSchema;

                    initialized = true; //set to true to tell caller to continue
                }
            }

            return initialized;
        }

        //helper function to convert DatafileInfo to hashtable
        private Hashtable _ConvertToHastableRecord(DatafileInfo datafile_info)
        {
            // Maps every field except `DBRecordID` to a column; each time is split into a
            // whole-second text and a three-digit millisecond text, so 12:30:45.678 becomes
            // "…12:30:45" plus "678".
            Hashtable record = new Hashtable();

            record[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_CAMERANUMBER] = datafile_info.CameraNumber;
            // `DateTime.ToString()` with no format uses the current culture's default pattern,
            // which has no fraction of a second; the "fff" field carries that part.
            record[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_STARTTIME] = datafile_info.StartTime.ToString();
            record[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_STARTTIME_MILLISECONDS] = datafile_info.StartTime.ToString("fff");
            record[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_ENDTIME] = datafile_info.EndTime.ToString();
            record[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_ENDTIME_MILLISECONDS] = datafile_info.EndTime.ToString("fff");
            record[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_TOTALFRAMES] = datafile_info.TotalFrames;
            record[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_CODEC] = datafile_info.Codec;
            record[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_FRAMESIZE] = datafile_info.FrameSize;
            record[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_FILESIZE] = datafile_info.FileSize;
            record[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_DATAFILENAME] = datafile_info.Datafilename;
            // The file type is stored as a byte, and this is the same value the placeholder and
            // type filters compare against.
            record[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_DATAFILE_TYPE] = (byte)datafile_info.FileType;

            return record;
        }

        #endregion Add DatafileInfo

        #region Create Database

        /// <summary>
        /// Adds only a failure log around `_BeginAction`, so it too needs the index file to exist
        /// before it succeeds.
        /// </summary>
        private bool _BeginCreate(ref string datapath, out OleDbWrapperEx db)
        {
            db = null;  //set out parameters first

            bool result = false;

            result = this._BeginAction(ref datapath, out db);

            if (!result)
                this._WriteToLog(LoggingBase.LogActivityType.Error, "_BeginCreate, Failed");

            return result;
        }

        //begin functions, does common checks and setups
        private bool _BeginAction(ref string datapath, out OleDbWrapperEx db)
        {
            db = null;  //set out parameters first

            bool result = false;

            // Validation both checks and normalizes `datapath`; the normalized text goes back to
            // every caller through ref and is the key for all later cache lookups.
            if (this._ValidatDataPath(ref datapath))
            {
                db = this._OpenDataPathConnection(datapath);

                if (db != null)
                {
                    result = true;
                }
                else
                {
                    this._WriteToLog(LoggingBase.LogActivityType.Error, "_BeginAction, DB Error");
                }
            }

            return result;
        }

        /// <summary>
        /// Combines the path as given, not the upper-cased key; an exception from `File.Exists`
        /// gives false.
        /// </summary>
        public bool DataPathIndexDBFileExists(string datapath)
        {
            bool result = false;

            string indexpath = GetDatapathIndexDBFileNamePath(datapath);

            try
            {
                result = System.IO.File.Exists(indexpath);
            }
            catch (Exception)
            {

            }

            return result;
        }

        /// <summary>
        /// With no custom filename, "D:\VIDEO" combines with the default index filename from the
        /// constants; with a custom filename, that name is used instead.
        /// </summary>
        public string GetDatapathIndexDBFileNamePath(string datapath)
        {
            return System.IO.Path.Combine(datapath, string.IsNullOrEmpty(this.CustomDBIndexFilename) ? _constants.DATABASE.FILENAMES.DATAFILE_INDEX_FILENAME : this.CustomDBIndexFilename);
        }

        #endregion Create Database

        #region Find Functions

        public bool GetFirstPlaceholderDataFile(string data_pathname, out IndexIO.DatafileInfo datafile_info)
        {
            bool result = false;

            //try the new format first
            V2DataFileFormat v2 = new V2DataFileFormat();
            // The V2 store is asked first; the legacy table is read only when it reports no
            // placeholder.
            result = v2.GetFirstPlaceholderDataFile(data_pathname, out datafile_info);

            if (!result)
            {

                // Reset here because the V2 call may already have assigned the out value.
                datafile_info = null;   //set out parameters to default first

                OleDbWrapperEx db;

                result = this._BeginFind(ref data_pathname, out db);

                if (result)
                {
                    DataTable rows = null;

                    // TOP 1 has no ORDER BY, so which placeholder row comes back is whichever row
                    // the database yields first; the type is compared with the byte value that
                    // `_ConvertToHastableRecord` stores.
                    result = db.Find("SELECT TOP 1 * FROM [" + this._constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.NAME + "] WHERE [" + _constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_DATAFILE_TYPE + "] =" + ((byte)DatafileTypes.Placeholder).ToString()
                                    , ref rows);

                    result = rows.Rows.Count > 0;   //set result as this is where error will be returned

                    if (result)
                    {
                        result = this._ConvertFromDataRow(rows.Rows[0], out datafile_info);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Legacy-only form: it returns false when the connection, the query, the row count or the
        /// row conversion fails.
        /// </summary>
        public bool GetFromLegacyFirstPlaceholderDataFile(string data_pathname, out IndexIO.DatafileInfo datafile_info)
        {
            bool result = false;

            datafile_info = null;   //set out parameters to default first

            OleDbWrapperEx db;

            result = this._BeginFind(ref data_pathname, out db);

            if (result)
            {
                DataTable rows = null;

                result = db.Find("SELECT TOP 1 * FROM [" + this._constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.NAME + "] WHERE [" + _constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_DATAFILE_TYPE + "] =" + ((byte)DatafileTypes.Placeholder).ToString()
                                    , ref rows);

                if (result)
                    result = rows.Rows.Count > 0;

                if (result)
                {
                    result = this._ConvertFromDataRow(rows.Rows[0], out datafile_info);
                }
            }

            return result;
        }

        //begin functions, does common checks and setups
        private bool _BeginFind(ref string datapath, out OleDbWrapperEx db)
        {
            db = null;  //set out parameters first

            bool result = false;

            // `_BeginEdit` and `_BeginDelete` below do the same as this, each adding only its own
            // failure log text around `_BeginAction`.
            result = this._BeginAction(ref datapath, out db);

            if (!result)
                this._WriteToLog(LoggingBase.LogActivityType.Error, "_BeginFind, Failed");

            return result;
        }

        private bool _BeginEdit(ref string datapath, out OleDbWrapperEx db)
        {
            db = null;  //set out parameters first

            bool result = false;

            result = _BeginAction(ref datapath, out db);

            if (!result)
                _WriteToLog(LogActivityType.Error, "_BeginEdit, Failed");
            return result;
        }

        private bool _BeginDelete(ref string datapath, out OleDbWrapperEx db)
        {
            db = null;  //set out parameters first

            bool result = false;

            result = _BeginAction(ref datapath, out db);

            if (!result)
                _WriteToLog(LogActivityType.Error, "_BeginDelete, Failed");
            return result;
        }

        /// <summary>
        /// On success `record_id` holds the wrapper's last auto-increment value cast to int; a
        /// value of 0 or less counts as failure but stays in `record_id`, while a failed start
        /// leaves -1.
        /// </summary>
        public bool GetLastAutoIncrementedIDValue(string data_path, out int record_id)
        {
            OleDbWrapperEx db = null;

            record_id = -1;

            bool result = this._BeginAction(ref data_path, out db);

            if (result)
            {
                record_id = (int)db.GetLastAutoIncrement();

                result = record_id > 0;
                if (!result)
                    this._WriteToLog(LogActivityType.Error, "GetLastAutoIncrementedIDValue, Failed, " + db.ErrorMessage);
            }
            else
                this._WriteToLog(LogActivityType.Error, "GetLastAutoIncrementedIDValue, Failed, " + ((db != null) ? db.ErrorMessage : "db object null"));

            return result;
        }

        /// <summary>
        /// Gives legacy-index IDs first, then V2 IDs; `datafiletypes` filters only the V2 part,
        /// because each file V2 reports as legacy is looked up by name whatever its type.
        /// </summary>
        public int[] GetDataFileRecordID(string data_pathname, DatafileTypes[] datafiletypes)
        {
            V2DataFileFormat v2 = new V2DataFileFormat();

            string[] legacyfiles = v2.FindLegacyFiles(data_pathname);

            //get the legacy id's
            List<int> legacylist = new List<int>();
            IOResult tmp;
            foreach (string filename in legacyfiles)
            {
                // The name match is case-insensitive, and only the first matching row's ID is kept
                // for each file.
                tmp = this.GetDataFileByNameFromLegacyIndex(data_pathname, filename);

                if(tmp.IsSuccess)
                {
                    DatafileInfo[] tmpdfi = tmp.GetDataProperty(new IndexIO.DatafileInfo[0]);

                    if(tmpdfi.Length > 0)
                    {
                        legacylist.Add(tmpdfi[0].DBRecordID);
                    }
                }
            }

            List<int> returnvalue = new List<int>();

            if(legacylist.Count > 0)
            {
                returnvalue.AddRange(legacylist.ToArray());
            }

            int[] v2vids = v2.FindDataFileID(data_pathname, datafiletypes).ToArray();

            returnvalue.AddRange(v2vids);

            return returnvalue.ToArray();
        }

        /// <summary>
        /// Selects ID and start time for rows whose type matches any given type, returns the IDs,
        /// and records each distinct start day in `LegacyDateCache` for `FindDateExists`.
        /// </summary>
        public int[] GetDataFileRecordIDFromLegacyIndex(string data_pathname, DatafileTypes[] datafiletypes)  //this returns the internal databse id's for the filenames
        {
            OleDbWrapperEx db;

            int[] vids = new int[0];

            Dictionary<int, DateTime> result = new Dictionary<int, DateTime>();

            bool lgood = this._BeginFind(ref data_pathname, out db);

            string datatypes = string.Empty;


            // An empty type array leaves the WHERE clause empty, so every row is returned.
            if (datafiletypes.Length > 0)
            {
                for (int i = 0; i < datafiletypes.Length; i++)
                {
                    if (!string.IsNullOrEmpty(datatypes))
                        datatypes += " OR [" + this._constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_DATAFILE_TYPE + "] =";

                    datatypes += ((byte)datafiletypes[i]).ToString();
                }

                // For types with byte values 1 and 3, this gives " WHERE [type] =1 OR [type] =3",
                // with the configured field name in place of type.
                datatypes = " WHERE [" + this._constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_DATAFILE_TYPE + "] =" + datatypes;
            }

            if (lgood)
            {
                DataTable rows = null;

                lgood = db.Find("SELECT [" + this._constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_ID + "], [" + this._constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_STARTTIME + "] " +
                                    " FROM [" + this._constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.NAME + "]" + datatypes,
                                    ref rows);

                // The ID column is unboxed as int and the start time as `DateTime`, so other
                // column types throw here.
                vids = new int[rows.Rows.Count];

                List<DateTime> dates = new List<DateTime>();

                for(int i = 0; i < rows.Rows.Count; i++)
                {
                    vids[i] = (int)rows.Rows[i][_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_ID];
                    dates.Add((DateTime)rows.Rows[i][_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_STARTTIME]);
                }

                if(dates.Count > 0)
                {
                    //cleanup the datetimes, only interested by day, so list is smaller and faster to search
                    dates = dates.Select(d => d.Date).Distinct().ToList();

                    // The cache is keyed by the normalized path, because `_BeginFind` rewrote
                    // `data_pathname` through ref.
                    LegacyDateCache.Add(data_pathname, dates);
                }
            }

            return vids;
        }

        /// <summary>
        /// Merges files V2 lists as legacy, read one by one from the legacy index, with the V2
        /// records matching `datafiletypes`, and attaches the records, the used and free space
        /// totals and the filenames to one result.
        /// </summary>
        public IOResult GetDataFile(string data_pathname, DatafileTypes[] datafiletypes)
        {
            IndexIO.DatafileInfo[] result = new IndexIO.DatafileInfo[0];

            V2DataFileFormat v2 = new V2DataFileFormat();

            IOResult result1 = new IOResult();

            long lusedspace = 0;
            long lfreespace = 0;
            List<string> filenames = new List<string>();

            //get the legacy files first

            string[] legacyfiles = v2.FindLegacyFiles(data_pathname);

            //load the file infos into list
            List<DatafileInfo> infos = new List<DatafileInfo>();
            foreach(string filename in legacyfiles)
            {
                // After this loop `result1` is the last lookup's result object when there was one,
                // so the properties set below land on that object and replace its data entry.
                result1 = this.GetDataFileByNameFromLegacyIndex(data_pathname, filename);

                if(result1.IsSuccess)
                {
                    DatafileInfo[] tmp1 = result1.GetDataProperty(new DatafileInfo[0]);

                    if(tmp1.Length > 0)
                    {
                        infos.Add(tmp1[0]);
                        filenames.Add(tmp1[0].Datafilename);

                        // Sizes add up by type; for example a legacy placeholder of 100 and a V2
                        // recording of 250 give freespace 100 and usedspace 250.
                        if (tmp1[0].FileType == DatafileTypes.Placeholder)
                            lfreespace += tmp1[0].FileSize;
                        else
                            lusedspace += tmp1[0].FileSize;
                    }
                }
            }

            DatafileInfo[] tmp;
            // The loop below reads `tmp.Length`, so this call must always assign an array.
            v2.FindDataFile(data_pathname, datafiletypes, out tmp);

            if(tmp.Length > 0)
            {
                infos.AddRange(tmp);

                foreach(DatafileInfo tmp1 in tmp)
                {
                    filenames.Add(tmp1.Datafilename);

                    if (tmp1.FileType == DatafileTypes.Placeholder)
                        lfreespace += tmp1.FileSize;
                    else
                        lusedspace += tmp1.FileSize;
                }
            }

            result1.Properties.Set(_constants.DATABASE.BASIC_ATTACHED_PROPERTIES.RESULT.DATA, infos.ToArray());
            result1.Properties.Set("usedspace", lusedspace);
            result1.Properties.Set("freespace", lfreespace);
            result1.Properties.Set("filenames", filenames);
            // Marked successful whatever happened above; a file whose legacy lookup failed is just
            // missing from the lists.
            result1.Set(true);

            return result1;
        }

        /// <summary>
        /// Reads legacy rows matching any of the given types with the same WHERE building as
        /// `GetDataFileRecordIDFromLegacyIndex`, and returns only the rows that convert and that V2
        /// does not claim.
        /// </summary>
        public IOResult GetDataFileInfoFromLegacyIndex(string data_pathname, DatafileTypes[] datafiletypes)
        {
            IOResult result = new IOResult();

            long lusedspace = 0;
            long lfreespace = 0;
            List<string> filenames = new List<string>();

            OleDbWrapperEx db;
            result.Set(this._BeginFind(ref data_pathname, out db));

            string datatypes = string.Empty;

            if (datafiletypes.Length > 0)
            {
                for (int i = 0; i < datafiletypes.Length; i++)
                {
                    if (!string.IsNullOrEmpty(datatypes))
                        datatypes += " OR [" + _constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_DATAFILE_TYPE + "] =";

                    datatypes += ((byte)datafiletypes[i]).ToString();
                }

                datatypes = " WHERE [" + _constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_DATAFILE_TYPE + "] =" + datatypes;
            }

            if (result.IsSuccess)
            {
                DataTable rows = null;

                result.Set(db.Find("SELECT * FROM [" + this._constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.NAME + "]" + datatypes,
                                    ref rows));

                if (result.IsSuccess)
                {
                    V2DataFileFormat v2 = new V2DataFileFormat();

                    List<IndexIO.DatafileInfo> infos = new List<IndexIO.DatafileInfo>();

                    for (int i = 0; i < rows.Rows.Count; i++)
                    {
                        IndexIO.DatafileInfo info;
                        if (this._ConvertFromDataRow(rows.Rows[i], out info))
                        {
                            // Rows naming a file that V2 recognizes as its own are skipped, so a
                            // file is not counted by both stores.
                            if (!v2.IsV2DataFile(info.Datafilename))
                            {
                                infos.Add(info);
                                filenames.Add(info.Datafilename);

                                if (info.FileType == DatafileTypes.Placeholder)
                                    lfreespace += info.FileSize;
                                else
                                    lusedspace += info.FileSize;
                            }
                        }
                    }

                    IndexIO.DatafileInfo[] result1 = infos.ToArray();

                    result.Properties.Set(_constants.DATABASE.BASIC_ATTACHED_PROPERTIES.RESULT.DATA, result1);
                    result.Properties.Set("usedspace", lusedspace);
                    result.Properties.Set("freespace", lfreespace);
                    result.Properties.Set("filenames", filenames);
                }
                else
                    this._WriteToLog(LogActivityType.Error, "GetDataFile", data_pathname + ", _BeginFind Failed");
            }
            else
                this._WriteToLog(LogActivityType.Error, "GetDataFile", data_pathname + ", DB SELECT Failed , " + ((db != null) ? db.ErrorMessage : "db object null"));

            return result;
        }

        /// <summary>
        /// Looks the ID up in the V2 store first and falls back to the legacy table's ID field only
        /// when V2 does not find it.
        /// </summary>
        public bool GetDataFile(string data_pathname,   //in
                                int datafile_id,        //in
                                out IndexIO.DatafileInfo datafile)
        {
            bool result = false;

            datafile = null;

            V2DataFileFormat v2 = new V2DataFileFormat();

            //first check if new format have entry
            result = v2.FindDataFile(data_pathname, datafile_id, out datafile);
            if (!result)
                WriteToDebugErrorLog("IndexIO.GetDataFile", String.Format("Datafile id : {0} not found in path : {1}", datafile_id, data_pathname));

            if(!result)
            {
                //not found, revert to legacy format
                OleDbWrapperEx db;
                result = this._BeginFind(ref data_pathname, out db);

                if (result)
                {
                    DataTable rows = null;

                    result = db.Find("SELECT * FROM [" + _constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.NAME + "] WHERE [" + _constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_ID + "] =" + datafile_id.ToString(),
                                    ref rows);

                    if (rows.Rows.Count > 0)
                    {
                        result = this._ConvertFromDataRow(rows.Rows[0], out datafile);
                    }
                    else
                    {
                        // The placeholder text is written into the shared wrapper's
                        // `ErrorMessage`, so it stays there for later callers on the same path.
                        db.ErrorMessage = string.IsNullOrEmpty(db.ErrorMessage) ? "No Error Message" : db.ErrorMessage;
                        WriteToDebugErrorLog("GetDataFile", String.Format("No Rows returned for datafile id : {0}, db.Find result : success, db error : {1}", datafile_id, db.ErrorMessage));
                    }
                }

                if (!result)
                {
                    if (db != null)
                        WriteToDebugErrorLog("GetDataFile", "DB Error, " + db.ErrorMessage);
                    else
                        WriteToDebugErrorLog("GetDataFile", "_BeginFindFailed");
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the legacy rows whose filename matches, ignoring case on both sides; the result
        /// carries the rows under the data property key, and a failure message otherwise.
        /// </summary>
        public IOResult GetDataFileByNameFromLegacyIndex(string data_pathname,   //in
                                        string datafile_name)        //in
        {
            IndexIO.DatafileInfo[] output_datafile_infos = new IndexIO.DatafileInfo[0];

            V2DataFileFormat v2 = new V2DataFileFormat();

            IOResult result = new IOResult();

            OleDbWrapperEx db;

            result.Set(this._BeginFind(ref data_pathname, out db));

            if (result.IsSuccess)
            {
                DataTable rows = null;

                //fetch the records from this datapath in the database
                result.Set(db.Find("SELECT * FROM [" + this._constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.NAME +
                                 "] WHERE ucase([" + _constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_DATAFILENAME + "]) = '" + datafile_name.ToUpper().Replace("'", "''") + "'",
                                             ref rows));

                if (result.IsSuccess)
                {
                    // The array has one slot per row, and a row that fails conversion leaves its
                    // slot null.
                    output_datafile_infos = new IndexIO.DatafileInfo[rows.Rows.Count];
                    for (int i = 0; i < rows.Rows.Count; i++)
                    {
                        IndexIO.DatafileInfo info;
                        if (this._ConvertFromDataRow(rows.Rows[i], out info))
                        {
                            output_datafile_infos[i] = info;
                        }
                    }

                    result.Properties.Set(_constants.DATABASE.BASIC_ATTACHED_PROPERTIES.RESULT.DATA, output_datafile_infos);
                }
                else
                {
                    result.Message = db.ErrorMessage;
                    this._WriteToLog(LogActivityType.Error, "GetDataFileByName", data_pathname + ", Find Failed, " + db.ErrorMessage);
                }
            }
            else
            {
                result.Message = "DB Error, GetDataFileByName, _BeginFind Failed";
                this._WriteToLog(LogActivityType.Error, "GetDataFileByName", data_pathname + ", _BeginFind Failed");
            }

            return result;
        }

        /// <summary>
        /// Reads only `LegacyDateCache`, so it finds days only after
        /// `GetDataFileRecordIDFromLegacyIndex` has filled the cache for that path; an empty path
        /// gives false.
        /// </summary>
        public bool FindDateExists(string data_pathname, DateTime date)
        {
            bool result = false;

            if (!string.IsNullOrEmpty(data_pathname))
            {
                result = LegacyDateCache.Exists(data_pathname, date);
            }

            return result;
        }

        /// <summary>
        /// Queries the legacy table directly for any row whose start time falls between midnight of
        /// `date` and the upper bound that `DateAndTime.DateTimeTime` builds from `date` with 23,
        /// 59, 29.
        /// </summary>
        public bool FindDateExistsFromLegacy(string data_pathname, DateTime date)
        {
            OleDbWrapperEx db;

            bool result = this._BeginFind(ref data_pathname, out db);

            if (result)
            {
                DataTable rows = null;

                //fetch the records from this datapath in the database
                string sdate = date.Date.ToString("G");
                string sdate2 = DateAndTime.DateTimeTime(date, 23, 59, 29).ToString("G");
                result = db.Find("SELECT TOP 1 [" + this._constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_STARTTIME + "] " +
                                 "FROM [" + this._constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.NAME + "] " +
                                 "WHERE [" + this._constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_STARTTIME + "] >= #" + sdate + "# AND " +
                                 "[" + this._constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_STARTTIME + "] <= #" + sdate2 + "#",
                                 ref rows);

                if (result)
                {
                    result = rows.Rows.Count > 0;
                }
            }

            return result;
        }

        #endregion Find Functions

        //helper functions
        private bool _ConvertFromDataRow(DataRow dr, out DatafileInfo datafile_info)
        {
            datafile_info = null;
            bool returnvalue = false;

            // A missing column, a DBNull or a wrong column type throws, and the method returns
            // false; `datafile_info` is then a partly filled object, not null.
            try
            {
                datafile_info = new DatafileInfo();
                datafile_info.DBRecordID = (int)dr[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_ID];
                // Camera number is the only field that allows DBNull, and it reads as -1 when the
                // column is empty.
                datafile_info.CameraNumber = (int)((dr[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_CAMERANUMBER] == System.DBNull.Value) ? (object)(-1) : dr[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_CAMERANUMBER]);
                datafile_info.Codec = (byte)dr[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_CODEC];
                datafile_info.Datafilename = (string)dr[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_DATAFILENAME];
                datafile_info.EndTime = (DateTime)dr[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_ENDTIME];
                // `Convert.ToInt64` accepts any numeric column type, while the other fields need
                // the exact boxed type.
                datafile_info.FileSize = System.Convert.ToInt64(dr[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_FILESIZE]);
                datafile_info.FileType = (DatafileTypes)dr[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_DATAFILE_TYPE];
                datafile_info.FrameSize = (string)dr[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_FRAMESIZE];
                datafile_info.StartTime = (DateTime)dr[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_STARTTIME];
                datafile_info.TotalFrames = (int)dr[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_TOTALFRAMES];
                // The stored times hold whole seconds, so the separate millisecond fields are
                // added back; 12:30:45 with 678 gives 12:30:45.678.
                datafile_info.StartTime = datafile_info.StartTime.AddMilliseconds((Double)(int)dr[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_STARTTIME_MILLISECONDS]);
                datafile_info.EndTime = datafile_info.EndTime.AddMilliseconds((Double)(int)dr[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_ENDTIME_MILLISECONDS]);

                returnvalue = true;
            }
            catch (Exception e)
            {
                this._WriteToLog(LogActivityType.Error, "_ConvertFromDataTable[DatafileInfo], " + e.Message);
            }

            return returnvalue;
        }

        #region Delete DatafileInfo

        /// <summary>
        /// When V2 reports that the record exists, this returns true without deleting anything;
        /// only otherwise is the legacy row with that ID removed.
        /// </summary>
        public bool DeleteDataFileEntry(string data_pathname, int datafile_dbrecordid)    //deletes a datafileinfo record identified by its TABLEID
        {
            bool result = false;

            V2DataFileFormat v2 = new V2DataFileFormat();
            
            result = v2.DataFileExists(data_pathname, datafile_dbrecordid);
            if(!result)
            {
                OleDbWrapperEx db;

                result = this._BeginDelete(ref data_pathname, out db);

                if (result)
                {
                    result = db.Delete(this._constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.NAME, this._constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_ID, datafile_dbrecordid);

                    if (!result)
                        this._WriteToLog(LogActivityType.Error, "DeleteDataFileEntry[by id], DB Error, " + db.ErrorMessage);
                }
            }

            return result;
        }

        #endregion Delete DatafileInfo

        #region Modify DatafileInfo

        /// <summary>
        /// Updates the legacy row whose ID equals `DBRecordID`, writing every other field from
        /// `_ConvertToHastableRecord`; V2 records are not touched here.
        /// </summary>
        public bool ModifyDataFileEntry(string data_pathname, DatafileInfo datafile_info)    //modifies a datafileinfo record identified by its TABLEID
        {
            OleDbWrapperEx db;

            bool result = this._BeginEdit(ref data_pathname, out db);

            if (result)
            {
                int tableID = datafile_info.DBRecordID;

                Hashtable record = _ConvertToHastableRecord(datafile_info);

                // The ID goes in as the key column and value, not in the record, so the row's ID
                // itself never changes.
                result = db.Edit(this._constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.NAME, _constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_ID, tableID,
                                        record);

                if (!result)
                    this._WriteToLog(LogActivityType.Error, "ModifyDataFileEntry[by id], DB Error, " + db.ErrorMessage);
            }

            return result;
        }

        #endregion Modify DatafileInfo
    }
}
