/*
 * Adapts a LocalSearchFilePlayer to the player UI interfaces for one video file. LoadFile extracts
 * the file's frame index and keeps it in _index, then builds a VideoFileTable from its time index.
 * Calendar, camera and extended-data queries are answered from those two objects, with a single
 * camera and no user checks. Frames from the player are forwarded through GotFrame with a position
 * within the frames the table returns for their time, and _is_busy lets a caller poll whether an
 * image asked for by GetMinuteImage has arrived. ExtractClip builds in-memory day tables over the
 * whole file for the shared clip extraction helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ValriRen.NVR.VideoDatabase;
using ValriRen.NVR.UserAccess;
using System.Windows;
using static ValriRen.NVR.VideoDatabase.FramePlayer;
using System.Windows.Media.Imaging;
using ValriRen.NVR.Networking;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.UI.ProgressUI;
using System.IO;
using ValriRen.NVR.Utilities.UI;
using ValriRen.Utilities.StringManipulation;
using ValriRen.NVR.VideoCapture.VideoIndexing;
using ValriRen.NVR.Database;

namespace GarvoDor
{
    public class FilePlayerUIHelper : IPlayerUIHelper, IFileOrFolderPlayerActions
    {
        private LocalSearchFilePlayer _player = null;
        public event EventHandler<SearchFrameInformationArgs> BeforeGotFrame;
        public UserInformation CurrentUser { get { return new UserInformation(); } set { } }

        /// <summary>
        /// Starts as a table for camera ID 0 so date queries have an object before any file is
        /// loaded; a successful _LoadFile replaces it.
        /// </summary>
        private VideoFileTable _file_table = new VideoFileTable(0);
        /// <summary>
        /// Null until a file loads successfully; several camera and extended-data members check it
        /// first.
        /// </summary>
        VideoFileFrameIndexTable _index = null;
        /// <summary>
        /// 1 while an image asked for through GetMinuteImage is pending, 0 otherwise; read and
        /// written only through Interlocked.
        /// </summary>
        private long _is_busy = 0;

        public FilePlayerUIHelper()
        {
            _player = new LocalSearchFilePlayer();
            _player.BeforeGotFrame += _player_BeforeGotFrame;
            _player.GotFrame += _player_GotFrame;
        }

        /// <summary>
        /// With an owner window the load runs inside a progress dialog that reports failure itself;
        /// without one it runs directly on the calling thread with no progress callback.
        /// </summary>
        public bool LoadFile(Window owner_window, string filename)
        {
            bool is_success = false;
            if (owner_window != null)
            {
                is_success = AsyncProgressDialog.ShowDialog(
                    new ProgressDialogInitArgs
                    {
                        State = filename,
                        WindowSize = new Size(280, 320),
                        Owner = owner_window,
                        DisplayFailureMessage = true,
                        FailureMessage = "Failed To Open File",
                        DisplaySuccessMessage = false,
                        Callback = _AsyncLoadFile
                    }
                );
            }
            else
            {
                is_success = _AsyncLoadFile(filename, null);
            }

            return is_success;
            ;
        }

        /// <summary>
        /// The dialog hands the filename back as state; async_cb is null on the direct path, so
        /// each progress message is guarded.
        /// </summary>
        private bool _AsyncLoadFile(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            
            
            if (async_cb != null)
            {
                async_cb("Reading...");
            }

            bool is_success = _LoadFile((string)state);

            if (!is_success && async_cb != null)
            {
                async_cb("This is not a valid MP4 created by a \r\nversion 8 or higher ValriRen DVR/NVR");
            }

            return is_success;
        }

        /// <summary>
        /// Nothing is replaced unless indexing succeeds, so a failed load keeps the previous file
        /// in place. _index must be set before the table is built because the new table takes its
        /// camera ID.
        /// </summary>
        private bool _LoadFile(string filename)
        {
            VideoFileFrameIndexTable index = null;
            bool _success = GetIndexFromFile(filename, out index);
            
            if (_success)
            {
                _index = index;
                _player.SetDataFileName(filename);
                _file_table = new VideoFileTable(_index.CameraID);
                _file_table.Convert(_index.TimeIndex);
            }

            return _success;
        }

        public DateTime GetFirstDay()
        {
           return _file_table.GetFirstDay();
        }

        private bool GetIndexFromFile(string filename, out VideoFileFrameIndexTable index)
        {
            index = null;

            VideoFileIndexer indexer = new VideoFileIndexer();
            return indexer.ExtractIndex(filename, out index);
        }

        /// <summary>
        /// Asks the file table for the frames at this frame's time and numbers the current frame
        /// from 1 within them: if the first has Position 120 and the current frame is at 125,
        /// CurrentPosition is 6. TotalFrames is one less than the count. When the list is empty or
        /// GotFrame has no subscriber, nothing is forwarded and the busy flag stays as it was.
        /// </summary>
        void _player_GotFrame(object sender, SearchFrameInformationArgs e)
        {
            
            var frames = _file_table.GetFrames(e.ImageData.Time);
           
            if (frames.Count > 0)
            {
                e.MinutePositionInfo = new MinutePositionInformation();

                e.MinutePositionInfo.CurrentPosition = e.CurrentFramePosition - frames[0].Position + 1;
                e.MinutePositionInfo.TotalFrames = frames.Count - 1;
                
               
                if (GotFrame != null)
                {
                    System.Threading.Interlocked.Exchange(ref _is_busy, 0);
                    GotFrame(sender, e);
                }
            }
        }

        

       

        /// <summary>
        /// position is an index into the frames the table returns for time, and out-of-range values
        /// are ignored. The flag is set before the request so GotLastMinuteImage reports false
        /// until a frame is forwarded. cameraid is not used; the loaded file's camera is.
        /// </summary>
        public void GetMinuteImage(int cameraid, DateTime time, int position)
        {
            if (_file_table != null) {
                var frames = _file_table.GetFrames(time);
                if (position >= 0 && position < frames.Count ){
                    System.Threading.Interlocked.Exchange(ref _is_busy, 1);                    
                    GetStartImage(_index.CameraID, frames[position].TimeInformation);
                    
                }
            }
        }

        /// <summary>
        /// True when no GetMinuteImage request is pending.
        /// </summary>
        public bool GotLastMinuteImage()
        {
            return System.Threading.Interlocked.Read(ref _is_busy) == 0;
        }

        /// <summary>
        /// Forwarded only when a BeforeGotFrame subscriber is attached.
        /// </summary>
        void _player_BeforeGotFrame(object sender, SearchFrameInformationArgs e)
        {
            EventHandler<SearchFrameInformationArgs> handler = BeforeGotFrame;
            if (handler != null) handler(sender, e);
        }      

        

        /// <summary>
        /// camera_id is ignored. The "cameraname" extended value wins, otherwise the bare file name
        /// is used, and "Unknown" is returned before any file is loaded.
        /// </summary>
        public string GetCameraName(int camera_id)
        {
            string name = "Unknown";

            if (_index != null)
            {
                if (_index.ExtendedData.ContainsKey("cameraname"))
                {
                    name = _index.ExtendedData["cameraname"];
                }
                else
                {
                    name = Path.GetFileName(_player.GetDataFileName());
                }
            }
            return name;
        }

        public Dictionary<int, string> GetCameraNames()
        {
            // A single entry for the loaded file's camera; this reads _index directly.
            return new Dictionary<int, string> { { _index.CameraID, GetCameraName(_index.CameraID) } };
        }

        public int GetCameraNumber(int camera_id)
        {
            return 0;
        }

        public int GetConnectionID()
        {
            return 9999999;                        
        }

        public bool[] GetDays(string username, DateTime date)
        {
            return _file_table.GetDays(date);
        }

        /// <summary>
        /// Both lookups return the loaded file's camera ID whatever number is passed.
        /// </summary>
        public int GetDeviceIDFromCameraNumber(int camera_number)
        {
            return _index.CameraID;
        }

        public int GetDeviceIDFromPositionNumber(int position_number)
        {
            return _index.CameraID;
        }

        /// <summary>
        /// Maps display position 0 to the file's camera, or returns an empty map before a load.
        /// </summary>
        public Dictionary<int, int> GetDisplayPositions()
        {
            Dictionary<int, int> pos = new Dictionary<int, int>();
            if (_index != null)
            {
                pos[0] = _index.CameraID;
            }

            return pos;
        }

        /// <summary>
        /// Hours are keyed by the file's camera ID; camera_number is not consulted.
        /// </summary>
        public Dictionary<int, bool[]> GetHours(string username, int camera_number, DateTime date)
        {
            Dictionary<int, bool[]> hours = new Dictionary<int, bool[]>();

            if (_index != null)
            {
                hours[_index.CameraID] = _file_table.GetHours(date);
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

        public bool[] GetMinutes(string username, int camera_number, DateTime date)
        {
            return _file_table.GetMinutes(date);
        }

        public BitmapSource GetSampleImage(int camera_id)
        {
            return null;
        }

        /// <summary>
        /// Stops playback before fetching; the passed camera number is ignored, and nothing is
        /// fetched before a load.
        /// </summary>
        public void GetStartImage(int camera_number, DateTime date)
        {
            _player.Stop();

            if (_index != null)
            {
                _player.GetStartImage(_index.CameraID, date);
            }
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

        public List<CaptureDevice> LoadDevices()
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

            layout = new ImageLayoutConfiguration();
            layout.StartWithCaptionItemsUnchecked = true;

            ValriRen.NVR.UI.ClientServerCommon.SaveUIZoomableImage.PromptAndSave(parent_window, bookmark, image_source, layout, zoom_slider, zoom_scroll);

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

        public string GetExtendedData(string key)
        {
            // A missing key, or no loaded file, yields "N/A".
            string value = "N/A";
            if (_index != null && _index.ExtendedData.ContainsKey(key))
            {
                 value = _index.ExtendedData[key];
            }

            return value;
        }

        /// <summary>
        /// Builds the labelled summary shown for the file; before a load only an "Error" entry is
        /// returned. Start and End are the first and last TimeIndex entries, and Duration is their
        /// difference cut to whole seconds, so 10:00:00.000 to 10:01:30.900 gives 90.
        /// </summary>
        public Dictionary<string, string> GetExtendedData()
        {
            Dictionary<string, string> data = new Dictionary<string, string>();

            if (_file_table != null && _index != null)
            {
                data["ID"] = GetExtendedData("id");
                data["Date Created"] = GetExtendedData("created");
                data["Camera ID"] = _index.CameraID.ToString();
                data["Camera Number"] = GetExtendedData("cameranumber");
                data["Camera Name"] = GetExtendedData("cameraname");
                data["Serial Number"] = GetExtendedData("serialnumber");
                data["Site Name"] = GetExtendedData("sitename");
                data["IP Address"] = GetExtendedData("ipaddress");
                data["Created By User"] = GetExtendedData("user");
                data["Start"] = _index.TimeIndex[0].ToString("yyyy MMM dd, HH:mm:ss.fff");
                data["End"] = _index.TimeIndex[_index.TimeIndex.Count - 1].ToString("yyyy MMM dd, HH:mm:ss.fff");
                data["Duration"] = SizeMeasurementToStringConversions.SecondsToString((int)_index.TimeIndex[_index.TimeIndex.Count - 1].Subtract(_index.TimeIndex[0]).TotalSeconds);
                data["Total Frames"] = _index.TotalFrames.ToString();
                data["Frames Per Second"] = _index.FPS.ToString();
                // Play Time comes from the index's own duration, separately from the Start to End
                // span.
                data["Play Time"] = SizeMeasurementToStringConversions.SecondsToString(Convert.ToInt32(_index.DurationInSeconds));
                data["Codec"] = GetExtendedData("codec");
                data["Resolution"] = GetExtendedData("resolution");
                data["Notes"] = GetExtendedData("notes");
                data["Bookmarks"] = GetBookmarks().Count.ToString();
                data["Filename"] =  _player.GetDataFileName();

                // If the file cannot be inspected, the "File Size" entry is simply left out.
                try
                {
                    FileInfo info = new FileInfo( _player.GetDataFileName());
                    data["File Size"] = SizeMeasurementToStringConversions.FileSizeToString(info.Length);
                }
                catch (Exception) { }

                
            }
            else
            {
                data["Error"] = "No Information";
            }

            return data;
        }

        public LocalSearchFilePlayer.InFileBookmark GetBookmarkFromCurrentPotition()
        {
            return _player.GetBookmarkForCurrentPosition();
        }

        public List<LocalSearchFilePlayer.InFileBookmark> GetBookmarks()
        {
            return _player.GetBookmarks();
        }

        public bool SaveBookmarks(List<LocalSearchFilePlayer.InFileBookmark> bookmarks)
        {
            return _player.SaveBookmarks(bookmarks);
        }

        /// <summary>
        /// Builds, for one file, the same kinds of structures the folder player passes to the clip
        /// helper: a single DataFileReference with ID 0 carrying the index, and day tables covering
        /// the first to last time in the index.
        /// </summary>
        private void _IndexForClipExtration(out DayTableCollection daytable_collection , out Dictionary<long, DayTable> daytable_record, out Dictionary<long,DataFileReference> datafile_references)
        {

            daytable_collection = new DayTableCollection();
            daytable_record = new Dictionary<long, DayTable>();
            datafile_references = new Dictionary<long, DataFileReference>();

            DataFileReference file = new DataFileReference();
            file.ReferenceID = 0;
            file.CameraID = _index.CameraID;
            file.Filename = _player.GetDataFileName();
            file.Index = _index;

            datafile_references[0] = file;

            DayTable record = new DayTable();
            List<DayTable> tables;
            // Add fills tables through its out parameter, and the record itself is appended last,
            // so it receives the highest DataID.
            record.Add( file.CameraID,_index.TimeIndex[0], _index.TimeIndex[_index.TimeIndex.Count -1],file.ReferenceID, out tables);

            tables.Add(record);

            long id = 0;
            // IDs are assigned 0, 1, 2 in list order, and every table goes into daytable_record.
            // Only the first table for a date enters the collection; later tables with that date
            // are added into the first one's record.
            foreach(DayTable table in tables){
                table.DataID = id;
                daytable_record[table.DataID.Value] = table;
                if (daytable_collection.HasDayTableID(table.Date.Value))
                {
                    long existing_id = daytable_collection.GetDayTableID(table.Date.Value)[0];
                    if (daytable_record.ContainsKey(existing_id))
                    {
                        daytable_record[existing_id].Add(table);
                    }
                
                }
                else
                {
                    daytable_collection.Add(table.DataID.Value, table);
                }

                id++;
            }
        }

        /// <summary>
        /// This path always runs the full extraction; the bookmark's properties are not consulted
        /// here.
        /// </summary>
        public void ExtractClip(Window owner_window, VideoBookmark bookmark)
        {

            DayTableCollection daytable_collection;
            Dictionary<long, DayTable> daytable_record;
            Dictionary<long, DataFileReference> datafile_references;

            this._IndexForClipExtration(out daytable_collection, out daytable_record, out datafile_references);

            PlayerClipExtractionHelper.PlayerClipExtractionHelperParams param = new PlayerClipExtractionHelper.PlayerClipExtractionHelperParams
            {
                Bookmark = bookmark,
                DataFileReferences = datafile_references,
                DaytableCollection = daytable_collection,
                DayTableRecords = daytable_record,
                OwnerWindow = owner_window
            };
            PlayerClipExtractionHelper helper = new PlayerClipExtractionHelper();
            helper.ExtractClip(param);
             
        }

        /// <summary>
        /// Keys are lower-cased before being stored in both the index and the player's copy;
        /// nothing happens before a file is loaded.
        /// </summary>
        public void SetExtendedData(string key, string data)
        {
            if (_index != null)
            {
                _index.ExtendedData[key.ToLower()] = data;
                _player.UpdateExtendedData(key.ToLower(), data);
            }
        }

        public List<int> GetAllCameraIDs(string username)
        {
            return new List<int>();
        }
    }
}
