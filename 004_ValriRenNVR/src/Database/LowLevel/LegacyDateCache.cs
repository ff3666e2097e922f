/*
 * Keeps a process-wide record of calendar days per data path, keyed by path without regard to
 * case, with every operation taking the same lock. Dates are cut to their Date part on add, lookup
 * and removal, so the time of day never matters.
 */
namespace ValriRen.NVR.Database.LowLevel {
    using System;
    using System.Collections.Generic;
    using System.Linq;


    public static class LegacyDateCache  {
        /// <summary>
        /// Adds to Cache, Allows multiple dates to be entered in quick succession
        /// </summary>
        public static void Add(string datapath, DateTime date) {

            if (!string.IsNullOrEmpty(datapath)) {
                lock (_sync) {
                    if (!_dates.ContainsKey(datapath)) {
                        _dates[datapath] = new List<DateTime>();
                    }
                    // Skips a day already present, so through this overload each day appears at
                    // most once per path.
                    if (!_dates[datapath].Contains(date.Date))
                    _dates[datapath].Add(date.Date);
                }
            }
        }

        /// <summary>
        /// Adds to Cache, Allows multiple dates to be entered in quick succession (Recommended)
        /// </summary>
        public static void Add(string datapath, List<DateTime> dates)
        {

            if (!string.IsNullOrEmpty(datapath))
            {
                lock (_sync)
                {
                    if (!_dates.ContainsKey(datapath))
                    {
                        _dates[datapath] = new List<DateTime>();
                    }
                    // Appends every day without checking for ones already stored. Lookups use
                    // Contains and Remove deletes every copy, so extra copies don't change their
                    // results.
                    _dates[datapath].AddRange((from d in dates select d.Date));
                }
            }
        }

        public static bool Exists(string datapath, DateTime date) {
            bool exists = false;

            if (!string.IsNullOrEmpty(datapath)) {
                lock (_sync) {
                    
                    exists = _dates.ContainsKey(datapath) ? _dates[datapath].Contains(date.Date) : false;
                }
            }

            return exists;
        }

        public static bool Exists(DateTime date)
        {
            bool exists = false;

            lock (_sync)
            {
                // Searches every path's list, answering whether any data path holds the day.
                exists = _dates.SelectMany(d => d.Value).Contains(date.Date);
            }

            return exists;
        }

        public static void Remove(DateTime date)
        {
            lock (_sync)
            {
                // Removes the day from every path. Keys stay in the dictionary even when their
                // list becomes empty.
                foreach (string dp in _dates.Keys)
                {
                    _dates[dp].RemoveAll(d => d == date.Date);
                }
            }
        }


        /// <summary>
        /// Declared before _dates because static field initializers run in textual order. If it
        /// came after, _dates would be built with a null comparer and fall back to case-sensitive
        /// keys.
        /// </summary>
        private static StringComparer comparer = StringComparer.OrdinalIgnoreCase;
        private static Dictionary<string, List<DateTime>> _dates = new Dictionary<string,List<DateTime>>(comparer);
        private static object _sync = new object();
    }


}
