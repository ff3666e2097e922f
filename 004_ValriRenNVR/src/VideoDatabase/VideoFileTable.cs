/*
 * Indexes one camera's frame timestamps by month, day, hour and minute, so a timeline can ask
 * which periods hold recordings and which frames fall in a given minute. Convert fills the tables
 * in two steps. It first builds a 60-flag minute array for each clock hour, then stores each array
 * in a per-month VideoFileTableMonthLimited grid at camera index 0, and it records each frame's
 * 1-based list position under its minute key. The Get methods and the first/last day search only
 * read these tables, so before Convert has run they return empty results or a fallback date.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValriRen.NVR.VideoDatabase
{
    public class VideoFileTable
    {
        #region Private Variables
        /// <summary>
        /// These formats build the keys for the three lookup levels; a frame at 2016-02-07 13:05
        /// gives "201602", "2016020713" and "201602071305".
        /// </summary>
        private const string FORMAT_DATE = "yyyyMM";
        private const string FORMAT_DATEHOUR = "yyyyMMddHH";
        private const string FORMAT_DATEHOURMINUTE = "yyyyMMddHHmm";

        //YYYYMM
        private Dictionary<string, VideoFileTableMonthLimited> _image_table = new Dictionary<string,VideoFileTableMonthLimited>();
        //YYYYMMDDHHMM
        private Dictionary<string, List<MinuteFrameInformation>> _minute_framecount = new Dictionary<string, List<MinuteFrameInformation>>();

        /// <summary>
        /// This is the camera count passed to every month grid; the constructor fixes it at 1,
        /// which is why every read and write in this class uses camera index 0.
        /// </summary>
        private int _max_cameras = 0;

        /// <summary>
        /// Holds the same list object that was passed to Convert, replaced on each call.
        /// </summary>
        public List<DateTime> FrameList { get; set; }
        public int CameraID { get; set; }
        #endregion
        #region Constructor
        public VideoFileTable(int camera_id)
        {
            _max_cameras = 1; //currently only used for 1 camera.

            CameraID = camera_id;
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// The first pass builds one 60-flag array per clock hour, so each hour is complete before
        /// the second pass hands its array to the month grid. The tables are not cleared between
        /// calls, so a later call adds to them, and an hour seen again receives a minute array
        /// built only from the new list. An empty list leaves the tables unchanged.
        /// </summary>
        public void Convert(List<DateTime> listof_datetime)
        {
            FrameList = listof_datetime;
            Dictionary<string, bool[]> minutes = new Dictionary<string, bool[]>();

            for (int i = 0; i < listof_datetime.Count; i++)
            {
                string date_key = listof_datetime[i].ToString(FORMAT_DATEHOUR);
                if (!minutes.ContainsKey(date_key)) minutes.Add(date_key, _InitMiniteArray());
                // Several frames in the same minute simply set the same flag again.
                minutes[date_key][listof_datetime[i].Minute] = true;
            }

            for (int i = 0; i < listof_datetime.Count; i++)
            {
                string month_key = listof_datetime[i].ToString(FORMAT_DATE);
                if (!_image_table.ContainsKey(month_key)) _image_table.Add(month_key, new VideoFileTableMonthLimited(_max_cameras) );

                string hour_key = listof_datetime[i].ToString(FORMAT_DATEHOUR);                
                // This runs once per frame, so the same hour array is stored again for every frame
                // in that hour; the grid keeps the array object itself, not a copy.
                _image_table[month_key].Add(listof_datetime[i], 0, minutes[hour_key] );

                string minute_key = listof_datetime[i].ToString(FORMAT_DATEHOURMINUTE);
                if (!_minute_framecount.ContainsKey(minute_key))
                {
                    _minute_framecount[minute_key] = new List<MinuteFrameInformation>();
                }
                MinuteFrameInformation mfi = new MinuteFrameInformation();
                mfi.TimeInformation = listof_datetime[i];
                // Position is the frame's 1-based index in the input list, so the third timestamp
                // gets 3 whatever minute it falls in.
                mfi.Position = (i + 1);
                _minute_framecount[minute_key].Add(mfi);
            }
        }

        /// <summary>
        /// Returns the stored list itself, so a caller that changes it also changes the table; a
        /// minute with no frames gives a new empty list. Seconds and milliseconds of datetime do
        /// not affect the key.
        /// </summary>
        public List<MinuteFrameInformation> GetFrames(DateTime datetime)
        {
            if (_minute_framecount.ContainsKey(datetime.ToString(FORMAT_DATEHOURMINUTE)))
            {
                return _minute_framecount[datetime.ToString(FORMAT_DATEHOURMINUTE)];
            }
            else return new List<MinuteFrameInformation>();
        }

        /// <summary>
        /// Returns the minute flags for the hour of datetime at camera 0; an array of length 0, not
        /// 60, means the month has no entry.
        /// </summary>
        public bool[] GetMinutes(DateTime datetime)
        {
            bool[] result = new bool[0];
            if (_image_table.ContainsKey(datetime.ToString(FORMAT_DATE)))
            {
                result = _image_table[datetime.ToString(FORMAT_DATE)].GetMinutes(datetime, 0);
            }
            return result;
        }
        /// <summary>
        /// Returns 24 hour flags for the day of datetime, or length 0 when the month has no entry.
        /// </summary>
        public bool[] GetHours(DateTime datetime)
        {
            bool[] result = new bool[0];
            if (_image_table.ContainsKey(datetime.ToString(FORMAT_DATE)))
            {
                result = _image_table[datetime.ToString(FORMAT_DATE)].GetHours(datetime, 0);
            }
            return result;
        }
        /// <summary>
        /// Returns the month's 32 day flags, where index 0 is the 1st; date-based Adds never reach
        /// the last slot.
        /// </summary>
        public bool[] GetDays(DateTime datetime)
        {
            bool[] result = new bool[0];
            if (_image_table.ContainsKey(datetime.ToString(FORMAT_DATE)))
            {
                result = _image_table[datetime.ToString(FORMAT_DATE)].GetDays();
            }
            return result;
        }
        public DateTime GetFirstDay()
        {
            return _GetFirstOrLastDay(true);
        }
        public DateTime GetLastDay()
        {
            return _GetFirstOrLastDay(false);
        }
        /// <summary>
        /// Finds the earliest day with recordings when firstday is true, or the latest when it is
        /// false. It scans years, then months within the found year, then days within the found
        /// month, moving by direction. With no months stored it returns the value DateTimeTime
        /// built from DateTime.Now; if any scan leaves its range it returns DateTime.Now.
        /// </summary>
        public DateTime _GetFirstOrLastDay(bool firstday)
        {
            int direction = firstday ? 1 : -1;
            DateTime result 
                = ValriRen.Utilities.DateAndTime.DateTimeTime(DateTime.Now, 0, 0, 0, 0);
            if (_image_table.Count > 0)
            {
                List<string> years = new List<string>();
                List<string> months = new List<string>();
                //keys are like: 201602
                foreach (string key in _image_table.Keys)
                {
                    if (key.Length == FORMAT_DATE.Length)//fix exception on test machine which had something other than a number in data folder
                    {
                        years.Add(key.Substring(0, 4));
                        months.Add(key.Substring(4, 2));
                    }
                }

                // The step runs before the check, so the first year tested is 1901 for the
                // earliest search and 2199 for the latest.
                int int_year = firstday ? 1900 : 2200;//if we search to year 2200 through the years and can't find a year in the table then there's no data on this computer
                bool outOfRange = false;
                do
                {
                    int_year += direction;
                    if (int_year > 2200) outOfRange = true;
                    if (int_year < 1900) outOfRange = true;

                } while (!years.Contains(int_year.ToString()) && !outOfRange);

                // The month search only accepts months recorded in the year found, so the later
                // month-table lookup finds that year-month key.
                if (!outOfRange)//got the year
                {
                    result = ValriRen.Utilities.DateAndTime.DateTimeDate( result, int_year);//set the default.

                    // The month starts one step outside 1..12, so the first test is January
                    // (earliest) or December (latest); single digits are zero-padded, so month 2
                    // of 2016 builds the key "201602".
                    int int_month = firstday ? 0 : 13;
                    string str_month = string.Empty;
                    do
                    {
                        int_month += direction;
                        if (int_month > 12) outOfRange = true;
                        if (int_month < 1) outOfRange = true;

                        str_month = int_month.ToString().Length < 2 ? "0" + int_month.ToString() : int_month.ToString();

                    } while (!_image_table.ContainsKey(int_year.ToString() + str_month) && !outOfRange);

                    if (!outOfRange)//got the month
                    {
                        // Lowers the day before the year and month are moved, so the day carried
                        // forward exists in the target month; for example a current day of 31
                        // becomes 29 when the found month is February 2016.
                        if (result.Day > DateTime.DaysInMonth(int_year, int_month))
                            result = ValriRen.Utilities.DateAndTime.DateTimeDate(result, result.Year, result.Month, DateTime.DaysInMonth(int_year, int_month));
                        
                        result = ValriRen.Utilities.DateAndTime.DateTimeDate(result, int_year, int_month);
                        // For the latest search the day starts at the month length plus one, so
                        // the first day tested is the last day of the month, for example 29 for
                        // February 2016.
                        int int_day = firstday ? 0 : DateTime.DaysInMonth(result.Year, result.Month) + 1;
                        bool day_validated = false;
                        do
                        {
                            int_day += direction;
                            if (int_day > 31) //make sure we are not above a valid day of the month.
                            {
                                outOfRange = true;
                            }

                            if (firstday)
                            {
                                if (int_day > DateTime.DaysInMonth(result.Year, result.Month)) //make sure we are not above a valid day of the month.
                                {
                                    outOfRange = true;
                                }
                            }
                            else
                            {
                                if (int_day > DateTime.DaysInMonth(result.Year, result.Month))
                                {
                                    int_day--;
                                }
                            }

                            if (int_day < 1) outOfRange = true;

                            if (!outOfRange)
                                result = ValriRen.Utilities.DateAndTime.DateTimeDate(result, int_year, int_month, int_day);

                            // day_validated is true while the loop must continue, that is, while
                            // the day is in range but has no images; the range check comes first,
                            // so the month table is never read for an invalid day.
                            day_validated = (!outOfRange && !_image_table[result.ToString(FORMAT_DATE)].DayHasImages(result));

                        } while (day_validated);

                        if (!outOfRange)
                        {
                            result = ValriRen.Utilities.DateAndTime.DateTimeDate(result, int_year, int_month, int_day);
                        }
                    }
                }

                // A scan that ran off its range ends here with the full current date and time,
                // unlike the empty-table case.
                if (outOfRange) result = DateTime.Now;
            }

            return result;
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Holds one false flag per minute of an hour; Convert makes a new array for each hour key,
        /// so hours never share an array.
        /// </summary>
        private bool[] _InitMiniteArray()
        {
            bool[] result = new bool[60];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = false;
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Grid of recording flags for one month: 32 day slots indexed by day of month minus one,
        /// each holding a 24-by-camera array of Hours with 60 minute flags. Enabled says whether a
        /// level has recordings. Cached only records whether Enabled or Minutes was ever assigned,
        /// so a false that was assigned can be told apart from one that was never set.
        /// </summary>
        [Serializable]
        public class VideoFileTableMonthLimited
        {
            #region Private Class
            [Serializable]
            private class Hours
            {
                #region Properties
                private bool[] _Minutes;

                public bool Enabled
                {
                    get { return _Enabled; }
                    // Any assignment, even of the current value, marks the level as cached.
                    set { _Enabled = value; Cached = true; }
                }

                public bool[] Minutes
                {
                    get
                    {
                        return _Minutes;
                    }
                    set
                    {
                        _Minutes = value;
                        MinutesCached = true;
                    }
                }

                public bool Cached { get; set; }
                public bool MinutesCached { get; set; }

                private bool _Enabled = false;
                #endregion
                #region Constructor
                public Hours(bool enabled)
                {
                    // Construction writes the fields directly and fills Minutes through its
                    // getter, so it sets neither Cached nor MinutesCached.
                    Cached = false;
                    _Minutes = new bool[60];
                    _Enabled = enabled;
                    for (int i = 0; i < 60; i++)
                    {
                        Minutes[i] = false;
                    }
                }
                #endregion
            }

            private class Days
            {
                #region Properties
                private bool _Enabled = false;
                public bool Enabled 
                {
                    get { return _Enabled; }
                    set { _Enabled = value; Cached = true; }
                }
                /// <summary>
                /// Indexed as [hour, camera] and sized 24 by the camera count in _ImageTable.
                /// </summary>
                public Hours[,] Hours { get; set; } 

                public bool Cached { get; set; }
                #endregion
                #region Constructor
                public Days()
                {
                    Cached = false;
                }
                #endregion
            }
            #endregion

            #region Private Variables
            /// <summary>
            /// The constructor overwrites _max_cameras and refills _days, and _days keeps 32 slots
            /// whatever the length of the month.
            /// </summary>
            private int _max_cameras = 32;
            private Days[] _days = new Days[32];
            #endregion
            #region Constructor
            public VideoFileTableMonthLimited(int max_cameras)
            {
                _ImageTable(max_cameras);
            }
            #endregion
            #region Private Methods
            /// <summary>
            /// Rebuilds every day, hour and camera entry with all flags false and uncached, so
            /// calling this on a filled grid discards its contents.
            /// </summary>
            public void _ImageTable(int max_cameras)
            {
                _max_cameras = max_cameras;
                for (int day = 0; day < _days.Length; day++)
                {
                    _days[day] = new Days();
                    _days[day].Hours = new Hours[24, _max_cameras];
                    for (int camera = 0; camera < _max_cameras; camera++)
                    {
                        for (int hour = 0; hour < 24; hour++)
                        {
                            _days[day].Hours[hour, camera] = new Hours(false);
                        }
                    }
                }
            }

            public int GetMaximumCameras()
            {
                return _max_cameras;
            }

            private bool _IsAnyTrue(bool[] data)
            {
                bool result = false;
                for (int i = 0; i < data.Length; i++)
                {
                    if (data[i])
                    {
                        result = true;
                        break;
                    }
                }
                return result;
            }

            private bool _IsAnyTrue(bool[,] data)
            {
                bool result = false;
                for (int i = 0; i <= data.GetUpperBound(0); i++)
                {
                    for (int j = 0; j <= data.GetUpperBound(1); j++)
                    {
                        if (data[i, j])
                        {
                            result = true;
                            // The break leaves only the inner loop, but result never goes back to
                            // false, so the answer is unchanged.
                            break;
                        }
                    }
                }
                return result;
            }
            #endregion
            #region Public Method
            /// <summary>
            /// Copies day flags in order from the 1st. Entries beyond 32 are ignored, and days past
            /// the end of a shorter array keep their old flags.
            /// </summary>
            public void Add(bool[] days)
            {
                for (int i = 0; i < days.Length; i++)
                {
                    if (i < _days.Length) _days[i].Enabled = days[i];
                }
            }
            /// <summary>
            /// The day flag comes from the whole [hour, camera] grid, including cells that are then
            /// clipped away; a 30-by-2 grid on a one-camera month writes only hours 0 to 23 of
            /// camera 0.
            /// </summary>
            public void Add(DateTime date, bool[,] hours)
            {
                int day = date.Day - 1;
                _days[day].Enabled = _IsAnyTrue(hours);

                int camera_max = hours.GetUpperBound(1) + 1;
                if (camera_max > _max_cameras) camera_max = _max_cameras;
                int hour_max = hours.GetUpperBound(0) + 1;
                if (hour_max > 24) hour_max = 24;

                for (int camera = 0; camera < camera_max; camera++)
                {
                    for (int hour = 0; hour < hour_max; hour++)
                    {
                        _days[day].Hours[hour, camera].Enabled = hours[hour, camera];
                    }
                }
            }
            /// <summary>
            /// The day flag is recomputed from this one camera's hours, which replaces any value
            /// set for other cameras. camera must be below GetMaximumCameras().
            /// </summary>
            public void Add(DateTime date, bool[] hours, int camera)
            {
                int day = date.Day - 1;
                _days[day].Enabled = _IsAnyTrue(hours);

                int hour_max = hours.GetUpperBound(0) + 1;
                if (hour_max > 24) hour_max = 24;

                for (int hour = 0; hour < hour_max; hour++)
                {
                    _days[day].Hours[hour, camera].Enabled = hours[hour];
                }
            }

            /// <summary>
            /// The hour is always marked enabled, while the day flag follows the minute flags, so
            /// an all-false array leaves an enabled hour in a disabled day, and GetHours and
            /// GetMinutes report that hour as empty. The array is kept by reference.
            /// </summary>
            public void Add(DateTime date, int camera, bool[] minute)
            {
                int day = date.Day - 1;
                int hour = date.Hour;

                _days[day].Enabled = _IsAnyTrue(minute);
                _days[day].Hours[hour, camera].Enabled = true;
                _days[day].Hours[hour, camera].Minutes = minute;
                _days[day].Hours[hour, camera].MinutesCached = true;
            }

            /// <summary>
            /// Returns a new copy, so changing the result does not touch the grid.
            /// </summary>
            public bool[] GetDays()
            {
                bool[] result = new bool[_days.Length];
                for (int i = 0; i < _days.Length; i++)
                {
                    result[i] = _days[i].Enabled;
                }
                return result;
            }
            /// <summary>
            /// Returns true only when all 32 slots have had Enabled assigned; because date-based
            /// Adds never reach the 32nd slot, this needs a 32-entry Add(bool[]).
            /// </summary>
            public bool AreDaysCached()
            {
                bool result = true;
                for (int i = 0; i < _days.Length; i++)
                {
                    result = _days[i].Cached;
                    if (!result)
                    {
                        break;
                    }
                }
                return result;
            }
            public bool AreDaysCached(DateTime date)
            {
                return _days[date.Day - 1].Cached;
            }
            /// <summary>
            /// All 24 flags come back false when the day itself is not enabled, whatever the hour
            /// entries hold.
            /// </summary>
            public bool[] GetHours(DateTime date, int camera)
            {
                int day = date.Day - 1;
                bool[] result = new bool[24];
                if (_days[day].Enabled)
                {
                    for (int i = 0; i < result.Length; i++)
                    {
                        result[i] = _days[day].Hours[i, camera].Enabled;
                    }
                }
                return result;
            }
            /// <summary>
            /// Returns false unless the day was assigned and all 24 hours of that camera had
            /// Enabled assigned.
            /// </summary>
            public bool AreHoursCached(DateTime date, int camera)
            {
                bool result = false;
                int day = date.Day - 1;
                if (_days[day].Cached)
                {
                    for (int i = 0; i <= _days[day].Hours.GetUpperBound(0); i++)
                    {
                        result = _days[day].Hours[i, camera].Cached;
                        if (!result)
                        {
                            break;
                        }
                    }
                }
                return result;
            }

            /// <summary>
            /// Returns the stored array itself when both the day and the hour are enabled;
            /// otherwise it returns a new array of 60 false flags.
            /// </summary>
            public bool[] GetMinutes(DateTime date, int camera)
            {
                int day = date.Day - 1;
                int hour = date.Hour;

                bool[] result = new bool[60];

                if (_days[day].Enabled)
                {
                    if (_days[day].Hours[hour, camera].Enabled)
                    {
                        result = _days[day].Hours[hour, camera].Minutes;
                    }
                }
                return result;
            }
            public bool AreMinutesCached(DateTime date, int camera)
            {
                bool result = false;
                int day = date.Day - 1;
                int hour = date.Hour;

                if (_days[day].Cached)
                {
                    result = _days[day].Hours[hour, camera].MinutesCached;
                }
                return result;
            }

            public bool DayHasImages(DateTime date)
            {
                bool result = false;
                result = GetDays()[date.Day - 1];
                return result;
            }
            /// <summary>
            /// Returns false when the day is disabled, because GetHours then reports no hours.
            /// </summary>
            public bool HourHasImages(DateTime date, int camera)
            {
                bool result = false;
                result = GetHours(date, camera)[date.Hour];
                return result;
            }

            /// <summary>
            /// Checks cameras 0 up to the month's camera count and stops at the first one with
            /// images in that hour.
            /// </summary>
            public bool HourHasImages(DateTime date)
            {
                bool result = false;
                for (int i = 0; i < _max_cameras; i++)
                {
                    result = HourHasImages(date, i);
                    if (result)
                    {
                        break;
                    }
                }
                return result;
            }

            /// <summary>
            /// Only same-day ranges are checked; otherwise false. E.g. 10:30 to 12:10 tests hours
            /// 10, 11 and 12.
            /// </summary>
            public bool HourHasImages(DateTime from_date, DateTime to_date, int camera)
            {
                bool result = false;
                if (to_date.Date == from_date.Date && to_date >= from_date)
                {
                    int hours = to_date.Hour - from_date.Hour;
                    for (int hour = 0; hour <= hours; hour++)
                    {
                        result = (HourHasImages(from_date.AddHours(hour), camera));
                        if (result)
                        {
                            break;
                        }
                    }
                }
                return result;
            }

            public bool MinuteHasImages(DateTime date, int camera)
            {
                bool result = false;
                result = GetMinutes(date, camera)[date.Minute];
                return result;
            }

            public bool MinuteHasImages(DateTime from_date, DateTime to_date, int camera)
            {
                bool result = false;
                if (to_date.Date == from_date.Date && to_date >= from_date)
                {
                    // Every clock minute the range touches is tested, from the start minute to the
                    // end minute inclusive.
                    int minutes = (to_date.Hour * 60 + to_date.Minute) - (from_date.Hour * 60 + from_date.Minute);
                    // For example, 10:58:30 to 11:01:10 gives 661 - 658 = 3, so minutes 0 to 3 are
                    // added and 10:58, 10:59, 11:00 and 11:01 are tested.
                    for (int minute = 0; minute <= minutes; minute++)
                    {
                        result = (MinuteHasImages(from_date.AddMinutes(minute), camera));
                        if (result)
                        {
                            break;
                        }
                    }
                }
                return result;
            }

            /// <summary>
            /// With the defaults, {true, false, true} becomes "1,0,1"; a delimiter is added only
            /// after the text so far is non-empty.
            /// </summary>
            public string ToString(bool[] b, string delimiter, string true_text, string false_text)
            {
                string result = string.Empty;
                for (int i = 0; i < b.Length; i++)
                {
                    if (!string.IsNullOrEmpty(result)) result += delimiter;
                    result += (b[i]) ? true_text : false_text;
                }
                return result;
            }
            public string ToString(bool[] b)
            {
                return ToString(b, ",", "1", "0");
            }

            /// <summary>
            /// Each piece is true only if it equals true_text; false_text is not consulted, so any
            /// other piece reads as false. "1,0,1" gives {true, false, true}, and an empty string
            /// gives one false entry.
            /// </summary>
            public bool[] FromString(string delimited_string, string delimiter, string true_text, string false_text)
            {
                bool[] result = new bool[0];
                string[] split = delimited_string.Split(new string[] { delimiter }, StringSplitOptions.None);
                result = new bool[split.Length];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = false;
                    if (split[i] == true_text) result[i] = true;
                }
                return result;
            }
            public bool[] FromString(string delimited_string)
            {
                return FromString(delimited_string, ",", "1", "0");
            }

            /// <summary>
            /// Walks from the end toward the start and overwrites result at each true flag, so the
            /// last write is the lowest index; {false, true, false, true} gives 1, and an array
            /// with no true flag gives -1.
            /// </summary>
            private int _GetLowestIndexTrue(bool[] time)
            {
                int result = -1;
                for (int i = time.Length-1; i >= 0; i--)
                {
                    if (time[i]) result = i;
                }
                return result;
            }

            /// <summary>
            /// Compares date level by level with this month's earliest recording for one camera: a
            /// later day gives true, a later hour on the oldest day gives true, and in the oldest
            /// hour the minute must be strictly later. Only the day of the month is compared. With
            /// the oldest recording on the 5th at 09:15, 5th 09:20 gives true, while 5th 09:15 and
            /// the 4th give false. If no day is recorded, or the camera has no hour on the oldest
            /// day, the result is false.
            /// </summary>
            public bool IsOnOrAfterOldestTimeWithRecording(DateTime date, int camera)
            {
                bool result = false;
                //first find the day number of the oldest recording
                int oldest_day = _GetLowestIndexTrue(GetDays());
                if (oldest_day > -1)
                {
                    if (date.Day >= (oldest_day + 1))
                    {
                        if (date.Day == (oldest_day + 1))
                        {
                            //now the hour
                            int oldest_hour = _GetLowestIndexTrue(GetHours(date, camera));
                            if (oldest_hour > -1)
                            {
                                if (date.Hour >= oldest_hour)
                                {
                                    if (date.Hour == oldest_hour)
                                    {
                                        int oldest_minute = _GetLowestIndexTrue(GetMinutes(date, camera));
                                        if (oldest_minute > -1)
                                        {
                                            result = (date.Minute > oldest_minute);
                                        }
                                    }
                                    else result = true;
                                }
                            }
                        }
                        else result = true;
                    }
                }
                return result;
            }
            #endregion
        }

        /// <summary>
        /// Convert sets Position to the frame's 1-based index in its input list; the defaults are
        /// DateTime's default value and 0.
        /// </summary>
        public class MinuteFrameInformation
        {
            #region Constructor
            public MinuteFrameInformation()
            {
                this.TimeInformation = new DateTime();
                this.Position = 0;
            }
            #endregion
            #region Public Properties
            public DateTime TimeInformation { get; set; }
            public int Position { get; set; }
            #endregion
        }
    }
}
