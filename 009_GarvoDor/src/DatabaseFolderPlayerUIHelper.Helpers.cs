/*
 * Relays the folder player's frame events and implements the folder-player UI members, mostly by
 * delegating to _player. The busy flag _is_busy is shared through Interlocked calls:
 * _player_GotFrame clears it and GotLastMinuteImage reads it. Members for devices, connections,
 * positions and users return fixed values, since this helper plays one local folder with a single
 * camera. Most members use _player without a null check, so LoadFolder has to run first; GetDays
 * and Play are the ones that check.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ValriRen.NVR.Database.LowLevel;
using ValriRen.NVR.Database;
using ValriRen.NVR.UI.ProgressUI;
using static ValriRen.NVR.VideoDatabase.FramePlayer;
using ValriRen.NVR.VideoDatabase;
using ValriRen.NVR.VideoCapture;
using ValriRen.NVR.VideoCapture.VideoIndexing;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ValriRen.NVR.UI.ClientServerCommon;
using ValriRen.NVR.Networking;
using ValriRen.NVR.Utilities.UI;
using System.Threading;
using System.Windows.Media;
using ValriRen.NVR.Logging;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.UserAccess;
using ValriRen.Utilities.StringManipulation;

namespace GarvoDor
{
    public partial class DatabaseFolderPlayerUIHelper
    {
        #region Private Helpers
        /// <summary>
        /// Builds a new indexer for each call; index is null until ExtractIndex fills it, and
        /// ExtractIndex's result is returned.
        /// </summary>
        private bool GetIndexFromFile(string filename, out VideoFileFrameIndexTable index)
        {
            index = null;
            VideoFileIndexer vfi = new VideoFileIndexer();
            return vfi.ExtractIndex(filename, out index);
        }

        /// <summary>
        /// The flag is cleared before listeners run, so a handler that calls GotLastMinuteImage
        /// already sees true.
        /// </summary>
        private void _player_GotFrame(object sender, SearchFrameInformationArgs e)
        {
            Interlocked.Exchange(ref _is_busy, 0);

            if (GotFrame != null)
            {
                GotFrame(sender, e);

            }
        }


        #endregion Private Helpers
    }

    public partial class DatabaseFolderPlayerUIHelper
    {
        #region Get Minute Snapshots
        /// <summary>
        /// In this implementation there is not going to be a position concept. So there will be just one camera per player.
        /// </summary>
        public void GetMinuteImage(int cameraid, DateTime time, int position)
        {
        }

        /// <summary>
        /// Interlocked.Read gives an atomic read of the 64-bit flag even in a 32-bit process; zero
        /// means the last frame has arrived.
        /// </summary>
        public bool GotLastMinuteImage()
        {
            return (Interlocked.Read(ref _is_busy) == 0);
        }
        #endregion Get Minute Snapshots
    }
    
    public partial class DatabaseFolderPlayerUIHelper
    {
       
        #region Event Handlers SnapShots
        private void _player_BeforeGotFrame(object sender, SearchFrameInformationArgs e)
        {
            if (BeforeGotFrame != null)
            {
                BeforeGotFrame(sender, e);
            }
        }
        #endregion Event Handlers SnapShots
    }

    public partial class DatabaseFolderPlayerUIHelper
    {
        #region Implementation of the IFolderPlayerUIHelper Interface
         /// <summary>
         /// Returns "Unknown" for any ID not in the player's name table.
         /// </summary>
         public string GetCameraName(int camera_id)
        {
            string cameraName = "Unknown";
            if (_player.CameraNames.ContainsKey(camera_id))
            {
                cameraName = _player.CameraNames[camera_id];
            }

            return cameraName;
        }

         public System.Collections.Generic.Dictionary<int, string> GetCameraNames()
        {
            return (_player.CameraNames);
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
         /// Returns an empty array when no folder is loaded; username is not used.
         /// </summary>
         public bool[] GetDays(string username, DateTime date)
        {
            bool[] result = new bool[0];
            if (this._player != null)
            {
                result = this._player.GetDayTableCollection().GetDays(date.Year, date.Month);
            }

            return result;
        }

         /// <summary>
         /// Camera numbers and device IDs are the same value here.
         /// </summary>
         public int GetDeviceIDFromCameraNumber(int camera_number)
        {
            return camera_number;
        }

         /// <summary>
         /// Position numbers and device IDs are the same value here.
         /// </summary>
         public int GetDeviceIDFromPositionNumber(int position_number)
        {
            return position_number;
        }

         public Dictionary<int, int> GetDisplayPositions()
        {
            return new Dictionary<int, int>();
        }

         /// <summary>
         /// Both checks must pass: the collection must list a day table for the date, and the
         /// player must be able to load it. A camera number of -1 or lower returns the hours of
         /// every camera in the table. Otherwise the result has a single entry keyed by that camera
         /// number. Without a table the result is empty.
         /// </summary>
         public Dictionary<int, bool[]> GetHours(string username, int camera_number, DateTime date)
        {
            Dictionary<int, bool[]> result = new Dictionary<int, bool[]>();
            DayTable table;
            if ((_player.GetDayTableCollection().GetDayTableID(date).Count > 0) && _player.GetDayTable(date.Date, out table))
            {
                if (camera_number > -1) result[camera_number] = table.GetHours(camera_number);
                else result = table.GetHours();
            }

            return result;
        }

         public string GetLastSearchImageResolution(int connection_id)
        {
            return String.Empty;
        }

         public int GetMaximumSupportedCameras()
        {
            return 1;
        }

         /// <summary>
         /// Defaults to 60 false entries when there is no day table; the hour to report comes from
         /// date.Hour.
         /// </summary>
         public bool[] GetMinutes(string username, int camera_number, DateTime date)
        {
            bool[] result = new bool[60];
            DayTable table;
            if ((_player.GetDayTableCollection().GetDayTableID(date).Count > 0) && _player.GetDayTable(date.Date, out table))
            {
                result = table.GetMinutes(camera_number, date.Hour);
            }

            return result;
        }

         public BitmapSource GetSampleImage(int camera_id)
        {
            return null;
        }

        /// <summary>
        /// Playback is stopped first, so the start image is requested while the player is idle.
        /// </summary>
        public void GetStartImage(int camera_number, DateTime date)
        {
            _player.Stop();
            _player.GetStartImage(camera_number, date);
        }

         public bool IsPlaying()
        {
            return _player.IsPlaying();
        }

         public SearchImage LastImage()
        {
            return _player.LastImage();
        }

        /// <summary>
        /// In this implementation no device (dvr) are needed
        /// </summary>
         public List<CaptureDevice> LoadDevices()
        {
            return new List<CaptureDevice>();
        }

         /// <summary>
         /// A null player is ignored; otherwise a new play request always follows a stop.
         /// </summary>
         public void Play(PlayDirection direction)
        {
            if (_player != null)
            {
                //  do not care about if paused, request new play, especially when playing in reverse.
                _player.Stop();
                _player.Play(direction);
            }
        }

         /// <summary>
         /// Passes null for the fourth argument of PromptAndSave and forwards the zoom controls
         /// unchanged.
         /// </summary>
         public void SaveStillImage(VideoBookmark bookmark, ImageSource image_source, Window parent_window, System.Windows.Controls.Slider zoom_slider, ScrollViewer zoom_scroll)
        {
            SaveUIZoomableImage.PromptAndSave(parent_window, bookmark, image_source, null, zoom_slider, zoom_scroll);
        }

        public void SetPlaySpeed(int speed)
        {
            _player.SetPlaySpeed(speed);
        }

         public void SetRemoteSearchViewingResolution(int connection_id, string resolution)
        {
        }

         /// <summary>
         /// Every authority is granted and show_reject_dialog is ignored.
         /// </summary>
         public bool UserAuthorization(UserAuthority authority, bool show_reject_dialog = true)
        {
            return true;
        }
        #endregion Implementation of the IFolderPlayerUIHelper Interface
    }
}
