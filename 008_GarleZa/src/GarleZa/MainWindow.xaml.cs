/*
 * Runs a window that hosts a WCF bookmark service, lists the bookmarks it receives and drives
 * their clip transfers. Received version 2 bookmarks go to a separate UI helper, while version 1
 * bookmarks go into an observable list bound to the list box. A thread-pool timer polls each
 * listed bookmark's server for clip progress and, once a bookmark holds a local download path or
 * an upload file name, hands a FileDownload or FileUpload to a shared FileTransferManager.
 * Transfer events and button handlers then update, cancel or remove rows, while _tranfers records
 * which IDs already have a transfer started.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ValriRen.NVR.Networking;
using ValriRen.NVR.Networking.FileTransfer;
using ValriRen.RemoteAccess;
using ValriRen.Utilities.StringManipulation;
using ValriRen.WCF.Utilities;

namespace GarleZa
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Polling timer created in MainWindow_Loaded; its callback runs on a thread-pool thread,
        /// not the UI thread.
        /// </summary>
        private System.Threading.Timer _t_progress_check;
        /// <summary>
        /// Re-entry flag for the timer callback, 0 when idle and 1 while a pass runs, switched with
        /// Interlocked so overlapping ticks skip instead of running twice.
        /// </summary>
        private int _is_busy;
        /// <summary>
        /// Passed to FileDownload.Start for every download; nothing shown here changes it from its
        /// default of false.
        /// </summary>
        private bool _concurrent_transfers;
        private TransferBookmarkUIHelper _bookmark_uihelper;
        /// <summary>
        /// Version 1 bookmark rows; bound to listBoxBookmarks in the constructor and read by the
        /// timer, the transfer events and the buttons.
        /// </summary>
        private ObservableCollection<TransferBookmarkDisplay> _bookmarks = new ObservableCollection<TransferBookmarkDisplay>();
        private WCFServerHelper<IBookmarkTransfer> _server = new WCFServerHelper<IBookmarkTransfer>();
        private BookmarkTransfer _boomark_transfer_messaging = new BookmarkTransfer();
        private FileTransferManager _transfer_manager = new FileTransferManager();
        /// <summary>
        /// IDs for which the timer has already started a transfer; while an ID is listed the timer
        /// neither polls its progress nor starts it again, and removing it re-arms the bookmark.
        /// </summary>
        private List<string> _tranfers = new List<string>();
        /// <summary>
        /// Guards the lookups and removals in _GetBookmarkFromList and _RemoveBookmarkFromList.
        /// </summary>
        private object _sync_bookmarks = new object();
        /// <summary>
        /// Keys and values read from a bookmark's Properties; localpath marks a download,
        /// uploadfilename an upload, uploadcancelled holds an upload file set aside by a cancel,
        /// and downloaddelay holds the scheduled start time.
        /// </summary>
        private string KEY_TRANSFERTYPE = "transfer";
        private string VALUE_TRANSFERTYPE_FILE = "file";
        private string VALUE_TRANSFERTYPE_BOOKMARK = "bookmark";
        private string KEY_TRANSFERDIRECTION = "transferdirection";
        private string VALUE_TRANSFERDIRECTION_UP = "upload";
        private string VALUE_TRANSFERDIRECTION_DOWN = "download";
        private string KEY_CONNECTION = "connection";
        private string KEY_DOWNLOAD_LOCALPATH = "localpath";
        private string KEY_UPLOAD_LOCALFILE = "uploadfilename";
        private string KEY_UPLOAD_LOCALFILE_CANCELLED = "uploadcancelled";
        private string KEY_TRANSFER_DELAY = "downloaddelay";
        private ValriRen.NVR.Constants _constants = new ValriRen.NVR.Constants();
        /// <summary>
        /// Serializes the transfer progress and completion handlers so their status updates do not
        /// interleave.
        /// </summary>
        private object _sync_filetransfer = new object();

        public MainWindow()
        {
            InitializeComponent();
            Title = Title + " " + ValriRen.NVR.Utilities.Version.GetVersion();
            // The list box binds to the same collection that later code adds to and removes from,
            // so the list follows those changes without further wiring.
            listBoxBookmarks.DataContext = _bookmarks;
            Loaded += MainWindow_Loaded;
        }

        /// <summary>
        /// Routes a received bookmark by version; a version 1 bookmark is added if new, or replaces
        /// the listed one with the same ID only while that one is idle, otherwise it is ignored.
        /// </summary>
        private void _boomark_transfer_messaging_BookmarkReceived(object sender, BookmarkTransfer.BookmarkReceivedEventArgs e)
        {
            if (e.Bookmark.IsVersion2Bookmark())
            {
                // Showing the tab first also selects it, so the new bookmark appears in front.
                _HideTab(2, false);
                _bookmark_uihelper.AddBookmark(e.Bookmark);
                return;
            }
            _HideTab(1, false);
            bool alreadyListed = false;
            foreach (TransferBookmarkDisplay display in _bookmarks)
            {
                // Reassigned on every pass, but the break keeps it true once a match is found.
                alreadyListed = display.ID == e.Bookmark.ID;
                if (alreadyListed)
                {
                    break;
                }
            }
            if (!alreadyListed)
            {
                // Clearing the ID from _tranfers lets the timer start a transfer for the new copy
                // even if an earlier copy with the same ID had one.
                _tranfers.Remove(e.Bookmark.ID);
                _bookmarks.Add(new TransferBookmarkDisplay(e.Bookmark));
            }
            else if (!_IsDoingSomething(e.Bookmark.ID))
            {
                _RemoveBookmarkFromList(e.Bookmark.ID);
                _tranfers.Remove(e.Bookmark.ID);
                _bookmarks.Add(new TransferBookmarkDisplay(e.Bookmark));
            }
            _UpdateCountLabel();
        }

        /// <summary>
        /// Marshals to the UI thread with Dispatcher.Invoke so it can be called from any thread.
        /// </summary>
        private void _UpdateCountLabel()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                labelBookmarkCount.Content = _bookmarks.Count.ToString();
            }));
        }

        /// <summary>
        /// Startup order matters: both grids are collapsed before _HideTab reads their visibility,
        /// the service must start or the window closes, and the received-bookmark handler is
        /// attached last so _bookmark_uihelper exists when it first runs.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            GridBookmarkBase.Visibility = Visibility.Collapsed;
            Version2Grid.Visibility = Visibility.Collapsed;
            if (!_StartListening())
            {
                // _server.ErrorMessage is filled by the failed Start in _StartListening.
                MessageBox.Show(_server.ErrorMessage);
                Close();
                return;
            }
            _HideTab(1, true);
            _HideTab(2, true);
            _bookmark_uihelper = new TransferBookmarkUIHelper(this);
            BookmarkUIV2.BookmarkUIHelper = _bookmark_uihelper;
            // Turned off before any client is built, because the timer builds a new client for
            // each transfer through ClientBuilder.Build.
            ClientBuilder.ReuseConnections(false);
            // First tick after 5 seconds, then every 3 seconds.
            _t_progress_check = new System.Threading.Timer(_t_progress_check_cb, null, 5000, 3000);
            _boomark_transfer_messaging.BookmarkReceived += _boomark_transfer_messaging_BookmarkReceived;
        }

        /// <summary>
        /// Shows or hides the tab and grid of one bookmark version, but keeps tab headers only
        /// while both grids are visible; for example, the first version 1 bookmark makes
        /// GridBookmarkBase visible, yet its tab header is collapsed again while Version2Grid is
        /// still collapsed.
        /// </summary>
        private void _HideTab(int version, bool hide)
        {
            if (version == 1)
            {
                tabItemVersion1.Visibility = hide ? Visibility.Collapsed : Visibility.Visible;
                GridBookmarkBase.Visibility = hide ? Visibility.Collapsed : Visibility.Visible;
                if (tabItemVersion1.Visibility == Visibility.Visible)
                {
                    tabItemVersion1.IsSelected = true;
                }
                // One version alone: its grid shows without a header; both visible: the other
                // header is shown as well.
                if (Version2Grid.Visibility == Visibility.Collapsed)
                {
                    tabItemVersion1.Visibility = Visibility.Collapsed;
                }
                else
                {
                    tabItemVersion2.Visibility = Visibility.Visible;
                }
            }
            if (version == 2)
            {
                tabItemVersion2.Visibility = hide ? Visibility.Collapsed : Visibility.Visible;
                Version2Grid.Visibility = hide ? Visibility.Collapsed : Visibility.Visible;
                if (tabItemVersion2.Visibility == Visibility.Visible)
                {
                    tabItemVersion2.IsSelected = true;
                }
                if (GridBookmarkBase.Visibility == Visibility.Collapsed)
                {
                    tabItemVersion2.Visibility = Visibility.Collapsed;
                    return;
                }
                tabItemVersion1.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Each tick polls clip progress for rows with a connection and starts at most one transfer
        /// per ID; a tick that arrives while the previous pass still holds _is_busy returns at
        /// once.
        /// </summary>
        private void _t_progress_check_cb(object state)
        {
            if (Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
            {
                try
                {
                    // Any exception ends the whole pass and is swallowed below, so the rest of the
                    // bookmarks wait for the next tick.
                    foreach (AlraNia.BookmarkDisplay display in _bookmarks)
                    {
                        if (display.Bookmark.Properties.Exists(KEY_CONNECTION))
                        {
                            RemoteProcedureCalls rpc = new RemoteProcedureCalls(this, display.Bookmark.Properties.GetPrivate<ConnectionInformation>(KEY_CONNECTION, null));
                            // Rows whose transfer was started are no longer polled, so the
                            // server's clip status cannot overwrite the transfer's own status.
                            if (!_tranfers.Contains(display.ID))
                            {
                                BookmarkProgress progress = rpc.GetBookmarkProgress(display.ID);
                                // A blank ID in the reply is taken as no progress known for this
                                // bookmark, and the row is left unchanged.
                                if (!string.IsNullOrWhiteSpace(progress.ID))
                                {
                                    display.CreateStatus = progress.StatusMessage;
                                    display.CreateProgress = progress.Progress;
                                    display.IsScheduled = progress.IsScheduled;
                                }
                            }
                            if (display.Bookmark.Properties.Exists(KEY_DOWNLOAD_LOCALPATH) || display.Bookmark.Properties.Exists(KEY_UPLOAD_LOCALFILE))
                            {
                                if (!_IsDoingSomething(display.ID) && !_tranfers.Contains(display.ID))
                                {
                                    // Added before the file name is known, so an ID that fails
                                    // below, such as an unknown file or a bad output name, is not
                                    // retried until _tranfers is cleared for it by a new copy of
                                    // the bookmark, the create dialog or a cancel.
                                    _tranfers.Add(display.ID);
                                    ITransfer transfer = null;
                                    string filename = string.Empty;
                                    if (display.Bookmark.Properties.Exists(KEY_DOWNLOAD_LOCALPATH))
                                    {
                                        // For a download the server file comes from remotefilename
                                        // if set, otherwise the server is asked for the clip's
                                        // file name on disk.
                                        filename = display.Bookmark.Properties.Get<string>("remotefilename", string.Empty);
                                        if (string.IsNullOrEmpty(filename))
                                        {
                                            filename = rpc.GetBookmarkFilenameOnDisk(display.ID);
                                        }
                                    }
                                    if (display.Bookmark.Properties.Exists(KEY_UPLOAD_LOCALFILE))
                                    {
                                        filename = display.Bookmark.Properties.Get<string>(KEY_UPLOAD_LOCALFILE, string.Empty);
                                    }
                                    if (!string.IsNullOrWhiteSpace(filename))
                                    {
                                        FileTransferDetails details = new FileTransferDetails();
                                        details.Connection = display.Bookmark.Properties.GetPrivate<ConnectionInformation>(KEY_CONNECTION, null);
                                        // A fresh client with a two minute connection timeout is
                                        // built for each transfer.
                                        details.Connection.Client = ClientBuilder.Build(details.Connection, -1);
                                        details.Connection.Client.ConnectionTimeout = new TimeSpan(0, 2, 0);
                                        details.ID = display.ID;
                                        if (display.Bookmark.Properties.Exists(KEY_DOWNLOAD_LOCALPATH))
                                        {
                                            string localPath = display.Bookmark.Properties.Get<string>(KEY_DOWNLOAD_LOCALPATH, string.Empty);
                                            string localFilename = Path.Combine(localPath, display.Bookmark.OutputFilename);
                                            // Rejects an output name that would resolve outside
                                            // the chosen folder, for example one containing "..\",
                                            // and moves on to the next bookmark.
                                            if (!_IsInsideFolder(localPath, localFilename))
                                            {
                                                display.CreateStatus = "Invalid output file name.";
                                                continue;
                                            }
                                            details.LocalFilename = localFilename;
                                            details.RemoteFilename = filename;
                                            FileDownload download = new FileDownload();
                                            download.TransferProgress += file_download_TransferProgress;
                                            download.TransferComplete += file_download_TransferComplete;
                                            download.ReferenceID = display.ID;
                                            // 128000 is passed as the transfer's block size
                                            // argument together with the concurrency flag.
                                            download.Start(details, 128000, _concurrent_transfers);
                                            transfer = download;
                                        }
                                        else
                                        {
                                            // For an upload the local file keeps its full path and
                                            // the remote side gets only its name.
                                            details.LocalFilename = filename;
                                            details.RemoteFilename = Path.GetFileName(filename);
                                            FileUpload upload = new FileUpload();
                                            upload.TransferProgress += file_download_TransferProgress;
                                            upload.TransferComplete += file_download_TransferComplete;
                                            upload.ReferenceID = display.ID;
                                            string extension = Path.GetExtension(details.RemoteFilename);
                                            // Extension is lowered and trimmed, with "n/a" when
                                            // there is none, so the third Start argument is true
                                            // only for a ".bin" file in any letter case.
                                            extension = string.IsNullOrWhiteSpace(extension) ? "n/a" : extension.Trim().ToLower();
                                            upload.Start(details, false, extension.Trim().ToLower() == ".bin");
                                            transfer = upload;
                                        }
                                        // The start time comes from downloaddelay, or now when it
                                        // is absent, so a transfer without a delay is due at once.
                                        _transfer_manager.Add(transfer, display.Bookmark.Properties.Get<DateTime>(KEY_TRANSFER_DELAY, DateTime.Now));
                                        display.CreateStatus = "Scheduled to transfer on " + display.Bookmark.Properties.Get<DateTime>(KEY_TRANSFER_DELAY, DateTime.Now).ToString();
                                        if (display.Bookmark.Properties.Get<DateTime>(KEY_TRANSFER_DELAY, DateTime.Now) > DateTime.Now)
                                        {
                                            // Progress 1 is set only when the start time is still
                                            // in the future.
                                            display.CreateProgress = 1;
                                        }
                                    }
                                    else
                                    {
                                        display.CreateStatus = "Cannot find output file on server.";
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                _is_busy = 0;
            }
        }

        /// <summary>
        /// Completion handler shared by downloads and uploads; the row's status becomes the error
        /// message followed by details, for example an empty message and a successful 5 MB transfer
        /// give a status starting ", Size".
        /// </summary>
        private void file_download_TransferComplete(object state, TransferCompleteEventArgs e)
        {
            lock (_sync_filetransfer)
            {
                AlraNia.BookmarkDisplay display = _GetBookmarkFromList(e.RefernceID);
                if (display != null)
                {
                    string details = string.Empty;
                    if (e.Success)
                    {
                        details = ", Size " + SizeMeasurementToStringConversions.FileSizeToString(e.FileSize) + " at " + e.TransferRate + "/Sec.";
                    }
                    // Only an upload can be started after transfer; ExecuteFile's result is
                    // appended to the status.
                    if (e.Execute)
                    {
                        FileUpload upload = state as FileUpload;
                        if (upload != null)
                        {
                            if (upload.ExecuteFile(string.Empty))
                            {
                                details += ", File Started Successfully.";
                            }
                            else
                            {
                                details += ", Failed To Start File.";
                            }
                        }
                    }
                    display.CreateStatus = e.ErrorMessage + details;
                }
            }
        }

        /// <summary>
        /// Progress handler shared by downloads and uploads, found by the transfer's reference ID.
        /// </summary>
        private void file_download_TransferProgress(object state, TransferProgressEventArgs e)
        {
            lock (_sync_filetransfer)
            {
                AlraNia.BookmarkDisplay display = _GetBookmarkFromList(e.RefernceID);
                if (display != null)
                {
                    // 0% is stored as 1, so a running transfer never shows the 0 that _CancelClip
                    // uses for a cancelled one.
                    display.CreateProgress = e.PercentageDone == 0 ? 1 : e.PercentageDone;
                    display.CreateStatus = "Transferring..." + e.PercentageDone.ToString() + "%, Size " + SizeMeasurementToStringConversions.FileSizeToString(e.FileSize) + " at " + e.TransferRate + "/Sec, Time remaining " + e.TimeRemaining;
                }
            }
        }

        /// <summary>
        /// Busy means scheduled on the server, in progress, or transferring in the manager; an ID
        /// not in the list is never busy.
        /// </summary>
        private bool _IsDoingSomething(string id)
        {
            bool busy = false;
            AlraNia.BookmarkDisplay display = _GetBookmarkFromList(id);
            if (display != null)
            {
                busy = display.IsScheduled || display.InProgress() || _transfer_manager.IsTransferring(id);
            }
            return busy;
        }

        /// <summary>
        /// Returns the first row with the given ID, or null if none matches.
        /// </summary>
        private AlraNia.BookmarkDisplay _GetBookmarkFromList(string id)
        {
            AlraNia.BookmarkDisplay found = null;
            lock (_sync_bookmarks)
            {
                foreach (AlraNia.BookmarkDisplay display in _bookmarks)
                {
                    if (display.ID == id)
                    {
                        found = display;
                        break;
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Removes only the first row with the given ID; nothing happens if none matches.
        /// </summary>
        private void _RemoveBookmarkFromList(string id)
        {
            lock (_sync_bookmarks)
            {
                int index = -1;
                for (int position = 0; position < _bookmarks.Count; position++)
                {
                    if (_bookmarks[position].ID == id)
                    {
                        index = position;
                        break;
                    }
                }
                if (index > -1)
                {
                    _bookmarks.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Returns false when the service cannot start, and MainWindow_Loaded then shows
        /// _server.ErrorMessage and closes.
        /// </summary>
        private bool _StartListening()
        {
            // int.MaxValue lifts the message size limit so large bookmarks can be received.
            _server.MaximumMessageSize = int.MaxValue;
            _server.ServiceName = new ValriRen.NVR.Constants().APPLICATION.WCFBOOKMARKMESSAGING_SERVICE.Name;
            return _server.Start(_boomark_transfer_messaging, typeof(IBookmarkTransfer));
        }

        /// <summary>
        /// Context menu actions for a downloaded clip, available only when the bookmark has a
        /// localpath; the output file must resolve inside that folder.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            TransferBookmarkDisplay display = menuItem.DataContext as TransferBookmarkDisplay;
            if (display != null && display.Bookmark.Properties.Exists("localpath"))
            {
                string filename = Path.Combine(display.Bookmark.Properties.Get<string>("localpath", string.Empty), display.Bookmark.OutputFilename);
                if (!_IsInsideFolder(display.Bookmark.Properties.Get<string>("localpath", string.Empty), filename))
                {
                    return;
                }
                // The players open only names ending in "mp4" in any case, only if the file exists
                // and only once the row is no longer busy.
                if (menuItem.Name == "Player" && filename.ToLower().EndsWith("mp4"))
                {
                    if (File.Exists(filename))
                    {
                        if (!_IsDoingSomething(display.ID))
                        {
                            _OpenPlayer(filename);
                        }
                        else
                        {
                            System.Windows.Forms.MessageBox.Show("Download is not complete.");
                        }
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("File Not Found.");
                    }
                }
                if (menuItem.Name == "DefaultPlayer" && filename.ToLower().EndsWith("mp4"))
                {
                    if (File.Exists(filename))
                    {
                        if (!_IsDoingSomething(display.ID))
                        {
                            _OpenAssociatedProgram(filename);
                        }
                        else
                        {
                            System.Windows.Forms.MessageBox.Show("Download is not complete.");
                        }
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("File Not Found.");
                    }
                }
                // The folder action does not check the extension or busy state.
                if (menuItem.Name == "Folder")
                {
                    _OpenFolderAndSelectFileIfExists(filename);
                }
            }
        }

        /// <summary>
        /// True only when path resolves under folder; an empty folder means the current directory,
        /// and any resolving error gives false.
        /// </summary>
        internal static bool _IsInsideFolder(string folder, string path)
        {
            try
            {
                // The trailing separator stops a sibling prefix from matching: with folder
                // "C:\clips", "C:\clips2\a.mp4" fails while "C:\clips\a.mp4" passes, and the
                // folder path itself also fails.
                string basePath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Starts GarvoDor.exe from the running executable's own folder with the clip as a quoted
        /// /file argument; start errors are not caught here.
        /// </summary>
        internal static void _OpenPlayer(string filename)
        {
            new Process
            {
                StartInfo =
                {
                    FileName = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), "GarvoDor.exe"),
                    Arguments = "/file \"" + filename + "\""
                }
            }.Start();
        }

        /// <summary>
        /// If the file exists, Explorer opens with it selected; otherwise the containing folder is
        /// passed to Process.Start directly; start errors are ignored.
        /// </summary>
        internal static void _OpenFolderAndSelectFileIfExists(string filename)
        {
            try
            {
                string arguments = string.Empty;
                if (!File.Exists(filename))
                {
                    filename = Path.GetDirectoryName(filename);
                    arguments = string.Empty;
                }
                else
                {
                    arguments = "/select, \"" + filename + "\"";
                    filename = "explorer.exe";
                }
                new Process { StartInfo = { FileName = filename, Arguments = arguments } }.Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Passes the file itself as the program to start; start errors are ignored.
        /// </summary>
        internal static void _OpenAssociatedProgram(string filename)
        {
            try
            {
                new Process { StartInfo = { FileName = filename } }.Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Selects the clicked row first, then opens the drop-down menu below BtnDropDownSelect
        /// only when the selected row is not in progress.
        /// </summary>
        private void btnItem_MouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            DoElementMouseButtonDown(sender, e);
            Button button = sender as Button;
            if (button != null && button.Name == "BtnDropDownSelect" && listBoxBookmarks.SelectedItem != null && !((AlraNia.BookmarkDisplay)listBoxBookmarks.SelectedItem).InProgress())
            {
                button.ContextMenu.IsEnabled = true;
                button.ContextMenu.PlacementTarget = button;
                button.ContextMenu.Placement = PlacementMode.Bottom;
                button.ContextMenu.IsOpen = true;
                // The menu gets the button's row as DataContext, which is how MenuItem_Click finds
                // the bookmark through menuItem.DataContext.
                button.ContextMenu.DataContext = button.DataContext;
            }
        }

        /// <summary>
        /// Selects the row whose display object is the sender's DataContext; other senders leave
        /// the selection unchanged.
        /// </summary>
        public void DoElementMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            AlraNia.BookmarkDisplay display = ((FrameworkElement)sender).DataContext as AlraNia.BookmarkDisplay;
            if (display != null)
            {
                listBoxBookmarks.SelectedItem = display;
            }
        }

        /// <summary>
        /// The clicked button's name and caption pick the action: BtnCreateClip opens the create
        /// dialog or cancels, depending on which of the row's action captions it shows, and
        /// BtnDelete removes the row.
        /// </summary>
        private void btnGetClick_Clicked(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            if (listBoxBookmarks.SelectedItem != null)
            {
                TransferBookmarkDisplay display = (TransferBookmarkDisplay)listBoxBookmarks.SelectedItem;
                // Built before the action is known; it is used only if the clip is cancelled.
                RemoteProcedureCalls rpc = new RemoteProcedureCalls(this, display.Bookmark.Properties.GetPrivate<ConnectionInformation>(KEY_CONNECTION, null));
                if (button.Name == "BtnCreateClip")
                {
                    if ((string)button.Content == display.ActionButtonTextCreateClip)
                    {
                        if (!_IsDoingSomething(display.ID))
                        {
                            AlraNia.WindowCreateTime createWindow = new AlraNia.WindowCreateTime();
                            createWindow.Owner = this;
                            createWindow.IsServer = false;
                            createWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            // Download bookmarks get a default video file name and open the dialog
                            // in download-only mode; upload-only bookmarks open it in upload mode
                            // instead.
                            if (!display.Bookmark.Properties.Get<bool>("uploadonly", false))
                            {
                                display.Bookmark.OutputFilename = display.Bookmark.GetDefaulVideoFileName();
                                createWindow.CreateParameters.Set("outputfilename", display.Bookmark.OutputFilename);
                                createWindow.CreateParameters.Set("downloadonly", true);
                            }
                            else
                            {
                                // Restores an upload file set aside by _CancelClip, so the upload
                                // can run again; this happens before the dialog, so it holds even
                                // if the dialog is dismissed.
                                if (!display.Bookmark.Properties.Exists(KEY_UPLOAD_LOCALFILE))
                                {
                                    display.Bookmark.Properties.Set(KEY_UPLOAD_LOCALFILE, display.Bookmark.Properties.Get<string>(KEY_UPLOAD_LOCALFILE_CANCELLED, string.Empty));
                                    display.Bookmark.Properties.Remove(KEY_UPLOAD_LOCALFILE_CANCELLED);
                                }
                                createWindow.CreateParameters.Set("uploadonly", display.Bookmark.Properties.Get<bool>("uploadonly", false));
                            }
                            if (createWindow.ShowDialog().Value)
                            {
                                // The dialog's parameters are merged into the bookmark, and delays
                                // it did not set are removed so values from an earlier run do not
                                // postpone this one.
                                display.Bookmark.Properties.Add(createWindow.CreateParameters);
                                if (!createWindow.CreateParameters.Exists("createdelay"))
                                {
                                    display.Bookmark.Properties.Remove("createdelay");
                                }
                                if (!createWindow.CreateParameters.Exists("downloaddelay"))
                                {
                                    display.Bookmark.Properties.Remove("downloaddelay");
                                }
                                if (!display.Bookmark.Properties.Get<bool>("uploadonly", false))
                                {
                                    display.Bookmark.OutputFilename = createWindow.CreateParameters.Get<string>("outputfilename", display.Bookmark.OutputFilename);
                                }
                                // Clearing the ID lets the timer start the transfer on a later
                                // tick once its keys are present.
                                _tranfers.Remove(display.ID);
                            }
                        }
                        else
                        {
                            System.Windows.Forms.MessageBox.Show("Cancel The Operation First.", "Confirm", System.Windows.Forms.MessageBoxButtons.OK);
                        }
                    }
                    else if ((string)button.Content == display.ActionButtonTextCancelCreateClip)
                    {
                        // Question picked in order: scheduled, then transferring, then clip in
                        // progress.
                        string question = display.IsScheduled ? "Cancel Scheduled Video Clip" : _transfer_manager.IsTransferring(display.ID) ? "Cancel the Transfer ?" : "Cancel Video Clip In Progress ?";
                        if (System.Windows.Forms.MessageBox.Show(question, "Confirm", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                        {
                            _CancelClip(display, rpc);
                        }
                    }
                }
                if (button.Name == "BtnDelete")
                {
                    // An idle row needs only the delete confirmation; a busy one must be cancelled
                    // first, and declining the cancel also skips the delete.
                    bool confirmed = !display.InProgress();
                    if (!confirmed)
                    {
                        confirmed = System.Windows.Forms.MessageBox.Show(display.IsScheduled ? "Cancel Scheduled Video Clip" : "Cancel Video Clip In Progress ?", "Confirm", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes;
                        if (confirmed)
                            _CancelClip(display, rpc);
                    }
                    if (confirmed && System.Windows.Forms.MessageBox.Show("Delete the selected Bookmark ?", "Confirm", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                    {
                        _bookmarks.Remove(display);
                        _UpdateCountLabel();
                    }
                }
            }
        }

        /// <summary>
        /// Cancels the row's transfer, or asks the server to cancel the clip it creates or has scheduled.
        /// </summary>
        private void _CancelClip(TransferBookmarkDisplay display, RemoteProcedureCalls rpc)
        {
            // Removing localpath and moving uploadfilename into uploadcancelled stops the timer
            // from starting the transfer again, since it starts transfers only for bookmarks
            // holding one of those keys; the create button restores the upload file.
            if (_transfer_manager.IsTransferring(display.ID))
            {
                _transfer_manager.Cancel(display.ID);
                display.Bookmark.Properties.Remove(KEY_DOWNLOAD_LOCALPATH);
                if (display.Bookmark.Properties.Get<bool>("uploadonly", false))
                {
                    display.Bookmark.Properties.Set(KEY_UPLOAD_LOCALFILE_CANCELLED, display.Bookmark.Properties.Get<string>(KEY_UPLOAD_LOCALFILE, string.Empty));
                    display.Bookmark.Properties.Remove(KEY_UPLOAD_LOCALFILE);
                }
                // Dropping the ID from _tranfers lets the timer poll the server progress for this
                // row again.
                _tranfers.Remove(display.ID);
                display.CreateStatus = "Transfer Cancelled By User.";
                display.CreateProgress = 0;
            }
            else
            {
                rpc.CancelClipCreate(display.ID);
            }
        }

        private void MainTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void tabItemSearch_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
