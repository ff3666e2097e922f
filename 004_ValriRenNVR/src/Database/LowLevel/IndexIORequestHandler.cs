/*
 * Serialises work on datapath indexes by queueing IndexIORequest objects and running them on a
 * timer thread. AddRequest places each request in a shared list under a lock, by priority. Every 5
 * ms the timer callback takes up to 15 requests from the front, runs each action against IndexIO
 * and SystemTableCache, then reports the IOResult through the request's completion event and wait
 * handle. Writing and deleting files on disk is left to the CreateDataFile and DeleteDataFile
 * subscribers, whose Success flag feeds into the result. Datapaths idle for two minutes, or
 * explicitly closed, have their cached system table unloaded and their connection closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;

using ValriRen.Utilities.StringManipulation;

using ValriRen.NVR.Utilities;

namespace ValriRen.NVR.Database.LowLevel
{
    /* queue requests, and handle access according to available space */
    public class IndexIORequestHandler : LoggingBase
    {
        /// <summary>
        /// Periodic timer created in the constructor; its callback drains the queue.
        /// </summary>
        Timer _t = null;
        /// <summary>
        /// IndexIO instance owned by this handler and tagged with the database ID given to the
        /// constructor.
        /// </summary>
        IndexIO _indexio = null;

        /// <summary>
        /// Pending requests in run order; index 0 is taken first. Both adding and removing happen
        /// under _sync.
        /// </summary>
        List<IndexIORequest> _request_queue = new List<IndexIORequest>();
        /// <summary>
        /// Time each datapath was last touched by a processed request. Entries older than
        /// _dbopen_timeout are closed by CloseDormantDataPaths, and closing a path removes its
        /// entry.
        /// </summary>
        Dictionary<String, DateTime> _datapath_lastaccess = new Dictionary<String, DateTime>();
        /// <summary>
        /// Datapaths closed by CloseDataPath or DeleteDataPath requests. _IsAvailable rejects these
        /// until OpenDataPath, or CreateDataPath with availability allowed, takes them out.
        /// </summary>
        List<String> _datapath_explicitly_closed = new List<string>();

        Constants _constants = new Constants();



        /// <summary>
        /// Used as both due time and period, so a batch is attempted every 5 ms; ticks that arrive
        /// while one is still running are skipped via _is_busy.
        /// </summary>
        Int32 _request_process_interval = 5; // ms
        /// <summary>
        /// Idle limit before a datapath's connection is closed: 120000 ms, that is two minutes.
        /// </summary>
        Int32 _dbopen_timeout = 1000 * 120; // ms

        /// <summary>
        /// Queue length seen at the start of the latest batch, before that batch was removed; it is
        /// what a QueueCount request reports, so it counts the batch holding that request.
        /// </summary>
        Int32 _queue_count = 0;
        /// <summary>
        /// 0 when idle, 1 while a timer callback is processing; switched with
        /// Interlocked.CompareExchange so two ticks can't both enter.
        /// </summary>
        Int32 _is_busy = 0;

        #region Event Args
        /// <summary>
        /// Parameter bundle for reserving space in a datapath; each instance gets a fresh GUID
        /// string as its reservation key.
        /// </summary>
        public class FreeSpaceRequestParams 
        {
            public String DataPath { get; set; }
            public String DataFileName { get; set; }
            public Int64 SpaceToReserve { get; set; }
            public Int32 PlaceholderCountToDelete { get; set; }
            public String SpaceReservationKey { get; set; }

            public FreeSpaceRequestParams() 
            {
                DataFileName = String.Empty;
                // -1 is the default size when none is given.
                SpaceToReserve = -1;
                SpaceReservationKey = Guid.NewGuid().ToString();
            }

            public FreeSpaceRequestParams(String datapath, String datafilename, Int64 spacetoreserve) 
            {
                DataFileName = datafilename;
                SpaceToReserve = spacetoreserve;
                SpaceReservationKey = Guid.NewGuid().ToString(); ;
            }

        }

        /// <summary>
        /// Passed to the CreateDataFile and DeleteDataFile subscribers. Success starts false, so a
        /// subscriber has to set it true for the file operation to count as done.
        /// </summary>
        public class FileIODataFileEventArgs : EventArgs 
        {
            public String DataPath { get; set; }
            public IndexIO.DatafileInfo DataFileInformation { get; set; }

            public bool Success { get; set; }

            public FileIODataFileEventArgs(String datapath, IndexIO.DatafileInfo datafile_info) 
            {
                DataPath = datapath;
                DataFileInformation = datafile_info;
                Success = false;
            }
        }

        /// <summary>
        /// Raised synchronously on the timer thread during AddDataFile, after the space check and
        /// before the index record is added.
        /// </summary>
        public event EventHandler<FileIODataFileEventArgs> CreateDataFile;
        /// <summary>
        /// Raised synchronously during DeleteDataFile, after the index entry has already been
        /// removed.
        /// </summary>
        public event EventHandler<FileIODataFileEventArgs> DeleteDataFile;

        #endregion


        /// <summary>
        /// Lock for _request_queue, shared by AddRequest and the timer callback.
        /// </summary>
        private Object _sync = new Object();

        /// <summary>
        /// Starts the timer at once, so a request added right after construction is picked up
        /// within about 5 ms.
        /// </summary>
        public IndexIORequestHandler(string database_id) 
        {
            _indexio = new IndexIO();
            _indexio.DatabaseIdentification = database_id;
            _t = new Timer(
                new TimerCallback(_t_cb)
            );
            _t.Change(_request_process_interval, _request_process_interval);
        }

        /// <summary>
        /// Queue position depends on priority. High goes to the front, so several High requests
        /// added in turn run newest first. Normal and any other value go to the back. Elevated goes
        /// to the front only when more than 10 requests are already waiting: with 11 queued it runs
        /// next, with 10 it waits behind them.
        /// </summary>
        public void AddRequest(IndexIORequest request) 
        {
            lock (_sync) 
            {
                _WriteToLog(LogActivityType.DebugData, "Request Queued, " + DateTime.Now.ToString(_constants.APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING) + " " + request.Action.ToString());

                switch (request.Priority) 
                {
                    case RequestPriority.High:
                        _request_queue.Insert(0, request);
                        break;

                    case RequestPriority.Normal:
                        _request_queue.Add(request);
                        break;

                    case RequestPriority.Elevated:
                        if (_request_queue.Count > 10) _request_queue.Insert(0, request);
                        else _request_queue.Add(request);
                        break;

                    default:
                        _request_queue.Add(request);
                        break;
                
                }
            }
        }

        /// <summary>
        /// Takes a batch under the lock, then runs it outside the lock, so AddRequest callers
        /// aren't blocked while index and file work is done.
        /// </summary>
        private void _t_cb(Object state) 
        {
            // If a previous tick is still working, this tick returns at once without taking
            // requests; the finally block resets the flag even when the batch throws.
            if (Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0) 
            {
                try
                {
                List<IndexIORequest> currentrequests = new List<IndexIORequest>();
                
                lock (_sync) 
                {
                    _queue_count = _request_queue.Count;

                    Int32 count = _queue_count;
                    // Caps a batch at 15. With 40 queued, indices 0 to 14 are taken and 25 stay
                    // for later ticks.
                    if (count > 15) count = 15;

                    for (Int32 index = 0; index < count; index++) 
                    {
                        currentrequests.Add(_request_queue[index]);
                    }
                    // Requests are removed by reference inside the same lock they were copied
                    // under, so none is taken twice or dropped.
                    foreach (IndexIORequest r in currentrequests) 
                    {
                        _request_queue.Remove(r);
                    }
                }

                // Each request gets its own IOResult. An exception is caught below and turned into
                // an Error result, so the rest of the batch still runs and still gets its
                // completion signals.
                for (Int32 index = 0; index < currentrequests.Count; index++) 
                {
                    IOResult r1 = new IOResult();
                    try
                    {
                    // Refreshes the idle timestamp before the action runs; a request without a
                    // datapath adds no entry.
                    if(!String.IsNullOrEmpty(currentrequests[index].DataPath)) _datapath_lastaccess[currentrequests[index].DataPath] = DateTime.Now;
                    

                    switch (currentrequests[index].Action) 
                    {
                        #region AddDataFile
                        case RequestAction.AddDataFile:
                            {
                                // State must be a DatafileInfo for this action.
                                IndexIO.DatafileInfo finfo = (IndexIO.DatafileInfo)currentrequests[index].State;

                                r1 = _BeginAddDataFile(currentrequests[index].DataPath, finfo);
                                _WriteToLog(LogActivityType.DebugData, "_t_cb", "RequestAction.AddDataFile, _BeginAddDataFile result: " + r1.ToString());


                                // With no CreateDataFile subscriber, r1 keeps the begin result, so
                                // the index record is added without any disk write being
                                // confirmed.
                                if (r1.IsSuccess)
                                {
                                    EventHandler<FileIODataFileEventArgs> handler = this.CreateDataFile;
                                    if (handler != null)
                                    {
                                        FileIODataFileEventArgs e = new FileIODataFileEventArgs(currentrequests[index].DataPath, finfo);
                                        handler(this, e);
                                        r1.Set(e.Success);
                                    }
                                }

                                _WriteToLog(LogActivityType.DebugData, "_t_cb", "RequestAction.AddDataFile, CreateDataFile event result: " + r1.ToString());

                                /* callback tells us whether disk write was successful or not, if not, don't add to index, see final parameter of event handler */
                                if (r1.IsSuccess)
                                {
                                    r1 = _EndAddDataFile(currentrequests[index].DataPath, finfo);
                                    _WriteToLog(LogActivityType.DebugData, "_t_cb", "RequestAction.AddDataFile, _EndAddDataFile result: " + r1.ToString());
                                }
                                break;
                            }
                        #endregion

                        #region BeginAddDataFile
                        // Split form of AddDataFile: only the availability and space check runs
                        // here. The index isn't touched until a later EndAddDataFile request.
                        case RequestAction.BeginAddDataFile:
                            {
                                r1 = _BeginAddDataFile(currentrequests[index].DataPath, (IndexIO.DatafileInfo)currentrequests[index].State);
                                _WriteToLog(LogActivityType.DebugData, "_t_cb", "RequestAction.BeginAddDataFile, _BeginAddDataFile result: " + r1.ToString());
                                break;
                            }
                        #endregion

                        #region EndAddDataFile
                        case RequestAction.EndAddDataFile:
                            {
                                r1 = _EndAddDataFile(currentrequests[index].DataPath, (IndexIO.DatafileInfo)currentrequests[index].State);
                                _WriteToLog(LogActivityType.DebugData, "_t_cb", "RequestAction.EndAddDataFile, _EndAddDataFile result: " + r1.ToString());
                                break;
                            }
                        #endregion

                        #region Close Datapath
                        // Marks the path explicitly closed, so later requests for it fail the
                        // availability check until an OpenDataPath request; r1 stays at its
                        // default.
                        case RequestAction.CloseDataPath:
                            {
                                CloseDataPathConnection(currentrequests[index].DataPath, true);
                                _WriteToLog(LogActivityType.DebugData, "_t_cb", "RequestAction.CloseDataPath, Explicitly Closing datapath: " + currentrequests[index].DataPath);
                                break;
                            }
                        #endregion

                        #region Open Datapath
                        // Only clears the explicit-close mark and reports Success; no connection
                        // is opened here.
                        case RequestAction.OpenDataPath:
                            {
                                _SetAvailable(currentrequests[index].DataPath);
                                r1.Result = IOResult.DatabaseResult.Success;
                                _WriteToLog(LogActivityType.DebugData, "_t_cb", "RequestAction.OpenDataPath, Explicitly Opening datapath: " + currentrequests[index].DataPath);
                                break;
                            }
                        #endregion

                        #region CreateDataPath
                        // Builds a new system table in the datapath. State may hold a bool that
                        // stops the path being marked available; null counts as true. An empty
                        // datapath leaves r1 at its default.
                        case RequestAction.CreateDataPath:
                            {
                                if (!String.IsNullOrEmpty(currentrequests[index].DataPath))
                                {
                                    r1.Set(SystemTableCache.CreateNew(currentrequests[index].DataPath, _indexio.DatabaseIdentification));
                                    _WriteToLog(LogActivityType.DebugData, "_t_cb", "Creating system table in datapath : " + currentrequests[index].DataPath + ", result: " + r1.ToString());
                                    if (r1.IsSuccess)
                                    {
                                        bool setavailable = true;
                                        if (currentrequests[index].State != null) setavailable = (bool)currentrequests[index].State;
                                        if (setavailable) _SetAvailable(currentrequests[index].DataPath);
                                    }
                                }
                                break;
                            }
                        #endregion

                        #region DeleteDataPath
                        // Handled the same as an explicit close, then reported as Success.
                        case RequestAction.DeleteDataPath:
                            {
                                CloseDataPathConnection(currentrequests[index].DataPath, true);
                                r1.Result = IOResult.DatabaseResult.Success;
                                break;
                            }
                        #endregion

                        #region FindDataFile
                        // State is an int[] of record IDs, looked up in order, and the loop stops
                        // at the first lookup error. A missing record (null info) fails r1 but the
                        // loop goes on, so r1 ends as the outcome of the last ID. For example,
                        // with IDs {3, 7} where 3 is missing and 7 is found, r1 succeeds and the
                        // list holds only 7. The list is stored in DATA only when that final
                        // outcome is a success.
                        case RequestAction.FindDataFile:
                            {
                                bool found_null_info = false;
                                r1 = _IsAvailable(currentrequests[index].DataPath);
                                if (r1.IsSuccess)
                                {
                                    int[] wantedids = (int[])currentrequests[index].State;
                                    List<IndexIO.DatafileInfo> infoList = new List<IndexIO.DatafileInfo>();
                                    for (int index2 = 0; index2 < wantedids.Length; index2++)
                                    {
                                        IndexIO.DatafileInfo info = null;

                                        r1.Set(_indexio.GetDataFile(currentrequests[index].DataPath, wantedids[index2], out info));
                                        // Reflects only the most recent lookup, and is used just
                                        // for the error log below.
                                        found_null_info = info == null;
                                        if (r1.IsSuccess) r1.Set(info != null);
                                        else break;

                                        if (r1.IsSuccess)
                                        {
                                            infoList.Add(info);
                                            
                                        }
                                    }
                                    if (r1.IsSuccess) r1.Properties.Set(_constants.DATABASE.BASIC_ATTACHED_PROPERTIES.RESULT.DATA, infoList);

                                }

                                if (!r1.IsSuccess) WriteToDebugErrorLog("RequestAction.FindDataFile", "datafileinfo null :" + found_null_info.ToString());
                                break;
                            }
                        #endregion

                        #region DeleteDataFile
                        // State is either a DatafileInfo, used as it is, or an Int32 ID that is
                        // looked up first. Only the looked-up form records the size under
                        // size_deleted. An unavailable path leaves r1 at its default.
                        case RequestAction.DeleteDataFile:
                            {
                                if (_IsAvailable(currentrequests[index].DataPath).IsSuccess)
                                {
                                    IndexIO.DatafileInfo datafile_info = null;
                                    Int32 id = 0;

                                    if (currentrequests[index].State is IndexIO.DatafileInfo)
                                    {
                                        datafile_info = (IndexIO.DatafileInfo)currentrequests[index].State;
                                        id = datafile_info.DBRecordID;
                                        r1.Result = IOResult.DatabaseResult.Success;
                                        _WriteToLog(LogActivityType.DebugData, "RequestAction.DeleteDataFile", "IndexIO.DatafileInfo id : " + id.ToString());
                                    }
                                    else
                                    {
                                        id = (Int32)currentrequests[index].State;

                                        _WriteToLog(LogActivityType.DebugData, "RequestAction.DeleteDataFile", "Getting index info for : " + id.ToString());

                                        r1.Set(_indexio.GetDataFile(currentrequests[index].DataPath, id, out datafile_info));
                                        if (r1.IsSuccess)
                                        {
                                            r1.Set(datafile_info != null);
                                            if (!r1.IsSuccess)
                                            {
                                                r1.Message = "Failed to find datafileinfo, datafile id : " + id + ", datapath : " + currentrequests[index].DataPath;
                                                _WriteToLog(LogActivityType.Error, "RequestAction.DeleteDataFile", r1.Message);
                                            }
                                        }
                                        else
                                        {
                                            r1.Message = "Failed to find file to delete, datafile id : " + id + ", datapath : " + currentrequests[index].DataPath;
                                            _WriteToLog(LogActivityType.Error, "RequestAction.DeleteDataFile", r1.Message);
                                        }

                                        if(r1.IsSuccess) r1.Properties.Set("size_deleted", datafile_info.FileSize);
                                    }

                                    // Index entry first, then the disk delete through the
                                    // subscriber; the order means the entry is gone even if the
                                    // file stays.
                                    if (r1.IsSuccess)
                                    {
                                        r1.Set(_indexio.DeleteDataFileEntry(currentrequests[index].DataPath, id));
                                        if (r1.IsSuccess)
                                        {

                                            EventHandler<FileIODataFileEventArgs> handler = this.DeleteDataFile;
                                            if (handler != null)
                                            {
                                                FileIODataFileEventArgs e = new FileIODataFileEventArgs(currentrequests[index].DataPath, datafile_info);
                                                handler(this, e);
                                                r1.Set(e.Success);

                                                if (r1.IsSuccess) _WriteToLog(LogActivityType.DebugData, "RequestAction.DeleteDataFile", "Datapath : " + currentrequests[index].DataPath + ", Deleted datafile : " + datafile_info.Datafilename);
                                                else _WriteToLog(LogActivityType.Error, "RequestAction.DeleteDataFile", "File delete failed, Datapath : " + currentrequests[index].DataPath + ", Deleted datafile : " + datafile_info.Datafilename);
                                                // The subscriber's outcome is only logged; the
                                                // request is reported as success either way, because
                                                // the index entry is already removed.
                                                r1.Set(true);
                                            }
                                            else
                                            {
                                                // With no subscriber r1 stays successful from the
                                                // entry removal, so used space below is still
                                                // decreased.
                                                r1.Message = "Nothing subscribed to  EventHandler<FileIODataFileEventArgs> DeleteDataFile";
                                                _WriteToLog(LogActivityType.Error, "RequestAction.DeleteDataFile", r1.Message);
                                            }
                                        }
                                        else 
                                        {
                                            _WriteToLog(LogActivityType.Error, "RequestAction.DeleteDataFile", "Failed to delete datafile, id : " + id.ToString() + ", datapath : " + currentrequests[index].DataPath + ", message : " + r1.Message );
                                        }
                                    }

                                    // Used space drops by the record's FileSize whenever the entry
                                    // removal succeeded.
                                    if (r1.IsSuccess)
                                    {
                                        SystemTableCache.UsedSpaceDecrease(currentrequests[index].DataPath, datafile_info.FileSize);
                                    }
                                }
                                break;
                            }
                        #endregion

                        #region QueueCount
                        // Reports the queue length captured when this batch was taken, not the
                        // current length.
                        case RequestAction.QueueCount:
                            {
                                r1.Result = IOResult.DatabaseResult.Success;
                                r1.Properties.Set(_constants.DATABASE.BASIC_ATTACHED_PROPERTIES.RESULT.DATA, _queue_count);
                                break;
                            }
                        #endregion

                        #region FreeSpaceCheck
                        case RequestAction.FreeSpaceCheck:
                            {
                                // DATA starts at -1, so an unavailable path reports -1 with r1 at
                                // its default.
                                r1.Properties.Set(_constants.DATABASE.BASIC_ATTACHED_PROPERTIES.RESULT.DATA, (Int64)(-1));
                                if (_IsAvailable(currentrequests[index].DataPath).IsSuccess)
                                {
                                    // Asking with 0 bytes needed returns the current free figure.
                                    // Success is set unless that figure is -1.
                                    Int64 freespace_mb_available = SystemTableCache.CheckFreeSpace(currentrequests[index].DataPath, 0);
                                    r1.Properties.Set(_constants.DATABASE.BASIC_ATTACHED_PROPERTIES.RESULT.DATA, freespace_mb_available);
                                    r1.Set(r1.Properties.Get<Int64>(_constants.DATABASE.BASIC_ATTACHED_PROPERTIES.RESULT.DATA, -1) == -1 ? false : true);

                                }
                                break;
                            }
                        #endregion

                        #region OnlineStatus
                        case RequestAction.OnlineStatus:
                            {
                                r1.Set(_IsAvailable(currentrequests[index].DataPath).IsSuccess);
                                break;
                            }
                        #endregion

                        #region DataFileSystemInfo
                        // Returns a copy of the cached system table in DATA; a null copy fails the
                        // result.
                        case RequestAction.DataFileSystemInfo:
                            {
                                r1 = _IsAvailable(currentrequests[index].DataPath);
                                if (r1.IsSuccess)
                                {
                                    IndexIO.SystemTable t = SystemTableCache.GetCopy(currentrequests[index].DataPath);
                                    r1.Set(t != null);
                                    r1.Properties.Set(_constants.DATABASE.BASIC_ATTACHED_PROPERTIES.RESULT.DATA, t);
                                }
                                break;
                            }
                        #endregion

                        #region GetDataFileList
                        // Works only when State is a DatafileTypes array; any other State leaves
                        // r1 at its default. The typed-State actions that follow use the same
                        // rule.
                        case RequestAction.GetDataFileList:
                            {
                                if (currentrequests[index].State is DatafileTypes[])
                                {
                                    r1 = _indexio.GetDataFile(currentrequests[index].DataPath, (DatafileTypes[])currentrequests[index].State);
                                }
                                break;
                            }
                        #endregion

                        #region DateExistsInDB
                            case RequestAction.DateExistsInDB:
                                {
                                    if (currentrequests[index].State is DateTime)
                                    {
                                        r1.Set(_indexio.FindDateExists(currentrequests[index].DataPath, (DateTime)currentrequests[index].State));
                                    }
                                    break;
                                }
                        #endregion

                        #region GetDataFileListFromLegacyIndex
                        case RequestAction.GetDataFileListFromLegacyIndex:
                            {
                                if (currentrequests[index].State is DatafileTypes[])
                                {
                                    r1 = _indexio.GetDataFileInfoFromLegacyIndex(currentrequests[index].DataPath, (DatafileTypes[])currentrequests[index].State);
                                }
                                break;
                            }
                        #endregion

                        #region SetDatapathMaximumSize
                            // State must be an Int64; anything else skips the call.
                            case RequestAction.SetDatapathMaximumSize:
                                {
                                    if (currentrequests[index].State is Int64)
                                    {
                                        r1.Set(SystemTableCache.SetMaximumSize(currentrequests[index].DataPath, (Int64)currentrequests[index].State));
                                    }
                                    break;
                                }
                            #endregion

                        #region IncreaseDatapathMaximumSize
                            case RequestAction.IncreaseDatapathMaximumSize:
                                {
                                    if (currentrequests[index].State is Int64)
                                    {
                                        r1.Set(SystemTableCache.IncreaseMaximumSize(currentrequests[index].DataPath, (Int64)currentrequests[index].State));
                                    }
                                    break;
                                }
                        #endregion

                        #region GetDataFileByNameFromLegacyDatabase
                        case RequestAction.GetDataFileByNameFromLegacyIndex:
                            {
                                if (currentrequests[index].State is String)
                                {
                                    r1 = _indexio.GetDataFileByNameFromLegacyIndex(currentrequests[index].DataPath, (String)currentrequests[index].State);
                                }
                                break;
                            }
                            #endregion

                        #region GetDataPathIndexFile
                        // Puts the whole index file into DATA. A null array, from an exception
                        // while reading, fails the result; a short read gives an empty array,
                        // which still counts as success.
                        case RequestAction.GetDataPathIndexFile:
                            {
                                byte[] bytes = new byte[0];
                                if (_IsAvailable(currentrequests[index].DataPath).IsSuccess)
                                {
                                    bytes = _GetIndexFileBytes(currentrequests[index].DataPath);
                                    r1.Set(bytes != null);
                                    r1.Properties.Set(_constants.DATABASE.BASIC_ATTACHED_PROPERTIES.RESULT.DATA, bytes);
                                }
                                break;
                            }
                        #endregion

                        #region UpdateDataFileSystemInfoProperties
                            case RequestAction.UpdateDataFileSystemInfoProperties:
                                {
                                    if (currentrequests[index].State is BasicPropertyBag)
                                    {
                                        r1 = _UpdateSystemTableProperties(currentrequests[index].DataPath, (BasicPropertyBag)currentrequests[index].State);
                                    }
                                    break;
                                }
                        #endregion

                        #region UpdateDataPathIndexFileDatapathID
                        case RequestAction.UpdateDataPathIndexFileDatapathID:
                            {
                                if (currentrequests[index].State is Int32)
                                {
                                    r1 = _UpdateDatapathID(currentrequests[index].DataPath, (Int32)currentrequests[index].State);
                                }
                                break;
                            }
	                        #endregion

                        #region UpdateDatabaseID
                        case RequestAction.UpdateDatabaseID:
                            {
                                r1 = _UpdateDatabaseID(currentrequests[index].DataPath);

                                break;
                            }
	                    #endregion

                        #region ForceReloadSystemTable
                            // Only logs and returns success; no cache call is made in this branch.
                            case RequestAction.ForceReloadSystemTable:
                            {
                                r1.Set(true);
                                _WriteToLog(LogActivityType.Information, "_t_cb", "RequestAction.ForceReloadSystemTable,  result: " + r1.ToString() + " , " + currentrequests[index].DataPath );
                                break;
                            }
                        #endregion

                        #region UpgradeLegacyDatafile
                            // State must be a DatafileInfo. The file is renamed to the name
                            // produced by V2DataFileFormat.
                            case RequestAction.UpgradeLegacyDatafile:
                            {
                                r1.Set(_UpgradeLegacyDatafile(currentrequests[index].DataPath, (IndexIO.DatafileInfo)currentrequests[index].State));
                                _WriteToLog(LogActivityType.DebugData, "_t_cb", "RequestAction.UpgradeLegacyDatafile, _UpgradeLegacyDatafile result: " + r1.ToString());

                                break;
                            }
                        #endregion

                        case RequestAction.TEST:
                            {
                                break;
                            }
                    }
                    }
                    catch (Exception ex)
                    {
                        // The result is replaced so a partly filled r1 from the failed action
                        // isn't reported.
                        r1 = new IOResult();
                        r1.Result = IOResult.DatabaseResult.Error;
                        r1.Message = "Request failed, " + ex.Message;
                        _WriteToLog(LogActivityType.Error, "_t_cb", "Request " + currentrequests[index].Action.ToString() + " failed : " + ex.Message);
                    }


                    // Completion goes to the event first, on a thread-pool thread, then to any
                    // blocked waiter. DataFileInformation is null unless State was a DatafileInfo.
                    if (currentrequests[index].IsRequestCompletedListening())
                    {
                        IndexIORequest.RequestCompletedEventArgs a = new IndexIORequest.RequestCompletedEventArgs();
                        a.Result = r1;
                        a.DataPath = currentrequests[index].DataPath;
                        a.DataFileInformation = currentrequests[index].State as IndexIO.DatafileInfo;
                        currentrequests[index].DoRequestCompleted(a);

                    }

                    if (currentrequests[index].WillWaitForResult) 
                    {
                        currentrequests[index].SignalStopWaiting(r1);
                    }
                }
                // Runs after every batch, including empty ones, so idle paths close even when no
                // requests arrive.
                CloseDormantDataPaths();
                }
                finally
                {
                    _is_busy = 0;
                }
            }
        }

        private IOResult _UpdateDatapathID(String datapath, Int32 id)
        {
            IOResult r = new IOResult();
            r.Set(SystemTableCache.ChangeDatapathID(datapath, id));
            if (!r.IsSuccess) r.Message = "Failed to change datapath id for " + datapath;
            return r;
        }

        /// <summary>
        /// Writes this handler's database ID into the datapath's system table.
        /// </summary>
        private IOResult _UpdateDatabaseID(String datapath)
        {
            IOResult r = new IOResult();
            r.Set(SystemTableCache.ChangeDatabaseID(datapath, _indexio.DatabaseIdentification));
            if (!r.IsSuccess) r.Message = "Failed to change database id for " + datapath;
            return r;
        }

        /// <summary>
        /// Hands the bag to SystemTableCache only when the path is available; otherwise it returns
        /// the failed availability result with its own message.
        /// </summary>
        private IOResult _UpdateSystemTableProperties(String datapath, BasicPropertyBag properties)
        {
            IOResult r = new IOResult();
            r = _IsAvailable(datapath);
            if (r.IsSuccess)
            {
                SystemTableCache.SetProperties(datapath, properties);
                r.Set(true);
            }
            else r.Message = "Datapath " + datapath + " not available";


            return r;
        }

        /// <summary>
        /// Reads the full index file. It first closes the path's connection, without marking it
        /// explicitly closed, before opening the file. Returns an empty array on a short read and
        /// null on any exception.
        /// </summary>
        private Byte[] _GetIndexFileBytes(String datapath)
        {
            Byte[] bytes = new Byte[0];
            CloseDataPathConnection(datapath, false);
            try
            {
                using (FileStream dbfile = new FileStream(_indexio.GetDatapathIndexDBFileNamePath(datapath), FileMode.Open, FileAccess.ReadWrite))
                {
                    BinaryReader br = new BinaryReader(dbfile);

                    bytes = new Byte[dbfile.Length];

                    Int32 count = br.Read(bytes, 0, bytes.Length);

                    if (count != bytes.Length)
                    {
                        bytes = new Byte[0];
                        _WriteToLog(LogActivityType.Error, "_GetIndexFileBytes, Read less than file length");
                    }


                    br.Close();
                    dbfile.Close();
                }
            }
            catch (Exception e)
            {
                _WriteToLog(LogActivityType.Error, "_GetIndexFileBytes, Failed : " + e.Message);
                bytes = null;
            }
            return bytes;
        }

        /// <summary>
        /// Checks an add before the file is written. The path must be available, and records with
        /// FileType 0 succeed without any size check. Otherwise a FileSize of 0 is read from the
        /// file on disk, and a size still not above 0 fails with the zerolength property.
        /// CheckFreeSpace with that size then decides: a positive value means success, 0 gives
        /// InsufficientSpace and -1 gives Error. DATA holds the passed DatafileInfo from the start,
        /// so a size filled in here reaches the caller.
        /// </summary>
        private IOResult _BeginAddDataFile(String datapath, IndexIO.DatafileInfo datafile_info)
        {
            IOResult r = new IOResult();
            r.Properties.Set(_constants.DATABASE.BASIC_ATTACHED_PROPERTIES.RESULT.DATA, datafile_info);
            if (_IsAvailable(datapath).IsSuccess)
            {
                if (datafile_info.FileType != 0)
                {
                    FileSystemIO fso = new FileSystemIO();
                    if (datafile_info.FileSize == 0) datafile_info.FileSize = fso.GetFileSize(datafile_info.Datafilename);
                    if (datafile_info.FileSize > 0)
                    {
                        Int64 count = SystemTableCache.CheckFreeSpace(datapath, datafile_info.FileSize);
                        // -1 is shown as a table error text instead of being formatted as a size.
                        String peek_freespace = count == -1 ? "System Table Error" : count.FileSizeToString();

                        _WriteToLog(LogActivityType.DebugData, "_BeginAddDataFile", "Datapath : " + datapath + ", size needed : " + datafile_info.FileSize.FileSizeToString() + ", db free space " + count.FileSizeToString() + ",  free space available on disk : " + peek_freespace);
                        /* check free space available */
                        if (count > 0)
                        {
                            r.Result = IOResult.DatabaseResult.Success;
                        }
                        else
                        {
                            if (count == 0)
                            {
                                _WriteToLog(LogActivityType.Error, "_BeginAddDataFile", "Not Enough Free Space");
                                r.Result = IOResult.DatabaseResult.InsufficientSpace;
                                r.Message = "Insufficient Space";
                            }
                            else
                            {
                                _WriteToLog(LogActivityType.Error, "_BeginAddDataFile", "Failed to get data folder space information");
                                r.Result = IOResult.DatabaseResult.Error;
                                r.Message = "Error retreiving system table information";
                            }
                        }
                    }
                    else
                    {
                        r.Set(false);
                        r.Properties.Set("zerolength", true);
                        r.Message = "Cannot add zero length file, " + datafile_info.Datafilename;
                        _WriteToLog(LogActivityType.Error, "_BeginAddDataFile", r.Message);
                    }
                }
                else r.Result = IOResult.DatabaseResult.Success;
            }
            else
            {
                r.Result = IOResult.DatabaseResult.Error;
                r.Message = "Datapath Not Available";
            }

            if (!r.IsSuccess) _WriteToLog(LogActivityType.Error, r.Message);
            return r;
        }

        /// <summary>
        /// Adds the index record unless the file name already carries an ID (ParseID returns
        /// something other than -1); in that case the ID is taken over and the index isn't touched.
        /// On success a new record takes the last auto-increment ID. Used space grows by FileSize
        /// when FileType is non-zero, and the lastwrite property is set to the current time.
        /// </summary>
        private IOResult _EndAddDataFile(String datapath, IndexIO.DatafileInfo datafile_info)
        {
            IOResult r = new IOResult();
            r.Result = IOResult.DatabaseResult.Success;

            if (_IsAvailable(datapath).IsSuccess)
            {
                V2DataFileFormat dataformat = new V2DataFileFormat();

                Int32 id = dataformat.ParseID(datafile_info.Datafilename);
                if (id == -1)
                {
                    r.Set(_indexio.Add(datapath, datafile_info));
                }
                else
                {
                    datafile_info.DBRecordID = id;
                    r.Set(true);
                }

                if (r.IsSuccess)
                {
                    if (id == -1)
                    {
                        // If the ID can't be read back, DBRecordID keeps its previous value and
                        // the add still succeeds.
                        if (_indexio.GetLastAutoIncrementedIDValue(datapath, out id))
                        {
                            datafile_info.DBRecordID = id;
                        }
                    }


                    if (datafile_info.FileType != 0)
                    {
                        SystemTableCache.UsedSpaceIncrease(datapath, datafile_info.FileSize);
                    }

                    BasicPropertyBag properties = new BasicPropertyBag();
                    properties.Set("lastwrite", DateTime.Now);
                    SystemTableCache.SetProperties(datapath, properties);


                    r.Set(true);
                }
                else r.Message = "Error updating index file.";
            }
            else
            {
                r.Result = IOResult.DatabaseResult.Error;
                r.Message = "Datapath Not Available";
            }

            return r;
        }

        /// <summary>
        /// Returns true when the file was renamed, and also when it isn't found, including when the
        /// existence check throws. Returns false when the move throws or the new name is empty.
        /// </summary>
        private Boolean _UpgradeLegacyDatafile(String datapath, IndexIO.DatafileInfo datafile_info)
        {
            Boolean found_file = false;
            Boolean renamed = false;
            try
            {
                found_file = File.Exists(Path.Combine(datapath, datafile_info.Datafilename));
            }
            catch (Exception )
            {

            }

            if (found_file)
            {
                V2DataFileFormat v2 = new V2DataFileFormat();

                String newfilename = v2.CreateDatafilename(datafile_info);
                string oldfilename = datafile_info.Datafilename;
                try
                {
                    File.Move(Path.Combine(datapath, oldfilename), Path.Combine(datapath, newfilename));
                    
                }
                catch (Exception) 
                {
                    newfilename = String.Empty;
                }
                renamed = !String.IsNullOrEmpty(newfilename);
            }
            else renamed = true;

            return renamed;
        }




        /// <summary>
        /// Clears the explicit-close mark; a path that isn't marked is left unchanged.
        /// </summary>
        private void _SetAvailable(String datapath) 
        {
            _WriteToLog(LogActivityType.DebugData, "_SetAvailable, Setting as available, datapath : " + datapath);
            if (_datapath_explicitly_closed.Contains(datapath)) _datapath_explicitly_closed.Remove(datapath);
        }

        /// <summary>
        /// A path is available when it is non-empty, not explicitly closed, and reported as
        /// existing by IndexIO, checked in that order. The first check that fails sets the message,
        /// and every failure is logged.
        /// </summary>
        private IOResult _IsAvailable(String datapath)
        {
            IOResult r = new IOResult();
            r.Set(!String.IsNullOrEmpty(datapath));
            if (r.IsSuccess)
            {
                if (_datapath_explicitly_closed.Contains(datapath))
                {
                    r.Set(false);
                    r.Message = "Datapath Explicitly Closed.";
                }

                if (r.IsSuccess)
                {
                    r.Set(_indexio.Exists(datapath));
                    if (!r.IsSuccess) r.Message = "Datapath Not Found.";
                }


            }
            else r.Message = "No Datapath Defined";


            if (!r.IsSuccess) _WriteToLog(LogActivityType.Error, "Datapath Not Available, Datapath : " + datapath + ", " + r.Message);

            return r;
        }

        /// <summary>
        /// Collects expired keys first and closes them afterwards, because CloseDataPathConnection
        /// removes entries from the dictionary being enumerated.
        /// </summary>
        private void CloseDormantDataPaths() 
        {
            
            List<String> closedpaths = new List<string>();
            foreach (String p in _datapath_lastaccess.Keys)
            {
               // A path last touched 130 s ago exceeds 120000 ms and is closed; one touched 60 s
               // ago stays open.
               if (DateTime.Now.Subtract(_datapath_lastaccess[p]).TotalMilliseconds > _dbopen_timeout)
               {
                    _WriteToLog(LogActivityType.DebugData, "IndexIORequestHandler, CloseDormantDataPaths, " + p + ", timed out");
                    closedpaths.Add(p);
               }
            }

            for (Int32 index = 0; index < closedpaths.Count; index++) 
            {
                CloseDataPathConnection(closedpaths[index], false);
            }
        }

        /// <summary>
        /// An explicit close also adds the path to the closed list, once only. Both kinds drop the
        /// idle timestamp, unload the cached system table and close the IndexIO connection. A later
        /// request for a path that wasn't explicitly closed adds its timestamp again.
        /// </summary>
        private void CloseDataPathConnection(String datapath, bool explicit_close) 
        {

            if (explicit_close) 
            {
                if (!_datapath_explicitly_closed.Contains(datapath)) _datapath_explicitly_closed.Add(datapath);
            }
            if (_datapath_lastaccess.ContainsKey(datapath)) _datapath_lastaccess.Remove(datapath);


            SystemTableCache.Unload(datapath);
            _indexio.CloseConnection(datapath);
        }
    }
}
