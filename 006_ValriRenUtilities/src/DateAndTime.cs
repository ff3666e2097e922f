/*
 * Date helpers for weekday tests, Sunday-to-Saturday week bounds, and building copies of a
 * DateTime with new time or date parts.
 */
using System;

namespace ValriRen.Utilities {
    public static class DateAndTime
    {
        #region DATE AND TIME FAR SAVE OPERATIONS
        /// <summary>
        /// Method to return if true is a week day or false if a weekend day
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static bool IsWeekDay(DateTime date)
        {
            bool return_value = false;
            // Both comparisons are evaluated with the non-short-circuit &, so only Saturday and
            // Sunday give false.
            if ( date.DayOfWeek != DayOfWeek.Saturday & date.DayOfWeek != DayOfWeek.Sunday )
            {
                return_value = true;
            }
            return return_value;
        }
        /// <summary>
        /// To return the sunday of the week containing the date specified
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static DateTime GetFirstDayOfWeek(DateTime date)
        {
            DateTime return_value = date;
            // DayOfWeek runs from Sunday = 0 to Saturday = 6, so for a Wednesday (3) the date
            // moves back 3 days to Sunday. The time of day is kept.
            int temp_1 = (int)return_value.DayOfWeek;
            int temp_2 = 0 - temp_1;
            DateTime temp_3 = return_value.AddDays(temp_2);
            return temp_3;
        }
        /// <summary>
        /// To return the last day of the week containing the date specified
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static DateTime GetLastDayOfWeek(DateTime date)
        {
            DateTime return_value = date;
            int temp_1 = (int)return_value.DayOfWeek;
            // Moves forward to Saturday: for a Wednesday (3), 6 - 3 = 3 days on. A Saturday input
            // returns itself.
            int temp_2 = 6 - temp_1;
            DateTime temp_3 = return_value.AddDays(temp_2);
            return temp_3;
        }

        /// <summary>
        /// Keeps the year, month and day and replaces the time. Out-of-range parts throw
        /// ArgumentOutOfRangeException. The result's Kind is Unspecified, whatever the input's was.
        /// </summary>
        public static DateTime DateTimeTime(this DateTime datetime, int hour, int minute,int second, int millisecond)
        {
            return new DateTime(datetime.Year, datetime.Month, datetime.Day, hour, minute, second, millisecond);
        }

        public static DateTime DateTimeTime(this DateTime datetime, int hour, int minute, int second)
        {
            return new DateTime(datetime.Year, datetime.Month, datetime.Day, hour, minute, second);
        }

        public static DateTime DateTimeTime(this DateTime datetime, int hour, int minute)
        {
            return new DateTime(datetime.Year, datetime.Month, datetime.Day, hour, minute,0);
        }

        /// <summary>
        /// Minutes, seconds and milliseconds are all zeroed, so 14:37:12.500 with hour 9 becomes
        /// 09:00:00.000.
        /// </summary>
        public static DateTime DateTimeTime(this DateTime datetime, int hour)
        {
            return new DateTime(datetime.Year, datetime.Month, datetime.Day, hour, 0,0);
        }
        /// <summary>
        /// These overloads are plain static methods, not extensions. They keep the time of day, and
        /// they throw when the kept day does not exist in the new year or month, for example 29
        /// February moved to 2023.
        /// </summary>
        public static DateTime DateTimeDate(DateTime datetime, int year)
        {
            return new DateTime(year, datetime.Month, datetime.Day, datetime.Hour, datetime.Minute, datetime.Second, datetime.Millisecond);
        }
        public static DateTime DateTimeDate(DateTime datetime, int year, int month)
        {
            return new DateTime(year, month, datetime.Day, datetime.Hour, datetime.Minute, datetime.Second, datetime.Millisecond);
        }
        public static DateTime DateTimeDate(DateTime datetime, int year, int month,int day)
        {
            return new DateTime(year, month, day, datetime.Hour, datetime.Minute, datetime.Second, datetime.Millisecond);
        }



        #endregion
    }
}
