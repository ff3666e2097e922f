/*
 * Deletes one server bookmark while a modal ProgressSplash is shown. DeleteBookmarks packs the
 * server info and bookmark into a private state object. It hands that state,
 * _DoDeleteServerBookmarks and the splash's start-up arguments to the splash, then blocks in
 * ShowDialog. _DoDeleteServerBookmarks takes that state back as an untyped object and casts it. It
 * reports progress text through the supplied UI-update delegate and returns whether the delete
 * call was made.
 */
using System.Windows;
using static ValriRen.Server.Divis.DivisHighLevelAPI.ConnectionParameters;
using VideoClipBuilder.Common;

namespace ValriRen.WPF.UI
{
    public class AsynchronousDeleteServerBookmarks
    {
        /// <summary>
        /// Carries the two inputs through the untyped state parameter of the splash callback; both
        /// start null.
        /// </summary>
        private class AsynchronousDeleteServerBookmarksStateinfo
        {
            private VideoClipServerInfo _server_info = null;
            private BookmarkDetails _bookmark = null;
            public VideoClipServerInfo ServerInfo
            {
                get { return _server_info; }
                set { _server_info = value; }
            }
            public BookmarkDetails Bookmark
            {
                get { return _bookmark; }
                set { _bookmark = value; }
            }
        }
        public void DeleteBookmarks(Window MainWindow, VideoClipServerInfo server_info, BookmarkDetails bookmark)
        {
            AsynchronousDeleteServerBookmarksStateinfo state_info = new AsynchronousDeleteServerBookmarksStateinfo();
            state_info.ServerInfo = server_info;
            state_info.Bookmark = bookmark;
            ProgressSplash.ProgressSplashInitArgs args = new ProgressSplash.ProgressSplashInitArgs(MainWindow, System.Windows.WindowStartupLocation.CenterOwner, "[Bookmarks] Please Wait...", "Connecting...");
            ProgressSplash ps = new ProgressSplash();
            ps.Callback = new ProgressSplash.ProgressSplashCallback(_DoDeleteServerBookmarks, state_info, args);
            ps.ShowDialog();
        }
        private bool _DoDeleteServerBookmarks(object state, ProgressSplash.ProgressUIUpdateCallbackDelegate async_cb)
        {
            bool results = false;
            // Default message, reported when either the bookmark or the server info is null; in
            // that case no delete is attempted and the result stays false.
            string text = "FATAL ERROR: 00012, Required Paramater Not Set.";
            AsynchronousDeleteServerBookmarksStateinfo _state = (AsynchronousDeleteServerBookmarksStateinfo)state;
            if ((_state.Bookmark != null) && (_state.ServerInfo != null))
            {
                text = "Deleting bookmark.";
                // BeginInvoke queues the progress text without waiting for it, so the delete call
                // goes ahead while the message is delivered.
                async_cb.BeginInvoke(text, null, null);

                ExistingServerBookmarks server_bookmarks = new ExistingServerBookmarks();
                server_bookmarks.Delete(_state.Bookmark.ID, _state.ServerInfo);

                text = "Bookmark Deleted.";
                async_cb.BeginInvoke(text, null, null);

                // The result becomes true once Delete returns; no other success check is made.
                results = true;
            }
            else
            {
                async_cb.BeginInvoke(text, null, null);
            }
            return results;
        }
    }
}
