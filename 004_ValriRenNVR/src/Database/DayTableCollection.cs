/*
 * Index of stored day tables that maps each day-table ID to its date at midnight, with Add keeping
 * at most one ID per date. The calendar queries (GetYears, GetMonths, GetDays) scan the dates to
 * mark which periods hold recordings. GetOldestDateID, GetMostRecentDateID and GetNewDaytableID
 * pick IDs at the ends of the range or allocate a free one. The DayTable objects themselves are
 * not held; Add only reads a table's Date and writes back its DataID.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValriRen.NVR.Database
{
    [Serializable()]
    public class DayTableCollection
    {
        /// <summary>
        /// Key = DaytableID, Value = Date (Year, Month, and Day ONLY, time is midnight by default)
        /// </summary>
        private Dictionary<long, DateTime> _daytable_records = new Dictionary<long, DateTime>();

        /// <summary>
        /// The new collection gets its own dictionary copy; DateTime values are structs, so no
        /// state is shared.
        /// </summary>
        public DayTableCollection Clone()
        {
            DayTableCollection d = new DayTableCollection();
            d.Copy(_daytable_records);
            return d;
        }
        /// <summary>
        /// Replaces the whole map; the given entries are not checked for duplicate dates.
        /// </summary>
        public void Copy(Dictionary<long, DateTime> daytable_records)
        {
            _daytable_records = new Dictionary<long, DateTime>(daytable_records);

        }

        public bool Exists(long daytable_id)
        {
            return _daytable_records.ContainsKey(daytable_id);
        }
        /// <summary>
        /// Compares by date, so any time on the day matches.
        /// </summary>
        public bool Exists(DateTime date)
        {
            DateTime[] d = GetDates();
            return d.Contains(date.Date);
        }

        /// <summary>
        /// Registers a table under daytable_id, first evicting any other ID already mapped to the
        /// same date, then stamps the ID into daytable.DataID. daytable.Date has to be set, or
        /// .Value throws InvalidOperationException. An ID already present for another date is
        /// overwritten, which moves it to the new date.
        /// </summary>
        public void Add(long daytable_id, DayTable daytable)
        {
            long? id = null;

            //Only one instance of the date is to be kept
            foreach (long key in _daytable_records.Keys)
            {
                // Compares the stored date with the day table's date, taken at midnight.
                if (_daytable_records[key].Date == daytable.Date.Value.Date)
                {
                    id = key;
                    break;
                }
            }
            if (id != null)
                _daytable_records.Remove(id.Value);

            _daytable_records[daytable_id] = daytable.Date.Value.Date;
            daytable.DataID = daytable_id;
        }
        public DateTime[] GetDates()
        {
            DateTime[] d = new DateTime[_daytable_records.Values.Count];
            _daytable_records.Values.CopyTo(d, 0);
            return d;
        }
        public DateTime? GetDate(long daytable_id)
        {
            DateTime? dt = null;
            if (_daytable_records.ContainsKey(daytable_id))
                dt = _daytable_records[daytable_id];
            return dt;
        }
        /// <summary>
        /// Returns 31 slots, where the index is day - 1 and a slot is true when a table exists for
        /// that day of the given month; slots past the month's length stay false.
        /// DateTime.DaysInMonth throws ArgumentOutOfRangeException for a month outside 1–12.
        /// </summary>
        public bool[] GetDays(int year, int month)
        {
            bool[] arr = new bool[31];
            for (int i = 0; i < arr.Length; i++)
            {
                arr[i] = false;//initialize all days to false
            }
            int days_in_month = DateTime.DaysInMonth(year, month);
            foreach (DateTime dt in _daytable_records.Values)
            {
                if (dt.Year == year && dt.Month == month)
                {
                    arr[dt.Day - 1] = true;
                }
            }
            return arr;
        }
        /// <summary>
        /// Returns 12 slots, where the index is month - 1.
        /// </summary>
        public bool[] GetMonths(int year)
        {
            bool[] arr = new bool[12];
            for (int i = 0; i < arr.Length; i++)
            {
                arr[i] = false;
                foreach (DateTime dt in _daytable_records.Values)
                {
                    if (dt.Year == year && dt.Month == (i + 1))
                    {
                        arr[i] = true;
                    }
                }
            }
            return arr;
        }

        /// <summary>
        /// The distinct years in enumeration order, unsorted.
        /// </summary>
        public List<int> GetYears()
        {
            List<int> r = new List<int>();
            foreach (DateTime dt in _daytable_records.Values)
            {
                if (!r.Contains(dt.Year))
                    r.Add(dt.Year);
            }
            return r;
        }
        public List<long> GetAllDayTableID()
        {
            return _daytable_records.Keys.ToList();
        }

        public List<long> GetDayTableID(DateTime date)
        {
            return GetDayTableID(date.Year, date.Month, date.Day);
        }
        /// <summary>
        /// The IDs whose stored date matches year, month and day. Because Add keeps one ID per date
        /// this holds at most one entry, though Copy can load more.
        /// </summary>
        public List<long> GetDayTableID(int year, int month, int day)
        {
            List<long> r = new List<long>();
            foreach (long key in _daytable_records.Keys)
            {
                if (_daytable_records[key].Year == year && _daytable_records[key].Month == month && _daytable_records[key].Day == day)
                {
                    if (!r.Contains(key))
                        r.Add(key);
                }
            }
            return r;
        }
        public bool HasDayTableID(int year, int month, int day)
        {
            return GetDayTableID(year, month, day).Count > 0;
        }
        public bool HasDayTableID(DateTime date)
        {
            return GetDayTableID(date).Count > 0;
        }
        /// <summary>
        /// The earliest date's ID, or null when the collection is empty; with equal dates the last
        /// one enumerated wins because of &lt;=.
        /// </summary>
        public long? GetOldestDateID()
        {
            long? d = null;
            DateTime dt = DateTime.MaxValue;
            foreach (long key in _daytable_records.Keys)
            {
                if (_daytable_records[key].Date <= dt)
                {
                    dt = _daytable_records[key].Date;
                    d = key;
                }
            }
            return d;
        }
        /// <summary>
        /// The latest date's ID, or null when the collection is empty; ties also go to the last one
        /// enumerated.
        /// </summary>
        public long? GetMostRecentDateID()
        {
            long? d = null;
            DateTime dt = DateTime.MinValue;
            foreach (long key in _daytable_records.Keys)
            {
                if (_daytable_records[key].Date >= dt)
                {
                    dt = _daytable_records[key].Date;
                    d = key;
                }
            }
            return d;
        }
        public void Remove(long daytable_id)
        {
            _daytable_records.Remove(daytable_id);
        }

        /// <summary>
        /// Returns the smallest ID from 1 to 60000 that is not yet used. Existing IDs go through
        /// Convert.ToInt32, which throws OverflowException for IDs beyond int range, and First
        /// throws InvalidOperationException when all 60000 are taken.
        /// </summary>
        public long GetNewDaytableID()
        {
            long r = 0;
            List<long> id = this.GetAllDayTableID();
            List<int> id_ints = id.ConvertAll(i => Convert.ToInt32(i));
            r = Enumerable.Range(1, 60000).Except(id_ints).First();
            return r;
        }
    }
}
