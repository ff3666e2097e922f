/*
 * Buffers log entries in memory and hands them to registered writers on a background timer.
 * Callers add entries through the WriteTo methods, which check a per-type enable flag and enqueue
 * under _activity_save_sync. Every 100 ms the timer callback swaps the queue out and gives each
 * enabled writer a copy of every entry for the system log folder and the Application entries for
 * the application log folder. About every five minutes it also asks each enabled writer to delete
 * old files. Table entries skip the queue and go straight to the shared TableLog, and crash
 * entries are written to a text file at once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Linq;

using ValriRen.Utilities.Logging;
using System.IO;

namespace ValriRen.NVR.Logging
{
    public class Log
    {
        /// <summary>
        /// Shared table store filled by WriteToTableLog and the queue-length rows, and read by
        /// TableLogAccessDefault.
        /// </summary>
        public static ValriRen.NVR.Utilities.TableLog StaticTableLog = null;
 
        /// <summary>
        /// Enable flag for each LogActivityType name; a name with no entry counts as disabled.
        /// </summary>
        private static ConcurrentDictionary<string, bool> _EnableLogging  = null;        
        /// <summary>
        /// Enable flag for each writer name, as returned by GetName; the timer skips a writer
        /// without a true entry.
        /// </summary>
        private static ConcurrentDictionary<string, bool> _enable_writers = null;
        private static List<ILogWriter> _writers = null;
        private static object _sync_logenable = null;
        /// <summary>
        /// Entries waiting for the next timer tick; every access takes _activity_save_sync.
        /// </summary>
        private static Queue<LoggingBase.LogActivity> _activity_to_save = null;
        private static Timer _t_activity_save = null;
        /// <summary>
        /// Holds 1 while a timer callback runs, set with Interlocked so that an overlapping tick
        /// returns at once.
        /// </summary>
        private static int _activity_isbusy = 0;
        private static object _activity_save_sync = null;
        /// <summary>
        /// Starts at load time, so the first deletion pass runs about five minutes after the class
        /// is first used.
        /// </summary>
        private static DateTime _activity_last_delete = DateTime.Now;
        private static DateTime _app_activity_last_delete = DateTime.Now;
        private static DateTime _activity_last_statedump = DateTime.Now;
        /// <summary>
        /// Timer due time and period in milliseconds.
        /// </summary>
        private static int _activity_save_interval = 100;
        private static string _folder_debug_logs = string.Empty;
        private static string _folder_app_logs = string.Empty;
        /// <summary>
        /// Default age past which system log files are deleted: 15 minutes.
        /// </summary>
        private static TimeSpan _activity_save_delete_timespan = new TimeSpan(0,15,0);
        /// <summary>
        /// Default age past which application log files are deleted: 120 days.
        /// </summary>
        private static TimeSpan _app_activity_save_delete_timespan = new TimeSpan(120, 0, 0, 0);
        private static TimeSpan _statedump_timespan = new TimeSpan(0, 0, 5, 0);
        private const string KEY_ACTIVITY_GENERAL = "General";
        
        /// <summary>
        /// Creates the shared state and starts the save timer, then disables every activity type
        /// except Table and Application.
        /// </summary>
        static Log()
        {
            // enable logging dictionary
            _EnableLogging          = new ConcurrentDictionary<string,bool>();
            _enable_writers         = new ConcurrentDictionary<string, bool>();
            _writers                = new List<ILogWriter>();
            _sync_logenable         = new object();
            _activity_to_save       = new Queue<LoggingBase.LogActivity>();
            _activity_save_sync     = new object();
            Log.StaticTableLog = new ValriRen.NVR.Utilities.TableLog();

            Constants c = new Constants();
            
            _folder_debug_logs      = c.APPLICATION.FOLDERS.SYSTEM_LOGS_FOLDER;            
            _folder_app_logs        = c.APPLICATION.FOLDERS.APPLICATION_LOGS_FOLDER;
            _t_activity_save        = new Timer(new TimerCallback(_t_file_save_cb));            
            _t_activity_save.Change(_activity_save_interval, _activity_save_interval);

            // Every name in LogActivityType gets an explicit false, so later EnableLog calls only
            // switch keys that already exist.
            string[] al_names = Enum.GetNames(typeof(LoggingBase.LogActivityType));
            for (int i = 0; i < al_names.Length; i++)
            {
                _EnableLogging[al_names[i]] = false;
            }
            // Table and Application start enabled, and both EnableLog overloads refuse to change
            // them, so these two stay on.
            _EnableLogging[LoggingBase.LogActivityType.Table.ToString()] = true;
            _EnableLogging[LoggingBase.LogActivityType.Application.ToString()] = true;
        }
        /// <summary>
        /// Returns the system log retention span, read under the lock. It is rebuilt from days,
        /// hours, minutes and seconds, so milliseconds are dropped: a span of 2.5 seconds comes
        /// back as 2 seconds.
        /// </summary>
        private static TimeSpan _GetFileActgivityDeleteTimeSpan()
        {
            TimeSpan result = new TimeSpan();
            lock (_activity_save_sync)
            {
                result = new TimeSpan(_activity_save_delete_timespan.Days, _activity_save_delete_timespan.Hours, _activity_save_delete_timespan.Minutes, _activity_save_delete_timespan.Seconds);
            }
            return result;
        }

        /// <summary>
        /// Same as the method above, for the application log retention span.
        /// </summary>
        private static TimeSpan _GetApplicationFileActgivityDeleteTimeSpan()
        {
            TimeSpan result = new TimeSpan();
            lock (_activity_save_sync)
            {
                result = new TimeSpan(_app_activity_save_delete_timespan.Days, _app_activity_save_delete_timespan.Hours, _app_activity_save_delete_timespan.Minutes, _app_activity_save_delete_timespan.Seconds);
            }
            return result;
        }

        /// <summary>
        /// The busy flag makes a tick return at once while an earlier one still runs, so writes and
        /// deletion passes never overlap.
        /// </summary>
        private static void _t_file_save_cb(object state)
        {
            string error = string.Empty;
            if (Interlocked.CompareExchange(ref _activity_isbusy, 1, 0) == 0)
            {                
                Queue<LoggingBase.LogActivity> queue_to_save = new Queue<LoggingBase.LogActivity>();
                // The pending queue is copied and cleared inside the lock, so callers wait only
                // for the copy and never for file writes. When more than 5000 entries are pending,
                // all of them are discarded instead, and that tick writes nothing.
                lock (_activity_save_sync)
                {
                    // just to keep memory from gettting to high.
                    if (_activity_to_save.Count > 5000) _activity_to_save.Clear();

                    if (_activity_to_save.Count > 0)
                    {
                        queue_to_save = new Queue<LoggingBase.LogActivity>(_activity_to_save);
                        _activity_to_save.Clear();
                    }
                }
                if (queue_to_save.Count > 0)
                {
                    // A writer gets entries only if its name is flagged true in _enable_writers;
                    // AddWriter sets that flag.
                    foreach (ILogWriter writer in _writers.Where(w => _enable_writers.TryGetValue(w.GetName(), out bool enabled) && enabled))
                    {
                        try
                        {
                            // The Application subset is rebuilt for each writer because a writer
                            // may drain the queue it is given, as LogFolderStructureWriter.Write
                            // does.
                            Queue<LoggingBase.LogActivity> queue_to_save_app = new Queue<LoggingBase.LogActivity>(queue_to_save.Where(a => a.ActivityType == LoggingBase.LogActivityType.Application.ToString()));
                            
                            // Each writer gets its own copy of the full batch, Application entries
                            // included, so one writer emptying it leaves the batch intact for the
                            // next.
                            writer.Write(_folder_debug_logs, new Queue<LoggingBase.LogActivity>(queue_to_save));
                            if (queue_to_save_app.Count > 0)
                                writer.Write(_folder_app_logs, queue_to_save_app);
                        }
                        catch(Exception ex)
                        {
                            // A failing writer is reported through the normal Error path, so the
                            // message is kept only if Error logging is enabled, and it is saved on
                            // a later tick; the other writers still run.
                            error = ex.Message;
                            WriteToLog(writer.GetName(), LoggingBase.LogActivityType.Error, "Logging", error);
                        }
                    }
                }

                // delete old files
                if (Math.Abs(DateTime.Now.Subtract(_activity_last_delete).TotalMinutes) >= 5)
                {
                    // This pass runs when five or more minutes have passed since the last one;
                    // Math.Abs means a clock moved back by five minutes also triggers it.
                    foreach (ILogWriter writer in _writers.Where(w => _enable_writers.TryGetValue(w.GetName(), out bool enabled) && enabled))
                    {
                        try
                        {
                            // Spans are read through the locked getters for each writer, so a
                            // change made with the SetOldest methods applies on the next pass.
                            TimeSpan activity_timespan = _GetFileActgivityDeleteTimeSpan();
                            writer.Delete(_folder_debug_logs, activity_timespan, out error);
                            if( !string.IsNullOrEmpty( error ) ) WriteToLog(writer.GetName(), LoggingBase.LogActivityType.Error, "Logging", error);

                            activity_timespan = _GetApplicationFileActgivityDeleteTimeSpan();
                            writer.Delete(_folder_app_logs, activity_timespan, out error);
                            if( !string.IsNullOrEmpty( error ) ) WriteToLog(writer.GetName(), LoggingBase.LogActivityType.Error, "Logging", error);

                        }
                        catch (Exception)
                        {
                            // just to make sure we don't have an exception on the thread
                        }
                    }
                    // Set after all writers are done, even if one threw, so the next pass comes
                    // five minutes after this one.
                    _activity_last_delete = DateTime.Now;
                }
                // Released only after both saving and deletion have finished.
                _activity_isbusy = 0;
            }
        }

        /// <summary>
        /// Sets how old system log files may get before a deletion pass removes them; it applies
        /// within about five minutes.
        /// </summary>
        public static void SetOldestLogFileArchiveTime(TimeSpan timespan)
        {
            lock (_activity_save_sync) {
                _activity_save_delete_timespan = timespan; 
            }
        }

        public static void SetOldestApplicationLogFileArchiveTime(TimeSpan timespan)
        {
            lock (_activity_save_sync)
            {
                _app_activity_save_delete_timespan = timespan; 
            }
        }

        /// <summary>
        /// Only types other than Table and Application change; calls for those two are ignored.
        /// </summary>
        public static void EnableLog(LoggingBase.LogActivityType log_type,bool enable)
        {
            if(log_type != LoggingBase.LogActivityType.Table &&
                log_type != LoggingBase.LogActivityType.Application )
            _EnableLogging[log_type.ToString()] = enable;
        }

        // find ALL log activty types and set them, except Table and Application
        public static void EnableLog(bool enable)
        {
            // Same rule as the single-type overload, applied to every name in the enum.
            string[] al_names = Enum.GetNames(typeof(LoggingBase.LogActivityType));
            for (int i = 0; i < al_names.Length; i++)
            {
                if(al_names[i]!= LoggingBase.LogActivityType.Table.ToString() && al_names[i]!= LoggingBase.LogActivityType.Application.ToString() )
                    _EnableLogging[al_names[i]] = enable;
            }
        }
        public static void AddWriter(ILogWriter writer)
        {
            lock (_activity_save_sync)
            {
                // Writers are matched by GetName, so a second writer with the same name is
                // ignored, but it is still enabled. The list is replaced, not changed, so a timer
                // tick that is going through the old list is not disturbed.
                if (_writers.Where(w => w.GetName() == writer.GetName()).Count() == 0)
                    _writers = new List<ILogWriter>(_writers) { writer };
            }
            // Runs even when a writer with this name was already present, so adding one also
            // re-enables a disabled writer of that name.
            EnableWriter(writer.GetName(), true);
        }

        public static void EnableWriter(string name, bool enable)
        {
            lock (_activity_save_sync)
            {
                _enable_writers[name] = enable;
            }
        }

        public static bool IsEnabled( LoggingBase.LogActivityType log_type )
        {
            return _IsEnabled( log_type );
        }

        /// <summary>
        /// A name missing from the dictionary counts as disabled.
        /// </summary>
        private static bool _IsEnabled(LoggingBase.LogActivityType log_type)
        {
            bool result = false;
            if (_EnableLogging.ContainsKey(log_type.ToString()))
                result = _EnableLogging[log_type.ToString()];
            return result;
        }

        public static void WriteToApplicationLog( string classname, string category, string message )
        {
            WriteToLog(classname, LoggingBase.LogActivityType.Application, category, message);
        }

        public static void WriteToDebugLog(string classname, string category, string message)
        {
            WriteToLog(classname,LoggingBase.LogActivityType.DebugData, category, message);
        }

        public static void WriteToDebugErrorLog( string classname, string category, string message )
        {
            WriteToLog(classname, LoggingBase.LogActivityType.Error, category, message);
        }
                
        /// <summary>
        /// Passes an empty activity key, which WriteToLog turns into "General".
        /// </summary>
        public static void _WriteToLog(string classname, LoggingBase.LogActivityType log_type, string message)
        {
            WriteToLog(classname, log_type, string.Empty,message);
        }

        /// <summary>
        /// Enqueues the entry without checking any enable flag and records the new queue length in
        /// the "logging" table.
        /// </summary>
        public static void WriteToLog( LoggingBase.LogActivity activity )
        {
            lock (_activity_save_sync)
            {
                _activity_to_save.Enqueue(activity);
                // This will help us understand if we are backing up the logging
                Log.StaticTableLog.Add("logging", "buffercount_activity", _activity_to_save.Count());                
            }
        }

        /// <summary>
        /// Drops the entry when its type is disabled; otherwise it stamps the entry with the
        /// current time and queues it for the next timer tick.
        /// </summary>
        public static void WriteToLog(string classname, LoggingBase.LogActivityType log_type, string activity_key, string message)
        {
            if (_IsEnabled(log_type))
            {
                if( string.IsNullOrEmpty( activity_key ) ) activity_key = KEY_ACTIVITY_GENERAL;

                // create the obj and add it to the log queue
                LoggingBase.LogActivity activity = new LoggingBase.LogActivity(classname, DateTime.Now, log_type.ToString(), activity_key, message);
                lock (_activity_save_sync)
                {
                    _activity_to_save.Enqueue(activity);
                }
            }
        }
        
        /// <summary>
        /// Writes straight to the shared table rather than the queue, then adds a
        /// buffercount_logmessages row with the current queue length to the same table.
        /// </summary>
        public static void WriteToTableLog( string table_name, string entry, object data )
        {
            if (_IsEnabled(LoggingBase.LogActivityType.Table))
            {
                Log.StaticTableLog.Add(table_name, entry, data );

                int count = 0;
                lock (_activity_save_sync)
                {
                    count = _activity_to_save.Count();                    
                }
                Log.StaticTableLog.Add(table_name, "buffercount_logmessages", count);

            }
        }

        public static void ClearTableLog(string table_name)
        {
            if (_IsEnabled(LoggingBase.LogActivityType.Table))
            {
                Log.StaticTableLog.Clear(table_name);
            }
        }

        /// <summary>
        /// Skips the queue and the timer and appends to AppCrash.txt in the system logs folder at
        /// once.
        /// </summary>
        public static void WriteToAppCrashLog( string title, string message )
        {
            Constants c = new Constants();
            try
            {
                // A failure to create the folder is ignored, and the write below still runs.
                Directory.CreateDirectory( c.APPLICATION.FOLDERS.SYSTEM_LOGS_FOLDER );
            }
            catch (Exception) { }
            TextFileLogWriter file = new TextFileLogWriter();
            
            file.FileName = Path.Combine(c.APPLICATION.FOLDERS.SYSTEM_LOGS_FOLDER, "AppCrash.txt");

            file.AddEntry(title, message);
        }
    }
}
