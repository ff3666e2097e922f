/*
 * Keeps a process-wide, lock-guarded cache of day tables, keyed by day-table ID and indexed by
 * date through a day-table collection. Reads try the in-memory dictionary first, then the file
 * manager, and then the datapath day-table manager by date; tables are cloned on the way in and
 * out. Writes mark IDs dirty, and a 100 ms timer started on first use saves dirty tables at most
 * every two seconds, drains queued data-file infos into day tables, and calls Process on the
 * datapath manager. SetCallbacks has to supply the file manager before loads or removals, because
 * those paths call it directly. Commit runs both timer steps at once under the same busy flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ValriRen.NVR.Database.LowLevel;
using ValriRen.NVR.Database;
using static ValriRen.NVR.Database.LowLevel.IndexIO;
using System.Collections.Concurrent;

namespace ValriRen.NVR.VideoDatabase
{
    public static class DayTableCache
    {
        /// <summary>
        /// In-memory day tables by ID. This dictionary is also the single lock object for all
        /// shared state in the class.
        /// </summary>
        static Dictionary<long, DayTable> _daytables = new Dictionary<long, DayTable>();
        /// <summary>
        /// IDs changed since the last save. Contains checks keep it free of duplicates, and
        /// _GetDirtyDayTables clears it when it takes its snapshot.
        /// </summary>
        static List<long> _isdirty = new List<long>();

        static Timer _t_save;
        /// <summary>
        /// 0 means idle and 1 means a save is running. CompareExchange claims it, so the timer and
        /// Commit never save at the same time.
        /// </summary>
        static int _save_is_busy = 0;

        /// <summary>
        /// Starts at the default DateTime, so the first two-second throttle check in _save_cb
        /// passes at once.
        /// </summary>
        static DateTime _save_last = new DateTime();

        /// <summary>
        /// Works like _save_is_busy, but guards the draining of _dfi_queue.
        /// </summary>
        static int _dfiadd_is_busy = 0;
        static ConcurrentQueue<DataFileInfoPack> _dfi_queue = new ConcurrentQueue<DataFileInfoPack>();
        /// <summary>
        /// Date-to-ID index. It stays null until _init_collection runs with a file manager, so
        /// later calls keep retrying the load.
        /// </summary>
        static DayTableCollection _daytable_collection = null;


        static IDaytableFilemanager _filemanager;
        static IDescreteDatapathDayTableManager _datapath_daytable_manager;
        /// <summary>
        /// The first call wins unless overwrite is set. The datapath manager is only replaced by a
        /// non-null handler, which then gets this call's file manager and datapath callback. With
        /// overwrite the collection is reloaded from disk, but cached tables and dirty IDs are left
        /// as they are.
        /// </summary>
        public static void SetCallbacks(IDescreteDatapathDayTableManager datapath_daytable_handler,
                                        Func<List<DatapathInformation>> getdatapaths_cb,
                                        IDaytableFilemanager filemanager,
                                        bool overwrite = false)
        {
            lock (_daytables)
            {
                if (_filemanager == null || overwrite)
                    _filemanager = filemanager;
                
                if ((_datapath_daytable_manager == null || overwrite) && datapath_daytable_handler != null)
                {
                    _datapath_daytable_manager = datapath_daytable_handler;
                    _datapath_daytable_manager.SetFileManager(filemanager);
                    _datapath_daytable_manager.SetGetDatapathsCallback(getdatapaths_cb);
                }

                _init_collection(overwrite);
            }
        }
        /// <summary>
        /// Does nothing while a collection exists, unless overwrite_existing is set. Without a file
        /// manager it leaves the collection null.
        /// </summary>
        static void _init_collection(bool overwrite_existing = false)
        {
            lock (_daytables)
            {
                if (_daytable_collection == null | overwrite_existing)
                {
                    if (_filemanager != null)
                    {
                        DayTableCollection _dt;
                        if (_filemanager.LoadDayTableCollection(out _dt))
                        {
                            // Keeps a clone, so the object returned by the file manager is not
                            // shared with the cache.
                            _daytable_collection = _dt.Clone();
                        }
                        else
                        {
                            _daytable_collection = new DayTableCollection();
                        }

                        //When datapath is selected that have data within a day that is not registred within the daytable, update the daytable
                        if (_datapath_daytable_manager != null)
                        {
                            // Despite its name, this list holds the dates already in the
                            // collection.
                            List<DateTime> _pathdays_not_in_collection = new List<DateTime>(_daytable_collection.GetDates());
                            List<DateTime> _pathdays_in_collection = _datapath_daytable_manager.GetDates();
                            // Dates the datapath manager knows but the collection lacks. For
                            // example, a collection with 1 and 2 March and a datapath with 2 and 3
                            // March gives only 3 March.
                            List<DateTime> _dif = _pathdays_in_collection.Except(_pathdays_not_in_collection).ToList();

                            foreach (DateTime d in _dif)
                            {
                                DayTable t;
                                if (_datapath_daytable_manager.GetDayTable(d, out t))
                                {
                                    // Clearing the ID makes _SetDayTableNoLock take a fresh ID
                                    // from the collection and mark the table dirty, so it is
                                    // registered and later saved.
                                    t.DataID = null;
                                    _SetDayTableNoLock(t);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A cache hit returns a clone. On a miss the table is loaded under the lock and then
        /// cached through SetDayTable without being marked dirty, unless it had no ID.
        /// </summary>
        static public bool GetDayTable(long id, out DayTable dt)
        {
            bool _succes = _GetDayTable(id, out dt);
            if (!_succes)
            {
                lock (_daytables)
                {
                    _succes = _LoadDayTable(id, out dt);
                }
                if (_succes)
                {
                    SetDayTable(dt, false);
                }
            }
            return _succes;
        }
        /// <summary>
        /// Returns a clone, so callers can change the result without touching the cached copy.
        /// </summary>
        static bool _GetDayTable(long id, out DayTable dt)
        {
            bool _isSucces = false;
            dt = null;
            lock (_daytables)
            {
                if (_daytables.ContainsKey(id))
                {
                    dt = _daytables[id].Clone();
                    _isSucces = dt != null;
                }
            }
            return _isSucces;
        }

        /// <summary>
        /// Looks in the cache by calendar day first. It then falls back to the first ID the
        /// collection lists for that date.
        /// </summary>
        static public bool GetDayTable(DateTime date, out DayTable dt)
        {
            bool _succes = _GetDayTable(date, out dt);
            if (!_succes)
            {
                lock (_daytables)
                {
                    _init_collection();
                    List<Int64> _id_lst = _daytable_collection ?.GetDayTableID(date);
                    if (_id_lst != null && _id_lst.Count > 0)
                    {
                        _succes = _LoadDayTable(_id_lst[0], out dt);
                    }
                }
            }
            // This also runs on a cache hit, where it overwrites the entry with an equal clone and
            // leaves the dirty flag unchanged.
            if (_succes)
                SetDayTable(dt, false);
            return _succes;
        }
        static bool _GetDayTable(DateTime date, out DayTable dt)
        {
            bool _isSucces = false;
            dt = null;
            lock (_daytables)
            {
                // Only the date part is compared, and the first match in dictionary order wins.
                dt = _daytables.Values.FirstOrDefault(t => t.Date.Value.Date == date.Date)?.Clone();
                if (dt != null)
                    _isSucces = true;
            }
            return _isSucces;
        }

        /// <summary>
        /// A table without an ID gets a new one written into the caller's object. It is always
        /// marked dirty, because a new ID has never been saved.
        /// </summary>
        static public void SetDayTable(DayTable dt, bool isdirty = false)
        {
            if (!dt.DataID.HasValue)
            {
                dt.DataID = GetNewDayTableID();
                isdirty = true;
            }
            lock (_daytables)
            {
                _init_collection();
                _init();
                // Stores a clone, so later changes the caller makes to dt do not reach the cache.
                _daytables[dt.DataID.Value] = dt.Clone();
                if (isdirty)
                    if (!_isdirty.Contains(dt.DataID.Value))
                        _isdirty.Add(dt.DataID.Value);
                if (_daytable_collection != null)
                    _daytable_collection.Add(dt.DataID.Value, dt);
            }
        }

        /// <summary>
        /// Removes the table from the cache, the collection, disk and the datapath manager. Its
        /// date is read before the collection entry goes, because the ID-to-date mapping is lost
        /// after that.
        /// </summary>
        static public void RemoveDayTable(long id)
        {
            lock (_daytables)
            {
                _init_collection();
                // A dirty ID left behind is dropped at the next save, since _GetDirtyDayTables
                // only picks tables still in the dictionary.
                _daytables.Remove(id);

                DateTime? _date = null;
                if (_daytable_collection != null)
                {
                    _date = _daytable_collection.GetDate(id);
                    _daytable_collection.Remove(id);
                }
                _filemanager.DeleteDayTable(id);

                if (_date.HasValue && _datapath_daytable_manager != null)
                    _datapath_daytable_manager.RemoveDatapathDaytable(_date.Value, null);
            }
        }

        /// <summary>
        /// Takes one data ID out of a day table. The table is kept and marked dirty if the day
        /// still has data, and deleted entirely if not.
        /// </summary>
        static public void RemoveDataID(long daytable_id, long data_id)
        {
            lock (_daytables)
            {
                _init_collection();
            }
            DayTable dt;
            if (GetDayTable(daytable_id, out dt))
            {
                dt.Remove(data_id);
                if (dt.DayHasData())
                    SetDayTable(dt, true);
                else
                    RemoveDayTable(dt.DataID.Value);

                if (_datapath_daytable_manager != null)
                    _datapath_daytable_manager.RemoveDatapathDaytable(dt.Date.Value, data_id);
            }
        }

        /// <summary>
        /// Works like the single-ID overload, but the datapath manager is told once for each data
        /// ID.
        /// </summary>
        static public void RemoveDataID(long daytable_id, List<long> data_id)
        {
            lock (_daytables)
            {
                _init_collection();
            }
            DayTable dt;
            if (GetDayTable(daytable_id, out dt))
            {
                dt.Remove(data_id);
                if (dt.DayHasData())
                    SetDayTable(dt, true);
                else
                    RemoveDayTable(dt.DataID.Value);

                if (_datapath_daytable_manager != null)
                {
                    foreach (long d in data_id)
                    {
                        _datapath_daytable_manager.RemoveDatapathDaytable(dt.Date.Value, d);
                    }
                }
            }
        }
        
        /// <summary>
        /// Hands out a clone, so callers cannot change the cache's index.
        /// </summary>
        static public bool GetDayTableCollection(out DayTableCollection collection)
        {
            bool _isSucces = false;
            collection = null;
            lock (_daytables)
            {
                _init_collection();
                if (_daytable_collection != null)
                {
                    collection = _daytable_collection.Clone();
                    _isSucces = true;
                }
            }
            return _isSucces;
        }
        /// <summary>
        /// Replaces only the index. Cached tables and dirty IDs are kept.
        /// </summary>
        static public void SetDayTableCollection(DayTableCollection collection)
        {
            lock (_daytables)
            {
                _daytable_collection = collection.Clone();
            }
        }

        /// <summary>
        /// Returns an empty list when no collection could be built.
        /// </summary>
        static public List<Int64> GetDaytableIDs()
        {
            List<Int64> _ids = new List<long>();
            lock (_daytables)
            {
                _init_collection();
                if(_daytable_collection != null)
                    _ids = _daytable_collection.GetAllDayTableID();
            }
            return _ids;
        }
        
        /// <summary>
        /// Snapshots the dirty tables as clones and clears the list under the same lock. An ID
        /// dirtied after this point stays queued for the next save.
        /// </summary>
        static List<DayTable> _GetDirtyDayTables()
        {
            List<DayTable> _dirty_daytables = new List<DayTable>();
            lock (_daytables)
            {
                _dirty_daytables = _daytables.Values.Where(d => _isdirty.Contains(d.DataID.Value)).Select(s => s.Clone()).ToList();
                _isdirty.Clear();
            }
            
            return _dirty_daytables;
        }

        static public int GetDirtyDayTableCount()
        {
            int _count = 0;
            lock (_daytables)
            {
                _count = _isdirty.Count();
            }
            return _count;
        }

        /// <summary>
        /// Creates the timer once, with a 100 ms due time and period. It is started from writes and
        /// queued adds only.
        /// </summary>
        static void _init()
        {
            lock (_daytables)
            {
                if (_t_save == null)
                {
                    _t_save = new Timer(_t_save_cb);
                    _t_save.Change(100, 100);
                }
            }
        }

        /// <summary>
        /// Waits until the timer releases each flag, then runs that step on the calling thread. The
        /// save still obeys the two-second throttle: with the last save at 10.0 s, a Commit at 11.5
        /// s writes nothing.
        /// </summary>
        static public void Commit()
        {
            // The spin ends only once this thread has swapped the flag from 0 to 1 and so owns it.
            SpinWait.SpinUntil(() => Interlocked.CompareExchange(ref _save_is_busy, 1, 0) == 0);
            _save_cb();
            _save_is_busy = 0;

            SpinWait.SpinUntil(() => Interlocked.CompareExchange(ref _dfiadd_is_busy, 1, 0) == 0);
            _dfi_add_cb();
            _dfiadd_is_busy = 0;
        }

        /// <summary>
        /// Saves at most once every two seconds. Without a file manager the timestamp still
        /// advances and the dirty list is kept.
        /// </summary>
        static void _save_cb()
        {
            if (DateTime.Now.Subtract(_save_last).TotalSeconds >= 2)
            {
                if(_filemanager != null)
                    _filemanager.SaveDayTable(_GetDirtyDayTables());
                    
                _save_last = DateTime.Now;
            }
        }

        static void _dfi_add_cb()
        {
            // Reads the count once, so items enqueued during the drain wait for the next tick
            // instead of extending this loop.
            int _count = _dfi_queue.Count;
            if (_count > 0)
            {
                List<DataFileInfoPack> _packs = new List<DataFileInfoPack>();
                for (int i = 0; i < _count; i++)
                {
                    DataFileInfoPack _dfip;
                    if (_dfi_queue.TryDequeue(out _dfip))
                        _packs.Add(_dfip);
                }
                // The whole batch is applied under one lock acquisition.
                _AddDataFileInfo(_packs);
            }
        }

        /// <summary>
        /// The timer skips a busy step rather than waiting for it, so slow saves or drains do not
        /// pile up ticks. Process runs on every tick whatever the flags are.
        /// </summary>
        static void _t_save_cb(object state)
        {
            if(Interlocked.CompareExchange(ref _save_is_busy, 1, 0) == 0)
            {
                _save_cb();
                _save_is_busy = 0;
            }

            if(Interlocked.CompareExchange(ref _dfiadd_is_busy, 1, 0) == 0)
            {
                _dfi_add_cb();
                _dfiadd_is_busy = 0;
            }
            
            if(_datapath_daytable_manager != null)
                _datapath_daytable_manager.Process();
        }

        /// <summary>
        /// Returns 0 when no collection is available.
        /// </summary>
        static public long GetNewDayTableID()
        {
            long _id = 0;
            lock (_daytables)
            {
                _init_collection();
                if (_daytable_collection != null)
                {
                    _id = _daytable_collection.GetNewDaytableID();
                }
            }
            return _id;
        }

        /// <summary>
        /// Counts the IDs in the index, not the tables currently cached.
        /// </summary>
        static public int GetDayTableCount()
        {
            int _count = 0;
            lock (_daytables)
            {
                _init_collection();
                if(_daytable_collection != null)
                    _count = _daytable_collection.GetAllDayTableID().Count;
            }
            return _count;
        }

        /// <summary>
        /// Is a function to improve performance  by offloading most of the daytable-handling and disk-interaction.
        /// The data is queued and added to the daytables in the background.
        /// </summary>
        static public bool AddDataFileInfo(long data_id, IndexIO.DatafileInfo dfi, string datapath = "", bool create_new_daytable_if_not_exist = true)
        {
            // The timer has to be running, or nothing would ever drain the queue. The method
            // always returns true, because the real work happens later in _AddDataFileInfo.
            _init_collection();
            _init();
            _dfi_queue.Enqueue(new DataFileInfoPack(datapath, data_id, create_new_daytable_if_not_exist, dfi));
            
            return true;
        }
        /// <summary>
        /// One queued request from AddDataFileInfo, carried unchanged to _AddDataFileInfo.
        /// </summary>
        class DataFileInfoPack
        {
            public string DataPath { get; set; }
            public long DataID { get; set; }
            public bool CreateDayTableIfNotExist { get; set; }
            public DatafileInfo DFI { get; set; }

            public DataFileInfoPack(string datapath, long dataid, bool create_daytable_if_not_exist, DatafileInfo datafileInfo)
            {
                DataPath = datapath;
                DataID = dataid;
                CreateDayTableIfNotExist = create_daytable_if_not_exist;
                DFI = datafileInfo;
            }
        }
        /// <summary>
        /// For each pack, finds the day table for the start time's date, loading or creating it. It
        /// adds the interval, merges any extra tables that Add returns with stored tables of the
        /// same dates, and stores all of them as dirty.
        /// </summary>
        static void _AddDataFileInfo(List<DataFileInfoPack> packs)
        {
            lock (_daytables)
            {
                _init_collection();
                _init();
                foreach (DataFileInfoPack _pack in packs)
                {
                    bool _exist = false;
                    long _data_id = _pack.DataID;
                    DatafileInfo _dfi = _pack.DFI;
                    bool _create_new = _pack.CreateDayTableIfNotExist;

                    // -1 means no existing table. Paired with _exist set to true, it means start a
                    // new table. Without a collection _exist stays false and only the datapath
                    // update runs.
                    long _daytable_id = -1;
                    DayTable _dt = null;
                    if (_daytable_collection != null)
                    {

                        if (_daytable_collection.HasDayTableID(_dfi.StartTime.Date))
                        {
                            _daytable_id = _daytable_collection.GetDayTableID(_dfi.StartTime.Date)[0];
                            _exist = true;
                        }
                        else
                            _exist = false;
                        // For example, data starting 2 March 23:00 with no 2 March table and
                        // creation allowed ends here with id -1 and _exist true, so a new DayTable
                        // is built below.
                        if (!_exist && _create_new)
                        {
                            _daytable_id = -1;
                            _exist = true;
                        }
                    }

                    if (_exist && _daytable_id > -1)
                    {
                        if (!_daytables.ContainsKey(_daytable_id))
                        {
                            DayTable _t;
                            if (_LoadDayTable(_daytable_id, out _t))
                            {
                                _daytables[_daytable_id] = _t;
                            }
                            else
                                _daytable_id = -1;
                        }
                        if (_daytables.ContainsKey(_daytable_id))
                        {
                            _dt = _daytables[_daytable_id].Clone();
                        }
                    }
                    if (_exist && _daytable_id == -1 && _create_new)
                    {
                        _dt = new DayTable();
                    }

                    if (_exist && _dt != null)
                    {
                        List<DayTable> _new_dt_lst;
                        _dt.Add(_dfi.CameraNumber, _dfi.StartTime, _dfi.EndTime, _data_id, out _new_dt_lst);
                        // Add returns tables for other dates. Appending _dt lets a single loop
                        // store both kinds.
                        _new_dt_lst.Add(_dt);
                        for (int i = 0; i < _new_dt_lst.Count; i++)
                        {

                            // A table for another date is merged into that date's stored table and
                            // takes its ID, so the day keeps one entry. With no stored table,
                            // _SetDayTableNoLock assigns a new ID.
                            if (_new_dt_lst[i].Date != _dt.Date)
                            {
                                List<long> _t_ids = _daytable_collection.GetDayTableID(_new_dt_lst[i].Date.Value);
                                if (_t_ids.Count > 0)
                                {
                                    if (!_daytables.ContainsKey(_t_ids[0]))
                                    {
                                        DayTable _tt;
                                        if (_LoadDayTable(_t_ids[0], out _tt))
                                            _daytables[_t_ids[0]] = _tt;
                                    }

                                    if (_daytables.ContainsKey(_t_ids[0]))
                                    {
                                        DayTable _db = _daytables[_t_ids[0]].Clone();
                                        if (_new_dt_lst[i].Date.Value == _db.Date.Value)
                                        {
                                            _new_dt_lst[i].Add(_db);
                                            _new_dt_lst[i].DataID = _db.DataID.Value;
                                        }
                                    }
                                }
                            }
                            _SetDayTableNoLock(_new_dt_lst[i]);
                        }
                    }

                    //To get the daytable updated even if no new data is added
                    if (_datapath_daytable_manager != null)
                        _datapath_daytable_manager.UpdateDayTable(_pack.DataID, _pack.DFI);
                }
            }
        }

        /// <summary>
        /// The caller must hold the lock. If the file manager has no copy, the table is rebuilt by
        /// date from the datapath manager, stamped with the requested ID, and cached as dirty so
        /// the rebuilt copy gets written.
        /// </summary>
        static bool _LoadDayTable(long id, out DayTable dt)
        {
            bool _succes = _filemanager.LoadDayTable(id, out dt);
            if(!_succes && _datapath_daytable_manager != null)
            {
                DateTime? d = _daytable_collection.GetDate(id);
                if(d.HasValue)
                {
                    _succes = _datapath_daytable_manager.GetDayTable(d.Value, out dt);
                    if (_succes)
                    {
                        dt.DataID = id;
                        _SetDayTableNoLock(dt);
                    }
                }
            }
            return _succes;
        }

        /// <summary>
        /// The caller must hold the lock. Tables without a Date are ignored, and every stored table
        /// is marked dirty. GetNewDayTableID re-enters the same lock, which Monitor allows on the
        /// owning thread.
        /// </summary>
        static void _SetDayTableNoLock(DayTable dt)
        {
            if (dt.Date.HasValue)
            {
                if (!dt.DataID.HasValue)
                {
                    dt.DataID = GetNewDayTableID();
                }

                _daytables[dt.DataID.Value] = dt.Clone();
                
                if (!_isdirty.Contains(dt.DataID.Value))
                    _isdirty.Add(dt.DataID.Value);

                if (_daytable_collection != null)
                    _daytable_collection.Add(dt.DataID.Value, dt);
            }
        }
    }
}
