using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace ValriRen.NVR
{
    /// <summary>
    /// The Serializable mark carries over to derived classes only if each of them is marked too; it
    /// is not inherited.
    /// </summary>
    [System.Serializable]
    public class LoggingBase
    {
        #region Class Delcarations
        /*
         * Internal class used to describe and entry in the log  
         * 
         */
        #region LogActivity
        [System.Serializable]
        [DataContract]
        public class LogActivity
        {
            /* * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
            /* Description: Instantiates an entry for the Log
            /* Paramters: 
            /*      classname = Source of the log message (us self.classname
            /*      time = Time the entry occured
            /*      type = Type of entry (error, debug message, etc...)
            /*      key = associated key to find an entry
            /*      message = the actual log entry to be stored
            /* * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
            [DataMember]
            public string ClassName { get; set; }
            /// <summary>
            /// A log entry whose fields map one-to-one onto the five constructor arguments;
            /// DataMember on each property lets it cross a data-contract boundary.
            /// </summary>
            [DataMember]
            public DateTime ActivityTime { get; set; }
            [DataMember]
            public string ActivityType { get; set; }
            [DataMember]
            public string ActivityKey { get; set; }
            [DataMember]
            public string ActivityMessage { get; set; }

            public LogActivity(string classname, DateTime time, string type, string key, string message)
            {
                ClassName = classname;
                ActivityTime = time;
                ActivityType = type;
                ActivityKey = key;
                ActivityMessage = message;
            }

            /// <summary>
            /// Fields are joined with "|" in the order type, time, class, key, message. A "|"
            /// inside a key or message cannot be told apart from a separator when the line is
            /// split.
            /// </summary>
            public override string ToString()
            {
                string sep = "|";
                // The time format keeps four fractional digits of the second, so entries within
                // the same second still sort in order.
                return ActivityType.ToString() + sep + ActivityTime.ToString("yyyy/MM/dd HH:mm:ss.ffff") + sep + ClassName + sep + ActivityKey + sep + ActivityMessage;
            }
        }
        #endregion

        #region LogDataModel
        /// <summary>
        /// Row form of a log entry for SQLite storage. It adds an auto-numbered ID and a combined
        /// text column for searching.
        /// </summary>
        [System.Serializable]
        [DataContract]
        public class LogDataModel : LogActivity
        {
            /// <summary>
            /// Assigned by SQLite on insert; leave it at zero for new rows.
            /// </summary>
            [DataMember]
            [SQLite.PrimaryKey, SQLite.AutoIncrement]
            public int ID { get; set; }
            [DataMember]
            public string FullText { get; set; }

            /// <summary>
            /// The parameterless constructor lets the SQLite mapper build instances when reading
            /// rows. Text fields start empty and the time is the moment of creation.
            /// </summary>
            public LogDataModel() : base(string.Empty, DateTime.Now, string.Empty, string.Empty, string.Empty) { }
            /// <summary>
            /// Copies the five fields from an existing entry. ID and FullText are left unset until
            /// the row is stored and BuildFullText is called.
            /// </summary>
            public LogDataModel(LogActivity activity) : base(activity.ClassName, activity.ActivityTime, activity.ActivityType, activity.ActivityKey, activity.ActivityMessage) { }

            /// <summary>
            /// FullText is never refreshed on its own. Call this after the last field change and
            /// before storing. The parts are joined with no separator in the order key, message,
            /// type, class, so a key "A" and message "B" give the same text as a key "AB" and an
            /// empty message.
            /// </summary>
            public void BuildFullText()
            {
                FullText = ActivityKey + ActivityMessage + ActivityType + ClassName;
            }
            /// <summary>
            /// These strings must match the property names exactly; renaming a property without
            /// updating this list breaks any lookup that uses them.
            /// </summary>
            public List<string> GetNonDateTimeFieldNames()
            {
                return new List<string>() { "ActivityKey", "ActivityMessage", "ActivityType", "ClassName" };
            }
        }
        #endregion
        #endregion

        #region Properties Class 
        /// <summary>
        /// Used as the source name on every entry written through the helpers below.
        /// </summary>
        protected string ClassName { get; set; }
        #endregion
        #region Constructor
        /* * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
        /* Description: Default Constructor. Sets classname property
        /* Paramters: None
        /* * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
        public LoggingBase()
        {
            // Takes the runtime type, so a DeviceHandler instance logs as "DeviceHandler" even
            // though this constructor belongs to the base class.
            ClassName = this.GetType().Name;
        }
        #endregion

        #region Message Logging
        #region Log Overloads
        /// <summary>
        /// Helpers below fix the type to Application, DebugData or Error. Other values are reached
        /// only through _WriteToLog.
        /// </summary>
        public enum LogActivityType
        {
            Error,
            Information,
            DebugData,
            Initialization,
            Table,
            Application,
        } 
        #region Supported
        /* * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
        /* Description: Write an application message to the log
        /* Paramters: 
        /*       category = category of the message
        /*       message = information that needs to be stored
        /* * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
        protected void WriteToApplicationLog(string category, string message)
        {
            ValriRen.NVR.Logging.Log.WriteToLog(ClassName, LoggingBase.LogActivityType.Application, category, message);
        }
        /* * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
        /* Description: Write a debug message to the log
        /* Paramters: 
        /*       category = category of the message
        /*       message = information that needs to be stored
        /* * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
        protected void WriteToDebugLog(string category, string message)
        {
            ValriRen.NVR.Logging.Log.WriteToLog(ClassName, LoggingBase.LogActivityType.DebugData, category, message);
        }
        /* * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
        /* Description: Write an error message to the log
        /* Paramters: 
        /*       category = category of the message
        /*       message = information that needs to be stored
        /* * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
        protected void WriteToDebugErrorLog(string category, string message)
        {
            ValriRen.NVR.Logging.Log.WriteToLog(ClassName, LoggingBase.LogActivityType.Error, category, message);
        }

        /* * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
        /* Description: Write a message to the log without a key
        /* Paramters: 
        /*       log_type - type of message being written
        /*       message - string message to be logged
        /* * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
        protected void _WriteToLog(LogActivityType log_type, string message)
        {
            // With no key given, the entry is stored with an empty key.
            ValriRen.NVR.Logging.Log.WriteToLog(ClassName, log_type, string.Empty, message);
        }

        /* * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
        /* Description: Store message in log. 
        /* Paramters: 
        /*       activity - LogActivity instance
        /* * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
        protected void WriteToLog(LogActivity activity) 
        {
            // The activity is passed as built, so its own class name is kept rather than this
            // instance's ClassName.
            ValriRen.NVR.Logging.Log.WriteToLog(activity);
        }
        /* * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
        /* Description: Store message in log. Message is assigned 
        /*          a specific type/key/message. 
        /* Paramters: 
        /*      log_tyoe - enum defined in the LogActivity
        /*      key - defines an easy to view message
        /*      message - actual message
        /* * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
        protected void _WriteToLog(LogActivityType log_type, string activity_key, string message)
        {
            ValriRen.NVR.Logging.Log.WriteToLog(ClassName, log_type, activity_key, message);
        }
        /* * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
        /* Description: Stores an object in a table log. 
        /* Paramters: 
        /*       table_name - the name of the table to place the data in
        /*       entry - describes what the data actuall is
        /*       data - the data that needs to be stored, typically objects
        /* * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
        protected void _WriteToTableLog(string table_name, string entry, object data)
        {
            // Table log entries are not tagged with ClassName, unlike the message helpers.
            ValriRen.NVR.Logging.Log.WriteToTableLog(table_name, entry, data);
        }
        /* * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
        /* Description: Clear the log for the specified table. 
        /* Paramters: 
        /*       table_name - the name of the log entry for object store
        /* * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
        protected void _ClearTableLog(string table_name)
        {
            ValriRen.NVR.Logging.Log.ClearTableLog(table_name);
        }

        /* * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
        /* Description: Write message to the application crash log. 
        /* Paramters: 
        /*      title = puts a convienance message indicating where the exception occured
        /*      message = message to be stored in the crash log
        /* * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
        protected void WriteToAppCrashLog(string title, string message)
        {
            // Crash entries carry neither ClassName nor an activity type.
            ValriRen.NVR.Logging.Log.WriteToAppCrashLog(title, message);
        }

        #endregion
        #endregion
        #endregion
    }
}
