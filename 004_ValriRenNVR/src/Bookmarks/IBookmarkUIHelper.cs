/*
 * Contract the bookmark interface uses to add, start and look up bookmarks and their progress, and
 * to manage adorners and clip appearance. It also runs bookmark commands and options, fetches
 * sample images and devices, and sets one bookmark's end time from another. It carries the current
 * user and the owner window for dialogs.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using ValriRen.NVR.VideoDatabase;
using ValriRen.NVR.Networking;
using ValriRen.NVR.Bookmarks.Adorners;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.UserAccess;


namespace ValriRen.NVR.Bookmarks
{
    public interface IBookmarkUIHelper
    {
        UserInformation CurrentUser { get; set; }
        System.Windows.Window OwnerWindow { get; set; }
        void AddBookmark(VideoBookmark bookmark);
        void StartBookmark(string bookmark_id);
        List<String> GetBookmarkIDs();
        VideoBookmark GetBookmark(string id);
        BookmarkProgress GetBookmarkProgress(string id);
        bool ShowChangeClipAppearanceButton();
        void ShowChangeClipAppearanceDialog(string bookmark_id);
        List<BookmarkAdorner> GetAdorners();
        BookmarkAdorner GetAdorner(string bookmark_id);
        BookmarkAdorner GetDefaultAdorner();       
        void CommandAction(string boomark_id);      
        BitmapSource GetSampleImage(int camera_id);
        List<CaptureDevice> GetDevices();
        void CommandOptions(string boomark_id, string option);
        bool CanUseAsEndTime(VideoBookmark bookmark);
        void UpdateEndTime(string target_bookmark_id, VideoBookmark bookmark);
        List<int> GetAllCameraIDsFromDatabase();
    }
}
