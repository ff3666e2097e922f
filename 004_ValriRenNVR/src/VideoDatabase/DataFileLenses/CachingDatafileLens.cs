/*
 * Wraps the base datafile lens with an in-memory cache of frame indexes and background read-ahead.
 * GetNextDatafile and GetDatafile locate a datafile through the base lookups under _sync and load
 * its frame index with LoadIndex, which serves from the cache or loads through the base and stores
 * the result. Each lookup then queues a thread pool work item that walks up to ReadAheadFiles
 * further datafiles, loading their indexes so that later requests find them cached. Positioned
 * lookups prefetch in both directions, and next-datafile lookups prefetch only in the play
 * direction. Entries expire after CacheExpiration without use.
 */
using static ValriRen.NVR.VideoDatabase.FramePlayer;
using ValriRen.NVR.Database;
using static ValriRen.NVR.Database.LowLevel.IndexIO;
using ValriRen.NVR.VideoCapture.VideoIndexing;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Caching;
using System.Threading;

namespace ValriRen.NVR.VideoDatabase.DataFileLenses
{
    public class CachingDatafileLens : DatafileLens , IDatafileLens
    {
        /// <summary>
        /// Cached objects will be removed if not used longer than this TimeSpan
        /// </summary>
        public TimeSpan CacheExpiration { get; set; }
        /// <summary>
        /// How many files ahead to read in background
        /// </summary>
        public int ReadAheadFiles { get; set; }
        /// <summary>
        /// Request id passed to the base lookup on every background read-ahead call in place of the
        /// caller's id.
        /// </summary>
        private string READAHEAD_REQUESTID = "readahead";

        private ObjectCache _cache = null;
        private object _sync = new object();
        /// <summary>
        /// Serializes _GetDatafileCB runs so the forward and reverse passes of two positioned
        /// lookups do not interleave; work items queued by GetNextDatafile do not take this lock.
        /// </summary>
        private object _cb_sync = new object();
        /// <summary>
        /// A random prefix for each instance keeps this lens's keys apart from other users of the
        /// shared default cache, including other lenses; data id 42 is stored under the prefix
        /// followed by "42".
        /// </summary>
        private string _cacheKeyPrefix = Guid.NewGuid().ToString("N") + ":";

        public CachingDatafileLens(IORequestGroup iogroup) : base(iogroup)
        {
            // Defaults: two datafiles of read-ahead and a five minute sliding expiration.
            ReadAheadFiles = 2;
            CacheExpiration = new System.TimeSpan(0, 5, 0);
            // Index entries share the process wide default cache, keyed by this lens's prefix and the data id as text.
            _cache = MemoryCache.Default;
        }

        /// <summary>
        /// Cache value for one data id: the datafile name, its frame index and its parsed info.
        /// </summary>
        private class DatafileCacheInfo
        {
            public string DatafileName { get; set; }
            public VideoFileFrameIndexTable Index { get; set; }
            public DatafileInfo DatafileInfo { get; set; }
            public DateTime ReceiveTime { get; set; }

            public DatafileCacheInfo(string datafilename, VideoFileFrameIndexTable index , DatafileInfo datafileInfo)
            {
                this.DatafileName = datafilename;
                this.Index = index;
                this.DatafileInfo = datafileInfo;
            }
        }


        public override bool GetNextDatafile(string request_id, int camera_id, DateTime time, PlayDirection direction, out VideoFileFrameIndexTable vindex, out long data_id, out string datafile_name, out DatafileInfo datafile_info, out bool attempt_to_read_past_end)
        {
            bool success = false;
            lock (_sync)
            {
                // The base lookup's index, name and info are replaced by LoadIndex below, so the
                // returned index comes from the cache when it is there.
                success = _GetNextDatafile(request_id, camera_id, time, direction, out vindex, out datafile_name, out data_id, out datafile_info, out attempt_to_read_past_end);
                if (success)
                {
                    success = LoadIndex(data_id, out vindex, out datafile_name, out datafile_info);
                }
                if (success)
                {//initiate read in read ahead queue
                    // The next read-ahead starts at the last timestamp of the returned file when
                    // going forward, or at its first when going back; for any other direction time
                    // stays as passed in. TimeIndex must not be empty here, or the indexing
                    // throws.
                    if (direction == PlayDirection.Forward || direction == PlayDirection.SingleForward) time = vindex.TimeIndex[vindex.TimeIndex.Count - 1];//starting from the end of returned datafile
                    if (direction == PlayDirection.Reverse || direction == PlayDirection.SingleReverse) time = vindex.TimeIndex[0];
                    GetNextParams gnp = new GetNextParams(READAHEAD_REQUESTID, camera_id, time, direction, vindex);
                    // The work item runs on a pool thread, is not awaited, and calls the lookup
                    // and LoadIndex without holding _sync.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(_GetNextDataFileCB), gnp);
                }
            }
            return success;
        }

        public override bool GetDatafile(string request_id, int camera_id, DateTime time, out long data_id, out string datafile_name, out DatafileInfo dfi, out VideoFileFrameIndexTable vindex, out int position)
        {
            bool success = false;
            lock (_sync)
            {
                success = _GetDatafile(request_id, camera_id, time, out datafile_name, out data_id, out dfi, out vindex, out position);
                if (success)
                {
                    success = LoadIndex(data_id, out vindex, out datafile_name, out dfi);
                    if (success)
                    {
                        // Position is the first frame at or after time, or 0 when no such frame
                        // exists.
                        if (!vindex.GetEqualOrGreaterThanPosition(time, out position)) position = 0;
                    }
                }

                if (success)
                {//initiate read in read ahead queue
                    // Stop is only a placeholder, because _GetDatafileCB sets the direction to
                    // Forward and then to Reverse.
                    GetNextParams gnp = new GetNextParams(READAHEAD_REQUESTID, camera_id, time, PlayDirection.Stop, vindex);
                    ThreadPool.QueueUserWorkItem(new WaitCallback(_GetDatafileCB), gnp);
                }
            }
            return success;
        }

        /// <summary>
        /// On a hit the stored values are returned without going to disk; reading the entry also
        /// renews its sliding expiration. On a miss the base load runs, and only a successful
        /// result is stored, so a failed load is tried again on the next call.
        /// </summary>
        public override bool LoadIndex(long data_id, out VideoFileFrameIndexTable vindex, out string datafile_name, out DatafileInfo datafile_info)
        {
            bool success = false;
            if (_cache.Contains(_cacheKeyPrefix + data_id.ToString()))
            {
                DatafileCacheInfo dci = (DatafileCacheInfo)_cache.Get(_cacheKeyPrefix + data_id.ToString());
                datafile_name = dci.DatafileName;
                vindex = dci.Index;
                datafile_info = dci.DatafileInfo;
                success = true;
                // Debug output reads TimeIndex[0], so the cached index is expected to hold at
                // least one entry.
                Debug.WriteLine(string.Format("{0} from cache",vindex.TimeIndex[0]));
            }
            else
            {
                success = base.LoadIndex(data_id, out vindex, out datafile_name, out datafile_info);
                if (success)
                {
                    CacheItemPolicy cip = new CacheItemPolicy();
                    cip.SlidingExpiration = CacheExpiration;
                    _cache.Set(_cacheKeyPrefix + data_id.ToString(), new DatafileCacheInfo(datafile_name, vindex, datafile_info), cip);
                    Debug.WriteLine(string.Format("{0} added to cache", vindex.TimeIndex[0]));
                }
            }
            return success;
        }

        /// <summary>
        /// Mutable carrier for read-ahead; _GetNextDataFileCB advances its Time as it steps from
        /// file to file.
        /// </summary>
        private class GetNextParams
        {
            public string RequestID { get; set; }
            public int CameraID { get; set; }
            public DateTime Time { get; set; }
            public PlayDirection Direction { get; set; }
            public VideoFileFrameIndexTable Index { get; set; }

            public GetNextParams(string request_id , int camera_id, DateTime time, PlayDirection direction, VideoFileFrameIndexTable index)
            {
                this.RequestID = request_id;
                this.CameraID = camera_id;
                this.Time = time;
                this.Direction = direction;
                this.Index = index;
            }
        }

        /// <summary>
        /// Initiate get next data file
        /// </summary>
        private void _GetDatafileCB(object state)
        {
            lock (_cb_sync)
            {
                GetNextParams gnp = (GetNextParams)state;
                //get both direction cache for datafile    
                gnp.Direction = PlayDirection.Forward;
                // One object serves both passes, so each pass sets both Direction and Time before
                // it runs: forward starts at the file's last timestamp, reverse at its first.
                gnp.Time = gnp.Index.TimeIndex[gnp.Index.TimeIndex.Count - 1];
                _GetNextDataFileCB(gnp);
                gnp.Direction = PlayDirection.Reverse;
                gnp.Time = gnp.Index.TimeIndex[0];
                _GetNextDataFileCB(gnp);
            }
        }

        /// <summary>
        /// Loads indexes only to fill the cache and discards the results. With ReadAheadFiles 2
        /// going forward from the end of file A, it loads B, moves Time to B's last timestamp, then
        /// loads C. When a lookup fails Time does not move, so the next step repeats the same
        /// lookup.
        /// </summary>
        private void _GetNextDataFileCB(object state)
        {
            GetNextParams gnp = (GetNextParams)state;
            bool success = false;
            for (int i = 0; i < ReadAheadFiles; i++)
            {
                VideoFileFrameIndexTable vindex;
                string datafilename;
                long data_id;
                DatafileInfo dfi;
                bool past_end;
                success = _GetNextDatafile(gnp.RequestID, gnp.CameraID, gnp.Time, gnp.Direction, out vindex, out datafilename, out data_id, out dfi, out past_end);
                if (success)
                {
                    success = LoadIndex(data_id, out vindex, out datafilename, out dfi);
                }
                if (success)
                {
                    if (gnp.Direction == PlayDirection.Forward || gnp.Direction == PlayDirection.SingleForward)
                    {
                        gnp.Time = vindex.TimeIndex[vindex.TimeIndex.Count - 1];//starting next from the end of returned datafile
                    }
                    if (gnp.Direction == PlayDirection.Reverse || gnp.Direction == PlayDirection.SingleReverse) gnp.Time = vindex.TimeIndex[0];
                }

            }
        }

    }
}
