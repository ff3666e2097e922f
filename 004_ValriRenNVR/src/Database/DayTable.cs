/*
 * Holds one calendar day of recordings for several cameras, keyed by record ID, and answers which
 * records cover a given hour, minute, second or millisecond. Add splits a time span into per-day
 * pieces. The piece for this table's day is stored through _Add, and pieces for other days come
 * back as new DayTable instances in remainder_daytables. Date is set by the first stored record
 * and gates every later insert through _Add, which keeps the stored records on one date. The
 * HasData, GetDataIDs and GetHours/GetMinutes/GetSeconds queries all reduce to the per-record
 * checks in the nested CameraRecord, and GetNextDataID and GetPreviousDataID build playback
 * stepping on top of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValriRen.Utilities;

namespace ValriRen.NVR.Database
{

    /// <summary>
    /// Marked [Serializable] along with the nested CameraRecord, since the private record map holds
    /// CameraRecord instances and runtime serialization needs the attribute on every type in the
    /// object graph.
    /// </summary>
    [Serializable()]
    public class DayTable
    {
        /// <summary>
        /// Key = record ID
        /// </summary>
        private Dictionary<long, CameraRecord> _camera_records = new Dictionary<long, CameraRecord>();
        /// <summary>
        /// The day this table covers, as a midnight value. It stays null until the first record is
        /// stored, and while it is null the next insert claims its own start date (see
        /// _AddToThisInstance and _Add).
        /// </summary>
        public DateTime? Date { get; set; }
        /// <summary>
        /// The ID under which the table is known elsewhere; DayTableCollection.Add assigns it and
        /// Clone copies it.
        /// </summary>
        public long? DataID { get; set; }

        /// <summary>
        /// A new table has no Date and no DataID, so it accepts the first record of any day.
        /// </summary>
        public DayTable() : base()
        {
            DataID = null;
        }

        /// <summary>
        /// Shows the date in the application's long date format from Constants; a table with no
        /// Date yet falls back to object.ToString, which gives the type name.
        /// </summary>
        public override string ToString()
        {
            if (Date != null)
            {
                Constants c = new Constants();
                return Date.Value.ToString(c.APPLICATION.DATETIMEDISPLAY.DATE_LONG_DISPLAYFORMATSTRING);
            }
            else
                return base.ToString();
        }

        /// <summary>
        /// Copies Date, DataID and the record map. The map is a new dictionary, but the
        /// CameraRecord objects in it are the same instances, so changing a record's times through
        /// one table shows in the other.
        /// </summary>
        public DayTable Clone()
        {
            DayTable d = new DayTable();
            d.Add(_camera_records);
            d.DataID = this.DataID;
            d.Date = this.Date;
            return d;
        }
        /// <summary>
        /// Replaces the record map rather than merging into it, using a copy of the given
        /// dictionary. Date is left as it was, so the caller has to keep the entries on that date.
        /// </summary>
        public void Add(Dictionary<long, CameraRecord> camera_records)
        {
            _camera_records = new Dictionary<long, CameraRecord>(camera_records);

        }
        /// <summary>
        /// Stores a camera span, splitting it at midnight. For each day from start to end, the
        /// piece runs from the later of start and that day's midnight to the earlier of end and
        /// 23:59:59.999. The piece for this table's day, or for the first day if Date is still
        /// null, goes in here; every other piece goes into its own new DayTable in
        /// remainder_daytables, in day order. Example: with Date Jan 1, the span Jan 1 22:00 to Jan
        /// 3 01:00 gives 22:00–23:59:59.999 here plus two remainder tables, Jan 2
        /// 00:00–23:59:59.999 and Jan 3 00:00–01:00. All pieces share record_id.
        /// </summary>
        public void Add(int camera_id, DateTime start, DateTime end, long record_id, out List<DayTable> remainder_daytables)
        {
            // The list is returned non-null in every case; a span whose start is after its end
            // adds nothing and leaves the list empty.
            remainder_daytables = new List<DayTable>();
            if (start <= end)
            {
                if (start.Date == end.Date)
                {
                    if (_AddToThisInstance(start.Date))
                    {
                        _Add(camera_id, start, end, record_id);
                    }
                    else
                    {
                        // A single-day span for a different day is handed to a fresh table. Its
                        // recursive Add takes the same-day path, where the fresh table's null Date
                        // claims the span, so the inner remainder list stays empty and is
                        // discarded.
                        List<DayTable> out_daytables = null;
                        DayTable daytable = new DayTable();
                        daytable.Add(camera_id, start, end, record_id, out out_daytables);
                        remainder_daytables.Add(daytable);
                    }
                }
                else
                {
                    // The iterator first steps one day ahead and then resets the time to midnight,
                    // so only the first piece keeps start's time of day; the loop stops after the
                    // day that holds end.
                    for (DateTime d = start; d.Date <= end.Date; d = d.AddDays(1), d = d.DateTimeTime(0, 0, 0, 0))
                    {
                        if (d.Date != end.Date)
                        {
                            List<DayTable> out_daytables = null;
                            // Every day before end's day is closed at 23:59:59.999; only the last
                            // piece ends at end itself.
                            DateTime d_end = d.DateTimeTime(23, 59, 59, 999);
                            // Once the first claimed piece sets Date, later days no longer match
                            // and go to remainder tables, so a table whose Date was null keeps
                            // only the first day.
                            if (_AddToThisInstance(d.Date))
                            {
                                _Add(camera_id, d, d_end, record_id);
                            }
                            else
                            {
                                DayTable daytable = new DayTable();
                                daytable.Add(camera_id, d, d_end, record_id, out out_daytables);
                                remainder_daytables.Add(daytable);
                            } 
                        } 
                        else
                        {
                            List<DayTable> out_daytables = null;
                            if (_AddToThisInstance(d.Date))
                            {
                                _Add(camera_id, d, end, record_id);
                            }
                            else
                            {
                                DayTable daytable = new DayTable();
                                daytable.Add(camera_id, d, end, record_id, out out_daytables);
                                remainder_daytables.Add(daytable);
                            } 
                        }
                    }                    
                }
            }
        }

        /// <summary>
        /// True when Date is unset or equals the given date. Callers pass a midnight value
        /// (start.Date or d.Date), and Date is also stored as a midnight value, so the equality
        /// compares whole days.
        /// </summary>
        private bool _AddToThisInstance(DateTime date)
        {            
            bool add_to_this_instance = Date == null;
            if (!add_to_this_instance)
            {
                add_to_this_instance = Date.Value == date;
            }
            return add_to_this_instance;
        }

        /// <summary>
        /// Sets Date from start if it is unset, then stores the record only when start falls on
        /// Date. A record for another day is silently dropped, and an existing record_id is
        /// overwritten.
        /// </summary>
        private void _Add(int camera_id, DateTime start, DateTime end, long record_id)
        {
            if (Date == null)
                Date = start.Date;
            if (Date.Value == start.Date)
            {
                CameraRecord r = new CameraRecord();
                r.CameraID = camera_id;
                r.StartTime = start;
                r.EndTime = end;
                _camera_records[record_id] = r;
            }
        }
        /// <summary>
        /// Merges another table's records by ID through _Add. Records whose start is not on this
        /// table's Date are skipped, IDs already here are overwritten, and if Date is null it is
        /// taken from the first record enumerated.
        /// </summary>
        public void Add(DayTable daytable)
        {
            List<long> data_ids = daytable.GetDataIDs();
            foreach (long data_id in data_ids)
            {
                CameraRecord camera_rec = daytable.GetCameraRecord(data_id);
                _Add(camera_rec.CameraID, camera_rec.StartTime, camera_rec.EndTime, data_id);
            }
        }
        public bool Exists(long data_id)
        {
            return _camera_records.ContainsKey(data_id);
        }
        public void Remove(long data_id)
        {
            _camera_records.Remove(data_id);
        }
        public void Remove(List<long> data_id)
        {
            foreach (long d_id in data_id)
            {
                _camera_records.Remove(d_id);
            }
        }
        /// <summary>
        /// Removes every record of the camera that touches the given minute, as found by the
        /// matching GetDataIDs overload. A record that also spans other minutes is removed whole;
        /// the hour form below works the same way at hour granularity.
        /// </summary>
        public void Remove(int camera_id, int hour, int minute)
        {
            List<long> ids = GetDataIDs(camera_id, hour, minute);
            Remove(ids);
        }
        public void Remove(int camera_id, int hour)
        {
            List<long> ids = GetDataIDs(camera_id, hour);
            this.Remove(ids);
        }
        /// <summary>
        /// Returns null rather than throwing when the ID is unknown.
        /// </summary>
        public CameraRecord GetCameraRecord(long id)
        {
            CameraRecord r = null;
            if (_camera_records.ContainsKey(id))
                r = _camera_records[id];
            return r;
        }
        /// <summary>
        /// Finds the record or records to play after previous_time for one camera. Each record of
        /// the camera that has not ended before previous_time + 1 ms contributes its StartTime. The
        /// earliest such start is taken, and the IDs of the records covering that exact instant are
        /// returned. Example: records A 09:00–11:00 and B 10:30–12:00 with previous 10:00 give
        /// candidates 09:00 and 10:30; the earliest is 09:00, so the result is [A]. The result is
        /// empty when nothing qualifies, when Date is null, or when previous_time + 1 ms falls on
        /// another day.
        /// </summary>
        public List<long> GetNextDataID(int camera_id, DateTime previous_time)
        {
            List<long> next_id = new List<long>();
            DateTime delayed = previous_time.AddMilliseconds(1);
            List<DateTime> r = new List<DateTime>();
            //we add 1 ms to delayed to make sure it goes to the next data if it is greater or equals to the currently shown data
            if (delayed.Date == Date)
            {
                foreach (KeyValuePair<long, CameraRecord> d in _camera_records)
                {
                    if (d.Value.CameraID == camera_id)
                    {
                        DateTime? dt = d.Value.GetTimeIfGreaterAndWithin(delayed.Hour, delayed.Minute, delayed.Second, delayed.Millisecond);
                        if (dt != null)
                        {
                            r.Add(dt.Value);
                        }
                    }
                }
                if (r.Count > 0)
                {
                    // The ascending sort puts the earliest start first; only r[0] is used.
                    r = _SortAscending(r);
                    // Looking up by the full millisecond returns every record covering that start
                    // instant, which can be more than one when records overlap.
                    next_id = GetDataIDs(camera_id, r[0].Hour, r[0].Minute, r[0].Second, r[0].Millisecond);
                    // Trims one of the first two IDs when their overlap has already been played
                    // past; see _RemoveEndStartOverlap.
                    _RemoveEndStartOverlap(previous_time, next_id);                    
                }
            }

            return next_id;
        }
        /// <summary>
        /// Drops one of two overlapping records from the next-ID result when previous_time has
        /// already reached its end. Only id[0] and id[1] are checked. If id[0] ends at or after
        /// id[1] starts and previous_time is at or past id[0]'s end, id[0] is removed; otherwise
        /// the same test runs with the roles swapped. The list is changed in place, and lists with
        /// fewer than two IDs are left alone. Each ID has to exist in this table, because the
        /// records are read with GetCameraRecord.
        /// </summary>
        private void _RemoveEndStartOverlap(DateTime previous_time, List<long> id)
        {
            if (id.Count >= 2)
            {
                bool found_previous = false;
                //if id[0] has overlap
                if (this.GetCameraRecord(id[0]).EndTime >= this.GetCameraRecord(id[1]).StartTime)
                {
                    if (previous_time >= this.GetCameraRecord(id[0]).EndTime)
                    {
                        id.Remove(id[0]);
                        // This stops the swapped test from running on the shifted list after the
                        // first removal.
                        found_previous = true;
                    }
                }
                if (!found_previous)
                {
                    //if id[1] has overlap

                    if (this.GetCameraRecord(id[1]).EndTime >= this.GetCameraRecord(id[0]).StartTime)
                    {
                        if (previous_time >= this.GetCameraRecord(id[1]).EndTime)
                            id.Remove(id[1]);
                    }
                }
            }
        }
        /// <summary>
        /// Sorts in place and returns the same list.
        /// </summary>
        private List<DateTime> _SortAscending(List<DateTime> list)
        {
            list.Sort(delegate(DateTime a, DateTime b)
            {
                return a.CompareTo(b);
            });
            return list;
        }
        /// <summary>
        /// Mirror of GetNextDataID for stepping back. The query instant is previous_time - 1 ms;
        /// each record of the camera that ended at or before it contributes its EndTime. The latest
        /// such end is taken, and the IDs of the records covering that instant are returned. A
        /// record that still contains the query instant is not a candidate. Example: A 08:00–09:00
        /// and B 09:30–10:00 with previous 09:45: only A has ended, so the result is [A]. The
        /// result is empty under the same Date conditions as GetNextDataID, and no overlap trimming
        /// is applied.
        /// </summary>
        public List<long> GetPreviousDataID(int camera_id, DateTime previous_time)
        {
            List<long> next_id = new List<long>();
            DateTime delayed = previous_time.AddMilliseconds(-1);           
            List<DateTime> r = new List<DateTime>();
            if (delayed.Date == Date)
            {
                foreach (KeyValuePair<long, CameraRecord> d in _camera_records)
                {
                    if (d.Value.CameraID == camera_id)
                    {
                        DateTime? dt = d.Value.GetTimeIfLessThanAndWithin(delayed.Hour, delayed.Minute, delayed.Second, delayed.Millisecond);
                        if (dt != null)
                        {
                            r.Add(dt.Value);
                        }
                    }
                }

                if (r.Count > 0)
                {
                    r = _SortDescending(r);
                    next_id = this.GetDataIDs(camera_id, r[0].Hour, r[0].Minute, r[0].Second, r[0].Millisecond);
                }
            }

            return next_id;
        }
        /// <summary>
        /// Sorts in place with the latest time first.
        /// </summary>
        private List<DateTime> _SortDescending(List<DateTime> list)
        {
            list.Sort(delegate(DateTime a, DateTime b)
            {
                return b.CompareTo(a);
            });
            return list;
        }
        /// <summary>
        /// Lists the IDs of the camera's records that touch the given minute, using
        /// CameraRecord.MinuteHasData; the order follows the dictionary's enumeration.
        /// </summary>
        public List<long> GetDataIDs(int camera_id, int hour, int minute)
        {

            List<long> id = new List<long>();

            foreach (long key in _camera_records.Keys)
            {
                if (_camera_records[key].CameraID == camera_id)
                {
                    if (_camera_records[key].MinuteHasData(hour, minute))
                    {
                        if (!id.Contains(key))
                            id.Add(key);
                    }
                }
            }
            return id;
        }
        /// <summary>
        /// Same as the minute form, but at second precision through SecondHasData.
        /// </summary>
        public List<long> GetDataIDs(int camera_id, int hour, int minute, int second)
        {
            List<long> id = new List<long>();

            foreach (long key in _camera_records.Keys)
            {
                if (_camera_records[key].CameraID == camera_id)
                {
                    if (_camera_records[key].SecondHasData(hour, minute, second))
                    {
                        if (!id.Contains(key))
                            id.Add(key);
                    }
                }
            }
            return id;
        }
        /// <summary>
        /// Same as the minute form, but at full millisecond precision; GetNextDataID and
        /// GetPreviousDataID use this form to find every record covering a chosen instant.
        /// </summary>
        public List<long> GetDataIDs(int camera_id, int hour, int minute, int second, int millisecond)
        {
           
            List<long> id = new List<long>();

            foreach (long key in _camera_records.Keys)
            {
                if (_camera_records[key].CameraID == camera_id)
                {
                    if (_camera_records[key].MillisecondHasData(hour, minute, second, millisecond))
                    {
                        if (!id.Contains(key))
                            id.Add(key);
                    }
                }
            }
            return id;

        }


        /// <summary>
        /// Same as the minute form, but at hour granularity, so any record whose hour range
        /// includes the hour is listed.
        /// </summary>
        public List<long> GetDataIDs(int camera_id, int hour)
        {
            List<long> id = new List<long>();

            foreach (long key in _camera_records.Keys)
            {
                if (_camera_records[key].CameraID == camera_id)
                {
                    if (_camera_records[key].HourHasData(hour))
                    {
                        if (!id.Contains(key))
                            id.Add(key);
                    }
                }
            }
            return id;
        }
        public List<long> GetDataIDs()
        {
            List<long> r = new List<long>();
            r = new List<long>((from c in _camera_records select c.Key).Distinct().ToList());
            return r;
        }

        /// <summary>
        /// The IDs of all records belonging to one camera.
        /// </summary>
        public List<long> GetDataIDs(int camera_id)
        {
            List<long> r = new List<long>();
            r = new List<long>((from c in _camera_records where c.Value.CameraID == camera_id select c.Key).Distinct().ToList());
            return r;

        }
        /// <summary>
        /// Returns the IDs of all records, across cameras, that touch the earliest hour (0–23)
        /// holding any data. HourHasData compares only hour numbers, so a record running
        /// 09:50–11:10 is included when hour 9 is the earliest. The result is empty when the table
        /// has no records.
        /// </summary>
        public List<long> GetOldestHourDataIDs()
        {
            List<long> id = new List<long>();
            for (int h = 0; h < 24; h++)
            {
                if (HourHasData(h))
                {
                    List<int> camera_ids = GetCameraIDs();
                    foreach (int camera_id in camera_ids)
                    {
                        id.AddRange(GetDataIDs(camera_id, h));
                    }
                    break;
                }
            }
            return id;
        }
        /// <summary>
        /// Minute-level counterpart of GetOldestHourDataIDs. It finds the first hour with data,
        /// then the first minute in that hour with data, and gathers every camera's records
        /// touching that minute. If an hour yields no matching minute, the search moves on to the
        /// next hour.
        /// </summary>
        public List<long> GetOldestMinuteDataIDs()
        {
            List<long> id = new List<long>();
            for (int h = 0; h < 24; h++)
            {
                if (HourHasData(h))
                {
                    for (int m = 0; m < 60; m++)
                    {
                        if (MinuteHasData(h, m))
                        {
                            List<int> camera_ids = GetCameraIDs();
                            foreach (int camera_id in camera_ids)
                            {
                                id.AddRange(GetDataIDs(camera_id, h, m));
                            }
                            break;
                        }
                    }

                    if (id.Count > 0)
                    {
                        break;
                    }
                }
            }
            return id;
        }
        /// <summary>
        /// Gathers the IDs touching the first oldest_x_minutes_to_get minutes that hold data,
        /// counting minutes rather than IDs. A record spanning several of those minutes is added
        /// once per minute, so the result is de-duplicated. Example: with data in 10:05, 10:06 and
        /// 10:20 and a count of 2, the result holds the records touching 10:05 and 10:06. A count
        /// of zero or less still returns the first minute, because the check runs only after a
        /// minute has been added.
        /// </summary>
        public List<long> GetOldestMinuteDataIDs(int oldest_x_minutes_to_get)
        {
            List<long> id = new List<long>();
            int counter = 0;
            for (int h = 0; h < 24; h++)
            {
                if (HourHasData(h))
                {
                    for (int m = 0; m < 60; m++)
                    {
                        if (MinuteHasData(h, m))
                        {
                            List<int> camera_ids = GetCameraIDs();
                            foreach (int camera_id in camera_ids)
                            {
                                id.AddRange(GetDataIDs(camera_id, h, m));
                            }
                            
                            counter++;
                            if (counter >= oldest_x_minutes_to_get)
                                break;
                        }
                    }

                    // The inner break only leaves the minute loop; this check ends the hour loop
                    // once the count is reached, otherwise later hours keep adding minutes.
                    if (id.Count > 0)
                    {
                        if (counter >= oldest_x_minutes_to_get)
                            break;
                    }
                }
            }
            return id.Distinct().ToList();
        }
        /// <summary>
        /// The distinct camera IDs present in the table, in enumeration order.
        /// </summary>
        public List<int> GetCameraIDs()
        {
            return (from x in _camera_records select x.Value.CameraID).Distinct().ToList();
        }
        /// <summary>
        /// True as soon as any record of the camera touches the hour; false for an unknown camera.
        /// </summary>
        public bool HourHasData(int camera_id, int hour)
        {
            bool has_data = false;
            foreach (CameraRecord r in _camera_records.Values)
            {
                if (r.CameraID == camera_id)
                {
                    has_data = r.HourHasData(hour);
                    if (has_data)
                        break;
                }
            }
            return has_data;
        }
        /// <summary>
        /// Minute-level counterpart, built on CameraRecord.MinuteHasData.
        /// </summary>
        public bool MinuteHasData(int camera_id, int hour, int minute)
        {
            bool has_data = false;
            foreach (CameraRecord r in _camera_records.Values)
            {
                if (r.CameraID == camera_id)
                {
                    has_data = r.MinuteHasData(hour, minute);
                    if (has_data)
                        break;
                }
            }
            return has_data;
        }
        /// <summary>
        /// Second-level counterpart, built on CameraRecord.SecondHasData.
        /// </summary>
        public bool SecondHasData(int camera_id, int hour, int minute, int second)
        {
            bool has_data = false;
            foreach (CameraRecord r in _camera_records.Values)
            {
                if (r.CameraID == camera_id)
                {
                    has_data = r.SecondHasData(hour, minute, second);
                    if (has_data)
                        break;
                }
            }
            return has_data;
        }
        /// <summary>
        /// Millisecond-level counterpart, built on CameraRecord.MillisecondHasData.
        /// </summary>
        public bool MillisecondHasData(int camera_id, int hour, int minute, int second, int millisecond)
        {
            bool has_data = false;
            foreach (CameraRecord r in _camera_records.Values)
            {
                if (r.CameraID == camera_id)
                {
                    has_data = r.MillisecondHasData(hour, minute, second, millisecond);
                    if (has_data)
                        break;
                }
            }
            return has_data;
        }
        /// <summary>
        /// Runs the same check as MillisecondHasData(camera_id, hour, minute, second, millisecond).
        /// </summary>
        public bool MillisecondHasData_backup(int camera_id, int hour, int minute, int second, int millisecond)
        {
            bool has_data = false;
            foreach (CameraRecord r in _camera_records.Values)
            {
                if (r.CameraID == camera_id)
                {
                    has_data = r.MillisecondHasData(hour, minute, second, millisecond);
                    if (has_data)
                        break;
                }
            }
            return has_data;
        }
        /// <summary>
        /// Checks hours 0–23 in turn through HourHasData(int), so it is true when any record of any
        /// camera touches some hour of the day.
        /// </summary>
        public bool DayHasData()
        {
            bool has_data = false;
            for (int h = 0; h < 24; h++)
            {
                has_data = HourHasData(h);
                if (has_data)
                    break;
            }

            return has_data;
        }
        /// <summary>
        /// Per-camera form that uses HourHasData(camera_id, hour).
        /// </summary>
        public bool DayHasData(int camera_id)
        {
            bool has_data = false;
            for (int h = 0; h < 24; h++)
            {
                has_data = HourHasData(camera_id, h);
                if (has_data)
                    break;
            }
            return has_data;
        }
        /// <summary>
        /// Camera-independent form: true if any record touches the hour.
        /// </summary>
        public bool HourHasData(int hour)
        {
            bool has_data = false;

            foreach (long d_id in _camera_records.Keys)
            {
                has_data = _camera_records[d_id].HourHasData(hour);
                if (has_data)
                    break;
            }
            return has_data;
        }
        public bool MinuteHasData(int hour, int minute)
        {
            bool has_data = false;

            foreach (long d_id in _camera_records.Keys)
            {
                has_data = _camera_records[d_id].MinuteHasData(hour, minute);
                if (has_data)
                    break;
            }
            return has_data;
        }
        public bool SecondHasData(int hour, int minute, int second)
        {
            bool has_data = false;

            foreach (long d_id in _camera_records.Keys)
            {
                has_data = _camera_records[d_id].SecondHasData(hour, minute, second);
                if (has_data)
                    break;
            }
            return has_data;
        }
        public bool MillisecondHasData(int hour, int minute, int second, int millisecond)
        {
            bool has_data = false;

            foreach (long d_id in _camera_records.Keys)
            {
                has_data = _camera_records[d_id].MillisecondHasData(hour, minute, second, millisecond);
                if (has_data)
                    break;
            }
            return has_data;
        }

        /// <summary>
        /// Builds, for each camera present, a 24-slot array in which slot h is true when any of
        /// that camera's records touches hour h; slots already true are not checked again. Example:
        /// records 09:50–11:10 and 14:00–14:30 for camera 2 give true at 9, 10, 11 and 14.
        /// </summary>
        public Dictionary<int, bool[]> GetHours()
        {
            Dictionary<int, bool[]> d = new Dictionary<int, bool[]>();
            foreach (CameraRecord r in _camera_records.Values)
            {

                bool[] arr = d.ContainsKey(r.CameraID) ? d[r.CameraID] : new bool[24];

                for (int h = 0; h < 24; h++)
                {
                    if (!arr[h])
                        arr[h] = r.HourHasData(h);
                }
                d[r.CameraID] = arr;
            }
            return d;
        }
        /// <summary>
        /// The same 24-slot map for one camera; every slot is false if the camera has no records.
        /// </summary>
        public bool[] GetHours(int camera_id)
        {
            bool[] arr = new bool[24];
            for (int h = 0; h < 24; h++)
            {
                arr[h] = false;//initialize to false
            }
            foreach (CameraRecord r in _camera_records.Values)
            {


                if (r.CameraID == camera_id)
                {
                    for (int h = 0; h < 24; h++)
                    {
                        if (!arr[h])
                            arr[h] = r.HourHasData(h);
                    }
                }

            }
            return arr;
        }

        /// <summary>
        /// A 60-slot map of which minutes in the hour hold data for the camera.
        /// </summary>
        public bool[] GetMinutes(int camera_id, int hour)
        {
            bool[] arr = new bool[60];
            for (int m = 0; m < 60; m++)
            {
                arr[m] = false;//initialize to false
            }
            foreach (CameraRecord r in _camera_records.Values)
            {
                if (r.CameraID == camera_id)
                {
                    for (int m = 0; m < 60; m++)
                    {
                        if (!arr[m])
                            arr[m] = r.MinuteHasData(hour, m);
                    }
                }
            }
            return arr;
        }
        /// <summary>
        /// A 60-slot map of the seconds within the given minute; the loop variable m counts seconds
        /// here.
        /// </summary>
        public bool[] GetSeconds(int camera_id, int hour, int minute)
        {
            bool[] arr = new bool[60];
            for (int m = 0; m < 60; m++)
            {
                arr[m] = false;//initialize to false
            }
            foreach (CameraRecord r in _camera_records.Values)
            {
                if (r.CameraID == camera_id)
                {
                    for (int m = 0; m < 60; m++)
                    {
                        if (!arr[m])
                            arr[m] = r.SecondHasData(hour, minute, m);
                    }
                }
            }
            return arr;

        }
        /// <summary>
        /// Moves a record to a new key. A record already under new_id is overwritten, and an
        /// unknown old_id does nothing.
        /// </summary>
        public void ChangeDataID(long old_id, long new_id)
        {
            if (_camera_records.ContainsKey(old_id))
            {
                _camera_records[new_id] = _camera_records[old_id];
                _camera_records.Remove(old_id);
            }
        }


        /// <summary>
        /// One camera's recording span. Each coverage test builds the query time on StartTime's
        /// date with DateTimeTime, so the tests place the span within that single day.
        /// </summary>
        [Serializable()]
        public class CameraRecord
        {
            public int CameraID { get; set; }
            public DateTime StartTime { get; set; }
            public DateTime EndTime { get; set; }


            /// <summary>
            /// Defaults are camera 255, with both times set to the current local time.
            /// </summary>
            public CameraRecord()
                : base()
            {
                CameraID = 255;
                StartTime = DateTime.Now;
                EndTime = DateTime.Now;
            }
            /// <summary>
            /// The duration is EndTime minus StartTime, printed in TimeSpan form.
            /// </summary>
            public override string ToString()
            {
                string display_format = "yyyy-MMM-dd HH:mm:ss.fff";
                return "Camera ID : " + CameraID.ToString() + ", Start : " + StartTime.ToString(display_format) + ", End : " + EndTime.ToString(display_format) + ", Duration : " + EndTime.Subtract(StartTime).ToString();
            }
            /// <summary>
            /// Compares hour numbers only, inclusive at both ends and ignoring minutes and date, so
            /// a span 09:50–11:10 touches hours 9, 10 and 11.
            /// </summary>
            public bool HourHasData(int hour)
            {
                return (StartTime.Hour <= hour && EndTime.Hour >= hour);
            }
            /// <summary>
            /// After the hour check, the query minute, built on StartTime's date, is compared with
            /// StartTime and EndTime rebuilt from only their hour and minute, inclusive at both
            /// ends. For 09:50:30–11:10:05, both 09:50 and 11:10 count.
            /// </summary>
            public bool MinuteHasData(int hour, int minute)
            {
                bool has_data = HourHasData(hour);
                if (has_data)
                {
                    DateTime dt = StartTime.DateTimeTime(hour, minute, 0);
                    has_data = StartTime.DateTimeTime(StartTime.Hour, StartTime.Minute) <= dt && EndTime.DateTimeTime(EndTime.Hour, EndTime.Minute) >= dt;
                }
                return has_data;
            }
            /// <summary>
            /// Same approach as MinuteHasData, with the start, end and query built from hour,
            /// minute and second.
            /// </summary>
            public bool SecondHasData(int hour, int minute, int second)
            {
                bool has_data = HourHasData(hour);
                if (has_data)
                {
                    DateTime dt = StartTime.DateTimeTime(hour, minute, second);
                    has_data = StartTime.DateTimeTime(StartTime.Hour, StartTime.Minute, StartTime.Second) <= dt && EndTime.DateTimeTime(EndTime.Hour, EndTime.Minute, EndTime.Second) >= dt;
                }
                return has_data;
            }
            /// <summary>
            /// Full-precision inclusive test: the query instant has to lie between StartTime and
            /// EndTime, both rebuilt down to the millisecond.
            /// </summary>
            public bool MillisecondHasData(int hour, int minute, int second, int millisecond)
            {
                bool has_data = HourHasData(hour);

                if (has_data)
                {
                    DateTime dt = StartTime.DateTimeTime(hour, minute, second, millisecond);
                    has_data = dt <= EndTime.DateTimeTime(EndTime.Hour, EndTime.Minute, EndTime.Second, EndTime.Millisecond) && dt >= StartTime.DateTimeTime(StartTime.Hour, StartTime.Minute, StartTime.Second, StartTime.Millisecond);
                }
                return has_data;
            }

            /// <summary>
            /// Returns StartTime when the span has not ended before the query instant, whether the
            /// instant lies within the span or the span starts at or after it. It returns null only
            /// when the query instant is later than both StartTime and EndTime. GetNextDataID picks
            /// the earliest of these starts.
            /// </summary>
            public DateTime? GetTimeIfGreaterAndWithin(int hour, int minute, int second, int millisecond)
            {
                DateTime? r = null;
                DateTime d = StartTime.DateTimeTime(hour, minute, second, millisecond);
                if (d >= StartTime && d <= EndTime)
                {
                    r = StartTime;
                }
                else
                {
                    if (StartTime >= d)
                    {
                        r = StartTime;
                    }
                }
                return r;
            }
            /// <summary>
            /// Returns EndTime when the span ended at or before the query instant, and null
            /// otherwise, including when the instant lies inside the span; GetPreviousDataID picks
            /// the latest of these ends.
            /// </summary>
            public DateTime? GetTimeIfLessThanAndWithin(int hour, int minute, int second, int millisecond)
            {
                DateTime? r = null;
                DateTime d = StartTime.DateTimeTime(hour, minute, second, millisecond);                
                if (d >= EndTime)
                    r = EndTime;
                return r;
            }

            /// <summary>
            /// Rebuilds dt from its hour and minute, with second and millisecond passed as 0.
            /// </summary>
            private DateTime ZeroOutSeconds(DateTime dt)
            {
                return dt.DateTimeTime(dt.Hour, dt.Minute, 0, 0);
            }
            /// <summary>
            /// Rebuilds dt from its hour, minute and second, with millisecond passed as 0.
            /// </summary>
            private DateTime ZeroOutMilliseconds(DateTime dt)
            {
                return dt.DateTimeTime(dt.Hour, dt.Minute, dt.Second, 0);
            }
        }
    }
}
