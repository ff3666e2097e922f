/*
 * Keeps the in-memory datapath list for one database ID. It loads the list through
 * IMasterIndexReadWrite on first use, or when InitializeIndex switches to a new ID. A timer writes
 * the list back every two seconds once a change has marked it dirty. Every public member calls
 * _init first and works under a lock on the list, so loading happens lazily and only once per
 * database ID unless InitializeIndex forces a reload. GetNext and SetSelectedResult together
 * rotate the write target: callers record each outcome against the selected ID, and GetNext moves
 * on to the next path whose last result is success or unset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ValriRen.NVR.Database.LowLevel
{
    public static class MasterIndexCache
    {
        //***
        public static DatapathInformation SelectedDatapath { get; set; }
        //***
        // STATICS
        //***
        static MasterIndexCache()
        {
            _datapaths = new List<DatapathInformation>();
            //***
            _isdirty = false;
            _is_busy = 0;
            _database_id = string.Empty;
            //***
            _readwrite = new MasterIndexReaderWriter();
            // The first tick comes after 2000 ms and then every 2000 ms; a tick only saves when
            // _isdirty is set.
            _t = new Timer(_t_cb, null, 2000, 2000);
        }
        /// <summary>
        /// Resets every entry's LastResult to NotSet and replaces the selection with the ID 0
        /// placeholder, so no stale outcome or old selection survives a load; callers already hold
        /// the list lock.
        /// </summary>
        static void _ClearLastResults()
        {
            foreach (var item in _datapaths)
            {
                item.LastResult = new IOResult(IOResult.DatabaseResult.NotSet, string.Empty);
            }
            SelectedDatapath = new DatapathInformation(string.Empty);
            SelectedDatapath.ID = 0;
            SelectedDatapath.LastResult = new IOResult(IOResult.DatabaseResult.Error, "Unassigned");
        }
        //***
        public static void Commit()
        {
            // Runs the timer callback on the caller's thread; if a timer save is already in
            // progress, the busy flag makes this return without saving.
            _t_cb(null);
        }
        public static void InitializeIndex(string database_id)
        {
            if (!string.IsNullOrEmpty(database_id))
            {
                // UPPER.
                database_id = database_id.ToUpper().Trim();

                // IDs are compared after upper-casing and trimming, so " abc " and "ABC" name the
                // same index and cause no reload.
                lock (_datapaths)
                {
                    
                    // If existing DB, switch.
                    if (_database_id != database_id)
                    {
                        // Pending changes belong to the old ID, so they are saved before
                        // _database_id changes; on the first call there is no old ID and nothing
                        // to save.
                        if (!string.IsNullOrEmpty(_database_id)) Commit();
                        _database_id = database_id;
                        // force makes _init reload even though the list already holds entries from
                        // the previous ID.
                        _init(true);
                    }
                }
            }
        }
        //***
        // PROTECTED DATA
        //***
        static List<DatapathInformation> _datapaths;
        //***
        // READ WRITE
        //***
        static IMasterIndexReadWrite _readwrite;
        /// <summary>
        /// Set by Add and Remove, and cleared only after a Save reports success.
        /// </summary>
        static bool _isdirty;
        static System.Threading.Timer _t;
        /// <summary>
        /// Holds 0 or 1 and is swapped atomically by _t_cb, so overlapping timer ticks and Commit
        /// calls never save at the same time.
        /// </summary>
        static int _is_busy;
        //***
        // DATABASE IDENTIFICATION
        //***
        static string _database_id;
        //***
        // PRIVATE
        //***
        static void _init(bool force = false)
        {
            lock (_datapaths)
            {
                if (force || _datapaths.Count == 0)
                {
                    List<DatapathInformation> d;

                    // If Load fails, the current list is kept, but last results and the selection
                    // are still cleared.
                    if (_readwrite.Load(_database_id, out d)) { _datapaths.Clear(); _datapaths.AddRange(d); }
                    _ClearLastResults();
                }
            }
        }
        static void _t_cb(object state)
        {
            if (_isdirty)
            {
                if (System.Threading.Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
                {
                    lock (_datapaths)
                    {
                        // Before InitializeIndex has set an ID nothing is saved, and _isdirty
                        // stays set so a later tick can try again.
                        if (!string.IsNullOrEmpty(_database_id))
                        {
                            if (_readwrite.Save(_database_id, _datapaths)) _isdirty = false;
                        }
                    }
                    _is_busy = 0;
                }
            }
        }
        /// <summary>
        /// Names match case-insensitively after trimming, and a blank name returns false. Without
        /// check_id only the name counts. With check_id, when no name matches, the result is true
        /// if any entry already has dpi.ID; when a name matches, it is true only if that entry also
        /// has dpi.ID.
        /// </summary>
        static bool _DatapathExists(DatapathInformation dpi, bool check_id)
        {
            _init(false);

            bool ret = false;
            lock (_datapaths)
            {
                if (!string.IsNullOrWhiteSpace(dpi.DatapathName))
                {
                    var clash = _datapaths.FirstOrDefault(item => item.DatapathName.Trim().ToLower() == dpi.DatapathName.Trim().ToLower());
                    ret = clash != null;
                    if (check_id)
                    {
                        if (!ret) ret = _datapaths.Where(item => item.ID == dpi.ID).Count() > 0;
                        else ret = clash.ID == dpi.ID;
                    }
                }
            }
            return ret;
        }
        //***
        // MODIFIER
        //***
        public static bool Add(DatapathInformation dpi, out int id, bool keep_id)
        {
            _init(false);

            bool ret = false;
            id = -1;
            lock (_datapaths)
            {
                // The nested _DatapathExists and _init calls take the same lock again; C# locks
                // are reentrant on one thread, so this does not block.
                if (dpi != null && !_DatapathExists(dpi, keep_id))
                {
                    if (!string.IsNullOrEmpty(dpi.DatapathName))
                    {
                        // With keep_id false the caller's ID is always replaced by a fresh
                        // time-based one; with keep_id true it is kept and was also checked for
                        // clashes above.
                        if (!keep_id) dpi.ID = _GetNextID();
                        if (dpi.ID > 0)
                        {
                            id = dpi.ID;
                            _datapaths.Add(dpi);
                        }
                        ret = true;

                        _isdirty = true;
                    }
                }
            }

            return ret;
        }
        public static int GetNextAvailableID(List<int> existing_ids = null)
        {
            return _GetNextID(existing_ids);
        }
        /// <summary>
        /// Draws time-based IDs until one is not in ids. On a clash it sleeps just over a second,
        /// so the next draw comes from a later second. ids defaults to the IDs of the cached
        /// entries.
        /// </summary>
        static int _GetNextID(List<int> existing_ids = null)
        {
            _init(false);

            int id = 0;

            List<int> ids = existing_ids;
            if (ids == null) ids = new List<int>(_datapaths.Select(d => d.ID));

            while (id == 0)
            {
                id = _CreateDataPathID();
                if (ids.Contains(id))
                {
                    id = 0;
                    System.Threading.Thread.Sleep(1010);
                }

            }
            return id;
        }
        /// <summary>
        /// Example: 3 March at 14:05:30.27 formats as "0314053027", which converts to 314053027.
        /// The largest value, 1223595999, fits in an int, and since the month is at least 01, every
        /// ID is positive.
        /// </summary>
        static int _CreateDataPathID()
        {
            // Returns: 
            // DIGITS = MMHHmmssff
            // ff = 0-99, therefore each min., there are 6000 possibilities.

            return Convert.ToInt32(DateTime.Now.ToString("MMHHmmssff"));
        }
        //***
        public static IOResult GetNext(out DatapathInformation dpi)
        {
            _init(false);

            IOResult ret = new IOResult();
            dpi = null;
            List<int> tried = new List<int>();
            lock (_datapaths)
            {
                if (_datapaths.Count > 0)
                {
                    // A selection whose last result succeeded is handed back unchanged; any other
                    // result starts a search.
                    if (!SelectedDatapath.LastResult.IsSuccess)
                    {
                        // Insert the current selection - the one we know failed - into
                        // the tracking list only for we are going to choose new.
                        if (SelectedDatapath.LastResult.Result != IOResult.DatabaseResult.NotSet) tried.Add(SelectedDatapath.ID);
                        //***
                        bool found = false;
                        // Each pass takes the first list entry whose ID is not yet tried. Example:
                        // selected A failed with Error and the list is A, B (NotSet). A goes into
                        // tried, B is taken, and its NotSet counts as usable, so B becomes the
                        // selection with the message "Selected path : B".
                        do
                        {

                            for (int index = 0; index < _datapaths.Count; index++)
                            {
                                if (!tried.Contains(_datapaths[index].ID))
                                {
                                    dpi = _datapaths[index];
                                    tried.Add(_datapaths[index].ID);
                                    break;
                                }
                            }

                            if (dpi != null)
                            {
                                if (dpi.LastResult.IsSuccessOrNotSet)
                                {
                                    SelectedDatapath = dpi;
                                    found = true;
                                    ret = dpi.LastResult;
                                    ret.Message = "Selected path : " + dpi.DatapathName;


                                }
                                else
                                {
                                    // A taken path with a bad result ends the search only when no
                                    // entry at all is success or unset. The caller then gets
                                    // InsufficientSpace if any entry reported it, else Error, and
                                    // all results go back to NotSet so the next call starts
                                    // afresh.
                                    found = !_IsAnyLastResultSuccess();
                                    if (found)
                                    {
                                        ret.Result = _IsAnyInsufficientSpace() ? IOResult.DatabaseResult.InsufficientSpace : IOResult.DatabaseResult.Error;
                                        if (ret.Result == IOResult.DatabaseResult.InsufficientSpace) ret.Message = "Not Enough Free Space.";
                                        else ret.Message = "Error Writing To Database,";
                                        // all were bad, so reset everything to NotSet
                                        for (int index = 0; index < _datapaths.Count; index++)
                                        {
                                            _datapaths[index].LastResult = new IOResult(IOResult.DatabaseResult.NotSet, string.Empty);
                                            SelectedDatapath.LastResult = new IOResult(IOResult.DatabaseResult.NotSet, string.Empty);
                                        }
                                    }
                                }
                            }
                            else tried = new List<int>();
                            //***
                            //***
                        } while (!found);
                    }
                    else
                    {
                        // current is ok, so just return it again
                        dpi = SelectedDatapath;
                        ret = dpi.LastResult;
                    }
                }
                else
                {
                    ret.Result = IOResult.DatabaseResult.Error;
                    ret.Message = "No Datapaths assigned";
                }
            }
            return ret;
        }
        /// <summary>
        /// True when any entry's last result is success or NotSet; callers hold the list lock.
        /// </summary>
        static bool _IsAnyLastResultSuccess()
        {
            bool ret = _datapaths.Where(d => d.LastResult.IsSuccessOrNotSet).Count() > 0;
            return ret;
        }
        static bool _IsAnyInsufficientSpace()
        {
            bool ret = _datapaths.Where(d => d.LastResult.Result == IOResult.DatabaseResult.InsufficientSpace).Count() > 0;
            return ret;
        }
        public static void Remove(DatapathInformation dpi)
        {
            _init(false);

            if (dpi != null)
            {
                lock (_datapaths)
                {
                    int index = -1;
                    // Matches by trimmed, case-insensitive name when a name is given, otherwise by
                    // ID; only the first match is removed.
                    if (!string.IsNullOrWhiteSpace(dpi.DatapathName))
                    {
                        index = _datapaths.FindIndex(d => d.DatapathName.Trim().ToLower() == dpi.DatapathName.Trim().ToLower());
                    }
                    else
                    {
                        index = _datapaths.FindIndex(d => d.ID == dpi.ID);
                    }


                    if (index > -1)
                    {
                        // Removing the selected path resets the selection to the ID 0 placeholder,
                        // so the next GetNext searches again.
                        if (SelectedDatapath.ID == _datapaths[index].ID)
                        {
                            SelectedDatapath = new DatapathInformation(string.Empty);
                            SelectedDatapath.ID = 0;
                            SelectedDatapath.LastResult = new IOResult(IOResult.DatabaseResult.Error, "Unassigned");
                        }
                        _datapaths.RemoveAt(index);
                        _isdirty = true;
                    }
                }
            }
        }
        //***
        public static void SetSelectedResult(int ID, IOResult result)
        {
            _init(false);

            lock (_datapaths)
            {
                // SelectedDatapath may be a list entry or a separate placeholder, so both it and
                // every list entry with this ID receive the result.
                if (ID == SelectedDatapath.ID)
                {
                    SelectedDatapath.LastResult = result;
                }
                foreach (var dpi in _datapaths)
                {
                    if (dpi.ID == ID)
                    {
                        dpi.LastResult = result;
                    }
                }
            }
        }
        /// <summary>
        /// Returns false with an empty name when no entry has this ID; the first match wins.
        /// </summary>
        public static bool GetName(int datapath_id, out string datapath_name)
        {
            _init(false);

            bool ret = false;
            datapath_name = string.Empty;
            lock (_datapaths)
            {
                foreach (var dpi in _datapaths)
                {
                    if (dpi.ID == datapath_id)
                    {
                        datapath_name = dpi.DatapathName;
                        ret = true;
                        break;
                    }
                }
            }
            return ret;
        }
        public static List<DatapathInformation> GetDatapaths()
        {
            _init(false);

            List<DatapathInformation> ret = new List<DatapathInformation>();
            // Callers get what Copy returns for each entry, in list order, not the cached objects
            // or the list itself.
            lock (_datapaths)
            {
                foreach (var item in _datapaths)
                {
                    ret.Add(item.Copy());
                }
            }
            return ret;
        }
    }
}
