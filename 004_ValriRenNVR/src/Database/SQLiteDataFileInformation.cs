/*
 * Keeps a record of each video data file in a local SQLite table and answers lookups over it. The
 * constructor creates the folder, opens one shared connection and sets up the table through
 * SQLiteHelper. Later calls either use that connection under the _sync lock or go through
 * SQLiteHelper with the file path. Records arrive as DatafileInfo, are copied into the nested
 * DataFileInfoDataModel row type, and are copied back out by ConvertTo on reads. Failures in the
 * connection-based calls are swallowed, so callers get -1, null, false or an empty list instead of
 * an exception.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Xceed.Wpf.Toolkit;
using System.ServiceModel.Web;
using System.ServiceModel;
using static ValriRen.NVR.Database.LowLevel.IndexIO;

namespace ValriRen.NVR.Database
{
    public class SQLiteDataFileInformation : IDataFileInformationTable
    {
        private Constants _constants = new Constants();
        private string _db_path = string.Empty;        
        
        /// <summary>
        /// This single connection is shared by all instance methods and is set only in the
        /// constructor. If opening fails it stays null, and each connection-based method then lands
        /// in its catch and returns its empty default.
        /// </summary>
        private SQLite.SQLiteConnection db = null;
        private string _db_filename = "dfi.sqlite"; //dfi = datafile_information
        
        /// <summary>
        /// Guards db so that inserts, deletes and queries from different threads run one at a time
        /// on the shared connection.
        /// </summary>
        private object _sync = new object();

        /// <summary>
        /// The constructure for the SQLite Database Information Object
        /// </summary>
        /// <param name="database_file_location"></param>
        public SQLiteDataFileInformation(string database_file_location)
        {
            // Directory.CreateDirectory does nothing when the folder already exists; any error is
            // ignored and construction carries on.
            try
            {
                Directory.CreateDirectory(database_file_location);
            }
            catch (Exception) { }

           
            // For example, "D:\\nvr\\db" gives "D:\\nvr\\db\\dfi.sqlite". This full path is what
            // the SQLiteHelper calls receive.
            _db_path = Path.Combine(database_file_location, _db_filename);

            try
            {
                db = new SQLite.SQLiteConnection(_db_path, true);
            }
            catch (Exception) { }


            // This call gets the file path rather than db. The raw queries below expect a table
            // named DataFileInfoDataModel to exist.
            SQLiteHelper.InitTableIfNotExist<DataFileInfoDataModel>(_db_path);
        }

        #region Public Methods

        /// <summary>
        /// Gets the number of records of DataFileInfomation in the Datafile Information Table
        /// </summary>
        /// <returns></returns>
        public long GetRecordCount()
        {
            // The count goes through the helper and the file path, not the shared connection, so
            // this call does not take _sync.
            return SQLiteHelper.GetRowCount<DataFileInfoDataModel>(_db_path);
        }

        /// <summary>
        /// Add to the table and returns the key for future reference
        /// </summary>
        /// <param name="dfi"></param>
        /// <returns></returns>
        public long Add(DatafileInfo dfi)
        {
            // Stays -1 when the insert throws or does not report exactly one row.
            long ret = -1;
            DataFileInfoDataModel daf = new DataFileInfoDataModel(dfi);
            
            lock (_sync)
            {
                try
                {
                    // LastInsertRowid is read inside the same lock, so no other insert on this
                    // connection can come in between. ID is an auto-increment long primary key and
                    // so equals the rowid, which makes the returned key the ID value that Delete
                    // matches.
                    int rows_added = db.Insert(daf);
                    if (rows_added == 1)
                        ret = SQLite.SQLite3.LastInsertRowid(db.Handle);
                }
                catch (Exception) { }
            }

            return ret;
        }

        public void Delete(long key)
        {
            lock (_sync)
            {
                try
                {
                    // Matches the ID returned by Add, not DBRecordID. An unknown key deletes
                    // nothing, and errors are ignored.
                    db.Table<DataFileInfoDataModel>().Delete(c => c.ID == key);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Finds the First DatafileInfo, Null if not found
        /// </summary>
        /// <returns></returns>
        public DatafileInfo FindNext()
        {
            DatafileInfo ret = null;
            DataFileInfoDataModel dfidm = new DataFileInfoDataModel();
            // The lowest ROWID is the earliest inserted row still present, so calling this with
            // Delete in between goes through the rows oldest first.
            string script = "SELECT * FROM \"" + dfidm.GetType().Name + "\" ORDER BY ROWID ASC LIMIT 1";
            
            List<DataFileInfoDataModel> temp_list = new List<DataFileInfoDataModel>();

            lock (_sync)
            {
                try
                {
                    temp_list = db.Query<DataFileInfoDataModel>(script);
                }
                catch (Exception) { }
            }
            // Only the first row is used. An empty table or a failed query leaves the list empty
            // and returns null.
            if (temp_list.Count >= 1)
            {
                ret = temp_list[0].ConvertTo(); //cause a pretty much a one to one mapping
            }

            return ret;
        }


        /// <summary>
        /// Finds all datafile filenames located in the database
        /// </summary>
        /// <returns></returns>
        public List<string> FindAllFilenames()
        {
            List<string> ret = new List<string>();
            DataFileInfoDataModel dfidm = new DataFileInfoDataModel();
            // Only the Datafilename column is selected, so the other properties of each returned
            // model keep their defaults; only the names are read below.
            string script = "SELECT \"Datafilename\" FROM \"" + dfidm.GetType().Name + "\"";

            List<DataFileInfoDataModel> temp_list = new List<DataFileInfoDataModel>();

            lock (_sync)
            {
                try
                {
                    temp_list = db.Query<DataFileInfoDataModel>(script);
                }
                catch (Exception) { }
            }
            foreach (DataFileInfoDataModel data_model in temp_list)
            {
                ret.Add(data_model.Datafilename);
            }

            return ret;
        }

        /// <summary>
        /// Find all of the filenames of user operational datafiles (file type != 0)
        /// </summary>
        /// <returns></returns>
        public List<string> FindUserFilenames()
        {
            List<string> ret = new List<string>();


            DataFileInfoDataModel dfidm = new DataFileInfoDataModel();
            // Takes every row whose FileType is anything but 0, the placeholder value.
            string script = "SELECT \"Datafilename\" FROM \"" + dfidm.GetType().Name + "\" WHERE FileType != 0";

            List<DataFileInfoDataModel> temp_list = new List<DataFileInfoDataModel>();

            lock (_sync)
            {
                try
                {
                    temp_list = db.Query<DataFileInfoDataModel>(script);
                }
                catch (Exception) { }
            }
            foreach (DataFileInfoDataModel data_model in temp_list)
            {
                ret.Add(data_model.Datafilename);
            }

            return ret;
        }

        /// <summary>
        /// Finds all of the filenames of placeholder datafiles (file type == 0)
        /// </summary>
        /// <returns></returns>
        public List<string> FindPlaceholderFilenames()
        {
            List<string> ret = new List<string>();


            DataFileInfoDataModel dfidm = new DataFileInfoDataModel();
            // This is the complement of FindUserFilenames: between them the two return every row's
            // name exactly once.
            string script = "SELECT \"Datafilename\" FROM \"" + dfidm.GetType().Name + "\" WHERE FileType = 0";

            List<DataFileInfoDataModel> temp_list = new List<DataFileInfoDataModel>();

            lock (_sync)
            {
                try
                {
                    temp_list = db.Query<DataFileInfoDataModel>(script);
                }
                catch (Exception) { }
            }
            foreach (DataFileInfoDataModel data_model in temp_list)
            {
                ret.Add(data_model.Datafilename);
            }

            return ret;
        }


        /// <summary>
        /// Finds whether a filename exists or not
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public bool FileNameExist(string filename)
        {
            // For example, "D:\\data\\cam1.dat" becomes "cam1.dat", and a bare name passes through
            // unchanged.
            string name = Path.GetFileName(filename); //sometimes was provided with whole directory so no need to search for the directory location

            DataFileInfoDataModel dfidm = new DataFileInfoDataModel();
            string script = "SELECT * FROM \"" + dfidm.GetType().Name + "\" WHERE \"Datafilename\" LIKE ?";

            List<DataFileInfoDataModel> temp_list = new List<DataFileInfoDataModel>();

            lock (_sync)
            {
                try
                {
                    // The name is bound as a parameter and wrapped in %, which makes this a
                    // substring test. "cam1.dat" also matches a stored "xcam1.dat.bak", SQLite
                    // LIKE ignores ASCII case, and a "_" in the name matches any one character.
                    temp_list = db.Query<DataFileInfoDataModel>(script, "%" + name + "%");
                }
                catch (Exception) { }
            }
            
            // Returns true on one or more matches. A failed query leaves the list empty and gives
            // false.
            return temp_list.Count >= 1;
        }
        
        public DatafileInfo Find(int datafile_id)
        {
            DatafileInfo ret = null;
            DataFileInfoDataModel dfidm = new DataFileInfoDataModel();
            // Looks up by DBRecordID, the id carried inside DatafileInfo, not by the ID key
            // returned from Add.
            string script = "SELECT * FROM \"" + dfidm.GetType().Name + "\" WHERE DBRecordID = " + datafile_id;

            List<DataFileInfoDataModel> temp_list = new List<DataFileInfoDataModel>();

            lock (_sync)
            {
                try
                {
                    temp_list = db.Query<DataFileInfoDataModel>(script);
                }
                catch (Exception) { }
            }
            // Exactly one row is required. No match, a failed query, or two rows sharing a
            // DBRecordID all return null.
            if (temp_list.Count == 1)
            {
                ret = temp_list[0].ConvertTo(); //cause a pretty much a one to one mapping
            }
            
            return ret;
            
        }

        #endregion

        #region Classes and Structures

        /// <summary>
        /// This is the row type stored in the table, and its type name is also the table name the
        /// raw SQL above builds with GetType().Name. It copies field by field to and from
        /// DatafileInfo.
        /// </summary>
        public class DataFileInfoDataModel
        {
            /// <summary>
            /// This auto-increment key is the value Add returns and Delete matches. ConvertTo does
            /// not copy it back out.
            /// </summary>
            [SQLite.PrimaryKey, SQLite.AutoIncrement]
            public long ID { get; set; }
            public int DBRecordID { get; set; }
            public int FileType { get; set; }
            public int CameraNumber { get; set; }
            public DateTime StartTime { get; set; }
            public DateTime EndTime { get; set; }
            public int TotalFrames { get; set; }
            public byte Codec { get; set; }
            public string FrameSize { get; set; } //"1234x1234"
            public long FileSize { get; set; }
            public string Datafilename { get; set; }
            public string FreeSpaceReservationKey { get; set; }

            public DataFileInfoDataModel() { }
            public DataFileInfoDataModel(DatafileInfo dfi)
            {
                //link only
                CameraNumber = dfi.CameraNumber;
                Codec = dfi.Codec;
                Datafilename = dfi.Datafilename;
                DBRecordID = dfi.DBRecordID;
                EndTime = dfi.EndTime;
                FileSize = dfi.FileSize;
                // The enum is narrowed to byte before it goes into the int column, so rows written
                // here hold FileType values from 0 to 255.
                FileType = (byte)dfi.FileType;
                FrameSize = dfi.FrameSize;
                FreeSpaceReservationKey = dfi.FreeSpaceReservationKey;
                StartTime = dfi.StartTime;
                TotalFrames = dfi.TotalFrames;
            }

            public DatafileInfo ConvertTo()
            {
                DatafileInfo ret = new DatafileInfo();

                //link only
                ret.CameraNumber = CameraNumber;
                ret.Codec = Codec;
                ret.Datafilename = Datafilename;
                ret.DBRecordID = DBRecordID;
                ret.EndTime = EndTime;
                ret.FileSize = FileSize;
                // Convert.ToByte throws OverflowException for values outside 0 to 255, which rows
                // written through the constructor above never hold.
                ret.FileType = (DatafileTypes)Convert.ToByte(FileType);
                ret.FrameSize = FrameSize; //"800x600"
                ret.FreeSpaceReservationKey = FreeSpaceReservationKey;
                ret.StartTime = StartTime;
                ret.TotalFrames = TotalFrames;

                return ret;
            }
        }

        #endregion
    }
}
