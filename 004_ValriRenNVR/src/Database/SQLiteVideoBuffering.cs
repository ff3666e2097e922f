/*
 * Keeps a first-in, first-out queue of video segment records in a SQLite file. Add turns a
 * property bag into a row and returns its row id, FindNext returns the oldest row as a bag, and
 * FindAll returns every row without removing any. The BUFFER_DB_ID value that FindNext puts in the
 * bag is the key Delete expects, so a consumer reads the next row, handles it, and then deletes
 * it. Queries, inserts and deletes on the shared connection run inside a lock on _sync, while
 * table creation and GetRecordCount go through SQLiteHelper using only the file path.
 */
using ValriRen.NVR.Database;
using ValriRen.NVR.Utilities;
using ValriRen.WCF.Utilities;
using System;
using System.Collections.Generic;

namespace ValriRen.NVR.Database
{
    public class SQLiteVideoBuffering : IVideoBufferTable
    {
        //Declaraitons
        Constants _constants = new Constants();

        /// <summary>
        /// Full file path built in the constructor; SQLiteHelper is given this path rather than the
        /// open connection.
        /// </summary>
        private string _db_path = string.Empty;
        /// <summary>
        /// If opening fails in the constructor this stays null; each method using it does so inside
        /// a try, so Add then returns -1, FindNext an empty bag and FindAll an empty list.
        /// </summary>
        private SQLite.SQLiteConnection db = null;
        /// <summary>
        /// Joined onto the constructor's directory, so a path of "C:\buf" gives
        /// "C:\buf\video_buffer.sqlite".
        /// </summary>
        private string _db_filename = "video_buffer.sqlite";
        /// <summary>
        /// Serializes use of db across threads; GetRecordCount and table creation do not take it.
        /// </summary>
        private readonly object _sync = new object();


        //Constructor
        public SQLiteVideoBuffering(string path)
        {
            try
            {
                // CreateDirectory does nothing if the directory already exists; any error is
                // ignored and the open below is still attempted.
                System.IO.Directory.CreateDirectory(path);
            }
            catch (Exception ex)
            {
            }
            _db_path = System.IO.Path.Combine(path, _db_filename);

            try
            {
                db = new SQLite.SQLiteConnection(_db_path, true);
            }
            catch (Exception ex)
            {
            }

            // Runs after the connection is opened and works on the file path.
            SQLiteHelper.InitTableIfNotExist<VideBufferDataModel>(_db_path);
        }


        public long GetRecordCount()
        {
            // Counted through the helper by file path, outside the _sync lock.
            return SQLiteHelper.GetRowCount<SQLiteVideoBuffering.VideBufferDataModel>(_db_path);
        }

        public long Add(BasicPropertyBag image_properties)
        {

            // Stays -1 unless the insert reports exactly one row added.
            long return_row_id = -1;
            bool pass = false;

            //Fill in model with values
            SQLiteVideoBuffering.VideBufferDataModel rowObject = new SQLiteVideoBuffering.VideBufferDataModel();
            
            // Each field is copied only when its key is present, so an absent key leaves the model
            // default: null for strings, DateTime.MinValue for times and 0 for ints. For example,
            // a bag without CAMERAID stores 0, not the -1 passed to Get.
            pass = image_properties.ValueExists(_constants.DATABASE.VIDEO_BUFFERING.OUTPUT_FILENAME);
            if(pass) rowObject.OutputFilename = image_properties.Get<string>(_constants.DATABASE.VIDEO_BUFFERING.OUTPUT_FILENAME, string.Empty);

            pass = image_properties.ValueExists(_constants.DATABASE.VIDEO_BUFFERING.STARTTIME);
            if(pass) rowObject.StartTime = image_properties.Get<DateTime>(_constants.DATABASE.VIDEO_BUFFERING.STARTTIME, DateTime.Now);

            pass = image_properties.ValueExists(_constants.DATABASE.VIDEO_BUFFERING.ENDTIME);
            if(pass) rowObject.EndTime = image_properties.Get<DateTime>(_constants.DATABASE.VIDEO_BUFFERING.ENDTIME, DateTime.Now);

            pass = image_properties.ValueExists(_constants.DATABASE.VIDEO_BUFFERING.TOTAL_FRAMES);
            if(pass) rowObject.TotalFrames = image_properties.Get<int>(_constants.DATABASE.VIDEO_BUFFERING.TOTAL_FRAMES, 0);

            pass = image_properties.ValueExists(_constants.DATABASE.VIDEO_BUFFERING.RESOLUTION);
            if(pass) rowObject.FrameSize = image_properties.Get<string>(_constants.DATABASE.VIDEO_BUFFERING.RESOLUTION, string.Empty);

            pass = image_properties.ValueExists(_constants.DATABASE.VIDEO_BUFFERING.CAMERAID);
            if(pass) rowObject.CameraID = image_properties.Get<int>(_constants.DATABASE.VIDEO_BUFFERING.CAMERAID, -1);

            pass = image_properties.ValueExists(_constants.DATABASE.VIDEO_BUFFERING.CODEC);
            if (pass) rowObject.CODEC = image_properties.Get<string>(_constants.DATABASE.VIDEO_BUFFERING.CODEC, "MPEG4");

            //Insert values to DB
            // Missing values keep their defaults, so the row is stored either way.
            pass = true;
            if (pass)
            {
                lock (_sync)
                {
                    try
                    {
                        // ID is left unset because the table assigns it on insert; Insert returns
                        // the number of rows added.
                        int return_value = db.Insert(rowObject);
                        if (return_value == 1)
                        {
                            // Read inside the same lock as the insert, so another Add cannot
                            // change the connection's last row id between the two calls.
                            return_row_id = SQLite.SQLite3.LastInsertRowid(db.Handle);
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }

            return return_row_id;
        }

        public void Delete(long key)
        {
            lock (_sync)
            {
                try
                {
                    // Removes the row whose ID equals key; an unknown key deletes nothing.
                    db.Table<SQLiteVideoBuffering.VideBufferDataModel>().Delete(c => c.ID == key);
                }
                catch (Exception)
                {
                }
            }
        }
 

        public BasicPropertyBag FindNext()
        {
            BasicPropertyBag foundDataValues = new BasicPropertyBag();
            //Query and return the oldest row in the table
            SQLiteVideoBuffering.VideBufferDataModel rowObject = new SQLiteVideoBuffering.VideBufferDataModel();

            // ID is the integer primary key, so ascending ROWID gives the earliest inserted row
            // first, which makes this the head of the queue.
            string select_statment = "SELECT * FROM \"VideBufferDataModel\" ORDER BY ROWID ASC LIMIT 1"; 

            List<SQLiteVideoBuffering.VideBufferDataModel> SQLCreds = new List<VideBufferDataModel>();

            lock (_sync)
            {
                try
                {
                    SQLCreds = db.Query<SQLiteVideoBuffering.VideBufferDataModel>(select_statment);
                }
                catch (Exception exp)
                {
                }
            } //lock

            // An empty table gives an empty bag, so callers can check ValueExists on BUFFER_DB_ID
            // to tell that nothing is queued.
            if (SQLCreds.Count >= 1)
            {
                // This ID is the value to pass to Delete once the segment has been handled.
                foundDataValues.Set(_constants.DATABASE.VIDEO_BUFFERING.BUFFER_DB_ID, SQLCreds[0].ID);
                foundDataValues.Set(_constants.DATABASE.VIDEO_BUFFERING.OUTPUT_FILENAME, SQLCreds[0].OutputFilename);
                foundDataValues.Set(_constants.DATABASE.VIDEO_BUFFERING.STARTTIME, SQLCreds[0].StartTime);
                foundDataValues.Set(_constants.DATABASE.VIDEO_BUFFERING.ENDTIME, SQLCreds[0].EndTime);
                foundDataValues.Set(_constants.DATABASE.VIDEO_BUFFERING.TOTAL_FRAMES, SQLCreds[0].TotalFrames);
                foundDataValues.Set(_constants.DATABASE.VIDEO_BUFFERING.RESOLUTION, SQLCreds[0].FrameSize);
                foundDataValues.Set(_constants.DATABASE.VIDEO_BUFFERING.CAMERAID, SQLCreds[0].CameraID);
                foundDataValues.Set(_constants.DATABASE.VIDEO_BUFFERING.CODEC, SQLCreds[0].CODEC);
            }

            return foundDataValues;
        }


        public List<BasicPropertyBag> FindAll()
        {

            List<BasicPropertyBag> dequeue = new List<BasicPropertyBag>();
            SQLiteVideoBuffering.VideBufferDataModel rowObject = new SQLiteVideoBuffering.VideBufferDataModel();

            // the query to select all records
            string select_statment = "SELECT * FROM \"VideBufferDataModel\"";

            // With no ORDER BY, rows come back in whatever order SQLite returns them.
            List<SQLiteVideoBuffering.VideBufferDataModel> SQLCreds = new List<SQLiteVideoBuffering.VideBufferDataModel>();

            lock (_sync)
            {
                try
                {
                    SQLCreds = db.Query<SQLiteVideoBuffering.VideBufferDataModel>(select_statment);
                }
                catch (Exception exp)
                {
                }
            } //lock

            // Each row becomes a new bag with the same keys FindNext uses; the rows stay in the
            // table.
            foreach (var item in SQLCreds)
            {
                BasicPropertyBag foundDataValues = new BasicPropertyBag();

                foundDataValues.Set(_constants.DATABASE.VIDEO_BUFFERING.BUFFER_DB_ID, item.ID);
                foundDataValues.Set(_constants.DATABASE.VIDEO_BUFFERING.OUTPUT_FILENAME, item.OutputFilename);
                foundDataValues.Set(_constants.DATABASE.VIDEO_BUFFERING.STARTTIME, item.StartTime);
                foundDataValues.Set(_constants.DATABASE.VIDEO_BUFFERING.ENDTIME, item.EndTime);
                foundDataValues.Set(_constants.DATABASE.VIDEO_BUFFERING.TOTAL_FRAMES, item.TotalFrames);
                foundDataValues.Set(_constants.DATABASE.VIDEO_BUFFERING.RESOLUTION, item.FrameSize);
                foundDataValues.Set(_constants.DATABASE.VIDEO_BUFFERING.CAMERAID, item.CameraID);
                foundDataValues.Set(_constants.DATABASE.VIDEO_BUFFERING.CODEC, item.CODEC);
                dequeue.Add(foundDataValues);

            }
            return dequeue;
        }


        //Table model
        public class VideBufferDataModel
        {
            /// <summary>
            /// Auto-increment means SQLite gives each new row a larger ID than any used before, so
            /// ID order follows insertion order.
            /// </summary>
            [SQLite.PrimaryKey]
            [SQLite.AutoIncrement]
            public long ID { get; set; }

            public string OutputFilename { get; set; }

            public DateTime StartTime { get; set; }

            public DateTime EndTime { get; set; }

            public int TotalFrames { get; set; }

            /// <summary>
            /// Stored and returned under the RESOLUTION key.
            /// </summary>
            public string FrameSize { get; set; }

            public int CameraID { get; set; }

            public string CODEC { get; set; }
        }

    }//class
}
