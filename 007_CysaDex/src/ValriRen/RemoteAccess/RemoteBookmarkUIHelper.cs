/*
 * Drives the bookmark list UI on a remote-access client: it creates bookmarks, runs per-bookmark
 * menu commands, and starts, cancels, clones, deletes and downloads exports by sending RPC
 * requests to the server. Bookmarks and their latest progress reports are cached per ID. Each
 * progress poll compares hashes to decide when to refetch a bookmark, and checks whether a
 * downloaded file exists on disk. That result sets the bookmark's interface flags for local
 * playback, open-folder and copy. Local paths of downloads are kept in an application
 * configuration cache keyed by bookmark ID, which the open, play and copy commands read back. The
 * most recently added bookmark is remembered so the next new bookmark can be offered as its end
 * time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using ValriRen.Utilities.XML.Binary;
using ValriRen.NVR;
using ValriRen.NVR.Bookmarks;
using ValriRen.NVR.Bookmarks.Adorners;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.Networking;
using ValriRen.NVR.UI;
using ValriRen.NVR.UI.FileCopy;
using ValriRen.NVR.UserAccess;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.Utilities.UI;
using ValriRen.NVR.VideoDatabase;

namespace ValriRen.RemoteAccess
{
    public class RemoteBookmarkUIHelper : ValriRen.NVR.LoggingBase, IBookmarkUIHelper
    {
        /// <summary>
        /// Raised by the "goto" option so a listener can jump its video view to the bookmark's
        /// camera and start date; nothing is raised when no handler is attached.
        /// </summary>
        public event EventHandler<GoToDateTimeEventArgs> GoToDateTimeEvent;

        private Window _owner;
        public Window OwnerWindow { get { return _owner; } set { _owner = value; } }

        private UserInformation _current_user;
        public UserInformation CurrentUser { get { return _current_user; } set { _current_user = value; } }

        /// <summary>
        /// Every server call goes through this, so it has to be assigned before any bookmark
        /// command is used.
        /// </summary>
        public RemoteProcedureCalls RPC { get; set; }
        public List<CaptureDevice> Devices { get; set; }
        /// <summary>
        /// Per-camera preview images keyed by camera ID; GetSampleImage reads them and returns null
        /// for cameras not in the dictionary.
        /// </summary>
        public Dictionary<int, BitmapSource> SampleImages { get; set; }

        /// <summary>
        /// Export handlers whose adorners set the available export types; the constructor fills it
        /// in a fixed order, which also decides which adorner GetDefaultAdorner picks first.
        /// </summary>
        private List<IBookmarkExportHandler> _export_handlers = new List<IBookmarkExportHandler>();
        /// <summary>
        /// Held while GetAdorners copies the handler adorners into a new list.
        /// </summary>
        private object _sync = new object();
        /// <summary>
        /// Last progress report per bookmark ID; GetBookmarkProgress reads the stored
        /// PreviousBookmarkHash to detect server-side changes to a bookmark.
        /// </summary>
        private Dictionary<string, BookmarkProgress> _progresses = new Dictionary<string, BookmarkProgress>();
        /// <summary>
        /// Local cache of bookmarks by ID; GetBookmark fills it and updates cached instances in
        /// place on refresh, so existing references to them stay current.
        /// </summary>
        private Dictionary<string, VideoBookmark> _bookmarks = new Dictionary<string, VideoBookmark>();
        /// <summary>
        /// IDs of bookmarks whose downloaded file currently exists on disk; GetBookmarkProgress
        /// keeps it in step, and _CheckLocalDataStatus turns membership into interface flags.
        /// </summary>
        private List<string> _local_bookmark_data = new List<string>();
        private Constants _constants = new Constants();

        /// <summary>
        /// Bookmark most recently sent to the server, kept so the next new bookmark can be offered
        /// as its end time; it is cleared after an end-time update or when this bookmark is
        /// deleted.
        /// </summary>
        private VideoBookmark _bookmark_last_added;

        /// <summary>
        /// Event data for GoToDateTimeEvent: the camera to show and the moment to seek to.
        /// </summary>
        public class GoToDateTimeEventArgs : EventArgs
        {
            public int CameraID { get; set; }
            public DateTime GotoDateTime { get; set; }
            public GoToDateTimeEventArgs() { }
        }

        /// <summary>
        /// Registers the three export handlers in order (fast clip, clip, database backup) and
        /// starts with an empty sample image map.
        /// </summary>
        public RemoteBookmarkUIHelper(Window owner)
        {
            _owner = owner;
            _export_handlers.Add(new FastVideoClipBookmarkHandler());
            _export_handlers.Add(new VideoClipBookmarkHandler());
            _export_handlers.Add(new VideoDatabaseBackupBookmarkExportHandler());

            this.SampleImages = new Dictionary<int, BitmapSource>();
        }

        /// <summary>
        /// Stamps the current user's name on the bookmark, or logs the missing user and sends it
        /// anyway. It then adds the bookmark on the server and remembers it as the last added, for
        /// end-time pairing.
        /// </summary>
        public void AddBookmark(VideoBookmark bookmark)
        {
            if (_export_handlers.Count == 0)
                _WriteToLog(LogActivityType.Error, "No Export Handlers assigned.");

            if (CurrentUser != null)
                bookmark.CreatedbyUsername = CurrentUser.Username;
            else
                _WriteToLog(LogActivityType.Error, "AddBookmark", "Current user not assigned, bookmark added without a username");

            RPC.AddV2Bookmark(bookmark);
            _bookmark_last_added = bookmark;
        }

        /// <summary>
        /// When the last added bookmark accepts this one as its end time, the user is first asked
        /// whether to use it that way. On acceptance, the earlier bookmark's end time is updated
        /// and no new bookmark is created. Otherwise the confirm dialog opens with the default
        /// adorner's handler type and the end-time button off, and the bookmark is added only if
        /// that dialog is accepted.
        /// </summary>
        public void AddBookmarkDialog(VideoBookmark bookmark)
        {
            var show_confirm_dialog = true;

            if (CanUseAsEndTime(bookmark))
            {
                var dlg = new WindowUseAsEndtime();
                dlg.Owner = _owner;
                dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                if (dlg.ShowDialog().Value)
                {
                    UpdateEndTime(_bookmark_last_added.ID, bookmark);
                    show_confirm_dialog = false;
                }
            }

            if (show_confirm_dialog)
            {
                var dialog = new WindowConfirmBookmark();
                dialog.Bookmark = bookmark;
                dialog.Owner = _owner;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                dialog.EnableEndTimeButton = false;
                dialog.Bookmark.SetHandlerType(GetDefaultAdorner());
                dialog.BookmarkUIHelper = this;

                if (dialog.ShowDialog().Value)
                    AddBookmark(dialog.Bookmark);
            }
        }
        
        /// <summary>
        /// Opens the export/schedule dialog preset with the bookmark's default file name and its
        /// DOWNLOAD_ONLY and UPLOAD_ONLY flags, each false if unset. Returns true and fills
        /// properties with the dialog's parameters only when the dialog is accepted; otherwise
        /// properties stays an empty bag.
        /// </summary>
        public bool CreateScheduleDialog(VideoBookmark bookmark, out BasicPropertyBag properties)
        {
            var con = new Constants();
            properties = new BasicPropertyBag();
            var result = false;

            var dialog = new WindowCreateTime();
            dialog.Owner = _owner;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.ShowCopyOptions = false;
            dialog.ShowDownloadOptions = true;
            dialog.CreateParameters.Set(con.BOOKMARKING.OUTPUT_FILENAME, bookmark.GetDefaulVideoFileName());
            dialog.CreateParameters.Set(con.BOOKMARKING.DOWNLOAD_ONLY, bookmark.Properties.Get<bool>(con.BOOKMARKING.DOWNLOAD_ONLY, false));
            dialog.CreateParameters.Set(con.BOOKMARKING.UPLOAD_ONLY, bookmark.Properties.Get<bool>(con.BOOKMARKING.UPLOAD_ONLY, false));

            if (dialog.ShowDialog().Value)
            {
                properties.Add(dialog.CreateParameters);
                result = true;
            }

            return result;
        }

        /// <summary>
        /// False when nothing has been added yet; otherwise the last added bookmark decides whether
        /// the given one can close it.
        /// </summary>
        public bool CanUseAsEndTime(VideoBookmark bookmark)
        {
            var result = false;
            if (_bookmark_last_added != null)
                result = _bookmark_last_added.CanUseAsEndTime(bookmark);
            return result;
        }

        /// <summary>
        /// Main action for a bookmark row, driven by the server's progress report. A busy export
        /// offers cancellation, and a scheduled one prompts the user. In both of those cases a Yes
        /// sends RPC.StopV2Bookmark. An idle bookmark goes to StartBookmark. Nothing happens when
        /// either the bookmark or its progress cannot be fetched.
        /// </summary>
        public void CommandAction(string bookmark_id)
        {
            var bookmark = GetBookmark(bookmark_id);
            var progress = GetBookmarkProgress(bookmark_id);

            if (bookmark != null && progress != null)
            {
                if (progress.IsBusy)
                {
                    // ShowDialogA is used here as returning the chosen button index, so 0 means
                    // "Yes", while "No" and Cancel leave the export running.
                    if (SelectionMenuHelper.ShowDialogA(_owner, "Cancel the video export in progress ?",
                        -1, "Cancel", new string[] { "Yes", "No" }) == 0)
                        RPC.StopV2Bookmark(bookmark_id);

                }
                else if (progress.IsScheduled)
                {
                    if (SelectionMenuHelper.ShowDialogA(_owner, "This bookmark is scheduled to start later, start immediately instead ?",
                        -1, "Cancel", new string[] { "Yes", "No" }) == 0)
                        RPC.StopV2Bookmark(bookmark_id);
                }
                else
                    StartBookmark(bookmark_id);
            }
        }

        /// <summary>
        /// Dispatches a menu option string for one bookmark; unknown options are ignored. Options
        /// that change an already exported bookmark may first clone it, in which case bookmark_id
        /// is replaced by the clone's ID and the change applies to the copy.
        /// </summary>
        public void CommandOptions(string bookmark_id, string option)
        {
            int index = -1;

            switch (option)
            {
                case "goto":
                    {
                        if (GetBookmark(bookmark_id) != null && GoToDateTimeEvent != null)
                        {
                            GoToDateTimeEvent(this, new GoToDateTimeEventArgs() { CameraID = GetBookmark(bookmark_id).CameraID, GotoDateTime = GetBookmark(bookmark_id).StartDate });
                        }
                    }
                    break;
                case "changelayout":
                    // index is used as a go/no-go flag: 0 when the bookmark's export type allows
                    // layout changes, -1 otherwise.
                    index = GetAdorner(bookmark_id) != null && GetAdorner(bookmark_id).AllowImageLayoutChange ? 0 : -1;
                    if (index == -1)
                        SelectionMenuHelper.ShowDialogA(_owner, "This Bookmark Export Type does not support layout customization", -1, "Ok", new string[0]);

                    // Cloning can swap bookmark_id, so the adorner check is repeated below on the
                    // ID that will actually be edited.
                    if (index != -1)
                         index = _PromptToCloneBookmark(ref bookmark_id);

                    if (index != -1 && GetAdorner(bookmark_id) != null && GetAdorner(bookmark_id).AllowImageLayoutChange)
                         ShowChangeClipAppearanceDialog(bookmark_id);

                    break;
                case "delete":
                    {
                        // Progress, not the cached bookmark, decides whether deletion goes ahead;
                        // a missing progress report is treated as the bookmark already being gone
                        // or pending removal.
                        var progress = GetBookmarkProgress(bookmark_id);
                        if (progress != null)
                        {
                            var message = string.Empty;
                            message = "Delete the selected bookmark ?";
                            if (progress.IsBusy)
                                message = "File exporting currently in progress, Cancel and Delete the selected bookmark ?";

                            var show_delete_dialog = SelectionMenuHelper.ShowDialogA(_owner, message,
                                -1, "Cancel", new string[] { "Yes", "No" }) == 0;

                            if (!show_delete_dialog)
                                return;

                            var delete_downloaded_data = false;

                            // A second choice appears only when exported files exist: 0 deletes
                            // the bookmark and its files, 1 deletes the bookmark only, and -1
                            // (cancel) aborts the whole delete.
                            if (progress.ExportedDataExists)
                            {
                                index = SelectionMenuHelper.ShowDialogA(_owner, "Exported File(s) Exist",
                                -1, "Cancel", new string[] { "Delete Bookmark and files.", "Delete Bookmark Only" });

                                delete_downloaded_data = index == 0;
                                show_delete_dialog = index != -1;
                            }

                            if (!show_delete_dialog)
                                return;

                            // Clearing the last added reference stops AddBookmarkDialog from
                            // offering a deleted bookmark as an end-time target.
                            if (_bookmark_last_added != null && _bookmark_last_added.ID == bookmark_id)
                                _bookmark_last_added = null;

                            RPC.RemoveV2Bookmark(bookmark_id, delete_downloaded_data);
                        }
                        else
                            SelectionMenuHelper.ShowDialogA(_owner, "Bookmark Not Found. Delete Request May be Pending.",
                                -1, "Ok", new string[0]);
                    }
                    break;
                case "changetype":
                    // A -1 result (declined clone) skips the type change; 0 means either no export
                    // existed or the clone was made and bookmark_id now points to it.
                    index = _PromptToCloneBookmark(ref bookmark_id);

                    if (GetBookmark(bookmark_id) != null && index != -1)
                    {
                        // Menu entries are title-cased handler type names, for example "video
                        // clip" becomes "Video Clip". The chosen entry is sent back as the new
                        // handler type, and GetAdorner compares names in lower case, so the
                        // changed casing still matches.
                        var menu_items = GetAdorners().Select<BookmarkAdorner, string>((ad) => { return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(ad.HandlerType); }).ToArray();

                        index = SelectionMenuHelper.ShowDialogA(_owner, "Current Export Type : " + (GetAdorner(bookmark_id) != null ? CultureInfo.CurrentCulture.TextInfo.ToTitleCase(GetAdorner(bookmark_id).HandlerType) : string.Empty) + "\r\nChange To :",
                            -1, "Cancel", menu_items);

                        if (index != -1)
                            RPC.UpdateV2BookmarkHandlerType(bookmark_id, menu_items[index]);
                    }
                    break;
                case "download":
                    { 
                        var bookmark = GetBookmark(bookmark_id);
                        if (bookmark != null)
                        {
                            var constants = new Constants();

                            // Set before the dialog opens so CreateScheduleDialog presets the
                            // download-only option as on.
                            bookmark.Properties.Set(constants.BOOKMARKING.DOWNLOAD_ONLY, true);
                            BasicPropertyBag properties;

                            if (CreateScheduleDialog(bookmark, out properties))
                            {
                                RPC.UpdateV2BookmarkProperties(bookmark_id, properties);
                                var connection = RPC.GetConnection();
                                // The dialog's properties are merged into the local bookmark, then
                                // DOWNLOAD_ONLY is forced back to true in case the merge replaced
                                // it, before a copy goes to the transfer manager.
                                bookmark.Properties.Add(properties);
                                bookmark.Properties.Set(constants.BOOKMARKING.DOWNLOAD_ONLY, true);
                                _SendToTransferManager(bookmark, properties, connection);
                            }
                        }
                    }
                    break;
                case "defaultplayer":
                    {
                        // These four file commands all work on the local path recorded in the
                        // download cache; an ID with no entry gives an empty string.
                        _OpenDefaultPlayer(_GetDownloadedDataFilename(bookmark_id));
                    }
                    break;
                case "openfolder":
                    {
                        _OpenFolderAndSelectFileIfExists(_GetDownloadedDataFilename(bookmark_id));
                    }
                    break;
                case "sgplayer":
                    {
                        _OpenPlayer(_GetDownloadedDataFilename(bookmark_id));
                    }
                    break;
                case "copyto":
                    {
                        _CopyTo(_GetDownloadedDataFilename(bookmark_id));
                    }
                    break;
                case "editnote":
                    {
                        // Notes are changed on the cached bookmark and on the server only when the
                        // edit dialog is accepted.
                        if (GetBookmark(bookmark_id) != null)
                        {
                            var dialog = new WindowEditNotes();
                            dialog.Owner = _owner;
                            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            dialog.Notes = GetBookmark(bookmark_id).Notes;
                            if (dialog.ShowDialog().Value)
                            {
                                GetBookmark(bookmark_id).Notes = dialog.Notes;
                                RPC.UpdateV2BookmarkNotes(bookmark_id, dialog.Notes);
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Copies the downloaded file into a folder the user picks, keeping its file name and
        /// overwriting any existing file there; an empty filename does nothing.
        /// </summary>
        private void _CopyTo(string filename)
        {
            if (!string.IsNullOrEmpty(filename))
            {
                var dlg = new System.Windows.Forms.FolderBrowserDialog();
                dlg.ShowNewFolderButton = true;
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    new WindowFileCopyProgress()
                    {
                        Owner = _owner,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        FileSource = filename,
                        FileDestination = System.IO.Path.Combine(dlg.SelectedPath, System.IO.Path.GetFileName(filename)),
                        OverWrite = true,
                        CloseWhenDone = true
                    }.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Starts the player executable expected in the same folder as the running process, passing
        /// the file as a quoted /file argument; if that executable is absent, a message is shown
        /// instead.
        /// </summary>
        private void _OpenPlayer(string filename)
        {
            var player = new System.Diagnostics.Process();
            player.StartInfo.FileName = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), "GarvoDor.exe");

            if (File.Exists(player.StartInfo.FileName))
            {
                player.StartInfo.Arguments = "/file \"" + filename + "\"";
                player.Start();
            }
            else
                SelectionMenuHelper.ShowDialogA(_owner, "ValriRen Player Not Found", -1, "Ok", new string[0]);
        }

        /// <summary>
        /// Starts the file itself so the shell opens it with its associated program; any failure to
        /// start is ignored.
        /// </summary>
        private void _OpenDefaultPlayer(string filename)
        {
            if (!string.IsNullOrEmpty(filename))
            {
                try
                {
                    var process = new System.Diagnostics.Process();
                    process.StartInfo.FileName = filename;
                    process.Start();
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// If the file exists, Explorer is started with /select so the file is highlighted in its
        /// folder. Otherwise the containing directory path itself is started, which opens just the
        /// folder. Start failures are ignored.
        /// </summary>
        private void _OpenFolderAndSelectFileIfExists(string filename)
        {
            if (!string.IsNullOrEmpty(filename))
            {
                try
                {
                    string arg = string.Empty;
                    if (!File.Exists(filename))
                    {
                        filename = Path.GetDirectoryName(filename);
                        arg = string.Empty;
                    }
                    else
                    {
                        arg = "/select, \"" + filename + "\"";
                        filename = "explorer.exe";
                    }

                    var process = new System.Diagnostics.Process();
                    process.StartInfo.FileName = filename;
                    process.StartInfo.Arguments = arg;
                    process.Start();
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Hands a serialized clone of the bookmark to the transfer manager, so later changes to
        /// the cached instance do not reach the queued transfer. When an output file name was
        /// chosen, the intended local path is stored in the success cache under the bookmark ID.
        /// For example, LOCAL_PATH "D:\Exports" and OUTPUT_FILENAME "cam1.avi" give
        /// "D:\Exports\cam1.avi". The path is recorded before the transfer finishes;
        /// _ExportDataDownloadExists later checks the file on disk.
        /// </summary>
        private void _SendToTransferManager(VideoBookmark bookmark, BasicPropertyBag createsched_properties, ConnectionInformation connection)
        {
            BookmarkV2TransferManager.SendToTransferManager((VideoBookmark)new Serialize().CloneObject(bookmark), connection);
            if (createsched_properties.Exists(_constants.BOOKMARKING.OUTPUT_FILENAME))
            {
                var local_filename = Path.Combine(createsched_properties.Get<string>(_constants.BOOKMARKING.LOCAL_PATH, string.Empty),
                    createsched_properties.Get<string>(_constants.BOOKMARKING.OUTPUT_FILENAME, string.Empty));

                var sets = new ApplicationConfigurationStorage<ConfigurationSections>();
                var dict = sets.Get<Dictionary<string, string>>(ConfigurationSections.BOOKMARKING_FILENAME_SUCCESS_CACHE, new Dictionary<string, string>());
                dict[bookmark.ID] = local_filename;
                sets.Set(ConfigurationSections.BOOKMARKING_FILENAME_SUCCESS_CACHE, dict);
            }
        }

        /// <summary>
        /// Returns 0 when no exported data exists (no prompt, ID unchanged), and 0 when the user
        /// agrees and the bookmark is cloned, with bookmark_id replaced by the clone's ID. It
        /// returns -1 for "No" or Cancel.
        /// </summary>
        private int _PromptToCloneBookmark(ref string bookmark_id)
        {
            var ret = 0;
            var progress = GetBookmarkProgress(bookmark_id);
            if (progress != null && progress.ExportedDataExists)
            {
                ret = SelectionMenuHelper.ShowDialogA(_owner, 
                    "This video segment was previously created and exists on the server. To change, a copy of the bookmark will have to be made.\r\n\r\nProceed ?",
                    -1, "Cancel", new string[] { "Yes", "No" });

                if (ret == 0)
                    bookmark_id = _CloneBookmark(bookmark_id);
                else
                    ret = -1;
            }
            return ret;
        }

        /// <summary>
        /// Finds the adorner whose handler type matches the bookmark's, ignoring case by
        /// lower-casing both sides. Returns null and logs the reason when the bookmark, its handler
        /// type or a matching adorner is missing.
        /// </summary>
        public BookmarkAdorner GetAdorner(string bookmark_id)
        {
            BookmarkAdorner result = null;
            var bookmark = GetBookmark(bookmark_id);
            if (bookmark != null)
            {
                var handler_type = bookmark.GetHandlerType();
                if (!string.IsNullOrEmpty(handler_type))
                {
                    foreach (var ad in GetAdorners())
                    {
                        if (ad.HandlerType.ToLower() == handler_type.ToLower())
                        {
                            result = ad;
                            break;
                        }
                    }

                    if (result == null)
                        _WriteToLog(LogActivityType.Error, "GetAdorner, no matching adorner found for id : " + bookmark_id +
                            " with handler type : " + handler_type);
                }
                else
                    _WriteToLog(LogActivityType.Error, "GetAdorner, no handler type name assigned for id : " + bookmark_id);
            }
            else
                _WriteToLog(LogActivityType.Error, "GetAdorner, Bookmark not found with id : " + bookmark_id);

            return result;
        }

        /// <summary>
        /// Returns a new list each time, so callers can enumerate or change it without touching the
        /// handler collection.
        /// </summary>
        public List<BookmarkAdorner> GetAdorners()
        {
            var result = new List<BookmarkAdorner>();
            lock (_sync)
            {
                foreach (var h in _export_handlers)
                    result.Add(h.Adorner);
            }

            return result;
        }
        
        /// <summary>
        /// Requires CurrentUser to be set, since its username is passed to the server.
        /// </summary>
        public List<int> GetAllCameraIDsFromDatabase()
        {
            return RPC.GetAllCameraIDsFRomDatabase(this.CurrentUser.Username);
        }

        /// <summary>
        /// The one-argument call binds to this overload rather than the optional-parameter one, and
        /// always reads through the cache.
        /// </summary>
        public VideoBookmark GetBookmark(string bookmark_id)
        {
            return GetBookmark(bookmark_id, false);
        }

        /// <summary>
        /// Returns the cached instance unless it is missing or force_rpc is set, in which case the
        /// bookmark is fetched from the server. A first fetch is cached as is. On a refresh, fields
        /// are copied onto the cached instance, and the layout parameters are copied only when the
        /// custom layout is in use. On a refresh, the returned object is the newly fetched one,
        /// while the local-data flags are applied to the cached one. A null from the server leaves
        /// the cache untouched.
        /// </summary>
        public VideoBookmark GetBookmark(string bookmark_id, bool force_rpc = false)
        {
            VideoBookmark bookmark = null;
            if (_bookmarks.ContainsKey(bookmark_id) && !force_rpc)
                bookmark = _bookmarks[bookmark_id];
            else
            {
                bookmark = RPC.GetV2Bookmark(bookmark_id);
                if (bookmark != null)
                {
                    if (!_bookmarks.ContainsKey(bookmark_id))
                        _bookmarks[bookmark_id] = bookmark;
                    else
                    {
                        _bookmarks[bookmark_id].CameraID = bookmark.CameraID;
                        _bookmarks[bookmark_id].CameraName = bookmark.CameraName;
                        _bookmarks[bookmark_id].CameraNumber = bookmark.CameraNumber;
                        _bookmarks[bookmark_id].StartDate = bookmark.StartDate;
                        _bookmarks[bookmark_id].EndDate = bookmark.EndDate;
                        _bookmarks[bookmark_id].Properties = bookmark.Properties;
                        _bookmarks[bookmark_id].CreatedbyUsername = bookmark.CreatedbyUsername;
                        _bookmarks[bookmark_id].Notes = bookmark.Notes;
                        _bookmarks[bookmark_id].OutputFilename = bookmark.OutputFilename;
                        _bookmarks[bookmark_id].PrivateView = bookmark.PrivateView;
                        _bookmarks[bookmark_id].SiteName = bookmark.SiteName;
                        _bookmarks[bookmark_id].SkippedFrames = bookmark.SkippedFrames;
                        _bookmarks[bookmark_id].UseCustomImageLayout = bookmark.UseCustomImageLayout;

                        if (_bookmarks[bookmark_id].UseCustomImageLayout)
                            _bookmarks[bookmark_id].SetImageLayoutParameters(bookmark.GetImageLayoutParameters());
                    }

                    _CheckLocalDataStatus(_bookmarks[bookmark_id]);
                }
            }

            return bookmark;
        }

        /// <summary>
        /// Sets all four local-file interface flags to the same value: true only while the
        /// bookmark's ID is in _local_bookmark_data.
        /// </summary>
        private void _CheckLocalDataStatus(VideoBookmark bookmark)
        {
            if (bookmark != null)
            {
                bookmark.Properties.Set(_constants.BOOKMARKING.INTERFACE.ALLOW_VIEW_SGPLAYER, _local_bookmark_data.Contains(bookmark.ID));
                bookmark.Properties.Set(_constants.BOOKMARKING.INTERFACE.ALLOW_VIEW_DEFAULTPLAYER, _local_bookmark_data.Contains(bookmark.ID));
                bookmark.Properties.Set(_constants.BOOKMARKING.INTERFACE.ALLOW_VIEW_CONTAININGFOLDER, _local_bookmark_data.Contains(bookmark.ID));
                bookmark.Properties.Set(_constants.BOOKMARKING.INTERFACE.ALLOW_COPY_TO, _local_bookmark_data.Contains(bookmark.ID));
            }
        }

        /// <summary>
        /// True only when the bookmark can be fetched, the download cache has a path for it, and
        /// that file exists; errors while checking the file count as false.
        /// </summary>
        private bool _ExportDataDownloadExists(string id)
        {
            var ret = false;
            if (GetBookmark(id) != null)
            {
                var dict = new ApplicationConfigurationStorage<ConfigurationSections>().Get<Dictionary<string, string>>(ConfigurationSections.BOOKMARKING_FILENAME_SUCCESS_CACHE, new Dictionary<string, string>());
                if (dict.ContainsKey(id))
                {
                    try
                    {
                        ret = File.Exists(dict[id]);
                    }
                    catch (Exception) { }
                }
            }

            return ret;
        }

        /// <summary>
        /// Reads the configuration cache fresh on each call and returns the recorded local path, or
        /// an empty string when none was stored.
        /// </summary>
        private string _GetDownloadedDataFilename(string id)
        {
            string ret = string.Empty;
            var dict = new ApplicationConfigurationStorage<ConfigurationSections>().Get<Dictionary<string, string>>(ConfigurationSections.BOOKMARKING_FILENAME_SUCCESS_CACHE, new Dictionary<string, string>());
            if (dict.ContainsKey(id))
                ret = dict[id];

            return ret;
        }

        /// <summary>
        /// Returns an empty list rather than null when there is no current user or the server
        /// returns nothing.
        /// </summary>
        public List<string> GetBookmarkIDs()
        {
            var result = new List<string>();
            if (this.CurrentUser != null)
                result = RPC.GetV2BookmarkIDs(CurrentUser.Username);

            if (result == null)
                result = new List<string>();

            return result;
        }

        /// <summary>
        /// Fetches the latest progress from the server on every call. If both caches already know
        /// the ID and the previous report's PreviousBookmarkHash differs from the new BookmarkHash,
        /// the bookmark is refetched with force_rpc. Otherwise the new report's
        /// PreviousBookmarkHash is set to its own hash, so the next poll refetches only after the
        /// server hash changes. The report is then stored, local download presence is rechecked,
        /// and the bookmark's interface flags are refreshed. A null report changes nothing.
        /// </summary>
        public BookmarkProgress GetBookmarkProgress(string id)
        {
            var result = RPC.GetV2Progress(id);
            if (result != null)
            {
                if (_progresses.ContainsKey(id) && _bookmarks.ContainsKey(id))
                {
                    if (_progresses[id].PreviousBookmarkHash != result.BookmarkHash)
                        GetBookmark(id, true);
                    else
                        result.PreviousBookmarkHash = result.BookmarkHash;
                }

                _progresses[id] = result;

                var data_exists = _ExportDataDownloadExists(id);

                // Keeps _local_bookmark_data free of duplicates and drops the ID as soon as the
                // downloaded file disappears.
                if (data_exists && !_local_bookmark_data.Contains(id))
                    _local_bookmark_data.Add(id);
                else if (!data_exists)
                    _local_bookmark_data.Remove(id);

                _CheckLocalDataStatus(GetBookmark(id));
            }

            return result;
        }

        /// <summary>
        /// Takes the first adorner flagged IsDefault in handler registration order; null if none is
        /// flagged.
        /// </summary>
        public BookmarkAdorner GetDefaultAdorner()
        {
            BookmarkAdorner ret = null;

            foreach (var h in _export_handlers)
            {
                if (h.Adorner.IsDefault)
                {
                    ret = h.Adorner;
                    break;
                }
            }

            return ret;
        }

        public List<CaptureDevice> GetDevices()
        {
            return this.Devices;
        }

        /// <summary>
        /// Null when no sample image has been stored for the camera.
        /// </summary>
        public BitmapSource GetSampleImage(int camera_id)
        {
            BitmapSource result = null;
            if (this.SampleImages.ContainsKey(camera_id))
                result = this.SampleImages[camera_id];

            return result;
        }

        public bool ShowChangeClipAppearanceButton()
        {
            return true;
        }

        /// <summary>
        /// An empty bookmark_id means the global default layout is being edited, using a clone of
        /// the first listed bookmark or a built-in sample as the preview. The default layout is
        /// loaded into the preview when the bookmark has no custom layout, has no layout
        /// parameters, or no ID was given. For a bookmark with a custom layout, the user can edit
        /// it (0), revert to the default (1), or cancel (-1). Reverting sends the current
        /// parameters with the custom flag off and skips the editor. Because the preview is a
        /// clone, edits reach nothing until they are saved.
        /// </summary>
        public void ShowChangeClipAppearanceDialog(string bookmark_id)
        {
            var global_parameters = _GetDefaultImageLayoutParameters();
            var bookmark = _GetSampleBookmark(bookmark_id);

            if (!bookmark.UseCustomImageLayout || bookmark.GetImageLayoutParameters() == null || string.IsNullOrEmpty(bookmark_id))
                bookmark.SetImageLayoutParameters(global_parameters);

            var show_change_dialog = true;

            if (!string.IsNullOrEmpty(bookmark_id) && bookmark.UseCustomImageLayout)
            {
                var index = SelectionMenuHelper.ShowDialogA(_owner, "This bookmark is using a custom layout. What would you like to do ?", -1, "Cancel",
                    new string[] { "Make changes to this layout", "Use the default layout instead" });

                if (index == 1)
                {
                    show_change_dialog = false;
                    RPC.UpdateImageLayoutParamerters(bookmark_id, false, bookmark.GetImageLayoutParameters());
                }
                else if (index == -1)
                    show_change_dialog = false;
            }

            if (show_change_dialog)
            {
                var cfg = new ImageLayoutConfiguration();
                cfg.ShowSaveAsDialog = false;
                cfg.ShowSpecialTab = true;
                cfg.Bookmark = bookmark;
                cfg.Owner = _owner;
                cfg.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                var result = cfg.ShowDialog();
                // An accepted editor result is saved either to local configuration as the new
                // default layout (no ID) or to the server as this bookmark's custom layout.
                if (result.Value)
                {
                    if (string.IsNullOrEmpty(bookmark_id))
                    {
                        new ApplicationConfigurationStorage<ConfigurationSections>().Set(ConfigurationSections.DEFAULT_BOOKMARK_LAYOUT, cfg.Bookmark.GetImageLayoutParameters());
                    }
                    else
                    {
                        RPC.UpdateImageLayoutParamerters(bookmark_id, true, cfg.Bookmark.GetImageLayoutParameters());
                    }
                }
            }
        }

        /// <summary>
        /// When the server already has exported data, the user chooses instead to clone the
        /// bookmark (0) or download the existing clip (1). In both cases no export dialog is shown
        /// for the original, and the clone is only listed. Without prior export data, the schedule
        /// dialog runs. On acceptance, the chosen properties are sent and the export is started on
        /// the server, then merged into the local bookmark and queued with the transfer manager.
        /// </summary>
        public void StartBookmark(string bookmark_id)
        {
            var show_export_dialog = false;
            var progress = GetBookmarkProgress(bookmark_id);
            if (progress != null && progress.ExportedDataExists)
            {
                var index = SelectionMenuHelper.ShowDialogA(_owner, "This video segment was previously created and exists on the server. What would you like to do ?", -1, "Cancel",
                    new string[] { "Create a new clip", "Download the existing clip" });

                if (index == 0)
                    _CloneBookmark(bookmark_id);

                if (index == 1)
                    this.CommandOptions(bookmark_id, "download");
            }
            else
                show_export_dialog = true;

            BasicPropertyBag dialog_properties;
            if (show_export_dialog && GetBookmark(bookmark_id) != null && CreateScheduleDialog(GetBookmark(bookmark_id), out dialog_properties))
            {
                RPC.UpdateV2BookmarkProperties(bookmark_id, dialog_properties);
                RPC.StartV2Bookmark(bookmark_id);
                var connection = RPC.GetConnection();
                GetBookmark(bookmark_id).Properties.Add(dialog_properties);
                _SendToTransferManager(GetBookmark(bookmark_id),
                    dialog_properties, connection);
            }
        }

        /// <summary>
        /// Asks the server to copy the bookmark under the current user's name, tells the user a
        /// copy was added, and returns the server's new ID.
        /// </summary>
        private string _CloneBookmark(string bookmark_id)
        {
            var new_bookmark_id = RPC.CloneV2Bookmark(bookmark_id, CurrentUser.Username);

            SelectionMenuHelper.ShowDialogA(_owner, "A copy of the bookmark has been added to the list.", -1, "Ok", new string[0]);

            return new_bookmark_id;
        }

        /// <summary>
        /// Sends the new end time for the target bookmark; when the target is the last added one,
        /// the reference is cleared so the pairing is offered only once.
        /// </summary>
        public void UpdateEndTime(string target_bookmark_id, VideoBookmark bookmark)
        {
            RPC.UpdateV2BookmarkEndTime(target_bookmark_id, bookmark);

            if (_bookmark_last_added.ID == target_bookmark_id)
                _bookmark_last_added = null;
        }

        /// <summary>
        /// Falls back to a new, default ImageLayoutParameters when no default layout has been
        /// saved.
        /// </summary>
        private ImageLayoutParameters _GetDefaultImageLayoutParameters()
        {
            return new ApplicationConfigurationStorage<ConfigurationSections>().Get<ImageLayoutParameters>(ConfigurationSections.DEFAULT_BOOKMARK_LAYOUT, new ImageLayoutParameters());
        }

        /// <summary>
        /// For an empty ID, the first bookmark the current user can see is used, or a built-in
        /// sample clip bookmark when none can be fetched. The result is always a serialized clone,
        /// so layout edits do not change cached bookmarks.
        /// </summary>
        private VideoBookmark _GetSampleBookmark(string bookmark_id = "")
        {
            var bookmark = default(VideoBookmark);

            if (string.IsNullOrEmpty(bookmark_id))
            {
                var id = GetBookmarkIDs().FirstOrDefault();
                if (!string.IsNullOrEmpty(id))
                    bookmark = GetBookmark(id);

                if (bookmark == null)
                    bookmark = VideoBookmark.CreateSampleBookmark(new VideoClipBookmarkAdorner(), Brushes.ForestGreen);
            }
            else
                bookmark = GetBookmark(bookmark_id);

            return (VideoBookmark)new Serialize().CloneObject(bookmark);
        }
    }
}
