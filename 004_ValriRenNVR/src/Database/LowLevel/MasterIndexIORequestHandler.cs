/*
 * Serialises all access to one database's master index through a single queue drained by a timer,
 * so only one batch touches the index at a time. AddRequest places each request in the shared list
 * under _sync according to its priority. Every timer tick that finds the handler idle takes up to
 * 15 requests from the front, loads the index on first use and runs each action. It then hands the
 * result to the completion event and to any waiting caller, and writes the index back only after a
 * request that changed it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;

namespace ValriRen.NVR.Database.LowLevel
{
    public class MasterIndexIORequestHandler : DummyLoggingBase
    {
        /// <summary>
        /// The callback runs on thread-pool threads, so ticks can overlap; _is_busy is what stops
        /// two batches running at once.
        /// </summary>
        private System.Threading.Timer _t = null;

        private Constants _constants = new Constants();

        /// <summary>
        /// Shared between AddRequest and the timer callback; every read or change happens under
        /// _sync.
        /// </summary>
        private List<IndexIORequest> _request_queue = new List<IndexIORequest>();

        private MasterIndexIO _indexio = null;
        /// <summary>
        /// Loaded on the first processed request and kept in memory afterwards; every change is
        /// made to this object and then saved through _indexio.
        /// </summary>
        private MasterIndexIO.MasterIndex _master_index = null;

        /// <summary>
        /// Used as both the first delay and the repeat period of the timer, in milliseconds.
        /// </summary>
        private int _request_process_interval = 5;
        /// <summary>
        /// Snapshot of the queue length, taken under the lock at the start of each batch.
        /// </summary>
        private int _queue_count = 0;
        /// <summary>
        /// 0 means idle and 1 means a batch is running; it is changed only through CompareExchange
        /// or reset in the callback's finally block.
        /// </summary>
        private int _is_busy = 0;

        /// <summary>
        /// Reset before each request, so a save follows only a request that changed the index.
        /// </summary>
        private bool _index_modified = false;

        private string _index_folder = string.Empty;
        private string _databaseid = string.Empty;

        private object _sync = new object();

        public MasterIndexIORequestHandler(string database_id)
        {
            _databaseid = database_id;

            _index_folder = _constants.DATABASE.FILENAMES.MASTERRECORD_FOLDER;

            _indexio = new MasterIndexIO(database_id);

            // No due time is given here, so the timer stays idle until Change below starts it.
            _t = new Timer(new TimerCallback(this._t_cb));

            _t.Change(_request_process_interval, _request_process_interval);
        }       

        /// <summary>
        /// High requests go directly after the last High already queued, so they keep their arrival
        /// order ahead of the rest. Elevated goes to the very front only when more than 10 are
        /// waiting; otherwise it is appended like Normal. For example, with 11 requests queued, an
        /// Elevated one lands at index 0, ahead of any High ones.
        /// </summary>
        public void AddRequest(IndexIORequest request)
        {
            lock (_sync)
            {
                _WriteToLog(LoggingBase.LogActivityType.DebugData, request.ID + ", Request Queued, " + DateTime.Now.ToString("hh:mm:ss.ffff ") + request.Action.ToString());

                switch (request.Priority)
                {
                    case RequestPriority.High:
                        _request_queue.Insert(_GetNextHighIndex(), request);
                        break;
                    case RequestPriority.Normal:
                        _request_queue.Add(request);
                        break;
                    case RequestPriority.Elevated:
                        if (_request_queue.Count > 10)
                        {
                            _request_queue.Insert(0, request);
                        }
                        else
                            _request_queue.Add(request);
                        break;
                    default:
                        _request_queue.Add(request);
                        break;
                }
            }
        }
        
        /// <summary>
        /// Returns the position after the last High entry anywhere in the list, or 0 if there is
        /// none. For example, priorities [Normal, High, Normal] give 2.
        /// </summary>
        private int _GetNextHighIndex()
        {
            int index = 0;

            for (int i = 0; i < _request_queue.Count; i++)
            {
                if (_request_queue[i].Priority == RequestPriority.High)
                    index = i + 1;
            }

            // Keeps the result within the range that List.Insert accepts.
            if (index > _request_queue.Count)
                index = _request_queue.Count;

            return index;

        }

        private void _t_cb(Object state)
        {
            // If a previous batch is still running, this tick does nothing and the requests wait
            // for a later tick.
            if (Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
            {
                List<IndexIORequest> requests = new List<IndexIORequest>();

                lock (_sync)
                {
                    _queue_count = _request_queue.Count;

                    int num = _queue_count;

                    // At most 15 requests per tick; with 40 queued, 15 are taken now and 25 stay
                    // for later ticks.
                    if (num > 15)
                        num = 15;

                    for (int i = 0; i < num; i++)
                    {
                        requests.Add(_request_queue[i]);
                    }

                    // Removed while still holding the lock, so AddRequest cannot insert ahead of
                    // them in between.
                    foreach (IndexIORequest request in requests)
                    {
                        _request_queue.Remove(request);                       
                    }
                }

                try
                {
                // Runs outside the lock, so callers can keep queueing while index work and saving
                // go on.
                for (int c = 0; c < requests.Count; c++)
                {
                
                    
                        _WriteToLog(LoggingBase.LogActivityType.DebugData, requests[c].ID + ", Request : " + requests[c].Action.ToString());

                        DatapathInformation datapath = null;
                        IOResult result = new IOResult();
                        _index_modified = false;

                        try
                        {
                        // Inside the per-request try, so a failed load turns into an error result
                        // for this request only.
                        _LoadMasterIndex();

                        switch (requests[c].Action)
                        {
                            case RequestAction.GetNextDataPath:                            
                                result = _master_index.GetNext(out datapath);
                                _WriteToLog(LoggingBase.LogActivityType.DebugData, "RequestAction.GetNextDataPath", datapath != null ? datapath.ToString() : " No Datapath returned.");
                                // On success, or when GetNext leaves the outcome unset, "data"
                                // carries the datapath object, which may be null.
                                if (result.IsSuccessOrNotSet)
                                {
                                    result.Properties.Set("data", datapath);
                                    result.Set(true);
                                }
                                break;

                            case RequestAction.AddNewDataPath:                           
                                _WriteToLog(LoggingBase.LogActivityType.DebugData, "RequestAction.AddNewDataPath", "Adding new datapath to masterindex, ");
                                datapath = requests[c].State as DatapathInformation;
                                result.Set(datapath != null);
                                if (result.IsSuccess)
                                {
                                    // The new datapath's ID is returned in "data" once it has been
                                    // added.
                                    result.Set(_master_index.Add(datapath, false));
                                    if (result.IsSuccess)
                                    {
                                        _index_modified = true;
                                        result.Properties.Set("data", datapath.ID);
                                        _WriteToLog(LoggingBase.LogActivityType.DebugData, "RequestAction.AddNewDataPath", "Id of newly added datapath : " + datapath.ID.ToString());
                                    }
                                    else
                                        result.Message = "Failed to add datapath to masterindex.";
                                }
                                else
                                    result.Message = "No datapath information provided.";
                                break;

                            case RequestAction.AddExistingDataPath:
                                datapath = requests[c].State as DatapathInformation;
                                result.Set(datapath != null);
                                if (result.IsSuccess)
                                {
                                    result.Set(_master_index.Add(datapath, true));
                                    if (result.IsSuccess)
                                        _index_modified = true;
                                    else
                                        result.Message = "Failed to add datapath to masterindex. Possible ID already being used.";
                                }
                                else
                                    result.Message = "No datapath information provided.";
                                break;

                            case RequestAction.RemoveDataPath:
                                datapath = requests[c].State as DatapathInformation;
                                result.Set(datapath != null);
                                if (result.IsSuccess)
                                {
                                    // Remove's outcome is not examined, so success here only means
                                    // a datapath was supplied; the index is still marked as
                                    // changed and saved.
                                    _master_index.Remove(datapath);
                                    _index_modified = true;
                                }
                                else
                                    result.Message = "No datapath information provided.";
                                break;

                            case RequestAction.SetSelectedDataPathResult:
                                IOResult io_result = requests[c].State as IOResult;
                                result.Set(io_result != null);
                                if (result.IsSuccess)
                                {
                                    // The "id" property must exist; the -1 default below is only
                                    // reached after this check.
                                    result.Set(io_result.Properties.Exists("id"));
                                    if (result.IsSuccess)
                                    {
                                        int id = io_result.Properties.Get<int>("id", -1);

                                        string path_name = string.Empty;
                                        // The name is looked up only for the log line, and its
                                        // return value is ignored.
                                        _master_index.GetName(id, out path_name);

                                        _WriteToLog(LoggingBase.LogActivityType.DebugData, "RequestAction.SetSelectedDataPathResult", "ID : " + id.ToString()
                                            + " , " + path_name);
                                        // The index is not marked as modified here, so this change
                                        // is not saved by this request.
                                        _master_index.SetSelectedResult(id, io_result);
                                    }
                                    else
                                        result.Message = "No datapath ID provided.";
                                }
                                else
                                    result.Message = "No result information provided";
                                break;

                            case RequestAction.GetDataPathNameFromID:
                                // State must be a boxed int; any other type, or null, fails with a
                                // message.
                                result.Set(requests[c].State is int);
                                if (result.IsSuccess)
                                {
                                    string path_name = string.Empty;
                                    int id = (int)requests[c].State;
                                    _WriteToLog(LoggingBase.LogActivityType.DebugData, "RequestAction.GetDataPathNameFromID ", "Before ID : _master_index.GetName");
                                    result.Set(_master_index.GetName(id, out path_name));
                                    if (!result.IsSuccess)
                                        result.Message = "Datapath ID not found.";
                                    else
                                        result.Properties.Set("data", path_name);
                                }
                                else
                                    result.Message = "No datapath ID providedd.";
                                break;

                            // Neither read action marks the index as modified, so they never
                            // trigger a save.
                            case RequestAction.GetListOfDataPaths:
                                result.Set(true);
                                result.Properties.Set("data", _master_index.GetDatapaths());
                                break;

                            case RequestAction.GetCopyOfMasterIndex:
                                result.Set(true);
                                result.Properties.Set("data", _master_index.Copy());
                                break;

                        }
                        }
                        catch (Exception e)
                        {
                            // A failed request is answered with an error, so its caller is not left waiting.
                            result = new IOResult(IOResult.DatabaseResult.Error, "Request failed, " + e.Message);
                            _WriteToLog(LoggingBase.LogActivityType.Error, requests[c].ID + ", Request failed : " + e.Message);
                        }

                        // Listeners are notified first and waiting callers second; both receive
                        // the same result object, with DataPath empty and DataFileInformation
                        // null.
                        if (requests[c].IsRequestCompletedListening())
                        {
                            IndexIORequest.RequestCompletedEventArgs args = new IndexIORequest.RequestCompletedEventArgs();

                            args.Result = result;
                            args.DataPath = string.Empty;
                            args.DataFileInformation = null;

                            requests[c].DoRequestCompleted(args);
                        }

                        if (requests[c].WillWaitForResult)
                        {
                            requests[c].SignalStopWaiting(result);
                        }

                        // The save runs after the caller already has its result, so a failed save
                        // is only logged and the reported outcome does not change.
                        if (_index_modified)
                        {
                            if (!_indexio.SaveRecord(_master_index))
                                this._WriteToLog(LoggingBase.LogActivityType.Error, "Failed to save master index");
                        }                    

                }

                }
                finally
                {
                    // Released only after the whole batch, including when a request throws.
                    _is_busy = 0;
                }
            }


        }

        /// <summary>
        /// Loads the index from disk only while the cached one is null. DatabaseIdentification is
        /// set again on every call. If loading leaves the index null, the next line throws, and the
        /// caller's catch reports that as the request's error.
        /// </summary>
        private bool _LoadMasterIndex()
        {
            bool result = true;

            if (_master_index == null)
                _indexio.LoadRecord(out _master_index);

            _master_index.DatabaseIdentification = _databaseid;

            return result;
        }
    }
}
