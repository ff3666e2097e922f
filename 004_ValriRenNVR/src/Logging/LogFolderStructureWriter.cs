/*
 * Writes log batches into a year/month/day/hour folder tree with one text file per minute, and
 * removes files and folders older than a given age. Write appends a whole batch to the file for
 * the current minute. Delete walks backwards from the cutoff time one minute at a time, deleting
 * each minute file it finds and each folder it finds empty. When the folder for the current year,
 * month, day or hour is missing, it jumps straight to the end of the one before. The walk ends
 * once it goes back to 1980.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace ValriRen.NVR.Logging
{
    public class LogFolderStructureWriter : ILogWriter
    {
        /// <summary>
        /// Tells _DeleteOutsideTimeSpan how far to step back after one check: a missing level skips
        /// the rest of that level.
        /// </summary>
        private enum DeleteNotFoundResult
        {
            YearNotFound,
            MonthNotFound,
            DayNotFound,
            HourNotFound,
            MinuteNotFound,
            MinuteDeleted
        };
        /// <summary>
        /// Drains the given queue, so the caller's queue is empty afterwards.
        /// </summary>
        public void Write(string folder, Queue<LoggingBase.LogActivity> activity)
        {
            // build the folder structure
            // c:/logs/year/month/day/hour/minute.txt
            DateTime now = DateTime.Now;
            // Folder names have no zero padding: month 3 gives "3" and hour 9 gives "9".
            string year_folder = Path.Combine(folder, now.Year.ToString());
            string month_folder = Path.Combine(year_folder, now.Month.ToString());
            string day_folder = Path.Combine(month_folder, now.Day.ToString());
            string hour_folder = Path.Combine(day_folder, now.Hour.ToString());

            if (!Directory.Exists(hour_folder)) Directory.CreateDirectory(hour_folder);

            // PadLeft(2) pads with a space, so minute 5 gives "Minute  5.txt" and minute 42 gives
            // "Minute 42.txt"; _DeleteDateFolder builds the same name and must stay in step with
            // it.
            string minute_file = Path.Combine(hour_folder, "Minute " + now.Minute.ToString().PadLeft(2) + ".txt");

            string to_write = string.Empty;
            while (activity.Count > 0)
            {
                to_write += activity.Dequeue().ToString() + System.Environment.NewLine;
            }
            // FileMode.Append creates the file if needed and adds to it, so several ticks within
            // one minute go into the same file.
            using (FileStream fs = new FileStream(minute_file, FileMode.Append))
            {
                StreamWriter sw = new StreamWriter(fs);
                sw.Write(to_write);
                sw.Close();
            }
        }

        /// <summary>
        /// Starts at now minus t and steps backwards until the year is no longer above 1980.
        /// Example: if hour folder 14 is missing when checking 14:07, the next check is at 13:59;
        /// if the day folder is missing, it is 23:59 of the previous day.
        /// </summary>
        private void _DeleteOutsideTimeSpan(string log_folder, TimeSpan t, out string error)
        {
            DateTime timestamp = DateTime.Now.Subtract(t);            
            do
            {
                DeleteNotFoundResult result = _DeleteDateFolder(log_folder, timestamp, out error);
                switch (result)
                {
                    case DeleteNotFoundResult.YearNotFound:
                        timestamp = timestamp.AddYears(-1);
                        // Jumps to the last minute of the previous year, so each year without a
                        // folder costs one step.
                        timestamp = new DateTime(timestamp.Year, 12, 31, 23, 59, 0);
                        break;
                    case DeleteNotFoundResult.MonthNotFound:
                        timestamp = timestamp.AddMonths(-1);
                        // DaysInMonth picks the real last day, such as 29 for a leap February, so
                        // the DateTime constructor always gets a valid date.
                        timestamp = new DateTime(timestamp.Year, timestamp.Month, DateTime.DaysInMonth(timestamp.Year, timestamp.Month), 23, 59, 0);
                        break;
                    case DeleteNotFoundResult.DayNotFound:
                        timestamp = timestamp.AddDays(-1);
                        timestamp = new DateTime(timestamp.Year, timestamp.Month, timestamp.Day, 23, 59, 0);
                        break;
                    case DeleteNotFoundResult.HourNotFound:
                        timestamp = timestamp.AddHours(-1);
                        timestamp = new DateTime(timestamp.Year, timestamp.Month, timestamp.Day, timestamp.Hour, 59, 0);
                        break;
                    case DeleteNotFoundResult.MinuteNotFound:
                        timestamp = timestamp.AddMinutes(-1);
                        break;
                    // After a file is deleted or an empty folder is removed, the walk moves back
                    // one minute; the next check then finds the folder gone and jumps a whole
                    // level.
                    case DeleteNotFoundResult.MinuteDeleted:
                        timestamp = timestamp.AddMinutes(-1);
                        break;
                }
            } while (timestamp.Year > 1980);            
        }

        /// <summary>
        /// Checks one timestamp from the year down. At each level, a missing folder returns the
        /// matching NotFound value, and an existing but empty folder is deleted and returns
        /// MinuteDeleted. For year, month and day only subfolders count as content; for the hour
        /// folder only files count.
        /// </summary>
        private DeleteNotFoundResult _DeleteDateFolder(string log_folder, DateTime delete_date, out string error)
        {
            error = string.Empty;
            DeleteNotFoundResult result = DeleteNotFoundResult.MinuteDeleted;
            // check to see if anything left at this directory
            // c:/logs/year/month/day/hour/minute
            string year_folder = Path.Combine(log_folder, delete_date.Year.ToString());
            if (_DirectoryExists(year_folder))
            {
                if (Directory.GetDirectories(year_folder).Length != 0)
                {
                    string month_folder = Path.Combine(year_folder, delete_date.Month.ToString());
                    if (_DirectoryExists(month_folder))
                    {
                        if (Directory.GetDirectories(month_folder).Length != 0)
                        {
                            string day_folder = Path.Combine(month_folder, delete_date.Day.ToString());
                            if (_DirectoryExists(day_folder))
                            {
                                if (Directory.GetDirectories(day_folder).Length != 0)
                                {
                                    string hour_folder = Path.Combine(day_folder, delete_date.Hour.ToString());
                                    if (_DirectoryExists(hour_folder))
                                    {
                                        if (Directory.GetFiles(hour_folder).Length != 0)
                                        {
                                            string minute_file = Path.Combine(hour_folder, "Minute " + delete_date.Minute.ToString().PadLeft(2) + ".txt");
                                            if (File.Exists(minute_file))
                                            {
                                                try
                                                {
                                                    File.Delete(minute_file);
                                                }
                                                catch (Exception ex)
                                                {                                                    
                                                    // A failed file delete still returns MinuteDeleted,
                                                    // so the walk moves on and the message goes back in
                                                    // error.
                                                    error += "Failed Delete : " + minute_file + ", " + ex.Message;                                                    
                                                }
                                            }
                                            else
                                            {
                                                result = DeleteNotFoundResult.MinuteNotFound;
                                            }
                                        }
                                        else
                                        {
                                            _DeleteFolder(hour_folder, out error);
                                        }
                                    }
                                    else
                                    {
                                        result = DeleteNotFoundResult.HourNotFound;
                                    }
                                }
                                else
                                {
                                    _DeleteFolder(day_folder, out error);
                                }
                            }
                            else
                            {
                                result = DeleteNotFoundResult.DayNotFound;
                            }
                        }
                        else
                        {
                            _DeleteFolder(month_folder, out error);
                        }
                    }
                    else
                    {
                        result = DeleteNotFoundResult.MonthNotFound;
                    }

                }
                else
                {
                    _DeleteFolder(year_folder, out error);
                }
            }
            else
            {
                result = DeleteNotFoundResult.YearNotFound;
            }
            return result;
        }
        
        /// <summary>
        /// Directory.Delete without the recursive flag only removes an empty folder; any failure
        /// comes back as text in error instead of being thrown.
        /// </summary>
        private static void _DeleteFolder( string folder, out string error )
        {
            error = string.Empty;
            try
            {
                Directory.Delete(folder);
            }
            catch (Exception ex)
            {
                error += "Failed folder delete : " + folder + ", " + ex.Message;
            }
        }

        private static bool _DirectoryExists(string path)
        {
            bool result = false;
            result = Directory.Exists(path);

            return result;
        }

        /// <summary>
        /// Log matches and enables writers by this name, so it has to differ from the names of
        /// other writers.
        /// </summary>
        public string GetName()
        {
            return "FileFolderLogWriterReader";
        }

        /// <summary>
        /// older_than is measured back from the current time.
        /// </summary>
        public void Delete(string folder, TimeSpan older_than, out string error)
        {
            this._DeleteOutsideTimeSpan(folder, older_than, out error);
        }
    }
}
