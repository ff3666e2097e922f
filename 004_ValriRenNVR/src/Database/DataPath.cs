/*
 * Manages data paths, the storage folders of the database. Each operation becomes an
 * IndexIORequest queued on a shared IndexIORequestHandler, and most calls then block in
 * WaitForResult until the handler answers or the timeout passes. The reader scans drives for
 * existing data paths and queries their system table and data files. The writer creates, expands,
 * opens, closes and deletes data paths and adds or removes data files. Create and expand run on a
 * new thread and post progress as data path properties, while the public call returns once the
 * work has started; adding a data file chains a begin request, a copy on its own thread and a
 * blocking end request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Runtime.CompilerServices;

using ValriRen.NVR.Database.LowLevel;
using static ValriRen.NVR.Database.LowLevel.IndexIO;

using ValriRen.NVR.Utilities;

namespace ValriRen.NVR.Database
{
    /// <summary>
    /// Shared state for reader and writer: a FileSystemIO for direct disk work, the request queue
    /// that every index operation goes through, and the timeout used by most blocking waits.
    /// </summary>
    public class DataPathBase : LoggingBase
    {
        protected FileSystemIO _filesystem_io;
        protected IndexIORequestHandler _index_io_request;

        /// <summary>
        /// Milliseconds passed to WaitForResult by most methods; some methods use fixed waits
        /// instead (5000, 4000 or 60000 ms, or 120 s).
        /// </summary>
        public int RequestTimeout { get; set; }
        
        protected Constants _constants = new Constants();


        public DataPathBase(IndexIORequestHandler index_io_request) : base()
        {
            // Each instance gets its own FileSystemIO, while the request handler comes from the
            // caller and may be shared with other readers and writers.
            _filesystem_io = new FileSystemIO();
            _index_io_request = index_io_request;

            RequestTimeout = 5000;
        }
    }



    /// <summary>
    /// Read-only queries over data paths: a drive scan done directly on disk, plus lookups that go
    /// through the index request handler.
    /// </summary>
    public class DataPathReader : DataPathBase
    {
        public DataPathReader(IndexIORequestHandler index_io_request) : base(index_io_request)
        {

        }
        /// <summary>
        /// Collects data path folders from the given drives. Drives with no root directory, of
        /// unknown type or CD-ROM are skipped, and so are drives that are not ready. With
        /// search_root_only only the drive root is examined; otherwise FindDataPaths searches from
        /// the root.
        /// </summary>
        public IOResult SearchForDataPaths(DriveInfo[] dir, bool search_root_only)
        {
            // Starts as Error, but the final status is decided only by whether any path was found.
            IOResult result = new IOResult(IOResult.DatabaseResult.Error, string.Empty);
            List<string> datapath = new List<string>();
            // One try surrounds the whole loop, so an exception on one drive ends the scan of the
            // remaining drives but keeps the paths already gathered.
            try
            {
                for(int i=0; i < dir.Length; i++)
                {
                    if ((dir[i].DriveType != DriveType.NoRootDirectory) && (dir[i].DriveType != DriveType.Unknown) && (dir[i].DriveType != DriveType.CDRom))
                    {
                        if (dir[i].IsReady)
                        {
                            if (search_root_only)
                                datapath.AddRange(_filesystem_io.FindDataPathsInRootOnly(dir[i].RootDirectory.FullName));
                            else
                                datapath.AddRange(_filesystem_io.FindDataPaths(dir[i].RootDirectory.FullName));

                        }
                    }
                }

            }
            catch (Exception e)
            {
                result.Message = "SearchForDatapaths error, " + e.Message;
                _WriteToLog(LogActivityType.Error, "SearchForDatapaths", "At least one error, maye have found some paths, " + result.Message);
            }


            // The list is attached even when empty or partial, and success depends only on the
            // count, so a scan that hit an exception after finding paths still reports success.
            result.SetDataProperty(datapath);
            result.Set(datapath.Count > 0);
            return result;
        }


        /// <summary>
        /// Asks the handler for the data path's system table at High priority. On success it copies
        /// the table from the SYSTEMTABLE.DATA property to RESULT.DATA, so callers read it under
        /// the usual result key; a missing table is stored as null.
        /// </summary>
        public IOResult GetSystemTable(string datapath)
        {
            IndexIORequest request = new IndexIORequest();
            request.Action = RequestAction.DataFileSystemInfo;
            request.DataPath = datapath;
            request.WillWaitForResult = true;
            request.Priority = RequestPriority.High;


            _index_io_request.AddRequest(request);

            IOResult result = request.WaitForResult(RequestTimeout);
            if (result.IsSuccess)
            {
                IndexIO.SystemTable system_table = result.Properties.Get<IndexIO.SystemTable>(_constants.DATABASE.BASIC_ATTACHED_PROPERTIES.SYSTEMTABLE.DATA, null);
                result.Properties.Set(_constants.DATABASE.BASIC_ATTACHED_PROPERTIES.RESULT.DATA, system_table);
            }

            return result;
        }

        /// <summary>
        /// Queues a FindDataFile lookup with the record id array as request state and returns the
        /// handler's answer unchanged after at most RequestTimeout.
        /// </summary>
        public IOResult FindDataFile(string datapath, int[] recordid)
        {
            IndexIORequest request = new IndexIORequest();
            request.Action = RequestAction.FindDataFile;
            request.DataPath = datapath;
            request.State = recordid;
            request.WillWaitForResult = true;
            request.Priority = RequestPriority.Normal;

            _index_io_request.AddRequest(request);

            IOResult result = request.WaitForResult(RequestTimeout);

            return result;
        }
        /// <summary>
        /// Requests the list of data files of the given types. The three-argument constructor sets
        /// action, priority and an empty string, and the type array travels in State.
        /// </summary>
        public IOResult GetDataFiles(string datapath, DatafileTypes[] dtypes)
        {
            IndexIORequest request = new IndexIORequest(RequestAction.GetDataFileList, RequestPriority.Normal, string.Empty);
            request.DataPath = datapath;
            request.State = dtypes;
            request.WillWaitForResult = true;

            _index_io_request.AddRequest(request);

            IOResult result = request.WaitForResult(RequestTimeout);

            return result;
        }

        /// <summary>
        /// Asks at High priority whether the data path holds data for the given date; the wait is
        /// fixed at 5000 ms and does not follow RequestTimeout.
        /// </summary>
        public IOResult DateExistsInDB(string datapath, DateTime date)
        {
            IndexIORequest req = new IndexIORequest(RequestAction.DateExistsInDB, RequestPriority.High, string.Empty);
            req.DataPath = datapath;
            req.State = date;
            req.WillWaitForResult = true;

            _index_io_request.AddRequest(req);

            IOResult result = req.WaitForResult(5000);
            return result;
        }

        /// <summary>
        /// Works like GetDataFiles, but the handler reads the legacy index.
        /// </summary>
        public IOResult GetDataFilesFromLegacyIndex(string datapath, DatafileTypes[] dtypes)
        {
            IndexIORequest request = new IndexIORequest(RequestAction.GetDataFileListFromLegacyIndex, RequestPriority.Normal, string.Empty);
            request.DataPath = datapath;
            request.State = dtypes;
            request.WillWaitForResult = true;

            _index_io_request.AddRequest(request);

            IOResult result = request.WaitForResult(RequestTimeout);

            return result;
        }
        /// <summary>
        /// Looks up one data file by name in the legacy index, with the name carried as the request
        /// state.
        /// </summary>
        public IOResult GetDataFileByNameLegacyIndex(string datapath, string datafile_name)
        {
            IndexIORequest request = new IndexIORequest(RequestAction.GetDataFileByNameFromLegacyIndex, RequestPriority.Normal, string.Empty);
            request.DataPath = datapath;
            request.State = datafile_name;
            request.WillWaitForResult = true;

            _index_io_request.AddRequest(request);

            IOResult result = request.WaitForResult(RequestTimeout);

            return result;
        }


    }


    /// <summary>
    /// Creates and maintains data paths. Create and expand hand work to a new thread and report
    /// progress through the data path's properties. Adding a data file uses a begin request, a copy
    /// on a worker thread and a blocking end request.
    /// </summary>
    public class DataPathWriter : DataPathBase
    {
        /// <summary>
        /// Bundles the three values into the single object that a ParameterizedThreadStart thread
        /// accepts.
        /// </summary>
        private class DataPathAsyncArgs
        {
            public string DataPath { get; set; }
            public int DatafileCount { get; set; }
            public long SpaceToUse { get; set; }
            public DataPathAsyncArgs(string datapath, int datafilecount, long space_to_use)
            {
                this.DataPath = datapath;
                this.DatafileCount = datafilecount;
                this.SpaceToUse = space_to_use;
            }
        }

        /// <summary>
        /// Chooses the buildstate label written by _CreatePlaceHolder: "creating" or "expanding".
        /// </summary>
        private enum CreateAction { Create, Expand }

        public int MinimumStorageSoace { get { return _constants.DATABASE.DATAPATH_MINIMUM_FREE_SPACE; } }


        /// <summary>
        /// Started by both create and expand and never reset here. Start on a running Stopwatch has
        /// no effect, so elapsed time counts from the first start on this writer.
        /// </summary>
        private Stopwatch _sw_createexpand = new Stopwatch();

        /// <summary>
        /// Set by Cancel and cleared at the start of Create. _CreatePlaceHolder reads it through
        /// _GetCancel and stops placeholder creation when it is set.
        /// </summary>
        private bool _cancel_createexpand = false;
        /// <summary>
        /// Guards _cancel_createexpand and _last_create_result, which are touched from the caller
        /// thread, the build thread and request completion callbacks.
        /// </summary>
        private object _sync_cancel = new object();

        /// <summary>
        /// Holds the outcome of the most recent placeholder add, or true once a create or expand
        /// has started. _CreatePlaceHolder refuses to make another placeholder while it is false.
        /// </summary>
        private bool _last_create_result = false;

        //used for adding data
        private ConditionalWeakTable<IOResult, AutoResetEvent> _add_waits = new ConditionalWeakTable<IOResult, AutoResetEvent>();
        /// <summary>
        /// Raised when an add that nobody waits on finishes, whether its begin request failed or
        /// the copy and end request ran. Waiting adds signal their own event instead.
        /// </summary>
        public event EventHandler<AddCompletedEventArgs> AddCompleted;
        /// <summary>
        /// Holds the source file name and a new IOResult with only the Result and Message of the
        /// completed one. Handlers therefore get neither the object kept in the wait table nor its
        /// properties, such as "copyerror" or "datafile".
        /// </summary>
        public class AddCompletedEventArgs : EventArgs
        {
            public string Filename { get; set; }
            public IOResult Result { get; set; }
            public AddCompletedEventArgs(string filename, IOResult result)
            {
                this.Filename = filename;
                this.Result = new IOResult(result.Result, result.Message);
            }
        }



       
        public DataPathWriter(IndexIORequestHandler index_io_request) : base(index_io_request)
        {
        }

        /// <summary>
        /// Converts a percentage of the drive into a byte count with CalculateSpaceToUse and passes
        /// it to the byte-based overload, so both overloads share the minimum-space check.
        /// </summary>
        public IOResult Create(string path, int percentage_to_use, out string data_pathname)
        {
            long space_to_use = _filesystem_io.CalculateSpaceToUse(path, percentage_to_use);

            return Create(path, space_to_use, out  data_pathname);
        }


        /// <summary>
        /// Returns as soon as the build thread starts, so Success means a name was produced and
        /// work began, not that the data path exists. The new name comes back through
        /// data_pathname, which stays empty when the space check fails.
        /// </summary>
        public IOResult Create(string path, long space_to_use, out string data_pathname)
        {
            // Clears any cancel left from a previous build so that the new create is not stopped
            // at once.
            _cancel_createexpand = false;

            IOResult result = new IOResult();
            data_pathname = string.Empty;

            // A request below DATAPATH_MINIMUM_FREE_SPACE is refused with InsufficientSpace before
            // any name is produced or thread started.
            if (space_to_use >= _constants.DATABASE.DATAPATH_MINIMUM_FREE_SPACE)
            {

                int initial_datafile_count = 0;
                // An empty name means no next data path name could be produced, which ends the
                // call with Error.
                data_pathname = _filesystem_io.GetNextDataPathName(path);

                if (!string.IsNullOrEmpty(data_pathname))
                {
                    DataPathAsyncArgs args = new DataPathAsyncArgs(data_pathname, initial_datafile_count, space_to_use);
                    // The build runs on a new thread that is not waited for here, so its outcome
                    // shows only in the log and in the data path's properties.
                    Thread t = new Thread(new ParameterizedThreadStart(_CreateDataPathAsync));
                    t.Start(args);

                    result.Result = IOResult.DatabaseResult.Success;

                }
                else
                {
                    _WriteToLog(LogActivityType.Error, "CreateDataPathAsync, Failed to create datapath, Datapath Name : " + data_pathname);
                    result.Result = IOResult.DatabaseResult.Error;
                    result.Message = "Failed To Create Datapath.";
                }


            }
            else
            {
                _WriteToLog(LogActivityType.Error, "CreateDataPathAsync, Not Enought Free Space, Min : " + _constants.DATABASE.DATAPATH_MINIMUM_FREE_SPACE.ToString() + ", Available : " + space_to_use.ToString());
                result.Result = IOResult.DatabaseResult.InsufficientSpace;
                // The message formats sizes with FileSizeToString for display, while the log line
                // above uses raw byte counts.
                result.Message = "Insufficient Free Space. Minimum Required : " + ValriRen.Utilities.StringManipulation.SizeMeasurementToStringConversions.FileSizeToString(_constants.DATABASE.DATAPATH_MINIMUM_FREE_SPACE) + ", Available : " + ValriRen.Utilities.StringManipulation.SizeMeasurementToStringConversions.FileSizeToString(space_to_use);
            }

            return result;
        }
     


        /// <summary>
        /// Thread entry point: it unpacks DataPathAsyncArgs and runs _CreateDataPath, and discards
        /// the result, so failures show only in the log.
        /// </summary>
        private void _CreateDataPathAsync(object state)
        {
            DataPathAsyncArgs args = (DataPathAsyncArgs)state;

            IOResult result = _CreateDataPath(args.DataPath, args.DatafileCount, args.SpaceToUse);
        }

        /// <summary>
        /// Creates the data path through the handler at Elevated priority and, only if that
        /// succeeds, queues a maximum size and marks the build state complete. Both follow-up
        /// requests are queued without waiting, so the method returns before the handler has
        /// applied them.
        /// </summary>
        private IOResult _CreateDataPath(string data_pathname, int data_files , long space_to_use)
        {
            _WriteToLog(LogActivityType.DebugData, "_CreateDataPath, Pathname : " + data_pathname);

            IndexIORequest request = new IndexIORequest(RequestAction.CreateDataPath, RequestPriority.Elevated, data_pathname);
            request.WillWaitForResult = true;

            _index_io_request.AddRequest(request);



            // The create is the only step waited on; if it fails or times out, no size or build
            // state is queued.
            IOResult result = request.WaitForResult(RequestTimeout);
            if (result.IsSuccess)
            {
                // Starting the stopwatch and setting _last_create_result true prepare the shared
                // state that _CreatePlaceHolder reads for rate estimates and its go-ahead check.
                _sw_createexpand.Start();

                _last_create_result = true;

                request = new IndexIORequest();
                request.DataPath = data_pathname;
                // The byte budget goes to the handler as the data path's maximum size, without
                // waiting for an answer.
                request.Action = RequestAction.SetDatapathMaximumSize;
                request.State = space_to_use;
                _index_io_request.AddRequest(request);

                result.Set(true);
            }
            else
            {
                _WriteToLog(LogActivityType.Error, "_CreateDataPath, Failed to generate next data path name.");
            }
                
            // Posts buildstate "complete" so that readers of the data path's properties see the
            // build has finished.
            if (result.IsSuccess)
            {
                BasicPropertyBag props = new BasicPropertyBag();
                props.Set("buildstate", "complete");

                request = new IndexIORequest();
                request.DataPath = data_pathname;
                request.Action = RequestAction.UpdateDataFileSystemInfoProperties;
                request.State = props;
                _index_io_request.AddRequest(request);
            }

            return result;
        }


        /// <summary>
        /// Makes placeholder number count out of total_data_files. It checks that the previous add
        /// succeeded and no cancel is pending, creates an empty file on disk, queues begin and end
        /// add requests and posts a progress bag. A failed check or file creation returns a failed
        /// result; a cancel also adds the "cancel" property so callers can tell the two apart.
        /// </summary>
        private IOResult _CreatePlaceHolder(CreateAction action, string data_pathname, int count, int total_data_files)
        {
            IOResult result = new IOResult();

            IndexIORequest request;
            bool last_add_result = false;

            // The last add outcome is read under the lock because _request_CreateRequestCompleted
            // writes it from the handler's side.
            lock (_sync_cancel) { last_add_result = _last_create_result; }

            result.Set(last_add_result);

            if (result.IsSuccess)
            {
                // Cancel is checked only when the previous add succeeded, so a failed add never
                // also carries "cancel".
                result.Set(!_GetCancel());
                if (!result.IsSuccess) result.Properties.Set("cancel", true);
            }
  
            if (result.IsSuccess)
            {

                DatafileInfo info = new DatafileInfo();
                info.FileType = DatafileTypes.Placeholder;
                info.Codec = 0;

                // Each placeholder gets its own time, 1900-01-01 00:00:01 plus count milliseconds,
                // with start and end equal: count 0 gives 00:00:01.000 and count 25 gives
                // 00:00:01.025.
                info.StartTime = new DateTime(1900, 01, 01, 00, 00, 01).AddMilliseconds(count);
                info.FileSize = _constants.DATABASE.DATA_FILESIZE;
                info.FrameSize = "NA";
                info.TotalFrames = 0;

                info.EndTime = new DateTime(1900, 01, 01, 00, 00, 01).AddMilliseconds(count);

                // The file name comes from the data path and this info and is stored back in it,
                // so the index entry names the file created on disk.
                string filename = _filesystem_io.GetNextDataFileName(data_pathname, info);
                info.Datafilename = filename;

                string filename_path = System.IO.Path.Combine(data_pathname, filename);

                // The empty file is created before any index request, so a failed create leaves
                // the index untouched.
                result.Set(_filesystem_io.CreateEmptyDataFile(filename_path));
                if (!result.IsSuccess)
                {
                    _WriteToLog(LogActivityType.Error, "CreateDataPath, Failed to create data file #:" + (count + 1).ToString() + ", name :" + filename);
                }
                else
                {
                    // Begin and end add are queued back to back without waiting. Only the end
                    // request has a completion handler, and it records the outcome in
                    // _last_create_result for the next call's go-ahead check.
                    request = new IndexIORequest();
                    request.DataPath = data_pathname;
                    request.Action = RequestAction.BeginAddDataFile;
                    request.State = info;
                    _index_io_request.AddRequest(request);

                    request = new IndexIORequest();
                    request.DataPath = data_pathname;
                    request.Action = RequestAction.EndAddDataFile;
                    request.State = info;
                    request.RequestCompleted += _request_CreateRequestCompleted;
                    _index_io_request.AddRequest(request);

                    double time_elapsed = _sw_createexpand.Elapsed.TotalSeconds;
                    // The rate comes from the shared stopwatch. For example, count 9 after 5 s
                    // gives (9+1)/5 = 2 files per second; with total 100 the estimate is (100-9)/2
                    // = 45.5, truncated to 45 s left and 50 s in total.
                    double files_per_second = (count + 1) / time_elapsed;

                    int time_left = (int)((total_data_files - count) / (float)files_per_second);

                    // The progress bag is posted as data path properties; "count" is one-based,
                    // while the count argument is zero-based.
                    BasicPropertyBag props = new BasicPropertyBag();
                    props.Set("buildstate", action == CreateAction.Create ? "creating" : "expanding");
                    props.Set("count", count + 1);
                    props.Set("total", total_data_files);
                    props.Set("Files/Second", (int)files_per_second);
                    props.Set("Time Elapsed", ValriRen.Utilities.StringManipulation.SizeMeasurementToStringConversions.SecondsToString((int)time_elapsed));
                    props.Set("Time Left", ValriRen.Utilities.StringManipulation.SizeMeasurementToStringConversions.SecondsToString(time_left));
                    props.Set("Total Estimated Time", ValriRen.Utilities.StringManipulation.SizeMeasurementToStringConversions.SecondsToString((int)time_elapsed + time_left));
                    props.Set("datapath", data_pathname);

                    request = new IndexIORequest();
                    request.DataPath = data_pathname;
                    request.Action = RequestAction.UpdateDataFileSystemInfoProperties;
                    request.State = props;
                    _index_io_request.AddRequest(request);
                }


            }
            else
            {
                // Logs both a failed go-ahead and a cancel; a failed empty-file create is logged
                // separately above.
                _WriteToLog(LogActivityType.Error, "_CreateDataPath, Error " + (action == CreateAction.Create ? "creating" : "expanding") + " datapath : " + data_pathname);
            }

            

            return result;
        }

        /// <summary>
        /// Completion handler for placeholder EndAddDataFile requests. It stores whether the add
        /// succeeded so that the next _CreatePlaceHolder call stops after a failure.
        /// </summary>
        private void _request_CreateRequestCompleted(object sender, IndexIORequest.RequestCompletedEventArgs e)
        {
            _WriteToLog(LogActivityType.DebugData, "request_CreateRequestCompleted, Last Record Added : " + e.DataFileInformation.DBRecordID + ", result : " + e.Result.IsSuccess.ToString());
  
            lock (_sync_cancel)
            {
                _last_create_result = e.Result.IsSuccess;
            }
        }

  
        /// <summary>
        /// Closes the data path through the handler, then deletes its folder. The delete is tried
        /// even if the close failed or timed out, and the returned status follows the folder
        /// delete.
        /// </summary>
        public IOResult DeleteDataPath(string data_pathname)
        {
            IOResult result = CloseDataPath(data_pathname);
            result.Set(_filesystem_io.DeleteFolder(data_pathname));

            _WriteToLog(LogActivityType.Information, "DeleteDataPath, Deleting datapath : " + data_pathname);

            return result;
        }

        /// <summary>
        /// High-priority blocking close; the log line is written whatever the result.
        /// </summary>
        public IOResult CloseDataPath(string data_pathname)
        {
            IndexIORequest request = new IndexIORequest();
            request.Action = RequestAction.CloseDataPath;
            request.Priority = RequestPriority.High;
            request.DataPath = data_pathname;
            request.WillWaitForResult = true;
            _index_io_request.AddRequest(request);

            IOResult result = request.WaitForResult(RequestTimeout);

            _WriteToLog(LogActivityType.Information, "CloseDataPath, closing datapath : " + data_pathname);

            return result;
        }
        /// <summary>
        /// High-priority blocking open, the counterpart of CloseDataPath; the log line is written
        /// whatever the result.
        /// </summary>
        public IOResult OpenDataPath(string data_pathname)
        {
            IndexIORequest request = new IndexIORequest();
            request.Action = RequestAction.OpenDataPath;
            request.Priority = RequestPriority.High;
            request.DataPath = data_pathname;
            request.WillWaitForResult = true;
            _index_io_request.AddRequest(request);

            IOResult result = request.WaitForResult(RequestTimeout);

            _WriteToLog(LogActivityType.Information, "OpenDataPath, Opening datapath : " + data_pathname);

            return result;
        }

        /// <summary>
        /// Writes the id into the data path's index file through the handler and logs the outcome;
        /// a failure also logs the handler's message.
        /// </summary>
        public IOResult SetDatapathID(string data_pathname, int id)
        {
            IndexIORequest req = new IndexIORequest();
            req.Action = RequestAction.UpdateDataPathIndexFileDatapathID;
            req.Priority = RequestPriority.High;
            req.DataPath = data_pathname;
            req.State = id;
            req.WillWaitForResult = true;
            _index_io_request.AddRequest(req);

            IOResult result = req.WaitForResult(RequestTimeout);

            _WriteToLog(LogActivityType.Information, "SetDataPathID", "Datapath : " + data_pathname + ", id : " + id.ToString() + ", result : " + result.IsSuccess.ToString());
            if (!result.IsSuccess) _WriteToLog(LogActivityType.Information, "SetDataPathID", "Error : " + result.Message);

            return result;

        }
        /// <summary>
        /// Asks the handler to update the database id stored for this data path and returns its
        /// answer after at most RequestTimeout.
        /// </summary>
        public IOResult UpdateDatabaseID(string data_pathname)
        {
            IndexIORequest request = new IndexIORequest();
            request.Action = RequestAction.UpdateDatabaseID;
            request.Priority = RequestPriority.High;
            request.DataPath = data_pathname;
            request.WillWaitForResult = true;
            _index_io_request.AddRequest(request);

            IOResult result = request.WaitForResult(RequestTimeout);

            return result;

        }

        /// <summary>
        /// Passes one legacy data file's info to the handler for upgrade at Normal priority.
        /// Success is logged at debug level and failure as an error with the handler's message.
        /// </summary>
        public IOResult UpgradeDataFileFromLegacy(string data_pathname, DatafileInfo dfileinfo)
        {

            IndexIORequest request = new IndexIORequest();
            request.Action = RequestAction.UpgradeLegacyDatafile;
            request.Priority = RequestPriority.Normal;
            request.DataPath = data_pathname;
            request.State = dfileinfo;
            request.WillWaitForResult = true;
            _index_io_request.AddRequest(request);

            IOResult result = request.WaitForResult(RequestTimeout);

            _WriteToLog(LogActivityType.DebugData, "UpgradeDataFileFromLegacy", "Datapath : " + data_pathname + ", id : " + dfileinfo.ToString() + ", result : " + result.IsSuccess.ToString());
            if (!result.IsSuccess) _WriteToLog(LogActivityType.Error, "UpgradeDataFileFromLegacy", "Error : " + result.Message);

            return result;
        }



        /// <summary>
        /// Asks a running placeholder build to stop. It takes effect only at the next
        /// _CreatePlaceHolder check, and the next Create clears it.
        /// </summary>
        public void Cancel()
        {
            lock (_sync_cancel)
            {
                _cancel_createexpand = true;
            }
        }

        /// <summary>
        /// Lock-guarded read of the cancel flag for use from the build thread.
        /// </summary>
        private bool _GetCancel()
        {
            bool cancel = false;
            lock (_sync_cancel)
            {
                cancel = _cancel_createexpand;
            }

            return cancel;
        }


        /// <summary>
        /// Checks space, then starts expansion on a new thread and returns Success at once. Free
        /// space must stay above zero after the addition, and the addition must meet the minimum:
        /// 100 GB free with 100 GB to add leaves 0, which is refused.
        /// </summary>
        public IOResult ExpandDataPath(string datapath, long space_to_add)
        {
            IOResult result = new IOResult();

            // Free space is measured at the data path's location, not taken from the size already
            // assigned to it.
            long free_space = _filesystem_io.GetFreeSpace(datapath);
            if (((free_space - space_to_add) > 0) && (space_to_add >= _constants.DATABASE.DATAPATH_MINIMUM_FREE_SPACE))
            {
                int count = 0;

                DataPathAsyncArgs args = new DataPathAsyncArgs(datapath, count, space_to_add);
                Thread t = new Thread(new ParameterizedThreadStart(_ExpandDataPathAsync));
                t.Start(args);

                result.Result = IOResult.DatabaseResult.Success;

            }
            else
            {
                _WriteToLog(LogActivityType.Error, "ExpandDataPath, Not Enought Free Space, Min : " + _constants.DATABASE.DATAPATH_MINIMUM_FREE_SPACE.ToString() + ", Available : " + free_space.ToString());
                result.Result = IOResult.DatabaseResult.InsufficientSpace;
                result.Message = "Not Enought Free Space, Min : " + _constants.DATABASE.DATAPATH_MINIMUM_FREE_SPACE.ToString() + ", Available : " + free_space.ToString();
            }

            return result;
        }
     

        /// <summary>
        /// Thread entry point for expansion; the returned result is discarded.
        /// </summary>
        private void _ExpandDataPathAsync(object state)
        {
            DataPathAsyncArgs args = (DataPathAsyncArgs)state;

            IOResult result = _ExpandDataPath(args.DataPath, args.DatafileCount, args.SpaceToUse);
        }


        /// <summary>
        /// Raises the data path's maximum size by space_to_use and posts buildstate "complete".
        /// Both requests are queued without waiting, so the result is always success and does not
        /// show whether the handler applied them.
        /// </summary>
        private IOResult _ExpandDataPath(string data_pathname, int data_files, long space_to_use)
        {

            IOResult result = new IOResult();
            BasicPropertyBag props = new BasicPropertyBag();

            _WriteToLog(LogActivityType.Information, "_ExpandDataPath, Pathname : " + data_pathname);

            // Sets the same stopwatch and go-ahead flag as _CreateDataPath, which leaves the
            // writer ready for _CreatePlaceHolder calls.
            _sw_createexpand.Start();

            _last_create_result = true;

            IndexIORequest request = new IndexIORequest();
            request.DataPath = data_pathname;
            request.Action = RequestAction.IncreaseDatapathMaximumSize;
            request.State = space_to_use;
            _index_io_request.AddRequest(request);

            result.Set(true);
            if (result.Properties.Exists("cancel"))
            {
                result.Message = "User cancelled expansion of datapath.";
                _WriteToLog(LogActivityType.Information, "_ExpandDataPath, User cancelled expansion of datapath : " + data_pathname);
            }

            props = new BasicPropertyBag();
            props.Set("buildstate", "complete");

            request = new IndexIORequest();
            request.DataPath = data_pathname;
            request.Action = RequestAction.UpdateDataFileSystemInfoProperties;
            request.State = props;
            _index_io_request.AddRequest(request);

            return result;
        }



        /// <summary>
        /// Add without waiting; the outcome arrives later through AddCompleted.
        /// </summary>
        public void BeginAddDataFile(string data_pathname, DatafileInfo dfileinfo)
        {
            _BeginAddDataFile(data_pathname, dfileinfo, false);      

        }

        /// <summary>
        /// Blocking add: waits up to 120 s for the begin request, the copy and the end request,
        /// then returns their outcome.
        /// </summary>
        public IOResult AddDataFile(string data_pathname, DatafileInfo dfileinfo)
            {
            return _BeginAddDataFile(data_pathname, dfileinfo, true);
        }

        /// <summary>
        /// Queues a BeginAddDataFile request whose completion either starts the copy or reports
        /// failure. The chain ends in _SetAutoResetResult, which signals a waiting caller or raises
        /// AddCompleted. The method is public despite the leading underscore, so callers can pass
        /// wait directly.
        /// </summary>
        public IOResult _BeginAddDataFile(string data_pathname, DatafileInfo dfileinfo, bool wait)
        {
            IOResult result = new IOResult();

            // With wait the event is created per call and the completion path signals it. Without
            // wait it is null and the AddCompleted event fires instead. Each call keeps its own
            // event and result, tied to the result object of its request.
            AutoResetEvent add_autoreset = wait ? new AutoResetEvent(false) : null;
            IOResult add_result = null;

            IndexIORequest request = new IndexIORequest();
            request.DataPath = data_pathname;
            request.Action = RequestAction.BeginAddDataFile;
            request.State = dfileinfo;
            // The result object is registered in the table before the completion handler runs, so
            // _SetAutoResetResult finds it on both the failure and the copy path.
            // ConditionalWeakTable keys by object identity and does not keep the result alive.
            request.RequestCompleted += (s, ev) =>
            {
                if (add_autoreset != null)
                {
                    add_result = ev.Result;
                    _add_waits.Add(ev.Result, add_autoreset);
                }
                _BeginAddADataFile_Request_RequestCompleted(s, ev);
            };
            _index_io_request.AddRequest(request);

            if (wait)
            {
                // On timeout the caller gets Error with "copyerror" set to "timeout". A later
                // completion still finds the table entry and signals an event that no one waits
                // on, so AddCompleted is not raised for it.
                if (add_autoreset.WaitOne(new TimeSpan(0, 0, 120)))
                {
                    // A fresh IOResult is built from this call's completed result so the caller
                    // does not hold the object used by the completion path.
                    result = new IOResult(add_result.Result, add_result.Message);
                    // Carries over every property attached along the way, such as RESULT.DATA on a
                    // failed begin, or "datafile" and "copyerror" from the copy.
                    result.Properties.Add(add_result.Properties);
                }
                else
                {
                    result.Result = IOResult.DatabaseResult.Error;
                    result.Message = "File copy timed out for " + dfileinfo.Datafilename;
                    result.Properties.Set("copyerror", "timeout");
                    WriteToDebugErrorLog("_BeginAddDataFile", "CopyError, " + result.Message);
                }
            }

            return result;
        }

        /// <summary>
        /// Routes a finished add. A result registered by a waiting call is removed from the table
        /// and its event is set; any other result goes to AddCompleted subscribers, if there are
        /// any, together with source_filename.
        /// </summary>
        private void _SetAutoResetResult(string source_filename, IOResult result)
        {
            AutoResetEvent add_autoreset;
            if (_add_waits.TryGetValue(result, out add_autoreset))
            {
                _add_waits.Remove(result);
                add_autoreset.Set();
            }
            else
            {
                // The handler is copied to a local before the null check, so a subscriber leaving
                // in between cannot make the call fail.
                EventHandler<AddCompletedEventArgs> h = AddCompleted;
                if (h != null)
                {
                    h(this, new AddCompletedEventArgs(source_filename,result));
                }
            }
        }

        /// <summary>
        /// Completion of the begin request. On success the slow copy moves to its own thread, so
        /// this callback returns quickly. On failure the file info is attached under RESULT.DATA
        /// and the add finishes at once.
        /// </summary>
        private void _BeginAddADataFile_Request_RequestCompleted(object sender, IndexIORequest.RequestCompletedEventArgs e)
        {
            _WriteToLog(LogActivityType.DebugData, "BeginAddADataFile, RequestCompleted Event, Datapath: " + e.DataPath + ", datfile: " + e.DataFileInformation.Datafilename + " Result : " + e.Result.IsSuccess.ToString());

            IOResult result = e.Result;
            if (e.Result.IsSuccess)
            {
                Thread t = new Thread(new ParameterizedThreadStart(_CopyFileCB));
                t.Start(e);
            }
            else
            {
                e.Result.Properties.Set(_constants.DATABASE.BASIC_ATTACHED_PROPERTIES.RESULT.DATA, e.DataFileInformation);
                _SetAutoResetResult(e.DataFileInformation.Datafilename, e.Result);
            }
        }

        /// <summary>
        /// Copies the source file into the data path under a new data file name, registers it with
        /// a blocking EndAddDataFile request, and reports the outcome through _SetAutoResetResult.
        /// </summary>
        private void _CopyFileCB(object state)
        {
            IndexIORequest.RequestCompletedEventArgs e = (IndexIORequest.RequestCompletedEventArgs)state;

            // The destination name is computed from the data path and the file info while
            // Datafilename still holds the source path.
            string filename = _filesystem_io.GetNextDataFileName(e.DataPath, e.DataFileInformation);

            string filename_path = System.IO.Path.Combine(e.DataPath, filename);

            FileSystemIO fs_loc = new FileSystemIO();      //copies take too long, use a new object to prevent like the PersistentIndexFile object being blocked.
            e.Result.Set(fs_loc.CopyFile(e.DataFileInformation.Datafilename, filename_path, true));
            string source_filename = string.Empty;

            if(!e.Result.IsSuccess)
            { 


                // When a plain copy fails, a second copy reports where it failed: 0 means success,
                // 2 marks the data path side and any other code the source side. The file name it
                // reports becomes the message.
                int copy_result = fs_loc.CopyWithSourceError(e.DataFileInformation.Datafilename, filename_path, true, out source_filename);
                e.Result.Set(copy_result == 0);
                if (!e.Result.IsSuccess)
                {
                    e.Result.Properties.Set("copyerror", copy_result == 2 ? "datapath" : "source");
                    e.Result.Message = source_filename;
                }
            }

            // source_filename is taken here, before Datafilename is replaced below, so
            // AddCompleted always gets the original source path.
            source_filename = e.DataFileInformation.Datafilename;

            if (e.Result.IsSuccess)
            {
                // The end request is sent with the new file name in place of the source path.
                e.DataFileInformation.Datafilename = filename;

                    IndexIORequest request = new IndexIORequest();
                    request.DataPath = e.DataPath;
                    request.Action = RequestAction.EndAddDataFile;
                    request.State = e.DataFileInformation;
                    request.WillWaitForResult = true;
                    _index_io_request.AddRequest(request);

                    // The end add waits up to 60 s. If it fails, e.Result stays successful but
                    // lacks the "datafile" property, which is the only sign that the index step
                    // did not complete.
                    IOResult r_result = request.WaitForResult(60000);      //allow for certain slowness

                    if (r_result.IsSuccess)
                        e.Result.Properties.Set("datafile", filename);

            }
            else
            {
                _WriteToLog(LogActivityType.Error, "BeginAddADataFile, RequestCompleted Event, Copy failed, source : " + e.DataFileInformation.Datafilename + ", destination : " + filename_path);    //the copy result is useless in this situation
            }

            _SetAutoResetResult(source_filename, e.Result);
        }

        /// <summary>
        /// Queues deletion of the data file with this id. The wait argument sets WillWaitForResult,
        /// but WaitForResult is called either way, and failures are logged.
        /// </summary>
        public IOResult DeleteDataFile(string datapath, int id, bool wait)
        {
            IndexIORequest request = new IndexIORequest();
            request.DataPath = datapath;
            request.Action = RequestAction.DeleteDataFile;
            request.State = id;
            request.WillWaitForResult = wait;
            _index_io_request.AddRequest(request);

            IOResult result = new IOResult(IOResult.DatabaseResult.NotSet, string.Empty);

            result = request.WaitForResult(RequestTimeout);
            if (!result.IsSuccess) _WriteToLog(LogActivityType.Error, "DeleteDataFile", "Failed to delete data id : " + id.ToString() + ", from datapath : " + datapath + ", message : " + result.Message);



            return result;
        }

        /// <summary>
        /// Hands a system table to the handler with the unchecked update action and waits a fixed
        /// 4000 ms.
        /// </summary>
        public IOResult UpdateSystemTableUnchecked(string data_pathname, SystemTable system_table)
        {
            IndexIORequest request = new IndexIORequest();
            request.DataPath = data_pathname;
            request.Action = RequestAction.UpdateSystemTableUnchecked;
            request.State = system_table;
            request.WillWaitForResult = true;
            _index_io_request.AddRequest(request);

            IOResult result = new IOResult(IOResult.DatabaseResult.NotSet, string.Empty);

            result = request.WaitForResult(4000);
            if (!result.IsSuccess) _WriteToLog(LogActivityType.Error, "UpdateSystemTableUnchecked", "datapath : " + data_pathname + ", message : " + result.Message);

            return result;
        }
        /// <summary>
        /// Makes the handler reload the data path's system table, waiting a fixed 4000 ms; a
        /// failure is logged without the handler's message.
        /// </summary>
        public IOResult ForceReloadSystemTable(string data_pathname)
        {
            IndexIORequest request = new IndexIORequest();
            request.DataPath = data_pathname;
            request.Action = RequestAction.ForceReloadSystemTable;
            request.WillWaitForResult = true;
            _index_io_request.AddRequest(request);

            IOResult result = new IOResult(IOResult.DatabaseResult.NotSet, string.Empty);

            result = request.WaitForResult(4000);
            if (!result.IsSuccess) _WriteToLog(LogActivityType.Error, "ForceReloadSystemTable", "datapath : " + data_pathname + ", Failed");

            return result;
        }


    }
}
