/*
 * Implements bookmarks, clip extraction, extended data and first-day lookup on top of the loaded
 * folder player. GetBookmarks builds one generated entry for each month that has recordings,
 * tagging its Description with the "*" marker. It then appends any saved bookmarks read from
 * bookmarks.list in the player's folder. SaveBookmarks removes entries whose DisplayName starts
 * with that marker before writing the list back. GetExtendedData adds derived "bookmarks" and
 * "File :" entries, and SetExtendedData refuses those keys so derived values are not written back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ValriRen.NVR.Database.LowLevel;
using ValriRen.NVR.Database;
using ValriRen.NVR.UI.ProgressUI;
using static ValriRen.NVR.VideoDatabase.FramePlayer;
using ValriRen.NVR.VideoDatabase;
using ValriRen.NVR.VideoCapture;
using ValriRen.NVR.VideoCapture.VideoIndexing;
using static ValriRen.NVR.Database.LowLevel.IndexIO;
using System.Windows.Controls;
using System.IO;
using ValriRen.NVR.UI.ClientServerCommon;
using ValriRen.NVR.Networking;
using ValriRen.NVR.Utilities.UI;
using System.ComponentModel;
using ValriRen.NVR.Logging;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.UserAccess;
using ValriRen.Utilities.StringManipulation;

namespace GarvoDor
{
    public partial class DatabaseFolderPlayerUIHelper : IPlayerUIHelper, IFileOrFolderPlayerActions, IFolderPlayerUIHelperActions
    {
        #region Method Variables
        /// <summary>
        /// Resolved against the player's folder on every read and write.
        /// </summary>
        private string BOOKMARKS_FILENAME = "bookmarks.list";
        /// <summary>
        /// Prefix that tags generated month entries so SaveBookmarks can drop them before saving.
        /// </summary>
        private string BOOKMARKS_NAME_MARKER = "*";

        private string FORMAT_DATEHOURMINUTE = "yyyyMMddHHmm";
        #endregion Method Variables

        #region Properties

        /// <summary>
        /// Every read returns a new UserInformation and assignments are discarded.
        /// </summary>
        public UserInformation CurrentUser
        {
            get { return new UserInformation(); }
            set { }
        }
        #endregion Properties

        #region IFileOrFolderPlayerActions Implementation
        // Handle recorded bookmarks.
        #region Handle Bookmarks Save/Load
        public LocalSearchFilePlayer.InFileBookmark GetBookmarkFromCurrentPotition()
        {
            return this._player.GetBookmarkForCurrentPosition();
        }

        /// <summary>
        /// For each year and each month flagged in the day-table collection, only the first
        /// recorded day is kept, because of the break. Example: month index 2 with day index 4 as
        /// the first true entry yields month 3, day 5 of that year. Generated entries come first,
        /// followed by saved bookmarks.
        /// </summary>
        public List<LocalSearchFilePlayer.InFileBookmark> GetBookmarks()
        {
            // Start with generated time index
            List<DateTime> time_index = new List<DateTime>();
            foreach (int year in this._player.GetDayTableCollection().GetYears()) 
            {
                bool[] months = this._player.GetDayTableCollection().GetMonths(year);
                for (int j = 0; j < months.Length; j++)
                {
                    if (months[j])
                    {
                        bool[] days = this._player.GetDayTableCollection().GetDays(year, j + 1);
                        for (int k = 0; k < days.Length; k++)
                        {
                            if (days[k])
                            {
                                time_index.Add(ValriRen.Utilities.DateAndTime.DateTimeDate(default(DateTime), year, j + 1, k + 1));
                                break;
                            }
                        }
                    }
                }
            }

            List<LocalSearchFilePlayer.InFileBookmark> items = new List<LocalSearchFilePlayer.InFileBookmark>();
            foreach (DateTime db_date in time_index)
            {
                // Only dates that resolve to at least one day-table ID become month entries.
                if (this._player.GetDayTableCollection().GetDayTableID(db_date).Count > 0)
                {
                    LocalSearchFilePlayer.InFileBookmark daily = new LocalSearchFilePlayer.InFileBookmark();
                    daily.FrameInformation = new FrameInformation(db_date, 0);
                    // Gives "*", the year, a space and the full month name in the current
                    // culture's format.
                    daily.Description = BOOKMARKS_NAME_MARKER + db_date.Year + " " + db_date.ToString("MMMM");
                    daily.CameraID = -1;
                    items.Add(daily);
                }
            }

            bool file_exist = false;
            // Any exception while building the path or checking it is treated as a missing
            // bookmarks file.
            try
            {
                file_exist = File.Exists(Path.Combine(this._player.Folder, BOOKMARKS_FILENAME));
            }
            catch (Exception)
            {
            }

            if (file_exist)
            {
                ValriRen.Utilities.XML.Serialize serializer = new ValriRen.Utilities.XML.Serialize();
                List<LocalSearchFilePlayer.InFileBookmark> login_items = serializer.FromDisk<List<LocalSearchFilePlayer.InFileBookmark>>(Path.Combine(this._player.Folder, BOOKMARKS_FILENAME));
                // A null result from the deserializer is skipped, leaving only the generated
                // entries.
                if (login_items != null)
                {
                    items.AddRange(login_items);
                }
            }

            return items;
        }

        /// <summary>
        /// Removes the marked entries from the caller's own list before writing, so the caller's
        /// list is changed too; the return value is the serializer's result.
        /// </summary>
        public bool SaveBookmarks(List<LocalSearchFilePlayer.InFileBookmark> bookmarks)
        {
            bookmarks.RemoveAll(b => b.DisplayName.StartsWith(BOOKMARKS_NAME_MARKER));
            return new ValriRen.Utilities.XML.Serialize().ToDisk(Path.Combine(this._player.Folder, BOOKMARKS_FILENAME), bookmarks);
        }
        #endregion Handle Bookmarks Save/Load

        // Extract a clip from the recording.
        #region Make A Clip
        public void ExtractClip(Window owner_window, VideoBookmark bookmark)
        {
            PlayerClipExtractionHelperV2.PlayerClipExtractionHelperV2Params prms = new PlayerClipExtractionHelperV2.PlayerClipExtractionHelperV2Params();
            prms.Bookmark = bookmark;
            prms.OwnerWindow = owner_window;
            PlayerClipExtractionHelperV2 extraction_helper = new PlayerClipExtractionHelperV2(this._player);
            extraction_helper.ExtractClip(prms);
        }
        #endregion Make A Clip

        // Show file information and handle extended data functions.
        #region File Information and Modifications
        public string GetExtendedData(string key)
        {
            // "N/A" is passed as the fallback value for a key the player's extended data does not
            // hold.
            string value = "N/A";
            return (this._player.ExtendedData.GetAsString(key, value));
        }

        /// <summary>
        /// Get Extended Data Properties List And The File Info.
        /// </summary>
        public Dictionary<string, string> GetExtendedData()
        {
            Dictionary<string, string> file_info = new Dictionary<string, string>();

            List<string> names = this._player.ExtendedData.GetNames();
            foreach (string name in names)
            {
                file_info[name] = this._player.ExtendedData.GetAsString(name, "N/A");
            }

            // The "bookmarks" count is only added when some extended data exists. Computing it
            // reads the bookmarks file from disk through GetBookmarks.
            if (file_info.Count == 0)
            {
                file_info["Error"] = "No Information";
            }
            else
            {
                file_info["bookmarks"] = GetBookmarks().Count.ToString();
            }

            DatafileInfo dfi;
            // Only a "datafile" value that parses as a V2 data file name adds file details. Its
            // size and every DatafileInfo field are added under the "File :" prefix.
            if (file_info.ContainsKey("datafile") && (new V2DataFileFormat()).ParseDataFilename(file_info["datafile"], out dfi, false))
            {
                FileSystemIO fs_io = new FileSystemIO();

                dfi.FileSize = fs_io.GetFileSize(file_info["datafile"]);
                file_info["File :Size"] = ValriRen.Utilities.StringManipulation.SizeMeasurementToStringConversions.FileSizeToString(dfi.FileSize);

                Dictionary<string, string> dfi_values = dfi.ToDictionary();
                foreach (string key in dfi_values.Keys)
                {
                    file_info["File :" + key] = dfi_values[key];
                }
            }

            return file_info;
        }

        /// <summary>
        /// The refused keys are the ones GetExtendedData derives or reads for file details.
        /// </summary>
        public void SetExtendedData(string key, string data)
        {
            //  has to be at least more than one character;
            if (!string.IsNullOrEmpty(key) 
                && (key != "datafile") 
                && (key != "fileinfo") 
                && !key.StartsWith("File :"))
            {
                this._player.UpdateExtendedData(key, data);
            }
        }
        #endregion File Information and Modifications

        public List<int> GetAllCameraIDs(string username)
        {
            return new List<int>();
        }
        #endregion IFileOrFolderPlayerActions Implementation

        #region IFolderPlayerUIHelperActions Implementation
        /// <summary>
        /// Falls back to DateTime.Now and an empty camera list when there is no oldest day-table ID
        /// or it has no date.
        /// </summary>
        public KeyValuePair<DateTime, List<int>> GetFirstDay()
        {
            // Let's go to the 1st day
            DateTime select_time = DateTime.Now;
            List<int> camera_ids = new List<int>();

            DayTableCollection dt_collection = this._player.GetDayTableCollection();
            long? receiver_connection_dtid = dt_collection.GetOldestDateID();
            if (receiver_connection_dtid != null)
            {
                DateTime? connection_time = dt_collection.GetDate(receiver_connection_dtid.Value);
                if (connection_time != null)
                {
                    select_time = connection_time.Value;
                    DayTable day_table;
                    if (_player.GetDayTable(select_time, out day_table))
                    {
                        camera_ids = day_table.GetCameraIDs();
                    }
                }
            }

            return new KeyValuePair<DateTime, List<int>>(select_time, camera_ids);
        }
        #endregion IFolderPlayerUIHelperActions Implementation
    }
}
