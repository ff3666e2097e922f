using ValriRen.NVR.Utilities;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading;

namespace ValriRen.NVR.Database
{
    /// <summary>
    /// Wrapper class for database request classes
    /// </summary>
    public class SynchronousDatabaseHandler : LoggingBase
    {
        private IORequestGroup _iorequest_group = null;                //Database engine interface.
        
        public string TemporaryWorkFolder { get; set; }

        public int RequestTimeout { get; set; }

        private ValriRen.NVR.Database.LowLevel.FileSystemIO _filesystem_io = new LowLevel.FileSystemIO();
        private Constants _constants = new Constants();
        
        /// <summary>
        /// Setup and get ready to work with the database.
        /// </summary>
        public SynchronousDatabaseHandler(IORequestGroup iogroup)
        {
            RequestTimeout = 5000;

            _iorequest_group = iogroup;

            TemporaryWorkFolder = Path.GetTempPath();
        }

        /// <summary>
        /// Create a new datapath.
        /// </summary>
        /// <param name="location">Where is the path to be located</param>
        /// <param name="percentage_of_freespace">Percentage of freespace to use</param>
        /// <param name="datapath">Resulting datapath</param>
        /// <returns>Outcome</returns>
        public IOResult CreateDataPath(string location, int percentage_of_freespace,out string datapath)
        {
            DataPathWriter dpw = new DataPathWriter(_iorequest_group.DatapathIndexRequestHandler);
            IOResult result = dpw.Create(location,percentage_of_freespace,out datapath);

            _WriteToLog(LoggingBase.LogActivityType.Information, "CreateDataPath", "Started create : " + location + ", % of free space to use : " + percentage_of_freespace.ToString() + ", result : " + result.IsSuccess.ToString());

            if (!result.IsSuccess)
                _WriteToLog(LoggingBase.LogActivityType.Information, "CreateDataPath", "Error : " + result.Message);

            // Registration runs only after a successful create, so a failed create never adds a
            // master index record.
            if (result.IsSuccess)
            {
                result = AddNewDataPath(datapath);
            }


            return result;
        }

       
        /// <summary>
        /// Create a new physical datapath.
        /// </summary>
        /// <param name="location">Where is the path to be located</param>
        /// <param name="space_to_use">How much space do we want to use (bytes).</param>
        /// <param name="datapath">Resulting datapath</param>
        /// <returns>Outcome</returns>
        public IOResult CreateDataPath(string location, long space_to_use,out string datapath)
        {
            DataPathWriter dpw = new DataPathWriter(_iorequest_group.DatapathIndexRequestHandler);
            IOResult result = dpw.Create(location, space_to_use, out datapath);

            _WriteToLog(LoggingBase.LogActivityType.Information, "CreateDataPath", "Started create : " + location + ", space to use : " + space_to_use.ToString() + ", result : " + result.IsSuccess.ToString());

            if (!result.IsSuccess)
                _WriteToLog(LoggingBase.LogActivityType.Information, "CreateDataPath", "Error : " + result.Message);

            if (result.IsSuccess)
            {
                result = AddNewDataPath(datapath);
            }

            return result;
        }

        /// <summary>
        /// Expand an existing datapath to the specified total size(bytes).
        /// </summary>
        /// <param name="datapath_name">Datatpath to expand</param>
        /// <param name="space_to_add">Additional space to be added to the datapath(bytes).</param>
        /// <returns></returns>
        public IOResult ExpandDataPath(string datapath_name, long space_to_add)
        {
            DataPathWriter dpw = new DataPathWriter(_iorequest_group.DatapathIndexRequestHandler);
            IOResult result = dpw.ExpandDataPath(datapath_name, space_to_add);

            if (result.IsSuccess)
            {
                DataPathReader dr = new DataPathReader(_iorequest_group.DatapathIndexRequestHandler);
                result = dr.GetSystemTable(datapath_name);

                
                // The system table supplies the datapath id that the master index needs to refresh
                // this path's free space after the expansion.
                if (result.IsSuccess)
                {
                    Database.LowLevel.IndexIO.SystemTable st = result.Properties.Get<LowLevel.IndexIO.SystemTable>("data", null);

                    // A successful read that carries no table is treated as a failure, so st is
                    // never dereferenced while null.
                    result.Set(st != null);
                    if (result.IsSuccess)
                    {
                        MasterIndexWriter mi = new MasterIndexWriter(_iorequest_group.DatabaseID);

                        //As part of masterindex update, update free space successful, so use datatpath id with success result.
                        mi.SetSelectedDatapathResult(st.DatapathID, new IOResult(IOResult.DatabaseResult.Success,string.Empty));
                    }
                    else
                        result.Message = "Failed to retreive system table for " + datapath_name;
                }
                
            }

            return result;
        }

        /// <summary>
        /// Add a new datapath to the database
        /// </summary>
        /// <param name="datapath_name">Datapath to add</param>
        /// <returns>Outcome</returns>
        public IOResult AddNewDataPath(string datapath_name)
        {
            MasterIndexWriter mi = new MasterIndexWriter(_iorequest_group.DatabaseID);
            IOResult result = mi.AddNewDataPath(datapath_name);

            _WriteToLog(LoggingBase.LogActivityType.Information, "AddNewDataPath", "Path : " + datapath_name + ", result : " + result.IsSuccess.ToString());

            if (result.IsSuccess)
            {
                //Get the id used when adding the record to the masterindex.
                int datapath_id = result.GetDataProperty<int>(0);

                //Save the datapath id back to the system table in the new datapath root folder.
                DataPathWriter pd = new DataPathWriter(_iorequest_group.DatapathIndexRequestHandler);

                // If this step keeps failing, the master index still holds the record while the
                // datapath's own system table lacks the id.
                result = pd.SetDatapathID(datapath_name, datapath_id);

                int retry = 0;

                // The id write is tried once, then retried up to three more times with a two
                // second pause before each retry. That makes at most four attempts and about six
                // seconds of waiting. Whatever the last attempt returns is the method's result.
                while (!result.IsSuccess && retry < 3)
                {
                    Thread.Sleep(2 * 1000);

                    result = pd.SetDatapathID(datapath_name, datapath_id);
                    if (!result.IsSuccess)
                    {
                        retry++;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Imports a datapath that already holds data. Its existing datapath id is kept from its
        /// system table instead of issuing a new one.
        /// </summary>
        public IOResult AddExistingDataPath(string datapath_name)
        {
            DataPathReader dr = new DataPathReader(_iorequest_group.DatapathIndexRequestHandler);
            IOResult result = dr.GetSystemTable(datapath_name);

            if (result.IsSuccess)
            {
                LowLevel.DatapathInformation dpi = new Database.LowLevel.DatapathInformation(datapath_name);
                Database.LowLevel.IndexIO.SystemTable st = result.GetDataProperty<LowLevel.IndexIO.SystemTable>(null);

                result.Set(st != null);

                if (result.IsSuccess)
                {
                    // The id read from disk is reused so that data ids already stored in indexes
                    // still resolve to this datapath.
                    dpi.ID = st.DatapathID;
                    // The path is marked as last succeeding, so the master index can consider it
                    // for selection straight away.
                    dpi.LastResult.Set(true);

                    //We need to change the database id in the system file.

                    MasterIndexWriter mi = new MasterIndexWriter(_iorequest_group.DatabaseID);
                    result = mi.AddExistingDataPath(dpi);

                    //Only continue if the add existing datapath was successful.
                    if (result.IsSuccess)
                    {
                        DataPathWriter dpw = new DataPathWriter(_iorequest_group.DatapathIndexRequestHandler);
                        result = dpw.UpdateDatabaseID(datapath_name);
                    }
                }
                else
                {
                    result.Message = "Failed to retreive system table for selected path, " + datapath_name;
                    _WriteToLog(LoggingBase.LogActivityType.Error, "ImportDataPath", result.Message);
                }
            }

            return result;
        }

        /// <summary>
        /// Get a datapath databaseid
        /// </summary>
        /// <param name="datapath">Physical path of the datarpath</param>
        /// <param name="database_id">Database id</param>
        /// <returns>Outcome</returns>
        public IOResult GetDatabaseID(string datapath, out string database_id)
        {
            DataPathReader dr = new DataPathReader(_iorequest_group.DatapathIndexRequestHandler);
            IOResult result = dr.GetSystemTable(datapath);

            database_id = string.Empty;

            if (result.IsSuccess)
            {
                LowLevel.IndexIO.SystemTable st = result.GetDataProperty<LowLevel.IndexIO.SystemTable>(null);

                result.Set(st != null);

                if (result.IsSuccess)
                {
                    database_id = st.DatabaseID;
                }
                else
                    result.Message = "Failed to retreive the system table for " + datapath;
            }

            return result;
        }

        /// <summary>
        /// Get a list of datapaths.
        /// </summary>
        /// <param name="datapaths">List of datapaths</param>
        /// <returns>Outcome</returns>
        public IOResult GetDatapaths(out List<LowLevel.DatapathInformation> datapaths)
        {
            MasterIndexReader mi = new MasterIndexReader(_iorequest_group.DatabaseID);
            return mi.GetDatapaths(out datapaths);

        }

        /// <summary>
        /// Get a datapath from database id
        /// </summary>
        /// <param name="datapath_id">Datapath id to look for</param>
        /// <param name="datapath">Datapath name assoc with id</param>
        /// <returns>Outcome</returns>
        public IOResult GetDatapathName(int datapath_id,out string datapath)
        {
            MasterIndexReader mi = new MasterIndexReader(_iorequest_group.DatabaseID);
            return mi.GetDatapathFromID(datapath_id, out datapath);
        }

        /// <summary>
        /// Get the datapath that a data_id file resides.
        /// </summary>
        /// <param name="data_id">Data id</param>
        /// <param name="datapath">Datapath name in the return</param>
        /// <returns>Outcome</returns>
        public IOResult GetDatapathName(long data_id, out string datapath)
        {
            MasterIndexReader mi = new MasterIndexReader(_iorequest_group.DatabaseID);

            int datapath_id = 0;
            int record_id = 0;

            // A data id packs a datapath id and a record id together. Only the datapath id is
            // needed to find the folder, so the record id is discarded here.
            General.ConvertFromDataID(data_id, out datapath_id, out record_id);

            return mi.GetDatapathFromID(datapath_id, out datapath);
        }

        /// <summary>
        /// Delete a datapath from the database.
        /// </summary>
        /// <param name="dpi">Datapath information structure</param>
        /// <returns>Outcome</returns>
        public IOResult DeleteDatapath(LowLevel.DatapathInformation dpi)
        {

            //Remove it from the masterindex..

            MasterIndexWriter mi = new MasterIndexWriter(_iorequest_group.DatabaseID);
            mi.RemoveDataPath(dpi);

            //Ask the datapath hander to remove all of the datapath information.

            DataPathWriter dr = new DataPathWriter(_iorequest_group.DatapathIndexRequestHandler);
            IOResult result = dr.DeleteDataPath(dpi.DatapathName);


            return result;
        }

        /// <summary>
        /// Remove a datapath from the database.
        /// </summary>
        /// <param name="dpi">Datapath information structure</param>
        /// <returns>Outcome</returns>
        public IOResult RemoveDatapath(LowLevel.DatapathInformation dpi)
        {
            // Unlike DeleteDatapath, this closes the datapath instead of deleting it, so its files
            // stay on disk and it can be added back later with AddExistingDataPath.
            MasterIndexWriter mwt = new MasterIndexWriter(_iorequest_group.DatabaseID);
            mwt.RemoveDataPath(dpi);

            DataPathWriter dw = new DataPathWriter(_iorequest_group.DatapathIndexRequestHandler);
            return dw.CloseDataPath(dpi.DatapathName);
        }

        /// <summary>
        /// Upgrade datafileinfo.
        /// </summary>
        /// <param name="datapath">Datapath where the datafile is located</param>
        /// <param name="dfileinfo">Datafile information</param>
        /// <returns>Outcome</returns>
        public IOResult UpgradeLegacyDatafile(string datapath, LowLevel.IndexIO.DatafileInfo dfileinfo)
        {
            _WriteToLog(LoggingBase.LogActivityType.DebugData, "Upgrading legacy datafile, " + datapath + @"\" + dfileinfo.Datafilename);

            DataPathWriter dp = new DataPathWriter(_iorequest_group.DatapathIndexRequestHandler);
            IOResult result = dp.UpgradeDataFileFromLegacy(datapath, dfileinfo);

            return result;
        }

        /// <summary>
        /// Add a datafile to the database.
        /// </summary>
        /// <param name="dfileinfo">Data file information</param>
        /// <returns>Outcome</returns>
        public IOResult AddData(LowLevel.IndexIO.DatafileInfo dfileinfo)
        {
            _WriteToLog(LoggingBase.LogActivityType.DebugData, "Adding user data, " + dfileinfo.Datafilename);
            LowLevel.DatapathInformation dpi = null;
            IOResult result = new IOResult();

            MasterIndexReader dm = new MasterIndexReader(_iorequest_group.DatabaseID);
            MasterIndexWriter mi = new MasterIndexWriter(_iorequest_group.DatabaseID);

            //The data add might fail if the datapath has <=10MB free space, a datafile is 10MB.

            /* The do loop is used in the case that the copy operation returns failed because the disk is full, we want to loop
             * so that we can try the next datapath. 
             */
            bool copy_failed = false;
            string copyerror = "nocopyerror";
            // Each pass asks the master index for the next datapath again. A failed copy is
            // reported back before the loop repeats, so the same full datapath should not be
            // handed out twice.
            do
            {
                copy_failed = false;

                //Select the datapath for a new record to be fit in.
                result = dm.GetNextDatapath(out dpi);


                //If masterindex read was successful, but returned datapath is null. no datpaths left with free space so last call will fail.
                if (result.IsSuccessOrNotSet && dpi != null)
                {
                    _WriteToLog(LoggingBase.LogActivityType.DebugData, "AddData", "Datapath issued : " + dpi.ToString() + ", result : " + result.Result.ToString());

                    //Now try to add to the datapath.
                    DataPathWriter dw = new DataPathWriter(_iorequest_group.DatapathIndexRequestHandler);
                    result = dw.AddDataFile(dpi.DatapathName, dfileinfo);
                    if (result.IsSuccess)
                    {
                        result.Properties.Set("datapathid", dpi.ID);
                        // The example assumes the datapath's record id was written into
                        // dfileinfo.DBRecordID by AddDataFile, since this read happens after that
                        // call.
                        result.Properties.Set("data_id",General.ConvertToDataID(dpi.ID,dfileinfo.DBRecordID));
                        result.Properties.Set("datapath", dpi.DatapathName);

                        _WriteToLog(LoggingBase.LogActivityType.DebugData,"Usable datapath found, id: " + dpi.ToString());
                        _WriteToLog(LoggingBase.LogActivityType.DebugData, "User data added : recordid : " + result.Properties.Get<long>("data_id", 0).ToString());
                    }
                    else
                    {
                        //Try to loop again because copy might have failed because of no space.
                        copy_failed = (!result.IsSuccess && (result.Properties.Get<string>("copyerror", string.Empty) != "source"));
                    }


                    //Update the datapath result so its space gets refreshed.
                    if (!result.IsSuccess)
                    {
                        // A source failure does not count against the datapath. It is reported as
                        // success so the path keeps its healthy state and only its space gets
                        // refreshed.
                        if (result.Properties.Get<string>("copyerror", string.Empty) != "source")
                        {
                            mi.SetSelectedDatapathResult(dpi.ID, result);
                        }
                        else
                            mi.SetSelectedDatapathResult(dpi.ID, new IOResult(IOResult.DatabaseResult.Success,string.Empty));
                    }
                    else
                        mi.SetSelectedDatapathResult(dpi.ID, result);
                }

                _WriteToLog(LoggingBase.LogActivityType.DebugData, "User data added : " + result.IsSuccess.ToString());

                if (!result.IsSuccess)
                {
                    //Log the message.
                    _WriteToLog(LoggingBase.LogActivityType.Error, "AddData", "Failed to get next datapath, " + result.Message);

                    // The last copy error seen is kept, because a later pass that finds no
                    // datapath may return a result without one.
                    if(result.Properties.Exists("copyerror"))
                        copyerror = result.Properties.Get<string>("copyerror", "nocopyerror");

                    _WriteToLog(LoggingBase.LogActivityType.Error, "AddData", "copyerror : " + copyerror + ", error message : " + result.Message);
                }
            }
            while (copy_failed == true);

            // When the loop ends without a datapath, the remembered copy error (or "nocopyerror")
            // is attached, so callers can always read the property.
            if (dpi == null)
            {
                
                //File didnt copy since expected copyerro wasnt set in last loop.

                if (!result.Properties.Exists("copyerror"))
                    result.Properties.Set("copyerror", copyerror);

                _WriteToLog(LoggingBase.LogActivityType.Error, "AddData", "Getnextdatapath returned : " + result.Result.ToString() + " and Datapathinfo is null.");
            }

            if (result.Result == IOResult.DatabaseResult.InsufficientSpace)
                _WriteToLog(LoggingBase.LogActivityType.Error, "AddData", "No datapaths found with free space, database full.");

            if (result.Result == IOResult.DatabaseResult.Error)
                _WriteToLog(LoggingBase.LogActivityType.Error, "AddData", "All datapaths are in an error state.");

            return result;
        }

        /// <summary>
        /// Find a datafile.
        /// </summary>
        /// <param name="data_id">File to find</param>
        /// <param name="dfi">File information</param>
        /// <returns>Outcome</returns>
        public IOResult FindData(long data_id,out LowLevel.IndexIO.DatafileInfo dfi)
        {
            int datapath_id = 0;
            int record_id = 0;

            General.ConvertFromDataID(data_id, out datapath_id, out record_id);

            dfi = null;
            IOResult result = FindData(datapath_id, record_id, out dfi);

            return result;
        }

        /// <summary>
        /// Answers from the record id cache of the datapath rather than its index, and returns
        /// false when the datapath id is unknown.
        /// </summary>
        public bool Exists(long data_id)
        {
            bool exists = false;

            int datapath_id;
            int record_id;

            General.ConvertFromDataID(data_id, out datapath_id, out record_id);

            MasterIndexReader mi_reader = new MasterIndexReader(_iorequest_group.DatabaseID);
            IOResult result;
            string datapath;
            result = mi_reader.GetDatapathFromID(datapath_id, out datapath);

            if (result.IsSuccess)
            {
                exists = LowLevel.RecordIDCache.Exists(datapath, record_id);

            }
            else
            {
                result.Message = "Datapath id : " + datapath_id.ToString() + " not found, data id : " + data_id;
                WriteToDebugErrorLog("Exists", result.Message);
            }

            return exists;
        }

        /// <summary>
        /// Find a datafile.
        /// </summary>
        /// <param name="datapath_id">Datapath id with the datafile in it</param>
        /// <param name="record_id">Record id of said file to find</param>
        /// <param name="dfi">File information</param>
        /// <returns>Outcome</returns>
        public IOResult FindData(int datapath_id, int record_id, out LowLevel.IndexIO.DatafileInfo dfi)
        {
            List<LowLevel.IndexIO.DatafileInfo> data;
            dfi = null;

            IOResult result = FindData(datapath_id, new int[] { record_id }, out data);

            if (result.IsSuccess)
                dfi = data[0];

            return result;
        }

        /// <summary>
        /// Find multiple datafiles
        /// </summary>
        /// <param name="datapath_id">Datapath id</param>
        /// <param name="record_id">File array to look for</param>
        /// <param name="dfi">Information on the files found</param>
        /// <returns>Outcome</returns>
        public IOResult FindData(int datapath_id, int[] record_id, out List<LowLevel.IndexIO.DatafileInfo> dfi)
        {
            dfi = new List<LowLevel.IndexIO.DatafileInfo>();
            IOResult result = new IOResult();

            //Get the datapath.
            MasterIndexReader mi_reader = new MasterIndexReader(_iorequest_group.DatabaseID);
            DataPathReader dp_reader = new DataPathReader(_iorequest_group.DatapathIndexRequestHandler);
            string datapath = string.Empty;

            result = mi_reader.GetDatapathFromID(datapath_id, out datapath);

            if (result.IsSuccess)
            {
                result = dp_reader.FindDataFile(datapath, record_id);

                if (result.IsSuccess)
                {
                    dfi = result.GetDataProperty<List<LowLevel.IndexIO.DatafileInfo>>(new List<LowLevel.IndexIO.DatafileInfo>());
                    // The datapath is attached on both success and failure, so callers can report
                    // which location was searched.
                    result.Properties.Set("datapath", datapath);
                }
                else
                {
                    result.Properties.Set("datapath", datapath);
                    WriteToDebugErrorLog("FindData0", result.Message);
                }
            }
            else
            {
                result.Message = "Datapath id : " + datapath_id.ToString() + " not found.";
                WriteToDebugErrorLog("FindData1", result.Message);
            }

            return result;
        }

        /// <summary>
        /// Find all user datafiles in a datapath.
        /// </summary>
        /// <param name="datapath_id">Datapath id</param>
        /// <param name="datafiles">Datafile array of files stored by user</param>
        /// <returns>Outcome</returns>
        public IOResult FindData(int datapath_id, out LowLevel.IndexIO.DatafileInfo[] datafiles)
        {
            MasterIndexReader mi_reader = new MasterIndexReader(_iorequest_group.DatabaseID);
            string datapath = string.Empty;
            datafiles = new Database.LowLevel.IndexIO.DatafileInfo[0];

            IOResult result = mi_reader.GetDatapathFromID(datapath_id, out datapath);

            if (result.IsSuccess)
            {
                DataPathReader dp_reader = new DataPathReader(_iorequest_group.DatapathIndexRequestHandler);
                // The handler's timeout is passed on here, because listing a whole datapath can
                // outlast the reader's own default.
                dp_reader.RequestTimeout = RequestTimeout;
                // Placeholders are left out, so only user data is listed. Placeholders are fetched
                // separately by FindPlaceholders.
                result = dp_reader.GetDataFiles(datapath, new[] {DatafileTypes.Other,
                                                                  DatafileTypes.Picture,
                                                                  DatafileTypes.Sound,
                                                                  DatafileTypes.Video });

                if (result.IsSuccess)
                {
                    datafiles = result.GetDataProperty<LowLevel.IndexIO.DatafileInfo[]>(new Database.LowLevel.IndexIO.DatafileInfo[0]);
                    result.Properties.Set("datapath", datapath);
                }
                else
                    WriteToDebugErrorLog("FindData2", result.Message);

            }
            else
            {
                result.Message = "Datapath id : " + datapath_id.ToString() + " not found.";
                WriteToDebugErrorLog("FindData3", result.Message);
            }
            
            return result;
        }


        /// <summary>
        /// Find all user datafiles in a datapath.
        /// </summary>
        /// <param name="datapath">Datapath</param>
        /// <param name="datafiles">Datafile array of files stored by user</param>
        /// <returns>Outcome</returns>
        public IOResult FindData(string datapath, out LowLevel.IndexIO.DatafileInfo[] datafiles)
        {
            datafiles = new Database.LowLevel.IndexIO.DatafileInfo[0];
            IOResult result = new IOResult();

            DataPathReader dp_reader = new DataPathReader(_iorequest_group.DatapathIndexRequestHandler);
            dp_reader.RequestTimeout = RequestTimeout;
            result = dp_reader.GetDataFiles(datapath, new[] {DatafileTypes.Other,
                                                                  DatafileTypes.Picture,
                                                                  DatafileTypes.Sound,
                                                                  DatafileTypes.Video });

            if (result.IsSuccess)
            {
                datafiles = result.GetDataProperty<LowLevel.IndexIO.DatafileInfo[]>(new Database.LowLevel.IndexIO.DatafileInfo[0]);
                result.Properties.Set("datapath", datapath);
            }

            return result;
        }

        /// <summary>
        /// Check if datapath contains files for date.
        /// </summary>
        /// <param name="datapath">Datapath to contain to look in</param>
        /// <param name="date">Date to look for</param>
        /// <returns>Outcome, actual return is in properties 'result', bool.</returns>
        public IOResult DateExists(string datapath, DateTime date)
        {
            DataPathReader dp_reader = new DataPathReader(_iorequest_group.DatapathIndexRequestHandler);
            dp_reader.RequestTimeout = RequestTimeout;
            IOResult result = dp_reader.DateExistsInDB(datapath, date);

            //Database lookup returned false, try the datafile format check.
            if (!result.IsSuccess)
            {
                // When the index lookup fails, the files themselves are checked, so dates held
                // only in data files are still found.
                V2DataFileFormat tmp = new V2DataFileFormat();
                result.Set(tmp.DateExists(datapath, date));
            }

            return result;
        }


        /// <summary>
        /// Get list of dates from all datapaths.
        /// </summary>
        /// <returns>List of dates.</returns>
        public List<DateTime> GetDates()
        {
            List<DateTime> dates = new List<DateTime>();

            // Dates come from the day table cache alone. An empty list is returned when no cache
            // collection is available.
            if(ValriRen.NVR.VideoDatabase.DayTableCache.GetDayTableCollection(out var collection))
            {
                dates = collection.GetDates().ToList();
            }

            return dates;
        }

        /// <summary>
        /// Check if datapaths contain files for date.
        /// </summary>
        /// <param name="date">Date to look for</param>
        /// <returns>Outcome, actual return is in properties 'result', bool.</returns>
        public IOResult DateExists(DateTime date)
        {
            DataPathReader dp_reader = new DataPathReader(_iorequest_group.DatapathIndexRequestHandler);
            dp_reader.RequestTimeout = RequestTimeout;

            List<LowLevel.DatapathInformation> datapaths;

            IOResult result = GetDatapaths(out datapaths);
            if (result.IsSuccess)
            {
                // Starts from false, so an empty datapath list reports that no date exists.
                result.Set(false);

                foreach(LowLevel.DatapathInformation datapath in datapaths)
                {
                    // The search stops at the first datapath that has the date in its index or in
                    // its files. A date found in any one datapath makes the result true.
                    result = dp_reader.DateExistsInDB(datapath.DatapathName, date);

                    if (result.IsSuccess)
                        break;

                    //Database lookup returned false, try the datafile format check.
                    if (!result.IsSuccess)
                    {
                        V2DataFileFormat tmp = new V2DataFileFormat();
                        result.Set(tmp.DateExists(datapath.DatapathName, date));

                        if (result.IsSuccess)
                            break;
                    }
                }
            }


            return result;
        }

        /// <summary>
        /// Find all datafiles stored in the specified datapath.
        /// </summary>
        /// <param name="datapath">Datapath to look in for data.</param>
        /// <param name="datafiles">List of data within the datapath(if found).</param>
        /// <returns>Outcome</returns>
        public IOResult FindAllDataFromLegacyIndex(string datapath, out LowLevel.IndexIO.DatafileInfo[] datafiles)
        {
            datafiles = new Database.LowLevel.IndexIO.DatafileInfo[0];
            IOResult result = new IOResult();

            DataPathReader dp_reader = new DataPathReader(_iorequest_group.DatapathIndexRequestHandler);
            dp_reader.RequestTimeout = RequestTimeout;
            // Unlike FindData, the legacy read also includes placeholders, so the list matches
            // every file the old index described.
            result = dp_reader.GetDataFilesFromLegacyIndex(datapath, new[] {DatafileTypes.Other,
                                                                  DatafileTypes.Picture,
                                                                  DatafileTypes.Sound,
                                                                  DatafileTypes.Video,
                                                                  DatafileTypes.Placeholder });

            if (result.IsSuccess)
            {
                datafiles = result.GetDataProperty<LowLevel.IndexIO.DatafileInfo[]>(new Database.LowLevel.IndexIO.DatafileInfo[0]);
                result.Properties.Set("datapath", datapath);
            }

            return result;
        }


        /// <summary>
        /// Find datafiles with the given name stored in the specified datapath.
        /// </summary>
        /// <param name="datapath">Datapath to look in for data.</param>
        /// <param name="datafile_name">Datafile name to look for.</param>
        /// <param name="datafiles">List of data within the datapath(if found).</param>
        /// <returns>Outcome</returns>
        public IOResult FindByNameFromLegacyIndex(string datapath, string datafile_name, out LowLevel.IndexIO.DatafileInfo[] datafiles)
        {
            datafiles = new Database.LowLevel.IndexIO.DatafileInfo[0];
            IOResult result = new IOResult();

            DataPathReader dp_reader = new DataPathReader(_iorequest_group.DatapathIndexRequestHandler);
            dp_reader.RequestTimeout = RequestTimeout;
            result = dp_reader.GetDataFileByNameLegacyIndex(datapath, datafile_name);

            if (result.IsSuccess)
            {
                datafiles = result.GetDataProperty<LowLevel.IndexIO.DatafileInfo[]>(new Database.LowLevel.IndexIO.DatafileInfo[0]);
                result.Properties.Set("datapath", datapath);
            }

            return result;
        }


        /// <summary>
        /// Find all placeholders in the datapath.
        /// </summary>
        /// <param name="datapath_id">Locate all place holders within the datapath.</param>
        /// <param name="datafiles">Records found</param>
        /// <returns>Outcome</returns>
        public IOResult FindPlaceholders(int datapath_id, out LowLevel.IndexIO.DatafileInfo[] datafiles)
        {
            MasterIndexReader mi_reader = new MasterIndexReader(_iorequest_group.DatabaseID);
            string datapath = string.Empty;
            datafiles = new Database.LowLevel.IndexIO.DatafileInfo[0];

            IOResult result = mi_reader.GetDatapathFromID(datapath_id, out datapath);

            if (result.IsSuccess)
            {
                DataPathReader dp_reader = new DataPathReader(_iorequest_group.DatapathIndexRequestHandler);
                dp_reader.RequestTimeout = RequestTimeout;
                result = dp_reader.GetDataFiles(datapath, new[] { DatafileTypes.Placeholder });

                if (result.IsSuccess)
                    datafiles = result.GetDataProperty<LowLevel.IndexIO.DatafileInfo[]>(new Database.LowLevel.IndexIO.DatafileInfo[0]);
            }
            else
            {
                result.Message = "Datapath id : " + datapath_id.ToString() + " not found.";
            }

            return result;

        }


        /// <summary>
        /// Find all placeholders in the datapath.
        /// </summary>
        /// <param name="datapath">Locate all place holders within the datapath.</param>
        /// <param name="datafiles">Records found</param>
        /// <returns>Outcome</returns>
        public IOResult FindPlaceholders(string datapath, out LowLevel.IndexIO.DatafileInfo[] datafiles)
        {
            datafiles = new Database.LowLevel.IndexIO.DatafileInfo[0];
            IOResult result = new IOResult();

            DataPathReader dp_reader = new DataPathReader(_iorequest_group.DatapathIndexRequestHandler);
            dp_reader.RequestTimeout = RequestTimeout;
            result = dp_reader.GetDataFiles(datapath, new[] { DatafileTypes.Placeholder });

            if (result.IsSuccess)
                datafiles = result.GetDataProperty<LowLevel.IndexIO.DatafileInfo[]>(new Database.LowLevel.IndexIO.DatafileInfo[0]);

            return result;

        }

        /// <summary>
        /// Delete a record.
        /// </summary>
        /// <param name="data_id">Data id to delete</param>
        /// <returns>Outcome</returns>
        public IOResult DeleteData(long data_id,bool wait)
        {
            // With wait set to false, the delete is reported as succeeding whatever the writer
            // returned. That allows the old record to be removed in the background.
            MasterIndexReader mi_reader = new MasterIndexReader(_iorequest_group.DatabaseID);
            string datapath = string.Empty;

            int datapath_id = 0;
            int record_id = 0;

            General.ConvertFromDataID(data_id, out datapath_id, out record_id);

            IOResult result = mi_reader.GetDatapathFromID(datapath_id, out datapath);

            if (result.IsSuccess)
            {
                //Delete the item.
                DataPathWriter dp_writer = new DataPathWriter(_iorequest_group.DatapathIndexRequestHandler);
                result = dp_writer.DeleteDataFile(datapath, record_id, wait);

                WriteToDebugLog("DeleteData", string.Format("DELETE: {0}, {1}, dataid:{2}, recordid:{3} ", !result.IsSuccess ? "FAILED" : "SUCCESS", datapath, data_id, record_id));

                if (!wait)
                    result.Set(true);

                //Update the space for selected datapath.
                MasterIndexWriter mi = new MasterIndexWriter(_iorequest_group.DatabaseID);
                // The datapath's space is marked for refresh after any delete attempt, because it
                // may now have room again.
                mi.SetSelectedDatapathResult(datapath_id, new IOResult(IOResult.DatabaseResult.Success, string.Empty));
            }

            return result;
        }


        public IOResult GetDataPathID(string datapath,out int id)
        {
            id = 0;

            DataPathReader dr = new DataPathReader(_iorequest_group.DatapathIndexRequestHandler);
            IOResult result = dr.GetSystemTable(datapath);

            if (result.IsSuccess)
            {
                LowLevel.IndexIO.SystemTable st = result.GetDataProperty<LowLevel.IndexIO.SystemTable>(null);

                result.Set(st != null);

                if (result.IsSuccess)
                {
                    id = st.DatapathID;
                }
                else
                    result.Message = "Failed to retreive system table for " + datapath;
            }

            return result;
        }

        /// <summary>
        /// Get total + free space for database.
        /// </summary>
        /// <param name="total_space"></param>
        /// <param name="free_space"></param>
        /// <returns></returns>
        public IOResult GetDatabaseSpaceInformation(out long total_space,out long free_space)
        {
            total_space = 0;
            free_space = 0;

            List<LowLevel.DatapathInformation> databasehandler;

            IOResult result = GetDatapaths(out databasehandler);

            // The datapath list is summed even if the read reported a failure, as long as a list
            // came back. The returned result is the one from the last system table read.
            if (databasehandler != null)
            {
                DataPathReader dr = new DataPathReader(_iorequest_group.DatapathIndexRequestHandler);

                foreach (LowLevel.DatapathInformation dpi in databasehandler)
                {
                   result = dr.GetSystemTable(dpi.DatapathName);

                    Database.LowLevel.IndexIO.SystemTable st = result.GetDataProperty<LowLevel.IndexIO.SystemTable>(null);

                    //When the datapath is missing, the active count can be higher then the actual datapath records.

                    if (st != null)     //protection.
                    {
                        total_space += st.MaximumSize;
                        // free_space is summed from each path's maximum size less its used space.
                        free_space += st.MaximumSize - st.UsedSpace;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Run a quick single call validation of a datapath, check if indexes report the same as the physical file count.  Quick and easy, but datapath will not be validated fully.
        /// </summary>
        /// <param name="datapath">Datapath to check</param>
        /// <returns>Outcome</returns>
        public IOResult BasicDataPathValidation(string datapath)
        {
            int datapath_id = 0;

            IOResult result = GetDataPathID(datapath, out datapath_id);

            //Count the userdata files.
            if (result.IsSuccess)
            {
                long userspace = 0;
                long reservedspace = 0;
                int userfiles = 0;
                int placeholderfiles = 0;

                LowLevel.IndexIO.DatafileInfo[] dfi = null;

                result = FindData(datapath_id, out dfi);

                if (result.IsSuccess)
                {
                    // The used space comes from the listing of user files, and the reserved space
                    // from the placeholder listing. Both are compared later with the system table.
                    userspace = result.Properties.Get<long>("usedspace", 0);
                    userfiles = dfi.Length;

                    result = FindPlaceholders(datapath_id, out dfi);
                    if (result.IsSuccess)
                    {
                        reservedspace = result.Properties.Get<long>("freespace", 0);
                        placeholderfiles = dfi.Length;
                    }
                }

                if (result.IsSuccess)
                {
                    int filecount = _filesystem_io.GetPhysicalDataFileList(datapath).Count;
                    // Every physical datafile must be indexed either as user data or as a
                    // placeholder. For example, 8 user files and 2 placeholders need exactly 10
                    // files on disk.
                    result.Set((userfiles + placeholderfiles) == filecount);
                    if (!result.IsSuccess)
                        result.Message = "Datapath failed basic validation, index to physical file count mismatch, " + datapath;
                    else
                    {
                        DataPathReader dp_reader = new DataPathReader(_iorequest_group.DatapathIndexRequestHandler);
                        result = dp_reader.GetSystemTable(datapath);

                        if (result.IsSuccess)
                        {
                            Database.LowLevel.IndexIO.SystemTable systable = result.GetDataProperty<LowLevel.IndexIO.SystemTable>(null);
                            result.Set(systable != null);

                            if (result.IsSuccess)
                            {
                                if (systable.UsedSpace != userspace)
                                {
                                    result.Set(false);
                                    result.Message = "Datapath failed basic validation, Used space mismatch";
                                }

                                // The used space is checked first, so the message reports the
                                // first mismatch found.
                                if (result.IsSuccess && systable.PlaceHoldersExist != reservedspace)
                                {
                                    result.Set(false);
                                    result.Message = "Datapath failed basic validation, Free space mismatch";
                                }
                            }
                            else
                                result.Message = "Datapath failed basic validation, (system table null), error getting system table from " + datapath;
                        }
                        else
                        {
                            result.Message = "Datapath failed basic validation, error getting system table from " + datapath;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Get a list of filesin a database.
        /// </summary>
        /// <param name="datapath"></param>
        /// <returns></returns>
        public List<string> GetPhysicalDataFileList(string datapath)
        {
            return _filesystem_io.GetPhysicalDataFileList(datapath);
        }

        /// <summary>
        /// Run a long validation, check file contents.
        /// </summary>
        /// <param name="datapath">Datapath to check</param>
        /// <returns>Outcome</returns>
        public IOResult LongDataPathValidation(string datapath)
        {
            int datapath_id = 0;

            IOResult result = GetDataPathID(datapath, out datapath_id);

            //Count the userdata files.
            if (result.IsSuccess)
            {
                int userfiles = 0;
                int placeholderfiles = 0;

                LowLevel.IndexIO.DatafileInfo[] dfi = null;

                result = FindData(datapath_id, out dfi);

                if (result.IsSuccess)
                {
                    userfiles = dfi.Length;

                    result.Properties.Set("userdatafiles", userfiles);

                    try
                    {
                        for (int i = 0; i < dfi.Length; i++)
                        {
                            FileInfo fi = new FileInfo(Path.Combine(datapath, dfi[i].Datafilename));

                            // Each indexed size must match the file on disk. The first mismatch
                            // stops the scan, and a missing file throws, which is caught below.
                            result.Set(fi.Length == dfi[i].FileSize);
                            if (!result.IsSuccess)
                            {
                                result.Message = "User data file size mismatch," + fi.FullName;
                                break;
                            }
                        }


                    }
                    catch (Exception e)
                    {
                        result.Set(false);
                        result.Message = "Userdata validation failure, " + e.Message;
                    }
                }
                else
                    result.Message += ", Error retreiving userdata file info";


                if (result.IsSuccess)
                {
                    // The user data results are saved before the placeholder call replaces result,
                    // and are merged back afterwards so both sets are reported.
                    BasicPropertyBag dstruct = new BasicPropertyBag();

                    dstruct.Add(result.Properties);

                    result = FindPlaceholders(datapath_id, out dfi);
                    if (result.IsSuccess)
                    {
                        placeholderfiles = dfi.Length;

                        result.Properties.Set("placeholders", placeholderfiles);

                        try
                        {
                            for (int i = 0; i < dfi.Length; i++)
                            {
                                FileInfo fi = new FileInfo(Path.Combine(datapath, dfi[i].Datafilename));

                                result.Set(fi.Length == dfi[i].FileSize);
                                if (!result.IsSuccess)
                                {
                                    result.Message = "Placeholder file size mismatch, " + fi.FullName;
                                    break;
                                }

                                // A placeholder failure breaks the loop, so a later
                                // placeholder that passes cannot overwrite this failure.
                                result.Set(_filesystem_io.IsDataFilePlaceHolder(fi.FullName));
                                if (!result.IsSuccess)
                                {
                                    result.Message = "Index describes file as a placeholder, but file failed placeholder verification, " + fi.FullName;
                                    break;
                                }
                            }


                        }
                        catch (Exception e)
                        {
                            result.Set(false);
                            result.Message = "Placeholder validation failuer, " + e.Message;
                        }
                    }

                    result.Properties.Add(dstruct);
                }

                if (result.IsSuccess)
                {
                    // The file count check runs only after every size check has passed.
                    int filecount = _filesystem_io.GetPhysicalDataFileList(datapath).Count;
                    result.Properties.Set("filecount", filecount);

                    result.Set((userfiles + placeholderfiles) == filecount);
                    if (!result.IsSuccess)
                        result.Message = "Datapath failed long validation, index to physical file count mismatch, " + datapath;
                }
            }

            return result;
        }

        /// <summary>
        /// Load serialized data.
        /// </summary>
        /// <typeparam name="T">Data type defined</typeparam>
        /// <param name="data_id">File to load</param>
        /// <param name="data">Resulting data</param>
        /// <returns></returns>
        public IOResult LoadSerializedData<T>(long data_id, out T data)
        {
            data = default(T);

            LowLevel.IndexIO.DatafileInfo dfi = null;
            IOResult result = FindData(data_id, out dfi);

            if (result.IsSuccess)
            {
                string datapath = string.Empty;

                // FindData already resolved the datapath internally, but did not hand it back
                // through an out value, so it is looked up again here.
                result = GetDatapathName(data_id, out datapath);

                if (result.IsSuccess)
                {
                    string fullfilename = Path.Combine(datapath, dfi.Datafilename);

                    ValriRen.Utilities.XML.Binary.Serialize sr = new ValriRen.Utilities.XML.Binary.Serialize();
                    object serial_data = sr.FromDisk(fullfilename);

                    result.Set(serial_data != null);

                    if (result.IsSuccess)
                    {
                        // This cast throws if the stored object is not a T.
                        data = (T)serial_data;
                    }
                    else
                    {
                        result.Message = "Failed to deserialize from file";
                        _WriteToLog(LoggingBase.LogActivityType.Error, "LoadSerializedData", result.Message);
                    }
                }
                else
                    _WriteToLog(LoggingBase.LogActivityType.Error, "LoadSerializedData", result.Message);
            }
            else
                _WriteToLog(LoggingBase.LogActivityType.Error, "LoadSerializedData", result.Message);

            return result;
        }

        /// <summary>
        /// Save serialized data.
        /// </summary>
        /// <param name="data">User data to save.</param>
        /// <returns>Outcome</returns>
        private IOResult _SaveSerializedData(object data)
        {
            ValriRen.Utilities.XML.Binary.Serialize sr = new ValriRen.Utilities.XML.Binary.Serialize();
            // The file is written to a uniquely named temporary file first, because AddData copies
            // an existing file into a datapath.
            string filename = Path.Combine(TemporaryWorkFolder, System.Guid.NewGuid().ToString() + ".serialized");

            IOResult result = new IOResult();

            //This is only successful if the serialization was successful.
            result.Set(sr.ToDisk(filename,data,true));

            if(result.IsSuccess)
            {
                //Add the serailized data to the database as a file.
                LowLevel.IndexIO.DatafileInfo dfi = new Database.LowLevel.IndexIO.DatafileInfo();
                // The camera number is set to -1, and StartTime and EndTime are set to the current
                // time.
                dfi.CameraNumber = -1;
                dfi.Datafilename = filename;
                dfi.EndTime = DateTime.Now;
                dfi.FileType = DatafileTypes.Other;
                dfi.StartTime = DateTime.Now;
                dfi.FrameSize = "NA";

                result = AddData(dfi);

                if (result.IsSuccess)
                {
                    // The temporary file is deleted only after a successful add. On failure it is
                    // left in TemporaryWorkFolder.
                    _filesystem_io.DeleteFile(filename);
                }
            }
            else
            {
                result.Message = "Failed to serialize data before saving to database";
                _WriteToLog(LoggingBase.LogActivityType.Error, "_SaveSerializedDataToDatabase", result.Message);
            }

            return result;
        }

        /// <summary>
        /// Save a serialized set of data to the databse for future access via ID.
        /// </summary>
        /// <param name="data">User data to save.</param>
        /// <returns>Outcome</returns>
        public IOResult SaveSerializedData(object data)
        {
            return _SaveSerializedData(data);
        }

        /// <summary>
        /// Update an existing set of serialized data, or save a new set.
        /// This is used since when saving a new file to the database, the old file reference and the new file reference always have different ID's.
        /// </summary>
        /// <param name="data_id">Where is the data current stored.</param>
        /// <param name="data">User data to save or update.</param>
        /// <returns></returns>
        public IOResult UpdateSerializedData(long? data_id,object data)
        {
            IOResult result = new IOResult();

            // The new copy is saved before the old one is deleted, so a failed save never loses
            // the existing data.
            result = _SaveSerializedData(data);
            if (result.IsSuccess && data_id.HasValue)
            {
                // Saving always gives the data a new id, so the caller must take the new data_id
                // from the result. The old record is deleted without waiting.
                IOResult delresult = DeleteData(data_id.Value,false);

                //Only normal processing is success, so log error, but allow processing to continue.
                if (!delresult.IsSuccess)
                {
                    _WriteToLog(LoggingBase.LogActivityType.Error, "UpdateSerializedData", "Failed to delete data_id , " + data_id.Value.ToString());
                }
            }

            return result;
        }

        /// <summary>
        /// Add information about a data file.
        /// </summary>
        /// <param name="datapath_name">Datapath</param>
        /// <param name="dfileinfo">File to move.</param>
        /// <returns>Outcome</returns>
        public IOResult AddUncheckedDataFileInfo(string datapath_name, LowLevel.IndexIO.DatafileInfo dfileinfo)
        {
            DataPathWriter dpw = new DataPathWriter(_iorequest_group.DatapathIndexRequestHandler);
            IOResult result = dpw.AddDataFile(datapath_name, dfileinfo);

            if (result.IsSuccess)
            {
                result.Properties.Set("datapathinfo", dfileinfo);
                result.Properties.Set("datapath", datapath_name);
                _WriteToLog(LoggingBase.LogActivityType.DebugData, "Added unchecked datafileinfo , id: " + dfileinfo.DBRecordID.ToString());
            }

            return result;
        }

        /// <summary>
        /// What will be the next availble datapath id?
        /// </summary>
        /// <returns></returns>
        public int GetNextDatapathID()
        {
            // Returns 0 when the master index read fails.
            int id = 0;

            MasterIndexReader mi = new MasterIndexReader(this._iorequest_group.DatabaseID);
            IOResult result = mi.GetNextDatapathID();
            if (result.IsSuccess)
            {
                id = result.GetDataProperty<int>(0);
            }

            return id;
        }


    }
}
