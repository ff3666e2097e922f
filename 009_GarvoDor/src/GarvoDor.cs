/*
 * Declares the two interfaces the main window casts its player helper to. The first covers
 * bookmarks, minute images, clip extraction and key-value extended data. The second covers loading
 * a folder and reading its bookmarks and its first day with cameras.
 */
using static GarvoDor.LocalSearchFilePlayer;
using ValriRen.NVR.UI.ClientServerCommon;
using ValriRen.NVR.VideoDatabase;
using System;
using System.Collections.Generic;
using System.Windows;


namespace GarvoDor
{
    public interface IFileOrFolderPlayerActions
    {
        InFileBookmark GetBookmarkFromCurrentPotition();
        List<InFileBookmark> GetBookmarks();
        bool SaveBookmarks(List<InFileBookmark> bookmarks);
        bool GotLastMinuteImage();
        void GetMinuteImage(int camera_id, DateTime time, int position);
        void ExtractClip(Window owner_window, VideoBookmark bookmark);
        string GetExtendedData(string key);
        void SetExtendedData(string key, string data);
        Dictionary<string, string> GetExtendedData();
    }
    /// <summary>
    /// this interface is so another class can be used in the main window to facilitate player control
    /// </summary>
    public interface IFolderPlayerUIHelperActions
    {
        bool LoadFolder(Window owner_window, string folder);
        List<InFileBookmark> GetBookmarks();
        /// <summary>
        /// The main window starts the search at the key date, on the first camera in the list, or
        /// on camera 0 when the list is empty.
        /// </summary>
        KeyValuePair<DateTime, List<int>> GetFirstDay();
    }
}
