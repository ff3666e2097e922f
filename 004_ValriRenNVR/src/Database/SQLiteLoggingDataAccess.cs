using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SQLite;
using ValriRen.Utilities;
using static ValriRen.NVR.LoggingBase;
using System.Data.SqlTypes;
using System.Data;

namespace ValriRen.NVR.Database
{
    /// <summary>
    /// One connection is opened in the constructor and used by every member for the object's
    /// lifetime.
    /// </summary>
    public class SQLiteLoggingDataAccess : ValriRen.NVR.Logging.ILogSQLReader, ValriRen.NVR.Logging.ILogWriter
    {
        private string _db_path = string.Empty;
        public string DBPath
        {
            get
            {
                return _db_path;
            }
            set
            {
                _db_path = value;
            }
        }

        SQLiteConnection db = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public SQLiteLoggingDataAccess()
        { 
			Constants C = new Constants();
            
			_db_path = Path.Combine(C.APPLICATION.FOLDERS.SYSTEM_LOGS_FOLDER, C.APPLICATION.FILENAMES.SQLITE_LOGS_FILENAME);
            // SQLite creates the file but not its folder.
            Directory.CreateDirectory(C.APPLICATION.FOLDERS.SYSTEM_LOGS_FOLDER);
            db = new SQLiteConnection(_db_path);

            _InitTableIfNotExist();
        }

        #region Search
        
        /// <summary>
        /// Find the latest activities by a query
        /// </summary>
        /// <param name="start_time">Start time of the interval of searching period</param>
        /// <param name="end_time">End time of the interval of searching period</param>
        /// <param name="order_direction">Search order</param>
        /// <param name="field">A corresponding field in database for searching, it is specified in "LogActivity" class</param>
        /// <param name="filter">Keyword filter, true: boolean AND; false: boolean NOT</param>
        /// <param name="custom_query">Customized query appended to the search</param>
        /// <param name="page_index">Starting index of records found</param>
        /// <param name="page_size">Page size of entries found</param>
        /// <returns>A list of log entries found in database</returns>
        public List<LogDataModel> Find(DateTime start_time, DateTime end_time, string order_direction, string field, Dictionary<bool, List<string>> filter, string custom_query, int page_index, int page_size)
        {
            // order_direction is spliced into the SQL text, so only "ASC" and "DESC" are accepted.
            // Any other value becomes "ASC".
            if (order_direction != "ASC" && order_direction != "DESC")
                order_direction = "ASC";

            List<LogDataModel> logDataModels = new List<LogDataModel>();

            List<SQLiteConnection.ColumnInfo> table_info = db.GetTableInfo("LogDataModel");

               // Both ends of the time interval are inclusive.
               string query = "select * from \"LogDataModel\" where ((\"ActivityTime\" >= ?) and (\"ActivityTime\" <= ?))";
            List<object> args = new List<object> { start_time, end_time };
            string keywords_str = string.Empty;
            // "all" (any case) searches the FullText column. Otherwise the field must match a real
            // column name ignoring case, and the column's own spelling is used.
            string column_name = field.ToLower() == "all"
                ? "FullText"
                : table_info.Select(c => c.Name).FirstOrDefault(n => string.Equals(n, field, StringComparison.OrdinalIgnoreCase));
            // An unknown field throws instead of reaching the SQL text.
            if (column_name == null)
                throw new ArgumentException("Unknown field: " + field, "field");
            string target_field = "\"" + column_name + "\"";
            if (filter.ContainsKey(true))
            {
                //! Keywords with " AND " Operator
                foreach (string s in filter[true])
                {
                    keywords_str += " AND ";
                    keywords_str += target_field + " LIKE ?";
                    // Each keyword matches as a substring. Any % or _ inside it still acts as a
                    // LIKE wildcard.
                    args.Add("%" + s + "%");

                }
            }

            if (filter.ContainsKey(false))
            {
                //! Except the keywords with " NOT " Operator
                foreach (string s in filter[false])
                {
                    // Excluded keywords are joined with AND, so a row must contain none of them.
                    keywords_str += " AND ";
                    keywords_str += target_field + " NOT LIKE ?";
                    args.Add("%" + s + "%");
                }
            }

            // custom_query is joined with AND after the keyword conditions, so it only narrows the
            // result.
            keywords_str += string.IsNullOrEmpty(custom_query) ? string.Empty : " AND " + custom_query;

          

            // page_index is used directly as OFFSET, so it counts rows, not pages. For example,
            // page_index 40 with page_size 20 returns rows 41 to 60.
            query += keywords_str + " order by \"ActivityTime\" " + order_direction + " limit " + page_size.ToString() + " offset " + page_index.ToString();
         
            List<LogDataModel> results = db.Query<LogDataModel>(query, args.ToArray());

            foreach (LogDataModel ld in results)
            {
                logDataModels.Add(ld);
            }
            return logDataModels;
        }

        public int DeleteOlderThan(DateTime time)
        {
            // Entries of type "Application" are kept whatever their age. Returns the number of
            // rows removed.
            int rows = db.Table<LogDataModel>().Delete(c => ((c.ActivityTime < time) && (c.ActivityType != "Application")));

            return rows;
        }

        #endregion

        /// <summary>
        ///     Creates the log table if it does not exist.
        /// </summary>
        private bool _InitTableIfNotExist()
        {
            bool exists = _TableExists<LogDataModel>(_db_path);

            if (!exists)
            {
                db.CreateTable<LogDataModel>();
            }
            return exists;
        }

        /// <summary>
        /// Check whether a table name exists in database
        /// </summary>
        /// <param name="database">database full path</param>
        /// <param name="table">table name</param>
        /// <returns>Whether a table exists</returns>
        private bool _TableExists(string database, string table)
        {
            bool exists = false;

            try
            {
                exists = System.IO.File.Exists(database);
            }
            catch (Exception)
            {
            }

            if (exists)
            {
                TableMapping tm;
                tm = new TableMapping(typeof(SqlDbType));


                // Only the number of rows returned is used. A count above one leaves exists as set
                // by the file check.
                int num_exists = db.Query(tm, "SELECT * FROM sqlite_master WHERE type = 'table' AND name = ?", table).Count;

                if (num_exists == 0)
                {
                    exists = false;
                }
                else if (num_exists == 1)
                {
                    exists = true;
                }
            }
            return exists;
        }

        /// <summary>
        /// Check whether a table name exists in database
        /// </summary>
        /// <typeparam name="T">SQLite Table Template Type</typeparam>
        /// <param name="database">database full path</param>
        /// <returns>Whether a table exists</returns>
        private bool _TableExists<T>(string database)
        {
            bool exists = false;

            try
            {
                exists = System.IO.File.Exists(database);
            }
            catch (Exception)
            {
            }

            if (exists)
            {
                SQLiteCommand cmd = db.CreateCommand("SELECT name FROM sqlite_master WHERE type='table' AND name=?", typeof(T).Name);
                bool isNull = cmd.ExecuteScalar<String>() == null;

                return !isNull;
            }
            return exists;
        }

        /// <summary>
        /// Add a new entry to database
        /// </summary>
        /// <param name="activity">An instance of LogActivity to be added to database</param>
        public void AddNew(LogActivity activity)
        {
            // Any failure while building or inserting is swallowed, so that entry is dropped
            // without the caller knowing.
            try
            {
                LogDataModel ldm = new LogDataModel(activity);
                // Runs before the insert, so whatever it sets is stored with the row.
                ldm.BuildFullText();

                db.Insert(ldm);
            }
            catch (Exception)
            {
            }
        }

        #region ILogWriter

        public string GetName()
        {
            return "SQLiteLogging";
        }

        /// <summary>
        /// Adds the activities given for the folder of this database. The log hub gives application entries a
        /// second time for the application log folder; they are already among those of this folder.
        /// </summary>
        public void Write(string folder, Queue<LogActivity> activity)
        {
            // The folder must equal this database's directory exactly as a string. Otherwise the
            // queue is left untouched for other writers.
            if (folder == Path.GetDirectoryName(_db_path))
            {
                while (activity.Count > 0)
                {
                    AddNew(activity.Dequeue());
                }
            }
        }

        public void Delete(string folder, TimeSpan older_than, out string error)
        {
            error = string.Empty;
            if (folder == Path.GetDirectoryName(_db_path))
            {
                try
                {
                    // The cutoff is local time now minus older_than. For example, 30 days removes
                    // entries older than a month.
                    DeleteOlderThan(DateTime.Now.Subtract(older_than));
                }
                catch (Exception ex)
                {
                    // Failures are reported through error rather than thrown.
                    error = ex.Message;
                }
            }
        }

        #endregion
    }
}
