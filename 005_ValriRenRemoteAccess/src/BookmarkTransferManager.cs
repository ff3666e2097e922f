/*
 * Hands video bookmarks to a separate transfer-manager process over a named-pipe WCF service,
 * starting that process if it is not answering and retrying in the background.
 * InitiateTransferManager is the main entry: it shows a creation dialog, merges the user's choices
 * into the bookmark's Properties, and then either queues a clip job through the RPC object or
 * sends the bookmark on through SendToTransferManager. The FileUpload overloads and
 * BookmarkV2TransferManager build or tag a bookmark and then feed it into that same path. Delayed
 * retries run on thread-pool timers kept in one static list shared by all instances.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using System.IO;
using System.Windows;
using ValriRen.NVR;
using ValriRen.NVR.Networking;
using ValriRen.NVR.VideoDatabase;
using ValriRen.NVR.UI.ClientServerCommon;
using AlraNia;

namespace ValriRen.RemoteAccess
{
    public class BookmarkTransferManager
    {
        /// <summary>
        /// Holds each pending retry timer so it stays referenced until its callback runs and
        /// removes it; locked on every access because callbacks run on pool threads.
        /// </summary>
        private static readonly List<Timer> _retryTimers = new List<Timer>();

        /// <summary>
        /// Makes one connection attempt (ConnectionRetries is 0) and returns true only if the
        /// service accepted the bookmark; any exception is swallowed and reported as false, and the
        /// client is closed on every path.
        /// </summary>
        private bool _SendMessageToTransferManager(VideoBookmark bookmark)
        {
            bool sent = false;
            var bookmarking = new WCF.Utilities.WCFClientHelper<IBookmarkTransfer>();
            bookmarking.ServiceType = WCF.Utilities.WCFServiceType.NetPipe;
            bookmarking.MaximumMessageSize = Int32.MaxValue;
            bookmarking.ServiceName = new Constants().APPLICATION.WCFBOOKMARKMESSAGING_SERVICE.Name;
            bookmarking.ConnectionRetries = 0;
            try
            {
                if (bookmarking.IsConnected())
                {
                    sent = bookmarking.TheService.StartProcessing(bookmark);
                }
            }
            catch (Exception) { }
            finally
            {
                bookmarking.Close();
            }
            return sent;
        }

        /// <summary>
        /// Returns whether Process.Start reported a started process; a thrown exception is shown to
        /// the user in a message box and yields false.
        /// </summary>
        private bool _StartTransferManager()
        {
            var started = false;
            var fileName = "GarleZa.exe";
            try
            {
                var p = new Process();
                p.StartInfo.FileName = fileName;
                p.StartInfo.WorkingDirectory = Path.GetDirectoryName(fileName);
                p.StartInfo.UseShellExecute = true;
                started = p.Start();
                if (started)
                {
                    // Waits at most 3 seconds, giving the new process time to open its service
                    // before the caller sends again.
                    p.WaitForExit(3000);
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message + Environment.NewLine + fileName, "Transfer Manager Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            return started;
        }

        /// <summary>
        /// Tries to send, then starts the process and tries once more, and only if that second send
        /// fails schedules delayed retries; if the process cannot be started, nothing further is
        /// done.
        /// </summary>
        public void SendToTransferManager(VideoBookmark bookmark)
        {
            if (!_SendMessageToTransferManager(bookmark))
            {
                if (_StartTransferManager())
                {
                    if (!_SendMessageToTransferManager(bookmark))
                    {
                        // Snapshots the flags now, because InitiateTransferManager removes them
                        // from Properties as soon as this method returns, long before the timer
                        // fires.
                        var downloadOnly = bookmark.Properties.Get<bool>("downloadonly", false);
                        var uploadOnly = bookmark.Properties.Get<bool>("uploadonly", false);
                        Timer timer = null;
                        // The timer is created disarmed so it is registered in the list, and the
                        // timer variable is assigned, before the callback can possibly run and
                        // reference it.
                        timer = new Timer(state =>
                        {
                            // Re-adds a flag only if it was set at scheduling time and has since
                            // been removed, so the delayed send carries the same mode, and the
                            // flag is removed again afterwards.
                            var restoreDownload = downloadOnly && !bookmark.Properties.Get<bool>("downloadonly", false);
                            var restoreUpload = uploadOnly && !bookmark.Properties.Get<bool>("uploadonly", false);
                            if (restoreDownload) bookmark.Properties.Set("downloadonly", true);
                            if (restoreUpload) bookmark.Properties.Set("uploadonly", true);
                            _SendMessageToTransferManagerDelay(state);
                            if (restoreDownload) bookmark.Properties.Remove("downloadonly");
                            if (restoreUpload) bookmark.Properties.Remove("uploadonly");
                            lock (_retryTimers) { _retryTimers.Remove(timer); }
                            timer.Dispose();
                        }, bookmark, Timeout.Infinite, Timeout.Infinite);
                        lock (_retryTimers) { _retryTimers.Add(timer); }
                        // Arms a single shot 2 seconds from now; the period stays infinite so the
                        // callback runs once.
                        timer.Change(2000, Timeout.Infinite);
                    }
                }
            }
        }

        /// <summary>
        /// Makes up to six send attempts with 2 seconds of sleep between them: retry goes 0 to 5,
        /// breaking on the failure at 5, so the worst case is five sleeps, about 10 seconds, on the
        /// timer's thread.
        /// </summary>
        private void _SendMessageToTransferManagerDelay(object state)
        {
            var retry = 0;
            while (!_SendMessageToTransferManager((VideoBookmark)state))
            {
                if (retry >= 5)
                {
                    break;
                }
                System.Threading.Thread.Sleep(2000);
                retry++;
            }
        }

        /// <summary>
        /// Returns true only when the bookmark was handed to SendToTransferManager; a cancelled
        /// dialog, or a clip job queued with a non-empty guid, returns false.
        /// </summary>
        public bool InitiateTransferManager(VideoBookmark bookmark, Window owner, RemoteProcedureCalls rpc = null)
        {
            bool result = false;
            WindowCreateTime dlg = new WindowCreateTime();
            dlg.Owner = owner;
            dlg.IsServer = false;
            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (String.IsNullOrEmpty(bookmark.OutputFilename))
            {
                bookmark.OutputFilename = bookmark.GetDefaulVideoFileName();
            }
            dlg.CreateParameters.Set("outputfilename", bookmark.OutputFilename);
            dlg.CreateParameters.Set("downloadonly", bookmark.Properties.Get<bool>("downloadonly", false));
            dlg.CreateParameters.Set("uploadonly", bookmark.Properties.Get<bool>("uploadonly", false));
            if (dlg.ShowDialog().Value)
            {
                // Merges the dialog's parameters into the bookmark; the following removals clear
                // keys the dialog did not return so values from an earlier run do not linger.
                bookmark.Properties.Add(dlg.CreateParameters);
                if (!dlg.CreateParameters.Exists("createdelay"))
                {
                    bookmark.Properties.Remove("createdelay");
                }
                if (!dlg.CreateParameters.Exists("downloaddelay"))
                {
                    bookmark.Properties.Remove("downloaddelay");
                }
                if (!dlg.CreateParameters.Exists("uploadonly"))
                {
                    bookmark.Properties.Remove("uploadonly");
                }

                bookmark.OutputFilename = dlg.CreateParameters.Get<String>("outputfilename", bookmark.OutputFilename);

                var clip_job_guid = string.Empty;
                // With neither flag set the bookmark is queued for clip creation through rpc, and
                // the returned job guid decides below whether the direct transfer is skipped.
                if ((!bookmark.Properties.Get<bool>("downloadonly", false)) && (!bookmark.Properties.Get<bool>("uploadonly", false)))
                {
                    clip_job_guid = rpc.QueueBookmarkForCreateVideoClip(bookmark);
                }
                else
                {
                    // Transfer-only bookmarks get a placeholder image; if both flags are set, the
                    // upload image wins because it is assigned last.
                    if (bookmark.Snapshot == null)
                    {
                        var gfx = new WPF.Utilities.GraphicsHelper();
                        System.Windows.Media.ImageSource img = null;
                        if (bookmark.Properties.Get<bool>("downloadonly", false))
                        {
                            img = gfx.GetEmbeddedImage("download.jpg");
                        }
                        if (bookmark.Properties.Get<bool>("uploadonly", false))
                        {
                            img = gfx.GetEmbeddedImage("upload.jpg");
                        }
                        bookmark.Snapshot = img;
                    }
                }

                if (String.IsNullOrWhiteSpace(clip_job_guid))
                {
                    // Fills an empty SiteName from the connection stored privately by FileUpload.
                    if ((bookmark.Properties.Exists("connection")) && (String.IsNullOrWhiteSpace(bookmark.SiteName)))
                    {
                        bookmark.SiteName = bookmark.Properties.GetPrivate<ConnectionInformation>("connection", new ConnectionInformation()).SiteName;
                    }

                    SendToTransferManager(bookmark);
                    result = true;
                }
                // Flags are cleared on every accepted dialog, which is why the retry timer
                // restores them itself.
                bookmark.Properties.Remove("downloadonly");
                bookmark.Properties.Remove("uploadonly");
            }
            return result;
        }

        /// <summary>
        /// A null connection only shows a message; otherwise a picked existing file goes to the
        /// other overload, whose result is ignored.
        /// </summary>
        public void FileUpload(ConnectionInformation connection, Window owner)
        {
            if (connection != null)
            {
                var dlg = new Microsoft.Win32.OpenFileDialog();
                dlg.CheckFileExists = true;
                dlg.Filter = "All Files (.*)|*.*";
                if (dlg.ShowDialog(owner).Value)
                {
                    FileUpload(dlg.FileName, connection, owner);
                }
            }
            else
            {
                MessageBox.Show("No Connection Information Provided.");
            }
        }

        /// <summary>
        /// Builds a fresh bookmark marked upload-only, with the chosen file as both upload source
        /// and output name and the file name as CameraName.
        /// </summary>
        public bool FileUpload(string filename, ConnectionInformation connection, Window owner)
        {
            VideoBookmark bookmark = new VideoBookmark();
            bookmark.Properties.Set("uploadonly", true);
            bookmark.Properties.Set("uploadfilename", filename);
            bookmark.OutputFilename = filename;
            bookmark.CameraName = Path.GetFileName(bookmark.OutputFilename);
            bookmark.Properties.SetPrivate("connection", connection);
            return InitiateTransferManager(bookmark, owner);
        }
    }

    public class BookmarkV2TransferManager
    {
        /// <summary>
        /// Marks the bookmark as V2 and attaches the connection under the shared constant key
        /// before sending; a new manager instance is fine because retry state lives in the static
        /// list.
        /// </summary>
        public static void SendToTransferManager(VideoBookmark bookmark, ConnectionInformation connection)
        {
            var trans_man = new BookmarkTransferManager();
            bookmark.SetAsV2Bookmark();
            bookmark.Properties.SetPrivate(new Constants().BOOKMARKING.CONNECTION_INFO, connection);
            trans_man.SendToTransferManager(bookmark);
        }
        #region Future Use
        public static void SendDownloadToTransferManager(string remote_path, string local_path, ConnectionInformation connection, DateTime? schedule = null)
        {
        }

        public static void SendUploadToTransferManager(string remote_path, string local_path, ConnectionInformation connection, DateTime? schedule = null)
        {
        }
        #endregion
    }
}
