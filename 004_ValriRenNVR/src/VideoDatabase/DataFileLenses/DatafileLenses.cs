using ValriRen.NVR.Database;
using static ValriRen.NVR.Database.LowLevel.IndexIO;
using ValriRen.NVR.VideoCapture;
using ValriRen.NVR.VideoCapture.VideoIndexing;
using ValriRen.Utilities;
using System;
using System.Collections.Generic;
using System.IO;

namespace ValriRen.NVR.VideoDatabase.DataFileLenses
{
    /// <summary>
    /// Finds recorded datafiles through the shared day tables and loads their frame index. For each
    /// request_id it remembers the start of the last datafile group it returned, so a forward
    /// search does not return the same group twice.
    /// </summary>
    public class DatafileLens : IDatafileLens
    {
        private IORequestGroup _iogroup = null;
        /// <summary>
        /// Keyed by request_id, so each replayer keeps its own place. A forward search sets it, and
        /// a reverse search removes it.
        /// </summary>
        private Dictionary<string, DateTime> _last_starttime_retreived = new Dictionary<string, DateTime>();

        public DatafileLens(IORequestGroup iogroup)
        {
            if (iogroup != null)
            {
                _iogroup = iogroup;
            }
        }

        /// <summary>
        /// Call this to retrieve a datafile and corresponding index
        /// </summary>
        public virtual bool GetDatafile(string request_id, Int32 camera_id, DateTime time, out Int64 data_id, out String datafile_name, out DatafileInfo dfi, out VideoFileFrameIndexTable vindex, out Int32 position)
        {

            // Only data_id from this call matters. LoadIndex then reassigns the index, the file
            // name and the info.
            Boolean success = _GetDatafile(request_id, camera_id, time, out datafile_name, out data_id, out dfi, out vindex, out position);
            if (success == true)
            {                
                success = LoadIndex(data_id, out vindex, out datafile_name, out dfi);
                if (success == true)
                {
                    success = true;
                    // If no frame is at or after time, playback starts at the beginning of the
                    // file.
                    if (vindex.GetEqualOrGreaterThanPosition(time, out position) == false) position = 0;
                }
            }
            return success;
        }

        protected Boolean _GetDatafile(string request_id, int camera_id, DateTime time, out String datafile_name, out Int64 data_id, out DatafileInfo dfi, out VideoFileFrameIndexTable vindex, out Int32 position)
        {
            vindex = null;
            datafile_name = String.Empty;
            dfi = null;
            data_id = 0;
            position = 0;

            Boolean success = GetDayTable(time, out DayTable dt);
            if (success == true)
            {
                success = false;
                // The lookup starts one millisecond early, so for 10:00:00.000 it searches from
                // 09:59:59.999. A datafile starting exactly at the requested time then counts as
                // the next one.
                List<Int64> IDs = dt.GetNextDataID(camera_id, time.AddMilliseconds(-1));
               
                if (IDs.Count > 0)
                {
                   
                    //we may just be asking for the same data over and over, if so, signal to keep looking at next data
                    VideoCatalogBuilder vcb = new VideoCatalogBuilder("notused", null);
                    // This records the group just returned for this request. A later forward
                    // GetNextDatafile then treats a group with this same start as a repeat.
                    _last_starttime_retreived[request_id] = vcb.GetLowestDate(dt, IDs);

                    data_id = IDs[0];
                    success = true;                  
                }
            }            
            return success;
        }

        //this is an interesting function as the _last_starttime_retreived value is maintained by each replayer
        //this is done because there is a matching up going that needs to be done
        //if there are no more datafiles to be found we need to start looking at the next day
        //and this is done for each and every replayer.
        public virtual bool GetNextDatafile(string request_id, Int32 camera_id, DateTime time, FramePlayer.PlayDirection direction, out VideoFileFrameIndexTable vindex, out Int64 data_id, out String datafile_name, out DatafileInfo datafile_info, out Boolean attempt_to_read_past_end)
        {
            Boolean success = _GetNextDatafile(request_id, camera_id, time, direction, out vindex, out datafile_name, out data_id, out datafile_info, out attempt_to_read_past_end);
            if (success == true)
            {
                success = LoadIndex(data_id, out vindex, out datafile_name, out datafile_info);
            }
            return success;
        }

        protected Boolean _GetNextDatafile(string request_id, Int32 camera_id, DateTime time, FramePlayer.PlayDirection direction, out VideoFileFrameIndexTable vindex, out String datafile_name, out Int64 data_id, out DatafileInfo datafile_info, out Boolean attempt_to_read_past_end)
        {
            vindex = null;
            datafile_name = String.Empty;
            datafile_info = null;           
            data_id = 0L;
            attempt_to_read_past_end = false;


            Boolean success = GetDayTable(time, out DayTable dt);
            if (success == true)
            {
                success = false;

                List<Int64> IDs = new List<Int64>();
                if (direction == FramePlayer.PlayDirection.Forward || direction == FramePlayer.PlayDirection.SingleForward)
                {
                    bool ready = false;
                    // If the next group starts at the same time as the last one returned for this
                    // request, time moves on by one second and the search runs again. The loop
                    // ends when a group with a different start is found or when no group is left.
                    do
                    {
                        VideoCatalogBuilder vcb = new VideoCatalogBuilder("notused", null);
                        IDs = dt.GetNextDataID(camera_id, time);
                        if (IDs.Count > 0)
                        {
                            if (!_last_starttime_retreived.ContainsKey(request_id))
                            {
                                _last_starttime_retreived[request_id] = vcb.GetLowestDate(dt, IDs);
                                ready = true;
                            }
                            else
                            {
                                //we may just be asking for the same data over and over, if so, signal to keep looking at next data
                                DateTime min = vcb.GetLowestDate(dt, IDs);
                                if (min == _last_starttime_retreived[request_id])
                                {
                                    IDs.Clear();
                                    time = time.AddSeconds(1);
                                }
                                else
                                {
                                    _last_starttime_retreived[request_id] = vcb.GetLowestDate(dt, IDs);
                                    ready = true;
                                }
                            }
                        }
                        else ready = true;
                    }
                    while (!ready);
                    //we need to see if the next data time "matches" the previous value we have.

                }
                // The forward marker is dropped here. The next forward search then takes the first
                // group it finds without comparing it against the marker.
                if (direction == FramePlayer.PlayDirection.Reverse || direction == FramePlayer.PlayDirection.SingleReverse)
                {
                    //we want the first group of datafiles that are older than the current time
                    //in the end we are going to get the last one in this file, so a "file" will be treated as having the latest datafile
                    //in other words, a file will be treated as one datafile for purposes of doing reverse searches
                    _last_starttime_retreived.Remove(request_id);
                    IDs = dt.GetPreviousDataID(camera_id, time);

                }

                // Only the first ID of the group is used.
                if (IDs.Count > 0)
                {
                    success = true;
                    data_id = IDs[0];                    
                }
                else
                {
                    // No datafile is left in this day in that direction. A caller can react to
                    // this by moving on to another day.
                    attempt_to_read_past_end = true;
                }

            }            
            return success;

        }

        /// <summary>
        /// Looks up data_id in the database and builds the file name from the "datapath" property
        /// and the datafile name. It fails if the lookup fails, if the name is blank or if no index
        /// can be read from the file.
        /// </summary>
        public virtual bool LoadIndex(Int64 data_id, out VideoFileFrameIndexTable vindex, out String datafile_name, out DatafileInfo datafile_info)
        {
            vindex = null;
            datafile_name = String.Empty;
            datafile_info = null;

            DatafileInfo dif = null;
            SynchronousDatabaseHandler sdh = new SynchronousDatabaseHandler(_iogroup);
            IOResult result = sdh.FindData(data_id, out dif);
            if (result.IsSuccess)
            {
                datafile_name = Path.Combine(result.Properties.Get<string>("datapath", String.Empty), dif.Datafilename);
                datafile_info = dif;
                // The result is reused here: from this point its success means the name is not
                // blank.
                result.Set(!string.IsNullOrWhiteSpace(datafile_name));

                if (result.IsSuccess)
                {
                    result.Set(GetIndexFromFile(datafile_name, out vindex));
                }
                else result.Message = "Invalid or Empty Datafile name";
            }
            else
            {
                //error finding data
            }

            return result.IsSuccess;
        }
        public Boolean GetIndexFromFile(String filename, out VideoFileFrameIndexTable index)
        {
            index = null;
            VideoFileIndexer vfi = new VideoFileIndexer();
            Boolean ok = vfi.ExtractIndex(filename, out index);


            return ok;
        }

        /// <summary>
        /// Reads from the shared DayTableCache. Subclasses override this to use their own tables.
        /// </summary>
        public virtual bool GetDayTable(DateTime date, out DayTable dt)
        {
            Boolean retr = false;
            dt = null;


            retr = DayTableCache.GetDayTable(date, out dt);
            return retr;
        }


    }

    /// <summary>
    /// Serves datafiles from a given catalog instead of the database. The base gets a null request
    /// group, and LoadIndex is overridden here so the database lookup is not used.
    /// </summary>
    public class CameraRecordCatalogDataLens : DatafileLens, IDatafileLens
    {
        private DateTime _end_time;
        private DateTime _start_time;
        private DayTableCollection _day_collection = new DayTableCollection();
        private Dictionary<Int64, DayTable> _daytable_storage = new Dictionary<Int64, DayTable>();
        private Dictionary<Int64, CameraRecordCatalog> _catalog = new Dictionary<Int64, CameraRecordCatalog>();

        public CameraRecordCatalogDataLens(Dictionary<Int64, CameraRecordCatalog> catalog, DateTime start_time, DateTime end_time) : base(null)
        {
            _catalog = catalog;
            _start_time = start_time;
            _end_time = end_time;

            // The camera number is taken from the first catalog entry, and every entry is filed
            // under it. With an empty catalog it stays 0.
            int camnum = 0;
            foreach (Int64 d in catalog.Keys)
            {
                camnum = catalog[d].DataFileInformation.CameraNumber;
                break;
            }

            //we need at least one daytable to put dates in
            DayTable dt = new DayTable();
            //we track the dittos this way
            foreach (Int64 id in catalog.Keys)
            {
                // When an entry falls on a different date than the current table, the current
                // table is stored. A table already stored for the new date is reused; otherwise a
                // new one is started. The check is skipped while the current table has no Date.
                if (dt.Date.HasValue && dt.Date != catalog[id].CameraRecord.StartTime.Date)
                {
                    // Table IDs are assigned 1, 2, 3… in the order the tables are stored.
                    dt.DataID = _daytable_storage.Count + 1;
                    _daytable_storage[dt.DataID.Value] = dt;
                    _day_collection.Add(dt.DataID.Value, dt);
                    dt = new DayTable();
                    foreach (DayTable t in _daytable_storage.Values)
                    {
                        if (t.Date == catalog[id].CameraRecord.StartTime.Date)
                        {
                            dt = t;
                            break;
                        }
                    }
                }
                List<DayTable> Ditto;
                dt.Add(camnum, catalog[id].CameraRecord.StartTime, catalog[id].CameraRecord.EndTime, id, out Ditto);

            }
            // The last table is stored after the loop. So at least one table exists even when the
            // catalog is empty.
            dt.DataID = _daytable_storage.Count + 1;
            _daytable_storage[dt.DataID.Value] = dt;
            _day_collection.Add(dt.DataID.Value, dt);                       
        }

        /// <summary>
        /// Walks day by day up to _end_time until a datafile is found. A day with no table or no
        /// datafile moves time to the start of the next day; for example, 14:30 on the 5th becomes
        /// 00:00 on the 6th. In reverse, time moves to the end of the previous day instead. The
        /// method returns false once time passes _end_time, or in reverse falls before the day of
        /// _start_time.
        /// </summary>
        public override bool GetNextDatafile(string request_id, int camera_id, DateTime time, FramePlayer.PlayDirection direction, out VideoFileFrameIndexTable vindex, out long data_id, out string datafile_name, out DatafileInfo datafile_info, out bool attempt_to_read_past_end)
        {
            bool success = false;

            vindex = null;
            datafile_name = String.Empty;
            datafile_info = null;
            attempt_to_read_past_end = false;
            data_id = 0;

            //when we move to the next datetime for this day table stuff we need to move by a full day or we will start reading
            //from where we were last just moved to the next day
            while (!success && time<=_end_time && (!_IsReverse(direction) || time >= _start_time.Date))
            {
                //get day table

                Boolean ok = _GetDay(time);
                if (ok)
                {
                    ok = base.GetNextDatafile(request_id, camera_id, time, direction, out vindex, out data_id, out datafile_name, out datafile_info, out attempt_to_read_past_end);
                    if (ok)
                    {
                        success = true;
                    }
                    else
                    {
                        //if we didn't find any datafiles for this day, we are going to step to the next (or, in reverse, previous) day and reset the hour of the time
                        //because if we asked for the next day and started today at the time we are playing all kinds of satanic bad stuff happens
                        time = _StepDay(time, direction);
                        success = false;

                    }
                }
                else
                {
                    time = _StepDay(time, direction);
                }

            }

            return success;
        }

        private Boolean _GetDay(DateTime date)
        {

            return GetDayTable(date, out DayTable dt);

        }

        private static Boolean _IsReverse(FramePlayer.PlayDirection direction)
        {
            return direction == FramePlayer.PlayDirection.Reverse || direction == FramePlayer.PlayDirection.SingleReverse;
        }

        private static DateTime _StepDay(DateTime time, FramePlayer.PlayDirection direction)
        {
            if (_IsReverse(direction))
            {
                return time.Date.AddTicks(-1);
            }
            time = time.AddDays(1);
            return DateAndTime.DateTimeTime(time, 0, 0, 0, 0);
        }
        /// <summary>
        /// Only the first matching table ID is used.
        /// </summary>
        public override bool GetDayTable(DateTime date, out DayTable dt)
        {
            Boolean retr = false;
            dt = null;


            List<Int64> dates = _day_collection.GetDayTableID(date);
            //we should only have one here
            if (dates.Count > 0)
            {
                Int64 k = dates[0];
                dt = _daytable_storage[k];
                retr = true;

            }

            return retr;
        }

        /// <summary>
        /// data_id must be a key of the catalog, or the dictionary indexer throws
        /// KeyNotFoundException. The IDs handed out come from the catalog keys added to the day
        /// tables.
        /// </summary>
        public override bool LoadIndex(Int64 data_id, out VideoFileFrameIndexTable vindex, out String datafile_name, out DatafileInfo datafile_info)
        {
            datafile_name = _catalog[data_id].DataFilePath;
            datafile_info = _catalog[data_id].DataFileInformation;
            Boolean retr = GetIndexFromFile(datafile_name, out vindex);


            return retr;
        }



    }
}
