/*
 * Declares the playback UI's access to recorded video: devices and names, recorded days, hours and
 * minutes as bool arrays, start image and play with speed, remote resolution per connection, still
 * image saving and permission checks; frames arrive through BeforeGotFrame and GotFrame.
 */
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.Networking;
using ValriRen.NVR.UserAccess;
using ValriRen.NVR.Database;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ValriRen.NVR.VideoDatabase
{
  public interface IPlayerUIHelper
  {
    event EventHandler<SearchFrameInformationArgs> GotFrame;
    event EventHandler<SearchFrameInformationArgs> BeforeGotFrame;
    UserInformation CurrentUser { get; set; }
    int GetMaximumSupportedCameras();
    List<CaptureDevice> LoadDevices();
    /// <summary>
    /// Days and minutes come as bool arrays; hours come as a map from int to bool array.
    /// </summary>
    bool[] GetMinutes(string username, int camera_number, DateTime date);
    void GetStartImage(int camera_number, DateTime date);
    void Play( FramePlayer.PlayDirection direction );
    bool[] GetDays(string username, DateTime date);
    Dictionary<int, bool[]> GetHours(string username, int camera_number, DateTime date);
    SearchImage LastImage();
    void SetPlaySpeed( int speed );
    int GetConnectionID();
    string GetLastSearchImageResolution( int connection_id );
    void SetRemoteSearchViewingResolution( int connection_id, string resolution );
    bool IsPlaying();
    string GetCameraName(int camera_id);
    Dictionary<int, string> GetCameraNames();
    /// <summary>
    /// Camera ids, camera numbers and position numbers are separate numberings; these calls convert
    /// between them.
    /// </summary>
    int GetCameraNumber( int camera_id );
    int GetDeviceIDFromCameraNumber(int camera_number);
    int GetDeviceIDFromPositionNumber(int position_number);
    void SaveStillImage(VideoBookmark bookmark, ImageSource image_source, System.Windows.Window parent_window, Slider zoom_slider, ScrollViewer zoom_scroll);
    Dictionary<int, int> GetDisplayPositions();
    BitmapSource GetSampleImage(int camera_id);
    /// <summary>
    /// The reject dialog flag defaults to true.
    /// </summary>
    bool UserAuthorization(UserAuthority authority, bool show_reject_dialog = true);
    List<int> GetAllCameraIDs( string username );
  }
}
