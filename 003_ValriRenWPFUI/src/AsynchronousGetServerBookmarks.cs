/*
 * Runs a server bookmark fetch inside a modal progress splash and shows progress text on it.
 * GetBookmarks wraps the BookmarkManager in a state object and gives _DoGetServerBookmarks and
 * that state to the splash's callback. It then returns the dialog's result. While
 * GetExistingServerBookmarks runs, the worker subscribes to the manager's retrieval event. The
 * handler forwards each event as "count of total, message" through the update delegate kept in
 * _async_cb. Error messages go out through the same delegate.
 */
namespace ValriRen.WPF.UI
{
    public class AsynchronousGetServerBookmarks
    {        
        /// <summary>
        /// Carries the manager through the splash callback's object-typed state argument.
        /// </summary>
        class AsynchronousGetServerBookmarksStateinfo
        {
            public BookmarkManager BookmarkMgr { get; set; }            
        }

        public bool GetBookmarks(System.Windows.Window MainWindow, UILoginParameters login_param, BookmarkManager _bookmarks)
        {
            // set up the thread properties
            AsynchronousGetServerBookmarksStateinfo saved = new AsynchronousGetServerBookmarksStateinfo();
            saved.BookmarkMgr = _bookmarks;

            ProgressSplash.ProgressSplashInitArgs args = new ProgressSplash.ProgressSplashInitArgs(
                MainWindow, 
                System.Windows.WindowStartupLocation.CenterOwner,
                "[Bookmarks] Please Wait...", 
                "Searching DVR for bookmarks");


            ProgressSplash progress_splash = new ProgressSplash();
            progress_splash.Callback = new ProgressSplash.ProgressSplashCallback(_DoGetServerBookmarks, saved, args);
            // ShowDialog blocks until the splash closes, and its bool result is what this method
            // returns.
            return progress_splash.ShowDialog().Value;         
        }

        /// <summary>
        /// Retrieve server bookmarks
        /// </summary>
        private bool _DoGetServerBookmarks(object state, ProgressSplash.ProgressUIUpdateCallbackDelegate async_cb)
        {
            bool successful = false;

            // This message is reported only when the state holds no manager.
            string message = "FATAL ERROR: 00012, Required Paramater Not Set.";

            AsynchronousGetServerBookmarksStateinfo si = (AsynchronousGetServerBookmarksStateinfo)state;            
            if (si.BookmarkMgr != null)
            {
                // Kept in a field so the event handler below can reach the same update delegate.
                _async_cb = async_cb;
                si.BookmarkMgr.BookmarkRetreivedFromSever += new ExistingServerBookmarks.BookmarkRetreivedFromSeverDelegate(BookmarkMgr_BookmarkRetreivedFromSever);
                // The handler is attached before this call, so progress events raised during the
                // fetch reach the splash.
                successful = si.BookmarkMgr.GetExistingServerBookmarks();
                if (!successful)
                {
                    message = "Failed to get bookmars, server not responding.";
                    async_cb.BeginInvoke(message, null, null);             
                }
                // A fresh delegate instance still detaches the handler, because delegate equality
                // compares target and method.
                si.BookmarkMgr.BookmarkRetreivedFromSever -= new ExistingServerBookmarks.BookmarkRetreivedFromSeverDelegate(BookmarkMgr_BookmarkRetreivedFromSever);
            }
            else
            {
                async_cb.BeginInvoke(message, null, null);
            }
            return successful;
        }

        void BookmarkMgr_BookmarkRetreivedFromSever(object sender, ExistingServerBookmarks.BookmarkRetreivedFromServerEventArgs e)
        {
            // The field stays null until the worker has run once.
            if (_async_cb != null)
            {
                _async_cb.BeginInvoke(e.Count.ToString() + " of " + e.Total + ", " + e.Message, null, null);
            }
        }

        /// <summary>
        /// Shared between the worker and the event handler, and it stays set after a run.
        /// </summary>
        ProgressSplash.ProgressUIUpdateCallbackDelegate _async_cb = null;
    }
}
