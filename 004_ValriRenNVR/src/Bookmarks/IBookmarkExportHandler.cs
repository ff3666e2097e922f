/*
 * Contracts for exporting a video bookmark, with start, stop, busy and existence checks. A second
 * contract covers a step run after an export completes, which reports through a callback taking a
 * string, the bookmark and its progress.
 */
using System;
using ValriRen.NVR.Networking;
using ValriRen.NVR.VideoDatabase;
using ValriRen.NVR.Bookmarks.Adorners;


namespace ValriRen.NVR.Bookmarks
{
    public interface IBookmarkExportHandler
    {
        ValriRen.NVR.Database.IORequestGroup IOGroup { get; set; }
        BookmarkAdorner Adorner { get; set; }
        void Start(VideoBookmark bookmark, BookmarkProgress progress);
        void Stop(string bookmark_id);
        bool IsBusy();
        bool ExportedDataExists(VideoBookmark bookmark);
    }  

    public interface IBookmarkOnExportCompleteHandler
    {
        string Name { get; set; }
        ValriRen.NVR.Database.IORequestGroup IOGroup { get; set; }

        void Start(VideoBookmark bookmark, BookmarkProgress progress, BookmarkAdorner adorner);
        Action<string, VideoBookmark, BookmarkProgress> CallBack { get; set; }
    }  
}
