using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using ValriRen.NVR;
using ValriRen.NVR.Bookmarks;
using ValriRen.NVR.Bookmarks.Adorners;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.Networking;
using ValriRen.NVR.Networking.FileTransfer;
using ValriRen.NVR.UI;
using ValriRen.NVR.UI.FileCopy;
using ValriRen.NVR.UserAccess;
using ValriRen.NVR.VideoDatabase;
using ValriRen.RemoteAccess;
using ValriRen.Utilities.StringManipulation;

namespace GarleZa
{
    /// <summary>
    /// Helper of the V2 bookmark panel of the transfer manager. Its list is local: the V2 bookmarks a remote client
    /// hands over. While the server of a bookmark's connection exports it, the panel shows the server's progress;
    /// once the export is complete the exported file is downloaded to the chosen local path at the chosen time, and
    /// the panel shows the download's progress.
    /// </summary>
    public class TransferBookmarkUIHelper : IBookmarkUIHelper
    {
        #region Private Fields
        private Window _owner;
        private UserInformation _current_user;
        private List<BookmarkAdorner> _adorners;
        private Dictionary<string, VideoBookmark> _bookmarks = new Dictionary<string, VideoBookmark>();
        private Dictionary<string, ConnectionInformation> _connections = new Dictionary<string, ConnectionInformation>();
        /// <summary>
        /// The local download of each bookmark, from the moment it is scheduled; IsBusy while it is scheduled or runs.
        /// </summary>
        private Dictionary<string, BookmarkProgress> _downloads = new Dictionary<string, BookmarkProgress>();
        private FileTransferManager _transfer_manager = new FileTransferManager();
        private VideoBookmark _bookmark_last_added;
        private Constants _constants = new Constants();
        private object _sync = new object();
        #endregion

        #region Public Properties
        public Window OwnerWindow { get { return _owner; } set { _owner = value; } }

        /// <summary>
        /// The user of the connection of the last bookmark received.
        /// </summary>
        public UserInformation CurrentUser { get { return _current_user; } set { _current_user = value; } }
        #endregion

        #region Constructor
        public TransferBookmarkUIHelper(Window owner)
        {
            _owner = owner;
            _adorners = new List<IBookmarkExportHandler> { new FastVideoClipBookmarkHandler(), new VideoClipBookmarkHandler(), new VideoDatabaseBackupBookmarkExportHandler() }.Select(handler => handler.Adorner).ToList();
        }
        #endregion

        #region Bookmarks
        /// <summary>
        /// Keeps the bookmark by ID; a repeat replaces it, and is downloaded again unless its download is still busy.
        /// A bookmark without the sender's connection is not kept: nothing can be transferred for it. Its menu shows
        /// only the entries that CommandOptions handles.
        /// </summary>
        public void AddBookmark(VideoBookmark bookmark)
        {
            ConnectionInformation connection = bookmark.Properties.GetPrivate<ConnectionInformation>(_constants.BOOKMARKING.CONNECTION_INFO, null);
            if (connection == null)
                return;
            bookmark.Properties.Set(_constants.BOOKMARKING.INTERFACE.ALLOW_GOTO_INCIDENT, false);
            bookmark.Properties.Set(_constants.BOOKMARKING.INTERFACE.CAN_BE_DOWNLOADED, false);
            foreach (string handled in new[] { _constants.BOOKMARKING.INTERFACE.ALLOW_VIEW_SGPLAYER, _constants.BOOKMARKING.INTERFACE.ALLOW_VIEW_DEFAULTPLAYER, _constants.BOOKMARKING.INTERFACE.ALLOW_VIEW_CONTAININGFOLDER, _constants.BOOKMARKING.INTERFACE.ALLOW_COPY_TO })
                bookmark.Properties.Set(handled, true);

            lock (_sync)
            {
                _bookmarks[bookmark.ID] = bookmark;
                _connections[bookmark.ID] = connection;
                if (_downloads.ContainsKey(bookmark.ID) && !_downloads[bookmark.ID].IsBusy)
                    _downloads.Remove(bookmark.ID);
                _bookmark_last_added = bookmark;
                _current_user = connection.User;
            }
        }

        public List<string> GetBookmarkIDs()
        {
            lock (_sync)
                return _bookmarks.Keys.ToList();
        }

        public VideoBookmark GetBookmark(string id)
        {
            return _Find(_bookmarks, id);
        }

        /// <summary>
        /// The local download's progress once it is scheduled; before that the progress of the server's export, and
        /// the download is scheduled as soon as that export is complete.
        /// </summary>
        public BookmarkProgress GetBookmarkProgress(string id)
        {
            BookmarkProgress progress = _Find(_downloads, id);
            if (progress == null && GetBookmark(id) != null)
            {
                progress = _Rpc(id).GetV2Progress(id);
                _ScheduleDownload(id, progress);
            }
            return progress;
        }

        /// <summary>
        /// Schedules the download of the bookmark's exported file, when the server's export is complete.
        /// </summary>
        public void StartBookmark(string bookmark_id)
        {
            if (GetBookmark(bookmark_id) != null)
                _ScheduleDownload(bookmark_id, _Rpc(bookmark_id).GetV2Progress(bookmark_id));
        }

        /// <summary>
        /// Cancels a scheduled or running download after confirmation, else starts the bookmark.
        /// </summary>
        public void CommandAction(string bookmark_id)
        {
            BookmarkProgress download = _Find(_downloads, bookmark_id);
            if (download != null && download.IsBusy)
            {
                if (SelectionMenuHelper.ShowDialogYesNo(_owner, "Cancel the Transfer ?") == 0)
                    _CancelDownload(bookmark_id, "Transfer Cancelled By User.");
            }
            else
                StartBookmark(bookmark_id);
        }

        /// <summary>
        /// Opens, shows or copies the downloaded file, or deletes the bookmark from the list (cancelling its
        /// transfer); unknown options do nothing.
        /// </summary>
        public void CommandOptions(string bookmark_id, string option)
        {
            VideoBookmark bookmark = GetBookmark(bookmark_id);
            BookmarkProgress download = _Find(_downloads, bookmark_id);
            if (bookmark == null)
                return;

            string filename = Path.Combine(bookmark.Properties.Get<string>(_constants.BOOKMARKING.LOCAL_PATH, string.Empty), _OutputFilename(bookmark));
            if (new[] { "sgplayer", "defaultplayer", "openfolder", "copyto" }.Contains(option) && (download == null || !download.IsCompleted))
            {
                SelectionMenuHelper.ShowDialogOk(_owner, "Download is not complete.");
                return;
            }

            switch (option)
            {
                case "sgplayer":
                    MainWindow._OpenPlayer(filename);
                    break;
                case "defaultplayer":
                    MainWindow._OpenAssociatedProgram(filename);
                    break;
                case "openfolder":
                    MainWindow._OpenFolderAndSelectFileIfExists(filename);
                    break;
                case "copyto":
                    System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog { ShowNewFolderButton = true };
                    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        new WindowFileCopyProgress
                        {
                            Owner = _owner,
                            WindowStartupLocation = WindowStartupLocation.CenterOwner,
                            FileSource = filename,
                            FileDestination = Path.Combine(dialog.SelectedPath, Path.GetFileName(filename)),
                            OverWrite = true,
                            CloseWhenDone = true
                        }.ShowDialog();
                    }
                    break;
                case "delete":
                    string question = download != null && download.IsBusy ? "File transfer in progress, Cancel and Delete the selected bookmark ?" : "Delete the selected bookmark ?";
                    if (SelectionMenuHelper.ShowDialogYesNo(_owner, question) == 0)
                    {
                        _transfer_manager.Cancel(bookmark_id);
                        lock (_sync)
                        {
                            _bookmarks.Remove(bookmark_id);
                            _connections.Remove(bookmark_id);
                            _downloads.Remove(bookmark_id);
                        }
                    }
                    break;
            }
        }
        #endregion

        #region Adorners, Layout, Cameras and End Time
        public List<BookmarkAdorner> GetAdorners()
        {
            return new List<BookmarkAdorner>(_adorners);
        }

        /// <summary>
        /// The adorner whose handler type is the bookmark's (ignoring case); null when there is none.
        /// </summary>
        public BookmarkAdorner GetAdorner(string bookmark_id)
        {
            VideoBookmark bookmark = GetBookmark(bookmark_id);
            string handler_type = bookmark == null ? null : bookmark.GetHandlerType();
            return string.IsNullOrEmpty(handler_type) ? null : _adorners.FirstOrDefault(adorner => adorner.HandlerType.ToLower() == handler_type.ToLower());
        }

        public BookmarkAdorner GetDefaultAdorner()
        {
            return _adorners.FirstOrDefault(adorner => adorner.IsDefault);
        }

        /// <summary>
        /// The clip's layout belongs to the server's export, which the remote client sets.
        /// </summary>
        public bool ShowChangeClipAppearanceButton()
        {
            return false;
        }

        public void ShowChangeClipAppearanceDialog(string bookmark_id)
        {
            SelectionMenuHelper.ShowDialogOk(_owner, "The clip appearance is set in the remote client.");
        }

        /// <summary>
        /// The cameras of the server of the last bookmark received.
        /// </summary>
        public List<CaptureDevice> GetDevices()
        {
            return _Rpc(_bookmark_last_added.ID).LoadDevicesNoProgressUI();
        }

        public BitmapSource GetSampleImage(int camera_id)
        {
            return _Rpc(_bookmark_last_added.ID).GetSampleImage(camera_id, 4);
        }

        public List<int> GetAllCameraIDsFromDatabase()
        {
            return _Rpc(_bookmark_last_added.ID).GetAllCameraIDsFRomDatabase(CurrentUser.Username);
        }

        public bool CanUseAsEndTime(VideoBookmark bookmark)
        {
            return _bookmark_last_added != null && _bookmark_last_added.CanUseAsEndTime(bookmark);
        }

        /// <summary>
        /// Extends the target bookmark on its server; the target stops being the end-time candidate once used.
        /// </summary>
        public void UpdateEndTime(string target_bookmark_id, VideoBookmark bookmark)
        {
            _Rpc(target_bookmark_id).UpdateV2BookmarkEndTime(target_bookmark_id, bookmark);
            if (_bookmark_last_added != null && _bookmark_last_added.ID == target_bookmark_id)
                _bookmark_last_added = null;
        }
        #endregion

        #region Private Methods
        private RemoteProcedureCalls _Rpc(string bookmark_id)
        {
            lock (_sync)
                return new RemoteProcedureCalls(_owner, _connections[bookmark_id]);
        }

        private T _Find<T>(Dictionary<string, T> items, string bookmark_id) where T : class
        {
            T item = null;
            lock (_sync)
                items.TryGetValue(bookmark_id, out item);
            return item;
        }

        private string _OutputFilename(VideoBookmark bookmark)
        {
            return bookmark.Properties.Get<string>(_constants.BOOKMARKING.OUTPUT_FILENAME, bookmark.OutputFilename);
        }

        private void _CancelDownload(string bookmark_id, string message)
        {
            _transfer_manager.Cancel(bookmark_id);
            BookmarkProgress download = _Find(_downloads, bookmark_id);
            if (download != null)
            {
                download.IsBusy = false;
                download.IsScheduled = false;
                download.Progress = 0;
                download.StatusMessage = message;
            }
        }

        /// <summary>
        /// The steps of the V1 path (MainWindow's progress timer): once the server's export is complete, and when a
        /// local path was chosen, a download of the server's file (property remotefilename, else the server's file
        /// name of the bookmark) to localpath + outputfilename is queued at downloaddelay. Properties the client
        /// saved on the server only (its create dialog's) are taken from the server's copy of the bookmark.
        /// </summary>
        private void _ScheduleDownload(string bookmark_id, BookmarkProgress export)
        {
            VideoBookmark bookmark = GetBookmark(bookmark_id);
            if (bookmark == null || export == null || export.IsBusy || export.IsScheduled || !(export.IsCompleted || export.ExportedDataExists))
                return;

            RemoteProcedureCalls rpc = _Rpc(bookmark_id);
            VideoBookmark server_bookmark = rpc.GetV2Bookmark(bookmark_id);
            if (server_bookmark != null && server_bookmark.Properties != null)
                bookmark.Properties.Add(server_bookmark.Properties, false);
            if (!bookmark.Properties.Exists(_constants.BOOKMARKING.LOCAL_PATH))
                return;

            BookmarkProgress download = new BookmarkProgress { ID = bookmark_id, IsBusy = true };
            lock (_sync)
            {
                if (_downloads.ContainsKey(bookmark_id) && _downloads[bookmark_id].IsBusy)
                    return;
                _downloads[bookmark_id] = download;
            }

            string local_path = bookmark.Properties.Get<string>(_constants.BOOKMARKING.LOCAL_PATH, string.Empty);
            string local_filename = Path.Combine(local_path, _OutputFilename(bookmark));
            string remote_filename = bookmark.Properties.Get<string>(_constants.BOOKMARKING.REMOTE_FILENAME, string.Empty);
            if (string.IsNullOrEmpty(remote_filename))
                remote_filename = rpc.GetBookmarkFilenameOnDisk(bookmark_id);
            download.StatusMessage = !MainWindow._IsInsideFolder(local_path, local_filename) ? "Invalid output file name." : string.IsNullOrWhiteSpace(remote_filename) ? "Cannot find output file on server." : string.Empty;
            if (download.StatusMessage.Length > 0)
            {
                download.IsBusy = false;
                return;
            }

            FileTransferDetails details = new FileTransferDetails { ID = bookmark_id, LocalFilename = local_filename, RemoteFilename = remote_filename };
            details.Connection = bookmark.Properties.GetPrivate<ConnectionInformation>(_constants.BOOKMARKING.CONNECTION_INFO, null);
            details.Connection.Client = ClientBuilder.Build(details.Connection, -1);
            details.Connection.Client.ConnectionTimeout = new TimeSpan(0, 2, 0);

            FileDownload file_download = new FileDownload();
            file_download.TransferProgress += (state, e) =>
            {
                download.IsScheduled = false;
                download.Progress = e.PercentageDone == 0 ? 1 : e.PercentageDone;
                download.StatusMessage = "Transferring..." + e.PercentageDone.ToString() + "%, Size " + SizeMeasurementToStringConversions.FileSizeToString(e.FileSize) + " at " + e.TransferRate + "/Sec, Time remaining " + e.TimeRemaining;
            };
            file_download.TransferComplete += (state, e) =>
            {
                download.IsBusy = false;
                download.IsScheduled = false;
                download.IsCompleted = e.Success;
                download.Progress = e.Success ? 100 : 0;
                download.StatusMessage = e.ErrorMessage + (e.Success ? ", Size " + SizeMeasurementToStringConversions.FileSizeToString(e.FileSize) + " at " + e.TransferRate + "/Sec." : string.Empty);
            };
            file_download.Start(details, 128000, false);

            DateTime start_time = bookmark.Properties.Get<DateTime>(_constants.BOOKMARKING.DOWNLOAD_DELAY, DateTime.Now);
            download.IsScheduled = start_time > DateTime.Now;
            download.StatusMessage = "Scheduled to transfer on " + start_time.ToString();
            _transfer_manager.Add(file_download, start_time);
        }
        #endregion
    }
}
