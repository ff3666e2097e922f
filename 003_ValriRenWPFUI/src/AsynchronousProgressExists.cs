/*
 * Asks a clip status service, while a modal progress splash is showing, whether it holds progress
 * for a given bookmark. ProgressExists packs the server details and the bookmark into a private
 * state object and hands it, with the callback, to ProgressSplash. _DoCheckServerProgress casts
 * that state back and pushes status text through the UI update delegate. It then connects through
 * WCFClientHelper and treats a non-null GetStatus result as true.
 */
using System.Windows;
using static ValriRen.Server.Divis.DivisHighLevelAPI.ConnectionParameters;
using ValriRen.Utilities;
using ValriRen.WCF.Utilities;
using VideoClipBuilder.Common;

namespace ValriRen.WPF.UI
{
    public class AsynchronousProgressExists
    {
        /// <summary>
        /// Carries both inputs through the splash callback's single object state parameter, which
        /// _DoCheckServerProgress casts back to this type.
        /// </summary>
        private class AsynchronousProgressStateinfo
        {
            public ValriRen.Server.Divis.DivisHighLevelAPI.ConnectionParameters.VideoClipServerInfo ServerInfo { get; set; }
            public VideoClipBuilder.Common.BookmarkDetails Bookmark { get; set; }
        }

        public bool ProgressExists(Window MainWindow, VideoClipServerInfo server_info, BookmarkDetails bookmark)
        {
            AsynchronousProgressStateinfo state = new AsynchronousProgressStateinfo();
            state.ServerInfo = server_info;
            state.Bookmark = bookmark;
            ProgressSplash.ProgressSplashInitArgs args = new ProgressSplash.ProgressSplashInitArgs(MainWindow, WindowStartupLocation.CenterOwner, "[Bookmarks] Please Wait...", "Connecting...");

            ProgressSplash ps = new ProgressSplash();
            ps.DisplayFailure = false;
            ps.Callback = new ProgressSplash.ProgressSplashCallback(_DoCheckServerProgress, state, args);

            // ShowDialog returns a nullable bool, and .Value throws if it comes back null, so the
            // splash must close with a set result.
            return ps.ShowDialog().Value;
        }

        private bool _DoCheckServerProgress(object state, ProgressSplash.ProgressUIUpdateCallbackDelegate async_cb)
        {
            bool ret = false;
            // This text stays the reported status when either input is null, and in that case the
            // method returns false.
            string status = "FATAL ERROR: 00012, Required Paramater Not Set.";

            AsynchronousProgressStateinfo sinfo = (AsynchronousProgressStateinfo)state;

            if (sinfo.Bookmark != null && sinfo.ServerInfo != null)
            {
                status = "Checking Server...";
                // BeginInvoke queues the update asynchronously, so the server check goes on
                // without waiting for the text to appear.
                async_cb.BeginInvoke(status, null, null);

                WCFClientHelper<IClipStatus> helper = new WCFClientHelper<IClipStatus>();
                helper.IPAddress = sinfo.ServerInfo.IPAddress;
                helper.Port = sinfo.ServerInfo.Port;
                helper.ServiceName = sinfo.ServerInfo.ServiceName;

                if (helper.IsConnected())
                {
                    try
                    {
                        ProgressDetails details = helper.TheService.GetStatus(sinfo.Bookmark.ID);
                        // Any exception from the call is swallowed below and ret stays false, so
                        // an error and a missing record look the same to the caller.
                        ret = (details != null);
                    }
                    catch (System.Exception)
                    {
                    }
                }

                status = "Finished.";
                async_cb.BeginInvoke(status, null, null);
            }
            else
            {
                async_cb.BeginInvoke(status, null, null);
            }

            return ret;
        }
    }
}
