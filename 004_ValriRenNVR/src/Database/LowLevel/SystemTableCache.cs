/*
 * Caches one system table per datapath, keyed ignoring case, with a dirty flag and a minimum free
 * disk space. _Init loads a table through ISystemTableReadWrite the first time a datapath is used.
 * The getters and setters then work on the cached table under one lock, and every change sets
 * IsDirty. Every two seconds a timer, or a Commit call, copies the dirty tables under the lock and
 * writes them outside it, so writes do not hold up callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;

namespace ValriRen.NVR.Database.LowLevel
{
    public static class SystemTableCache
    {
        /// <summary>
        /// Created once in the static constructor and used for both reading and writing tables.
        /// </summary>
        static ISystemTableReadWrite _readwrite = null;
        static StringComparer comparer = StringComparer.OrdinalIgnoreCase;
        static Dictionary<string, STSet> _system_tables = new Dictionary<string, STSet>(comparer);
        //***
        static Timer _t;
        /// <summary>
        /// Holds 0 or 1; CompareExchange lets only one timer tick or Commit write at a time.
        /// </summary>
        static int _is_busy;
        //***
        class STSet
        {
            public IndexIO.SystemTable ST { get; set; }
            /// <summary>
            /// Set by every mutator and cleared when the timer takes a copy for writing.
            /// </summary>
            public bool IsDirty { get; set; }
            public long MinimumDiskFreeSpace { get; set; }
            public STSet()
            {
                IsDirty = false;
                ST = null;
                MinimumDiskFreeSpace = 0;
            }
        }
        //***

        static SystemTableCache()
        {
            _readwrite = new SystemTableReadWriteConfigFile();

            _t = new Timer(_t_cb, null, 2000, 2000);
            _is_busy = 0;
        }
        //***
        public static void Commit()
        {
            _t_cb(null);

        }
        static void _t_cb(object state)
        {
            // A call that finds a write already running returns at once, so Commit may return
            // before anything is written.
            if (Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
            {
                Dictionary<string, IndexIO.SystemTable> dirty_set = new Dictionary<string, IndexIO.SystemTable>();
                lock (_system_tables)
                {
                    foreach (var item in _system_tables)
                    {
                        if (item.Value.IsDirty)
                        {
                            // IsDirty is cleared when the copy is taken, before the write; a
                            // change made during the write sets it again and is picked up by a
                            // later tick.
                            dirty_set[item.Key] = item.Value.ST.Copy();
                            item.Value.IsDirty = false;
                        }
                    }
                }

                foreach (var item in dirty_set)
                {
                    // Writes work on copies outside the lock, so callers can keep using the cache
                    // meanwhile.
                    _readwrite.Write(item.Key, item.Value);
                }


                //***

                _is_busy = 0;
            }
        }
        public static int GetDirtySystemTableCount()
        {
            int ret = 0;
            lock (_system_tables)
            {
                ret = _system_tables.ToList().Where(s => s.Value.IsDirty).Count();
            }
            return ret;
        }
        static void _Init(string datapath)
        {
            lock (_system_tables)
            {
                if (!_system_tables.ContainsKey(datapath))
                {
                    _system_tables[datapath] = new STSet();
                    // Members check ST for null before use, so a datapath whose read gave null
                    // yields defaults such as -1, 0 or an empty string.
                    _system_tables[datapath].ST = _readwrite.Read(datapath);                   
                    FileSystemIO fsio = new FileSystemIO();
                    // Example: a total of 1,000,000,000 gives 5%, or 50,000,000; if
                    // DATAPATH_MINIMUM_FREE_SPACE is larger, the constant is used instead.
                    _system_tables[datapath].MinimumDiskFreeSpace = Convert.ToInt64(fsio.GetTotalSpace(datapath) * 0.05);
                    long p188 = new Constants().DATABASE.DATAPATH_MINIMUM_FREE_SPACE;
                    if (_system_tables[datapath].MinimumDiskFreeSpace < p188) _system_tables[datapath].MinimumDiskFreeSpace = p188;
                }
            }
        }
       
        public static bool ChangeDatabaseID(string datapath, string database_id)
        {
            // Returns false when the datapath has no table; the change reaches storage at the next
            // timer tick or Commit.
            _Init(datapath);
            bool ret = false;
            lock (_system_tables)
            {
                if (_system_tables[datapath].ST != null)
                {
                    _system_tables[datapath].ST.DatabaseID = database_id;
                    _system_tables[datapath].IsDirty = true;
                    ret = true;
                }
            }
            return ret;
        }
        public static string GetDatabaseID(string datapath)
        {
            _Init(datapath);

            string ret = string.Empty;
            lock (_system_tables)
            {
                if (_system_tables[datapath].ST != null)
                {
                    ret = _system_tables[datapath].ST.DatabaseID;
                }
            }
            return ret;
        }
        public static bool ChangeDatapathID(string datapath, int id)
        {
            _Init(datapath);

            bool ret = false;
            lock (_system_tables)
            {
                if (_system_tables[datapath].ST != null)
                {
                    _system_tables[datapath].ST.DatapathID = id;
                    _system_tables[datapath].IsDirty = true;
                    ret = true;
                }
            }
            return ret;
        }
        public static int GetDataPathID(string datapath)
        {
            _Init(datapath);

            // -1 means no table is loaded for this datapath.
            int ret = -1;
            lock (_system_tables)
            {
                if (_system_tables[datapath].ST != null)
                {
                    ret = _system_tables[datapath].ST.DatapathID;
                }
            }
            return ret;
        }
        //***
        public static long CheckFreeSpace(string datapath, long space_needed)
        {
            _Init(datapath);

            // Returns -1 with no table and 0 when the request would exceed MaximumSize or free
            // disk is below the minimum; otherwise it returns the quota left. Example: MaximumSize
            // 1000, UsedSpace 400, space_needed 500 gives 900 <= 1000, so with enough disk the
            // result is 600, the remaining quota rather than space_needed.
            long ret = -1;
            lock (_system_tables)
            {
                if (_system_tables[datapath].ST != null)
                {
                    ret = 0;
                    // maximum file size..
                    if (_system_tables[datapath].ST.UsedSpace + space_needed <= _system_tables[datapath].ST.MaximumSize)
                    {
                        FileSystemIO fsio = new FileSystemIO();
                        // Free space is asked of the file system on every call, not cached.
                        if (fsio.GetFreeSpace(datapath) >= _system_tables[datapath].MinimumDiskFreeSpace)
                        {
                            ret = _system_tables[datapath].ST.MaximumSize - _system_tables[datapath].ST.UsedSpace;
                            if (ret < 0) ret = 0;
                        }
                    }
                }
            }
            return ret;
        }
        public static bool UsedSpaceIncrease(string datapath, long space_to_add)
        {
            _Init(datapath);

            bool ret = false;
            lock (_system_tables)
            {
                if (_system_tables[datapath].ST != null)
                {
                    _system_tables[datapath].ST.UsedSpace = _system_tables[datapath].ST.UsedSpace + space_to_add;
                    _system_tables[datapath].IsDirty = true;
                }
            }
            return ret;
        }
        public static bool UsedSpaceDecrease(string datapath, long space_to_takeaway)
        {
            _Init(datapath);

            bool ret = false;
            lock (_system_tables)
            {
                if (_system_tables[datapath].ST != null)
                {
                    _system_tables[datapath].ST.UsedSpace = _system_tables[datapath].ST.UsedSpace - space_to_takeaway;
                    // Clamped at 0, so a decrease larger than the recorded total never leaves a
                    // negative value.
                    if (_system_tables[datapath].ST.UsedSpace < 0) _system_tables[datapath].ST.UsedSpace = 0;
                    _system_tables[datapath].IsDirty = true;
                }
            }
            return ret;
        }
        //***
        public static Utilities.BasicPropertyBag GetProperties(string datapath)
        {
            _Init(datapath);

            Utilities.BasicPropertyBag ret = new Utilities.BasicPropertyBag();
            lock (_system_tables)
            {
                if (_system_tables[datapath].ST != null)
                {
                    // The cached bag is serialized and rebuilt, so the caller receives the object
                    // built by FromBinary rather than the cached Properties.
                    byte[] bin = _system_tables[datapath].ST.Properties.ToBinary();
                    ret = Utilities.BasicPropertyBag.FromBinary(bin);
                }
            }
            return ret;
        }
        public static void SetProperties(string datapath, Utilities.BasicPropertyBag bag)
        {
            _Init(datapath);

            if (bag != null)
            {
                lock (_system_tables)
                {
                    if (_system_tables[datapath].ST != null)
                    {
                        byte[] bin = bag.ToBinary();
                        // A rebuilt copy of bag is handed to Properties.Add, so the caller's own
                        // object is not the one passed in.
                        _system_tables[datapath].ST.Properties.Add(Utilities.BasicPropertyBag.FromBinary(bin));
                        _system_tables[datapath].IsDirty = true;                        
                    }
                }
            }
        }
        public static IndexIO.SystemTable GetCopy(string datapath)
        {
            _Init(datapath);

            IndexIO.SystemTable ret = null;
            lock (_system_tables)
            {
                if (_system_tables[datapath].ST != null)
                {
                    ret = _system_tables[datapath].ST.Copy();
                }
            }
            return ret;
        }
        public static void Unload(string datapath)
        {
            lock (_system_tables)
            {
                // Drops the entry without writing it, so changes not yet written are lost; the
                // next use reloads from storage.
                _system_tables.Remove(datapath);
            }
        }
        public static bool SetMaximumSize(string datapath, long maximum_size)
        {
            _Init(datapath);

            bool ret = false;
            lock (_system_tables)
            {
                if (_system_tables[datapath].ST != null)
                {
                    _system_tables[datapath].ST.MaximumSize = maximum_size;
                    _system_tables[datapath].IsDirty = true;
                    ret = true;
                }
            }
            return ret;
        }
        public static bool IncreaseMaximumSize(string datapath, long add_size)
        {
            _Init(datapath);

            bool ret = false;
            lock (_system_tables)
            {
                if (_system_tables[datapath].ST != null)
                {
                    _system_tables[datapath].ST.MaximumSize += add_size;
                    _system_tables[datapath].IsDirty = true;
                    ret = true;
                }
            }
            return ret;
        }
        public static bool CreateNew(string datapath, string databaseid)
        {
            bool ret = false;
            try
            {
                // A missing folder, or an exception while checking, gives false and leaves the
                // cache unchanged.
                ret = System.IO.Directory.Exists(datapath);
            }
            catch (Exception) { }
            
            if (ret)
            {
                IndexIO.SystemTable st = new IndexIO.SystemTable();
                st.DatabaseID = databaseid;
                st.PlaceHoldersExist = 0;
                st.MaximumSize = 0;
                st.UsedSpace = 0;
                lock (_system_tables)
                {
                    // Any cached entry for this datapath is replaced by the new table, which is
                    // marked dirty so the next tick or Commit writes it.
                    _system_tables[datapath] = new STSet();
                    _system_tables[datapath].ST = st;
                    _system_tables[datapath].IsDirty = true;
                    ret = true;
                }
            }
            return ret;
        }
        public static ISystemTableReadWrite GetSystemTableReaderWriter()
        {
            // Returns a new instance from CreateInstance, not the shared _readwrite.
            return _readwrite.CreateInstance();
        }
        public static void SetGetNextDatapathIDCallback(Func<int> cb)
        {
            // Both callbacks are passed straight to the shared reader/writer, which decides when
            // to call them.
            _readwrite.SetGetNextDatapathIDCallback(cb);
        }
        public static void SetGetDatabaseIDCallback(Func<string> cb)
        {
            _readwrite.SetGetDatabaseIDCallback(cb);
        }
    }
}
