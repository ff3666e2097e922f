/*
 * Adapts a LocalFolderPlayer to the player UI interfaces for a folder holding a video database
 * backup. LoadFolder has the player read the folder, optionally under a cancellable progress
 * dialog. Calendar, camera name and extended-data queries are then answered from the player's
 * DayTableCollection, DayTableRecords, CameraNames and ExtendedData. Frames from the player are
 * forwarded through GotFrame. Bookmarks combine month markers generated from the day tables with a
 * bookmarks.list file kept in the folder, and saving strips the marked entries before writing.
 */
using System;
using System.Collections.Generic;
using ValriRen.NVR.VideoDatabase;
using ValriRen.NVR.Utilities.UI;
using System.Windows.Media.Imaging;
using ValriRen.NVR.UserAccess;
using static ValriRen.NVR.VideoDatabase.FramePlayer;
using System.Windows;
using System.IO;
using ValriRen.Utilities;
using ValriRen.Utilities.XML;
using ValriRen.NVR.UI.ProgressUI;
using ValriRen.NVR.Database;
using System.Threading;
using System.Diagnostics;
using ValriRen.NVR.VideoCapture.VideoIndexing;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.Networking;


namespace GarvoDor
{
    public class FolderPlayerUIHelper : IPlayerUIHelper, IFileOrFolderPlayerActions, IFolderPlayerUIHelperActions
    {
        private LocalFolderPlayer _player = null;
        public event EventHandler<SearchFrameInformationArgs> BeforeGotFrame;
        public UserInformation CurrentUser { get { return new UserInformation(); } set { } }


        /// <summary>
        /// Name of the bookmark file kept inside the loaded folder.
        /// </summary>
        private string BOOKMARKS_FILENAME = "bookmarks.list";
        /// <summary>
        /// Prefix given to the generated month bookmarks; SaveBookmarks drops entries whose
        /// DisplayName starts with it.
        /// </summary>
        private string BOOKMARKS_NAME_MARKER = "*";
        private string FORMAT_DATEHOURMINUTE = "yyyyMMddHHmm";
        private long _is_busy = 0;


        public FolderPlayerUIHelper()
        {
            _player = new LocalFolderPlayer();
            _player.BeforeGotFrame += _player_BeforeGotFrame;
            _player.GotFrame += _player_GotFrame;
        }

        /// <summary>
        /// Folder loading can be cancelled from the dialog, which then shows its own cancellation
        /// message.
        /// </summary>
        public bool LoadFolder(Window owner_window, string folder)
        {
            bool is_success = false;
            if (owner_window != null)
            {
                is_success = AsyncProgressDialog.ShowDialog(
                    new ProgressDialogInitArgs
                    {
                        SupportsCancellation = true,
                        State = folder,
                        WindowSize = new System.Windows.Size(280, 330),
                        Owner = owner_window,
                        DisplayFailureMessage = true,
                        FailureMessage = "Failed To Process Folder",
                        DisplaySuccessMessage = false,
                        CancellationMessage = "Operation cancelled by user.",
                        Callback = _AsyncLoadFile,
                        DisplayCancellationMessage = true
                    }
                );
            }
            else
            {
                is_success = _AsyncLoadFile(folder, null);
            }

            return is_success;
            ;
        }

        /// <summary>
        /// The progress callback, null on the direct path, is handed on to the player's LoadFolder.
        /// </summary>
        private bool _AsyncLoadFile(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            if (async_cb != null)
            {
                async_cb("Reading...");
            }

            bool is_success = _player.LoadFolder((string)state, async_cb);

            if (!is_success && async_cb != null)
            {
                async_cb("The folder does not contain a\r\nvalid ValriRen video database backup.");
            }
            return is_success;
        }



        /// <summary>
        /// Gives the date of the oldest day table, or the current time when none exists; the camera
        /// list is always empty.
        /// </summary>
        public KeyValuePair<DateTime, List<int>> GetFirstDay()
        {
            DateTime date = DateTime.Now;
            long? dateid = _player.DayTableCollection.GetOldestDateID();
            if (dateid.HasValue)
            {
                date = _player.DayTableRecords[dateid.Value].Date.Value;
            }


            return new KeyValuePair<DateTime, List<int>>(date, new List<int>());
        }

        /// <summary>
        /// Extracts a frame index from one file with a fresh VideoFileIndexer; index stays null
        /// unless the indexer sets it.
        /// </summary>
        private bool GetIndexFromFile(string filename, out VideoFileFrameIndexTable index)
        {
            index = null;

            VideoFileIndexer indexer = new VideoFileIndexer();
            return indexer.ExtractIndex(filename, out index);
        }

        /// <summary>
        /// Clears the busy flag, then forwards the frame without the minute position the
        /// single-file helper adds.
        /// </summary>
        void _player_GotFrame(object sender, SearchFrameInformationArgs e)
        {
              System.Threading.Interlocked.Exchange(ref _is_busy, 0);
                    GotFrame(sender, e);

        }



       

        public void GetMinuteImage(int cameraid, DateTime time, int position)
        {
        }

        /// <summary>
        /// No code in this class sets the flag to 1, so this returns true.
        /// </summary>
        public bool GotLastMinuteImage()
        {
            return System.Threading.Interlocked.Read(ref _is_busy) == 0;
        }

        void _player_BeforeGotFrame(object sender, SearchFrameInformationArgs e)
        {
            EventHandler<SearchFrameInformationArgs> handler = BeforeGotFrame;
            if (handler != null) handler(sender, e);
        }



        /// <summary>
        /// "Unknown" for IDs the player has no name for.
        /// </summary>
        public string GetCameraName(int camera_id)
        {
            string name = "Unknown";

            if (_player.CameraNames.ContainsKey(camera_id))
            {
                name = _player.CameraNames[camera_id];
            }

            return name;
        }

        public Dictionary<int, string> GetCameraNames()
        {
            return _player.CameraNames;
        }

        public int GetCameraNumber(int camera_id)
        {
            return 0;
        }

        public int GetConnectionID()
        {
            return 9999999;
        }

        /// <summary>
        /// Days of the month of date, taken from the collection.
        /// </summary>
        public bool[] GetDays(string username, DateTime date)
        {
            return _player.DayTableCollection.GetDays(date.Year, date.Month);
        }

        /// <summary>
        /// Camera numbers and position numbers pass through unchanged as device IDs.
        /// </summary>
        public int GetDeviceIDFromCameraNumber(int camera_number)
        {
            return camera_number;
        }

        public int GetDeviceIDFromPositionNumber(int position_number)
        {
            return position_number;
        }

        public Dictionary<int, int> GetDisplayPositions()
        {
            return new Dictionary<int, int>();
        }

        /// <summary>
        /// Only the first day table ID for the date is used. A camera_number of 0 or more returns
        /// hours for that camera alone, while -1 or less returns what the record gives for all
        /// cameras. With no table, the map is empty.
        /// </summary>
        public Dictionary<int, bool[]> GetHours(string username, int camera_number, DateTime date)
        {
            Dictionary<int, bool[]> hours = new Dictionary<int, bool[]>();


            List<long> date_ids = _player.DayTableCollection.GetDayTableID(date);

            if (date_ids.Count > 0)
            {

                if (camera_number > -1)
                {
                    hours[camera_number] = _player.DayTableRecords[date_ids[0]].GetHours(camera_number);
                }
                else
                {
                    hours = _player.DayTableRecords[date_ids[0]].GetHours();
                }
            }

            return hours;
        }

        public string GetLastSearchImageResolution(int connection_id)
        {
            return string.Empty;
        }

        public int GetMaximumSupportedCameras()
        {
            return 1;
        }

        /// <summary>
        /// Defaults to 60 false entries; otherwise the first day table for the date supplies the
        /// minutes of date.Hour for the camera.
        /// </summary>
        public bool[] GetMinutes(string username, int camera_number, DateTime date)
        {
            bool[] minutes = new bool[60];

            List<long> date_ids = _player.DayTableCollection.GetDayTableID(date);

            if (date_ids.Count > 0)
            {
                minutes = _player.DayTableRecords[date_ids[0]].GetMinutes(camera_number, date.Hour);
            }

            return minutes;
        }

        public BitmapSource GetSampleImage(int camera_id)
        {
            return null;
        }

        /// <summary>
        /// Stops playback, then asks for the image at date from the given camera.
        /// </summary>
        public void GetStartImage(int camera_number, DateTime date)
        {
            _player.Stop();
            _player.GetStartImage(camera_number,date);
        }

        public event EventHandler<SearchFrameInformationArgs> GotFrame;

        public bool IsPlaying()
        {
            return _player.IsPlaying();
        }

        public SearchImage LastImage()
        {
            return _player.LastImage();
        }

        public System.Collections.Generic.List<CaptureDevice> LoadDevices()
        {
            return new List<CaptureDevice>();
        }

        public void Play(PlayDirection direction)
        {
            _player.Stop();
            _player.Play(direction);
        }

        public void SaveStillImage(VideoBookmark bookmark, System.Windows.Media.ImageSource image_source, System.Windows.Window parent_window, System.Windows.Controls.Slider zoom_slider, System.Windows.Controls.ScrollViewer zoom_scroll)
        {

            ImageLayoutConfiguration layout = null;

            // Passes no layout configuration, unlike the single-file helper.
            ValriRen.NVR.UI.ClientServerCommon.SaveUIZoomableImage.PromptAndSave(parent_window,bookmark, image_source, layout, zoom_slider, zoom_scroll);

        }

        public void SetPlaySpeed(int speed)
        {
            _player.SetPlaySpeed(speed);
        }

        public void SetRemoteSearchViewingResolution(int connection_id, string resolution)
        {

        }

        public bool UserAuthorization(UserAuthority authority, bool show_reject_dialog = true)
        {
            return true;
        }

        public LocalSearchFilePlayer.InFileBookmark GetBookmarkFromCurrentPotition()
        {
            return _player.GetBookmarkForCurrentPosition();
        }

        /// <summary>
        /// First collects one date per month that has data: for each year and each flagged month,
        /// the first flagged day. Array indices are shifted by one to month and day numbers, so
        /// index 2 in days is the 3rd.
        /// </summary>
        public List<LocalSearchFilePlayer.InFileBookmark> GetBookmarks()
        {
            List<System.DateTime> dates = new List<System.DateTime>();

            foreach (int year in _player.DayTableCollection.GetYears())
            {
                bool[] months = _player.DayTableCollection.GetMonths(year);
                for (int i = 0; i < months.Length; i++)
                {
                    if (months[i])
                    {
                        bool[] days = _player.DayTableCollection.GetDays(year, i + 1);

                        for (int j = 0; j < days.Length; j++)
                        {
                            if (days[j])
                            {
                                dates.Add(DateAndTime.DateTimeDate(new DateTime(), year, i + 1, j + 1));
                                break;
                            }
                        }
                    }
                }
            }

            List<LocalSearchFilePlayer.InFileBookmark> bookmarks = new List<LocalSearchFilePlayer.InFileBookmark>();


            foreach (DateTime date in dates)
            {
                // Each date that resolves to a day table becomes a marker bookmark at frame
                // position 0 with camera ID -1. It is named with the marker, the year and the
                // month name.
                List<long> returned_ids = _player.DayTableCollection.GetDayTableID(date);
                if (returned_ids.Count > 0)
                {
                    LocalSearchFilePlayer.InFileBookmark bookmark = new LocalSearchFilePlayer.InFileBookmark();
                    bookmark.FrameInformation = new FrameInformation(date, 0);
                    bookmark.Description = BOOKMARKS_NAME_MARKER + date.Year + " " + date.ToString("MMMM");
                    bookmark.CameraID = -1;

                    bookmarks.Add(bookmark);
                }
            }

            bool file_exits = false;
            // An exception while checking for the file is treated as no file.
            try
            {
                file_exits = System.IO.File.Exists(Path.Combine(_player.Folder, BOOKMARKS_FILENAME));
            }
            catch (Exception) { }


            if (file_exits)
            {
                Serialize se = new Serialize();
                // Saved bookmarks are appended after the generated ones; a null result from the
                // serializer adds nothing.
                List<LocalSearchFilePlayer.InFileBookmark> previous_bookmarks = se.FromDisk<List<LocalSearchFilePlayer.InFileBookmark>>(System.IO.Path.Combine(_player.Folder, BOOKMARKS_FILENAME));
                if (previous_bookmarks != null)
                {
                    bookmarks.AddRange(previous_bookmarks);
                }
            }


            return bookmarks;
        }

        /// <summary>
        /// Mutates the caller's list by removing entries whose DisplayName starts with the marker.
        /// It then writes what remains to bookmarks.list in the folder and returns the serializer's
        /// result.
        /// </summary>
        public bool SaveBookmarks(List<LocalSearchFilePlayer.InFileBookmark> bookmarks)
        {
            bookmarks.RemoveAll(b => b.DisplayName.StartsWith(BOOKMARKS_NAME_MARKER));

            return (new ValriRen.Utilities.XML.Serialize()).ToDisk(Path.Combine(_player.Folder, BOOKMARKS_FILENAME), bookmarks);
        }

        public void ExtractClip(Window owner_window, VideoBookmark bookmark)
        {
            // Passes the player's own day tables and file references instead of building them as
            // the single-file helper does.
            PlayerClipExtractionHelper.PlayerClipExtractionHelperParams param = new PlayerClipExtractionHelper.PlayerClipExtractionHelperParams
            {
                Bookmark = bookmark,
                DataFileReferences = _player.DataFileReferences,
                DaytableCollection = _player.DayTableCollection,
                DayTableRecords = _player.DayTableRecords,
                OwnerWindow = owner_window
            };
            PlayerClipExtractionHelper helper = new PlayerClipExtractionHelper();

            // A "fastclip" property set to true on the bookmark selects the fast extraction path;
            // when absent, it counts as false.
            if (bookmark.Properties.Get<bool>("fastclip", false))
            {
                helper.ExtractClipFast(param);
              
            }
            else
            {
                helper.ExtractClip(param);                                
            }
             
        }


        public string GetExtendedData(string key)
        {
            string value = "N/A";


            // "N/A" is the fallback passed to the player for a key with no value.
            return _player.ExtendedData.GetAsString(key, value);
        }

        /// <summary>
        /// Copies every named value as a string. "Error" is added only when there are none;
        /// otherwise a "bookmarks" count is added, which reads the bookmark file through
        /// GetBookmarks.
        /// </summary>
        public Dictionary<string, string> GetExtendedData()
        {
            Dictionary<string, string> data = new Dictionary<string, string>();

            foreach (string key in _player.ExtendedData.GetNames())
            {
                data[key] = _player.ExtendedData.GetAsString(key, "N/A");
            }
            if (data.Count == 0)
            {
                data["Error"] = "No Information";
            }
            else
            {
                data["bookmarks"] = GetBookmarks().Count.ToString();
            }

            return data;
        }


        /// <summary>
        /// The key is passed on unchanged, without the lower-casing the single-file helper applies.
        /// </summary>
        public void SetExtendedData(string key, string data){
            _player.UpdateExtendedData(key, data);
        }

        public System.Collections.Generic.List<int> GetAllCameraIDs(string username)
        {
            return new List<int>();
        }
    }
}
