// Stand-in for the NVR server's bookmarks (the legacy and the V2 operations over one store), their export through
// the library's export handlers, the live view caption layout, and the scheduled jobs built by the library's action
// and event item factories. VideoBookmark, ActionItem and EventItem need WPF, so the host attaches these handlers only
// where WPF exists (Windows).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ValriRen.NVR;
using ValriRen.NVR.ActionItems;
using ValriRen.NVR.Bookmarks;
using ValriRen.NVR.EventItems;
using ValriRen.NVR.Networking;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.VideoDatabase;
using ValriRen.Utilities.XML.Binary;

namespace NVRServer
{
    public class WindowsHandlers
    {
        #region Nested Types
        /// <summary>
        /// What action and event items read from the server: data they keep by key and name, and the cameras.
        /// </summary>
        private class ServerSettingsAccessor : IActionItemServerSettingsAccessor
        {
            private CameraHandlers _cameras;
            private Dictionary<string, byte[]> _data = new Dictionary<string, byte[]>();

            public ServerSettingsAccessor(CameraHandlers cameras)
            {
                _cameras = cameras;
            }

            public void SetData(string key, string name, byte[] data)
            {
                lock (_data)
                    _data[key + "/" + name] = data;
            }

            public byte[] GetData(string key, string name)
            {
                lock (_data)
                    return _data.ContainsKey(key + "/" + name) ? _data[key + "/" + name] : new byte[0];
            }

            public void RemoveData(string key, string name)
            {
                lock (_data)
                    _data.Remove(key + "/" + name);
            }

            /// <summary>
            /// Device id to camera name; -1 stands for all cameras when asked for.
            /// </summary>
            public Dictionary<int, string> GetDeviceInfo(bool all_camera_option)
            {
                Dictionary<int, string> info = all_camera_option ? new Dictionary<int, string> { { -1, "All Cameras" } } : new Dictionary<int, string>();
                foreach (var device in _cameras.GetActiveDevices())
                    info[device.ID] = _cameras.CameraName(device);
                return info;
            }

            public List<string> GetDeviceProperties()
            {
                return _cameras.GetDevices().SelectMany(d => d.Properties.GetNames()).Distinct().OrderBy(k => k).ToList();
            }

            public List<string> GetDevicePropertyValues(string property_name)
            {
                return _cameras.GetDevices().Where(d => d.Properties.Exists(property_name)).Select(d => d.Properties.GetAsString(property_name, string.Empty)).Distinct().ToList();
            }
        }
        #endregion

        #region Private Fields
        private NVRServerHost _host;
        private string _handler_type_key;
        private Dictionary<string, VideoBookmark> _bookmarks = new Dictionary<string, VideoBookmark>();
        private Dictionary<string, IBookmarkExportHandler> _exports = new Dictionary<string, IBookmarkExportHandler>();
        private Dictionary<string, BookmarkProgress> _progress = new Dictionary<string, BookmarkProgress>();
        private Dictionary<string, Timer> _schedules = new Dictionary<string, Timer>();
        private VideoBookmark _caption_layout;
        private Dictionary<string, EventItem> _jobs = new Dictionary<string, EventItem>();
        private ServerSettingsAccessor _accessor;
        private object _sync = new object();
        #endregion

        #region Constructor
        public WindowsHandlers(NVRServerHost host)
        {
            _host = host;
            _handler_type_key = host.Constants.BOOKMARKING.HANDLER_TYPE;
            _accessor = new ServerSettingsAccessor(host.Cameras);
            DataRequest r = host.Request;
            r.GetBookmarksEvent += username => _Visible(username).ToList();
            r.SaveBookmarkEvent += _Save;
            r.DeleteBookmarkEvent += bookmark_id => _Remove(bookmark_id, false);
            r.QueueBookmarkForCreateVideoClipEvent += bookmark => { _Save(bookmark); return _Export(bookmark.ID); };
            r.GetBookmarkProgressEvent += _Progress;
            r.CancelClipCreateEvent += _StopExport;
            r.GetBookmarkOutputFolderEvent += private_folder => private_folder ? General.GetServerPrivateClipsFolder() : General.GetServerMyDocumentsFolder();
            r.GetBookmarkFilenameOnDiskEvent += bookmark_id => _Bookmark(bookmark_id).OutputFilename;
            r.GetLiveViewCaptionLayoutEvent += () => { lock (_sync) return _caption_layout ?? (_caption_layout = new VideoBookmark()); };
            r.SetLiveViewCaptionLayoutEvent += bookmark => { lock (_sync) _caption_layout = bookmark; };

            r.GetV2BookmarkIDsEvent += username => _Visible(username).Select(b => b.ID).ToList();
            r.GetV2BookmarkProgressEvent += _Progress;
            r.GetV2BookmarkEvent += _Bookmark;
            r.AddV2BookmarkEvent += _Save;
            r.UpdateV2BookmarkEndTimeEvent += (target_bookmark_id, bookmark) => _Bookmark(target_bookmark_id).EndDate = bookmark.EndDate;
            r.UpdateV2BookmarkPropertiesEvent += (bookmark_id, properties) => _Bookmark(bookmark_id).Properties.Add(properties);
            r.StartV2BookmarkEvent += _StartExport;
            r.StopV2BookmarkEvent += bookmark_id => { if (!_StartScheduled(bookmark_id)) _StopExport(bookmark_id); };
            r.CloneV2BookmarkEvent += _Clone;
            r.RemoveV2BookmarkEvent += _Remove;
            r.UpdateV2BookmarkHandlerTypeEvent += (bookmark_id, handler_type) => _Bookmark(bookmark_id).Properties.Set(_handler_type_key, handler_type);
            r.UpdateV2BookmarkImageLayoutParamertersEvent += _UpdateImageLayout;
            r.UpdateV2BookmarkNotesEvent += (bookmark_id, notes) => _Bookmark(bookmark_id).Notes = notes;

            r.ScheduleGetActionNamesEvent += () => new ActionItemFactory().GetNames();
            r.ScheduleGetEventNamesEvent += () => new EventItemFactory().GetNames();
            r.ScheduleCreateActionEvent += name => new ActionItemFactory().Create(name, _accessor);
            r.ScheduleCreateEventEvent += name => (EventItem)new EventItemFactory().Create(name, _accessor);
            r.ScheduleAddJobEvent += item => { lock (_sync) _jobs[item.EventCheckSchedule.Name] = item; host.Record("ScheduleAddJob", item.EventCheckSchedule.Name + ": kept, not run"); };
            r.ScheduleRemoveJobEvent += name => { lock (_sync) _jobs.Remove(name); };
            r.ScheduleGetExistingEventsEvent += () => { lock (_sync) return _jobs.Values.ToList(); };
        }
        #endregion

        #region Bookmarks
        private VideoBookmark _Bookmark(string bookmark_id)
        {
            lock (_sync)
            {
                if (!_bookmarks.ContainsKey(bookmark_id))
                    throw new ArgumentException("No bookmark " + bookmark_id);
                return _bookmarks[bookmark_id];
            }
        }

        /// <summary>
        /// The user's own bookmarks and everybody's public ones.
        /// </summary>
        private IEnumerable<VideoBookmark> _Visible(string username)
        {
            lock (_sync)
                return _bookmarks.Values.Where(b => !b.PrivateView || string.Equals(b.CreatedbyUsername, username, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        private void _Save(VideoBookmark bookmark)
        {
            lock (_sync)
                _bookmarks[bookmark.ID] = bookmark;
        }

        private string _Clone(string bookmark_id, string username)
        {
            VideoBookmark copy = (VideoBookmark)new Serialize().CloneObject(_Bookmark(bookmark_id));
            copy.ID = Guid.NewGuid().ToString();
            copy.CreatedbyUsername = username;
            copy.OutputFilename = string.Empty;
            _Save(copy);
            return copy.ID;
        }

        /// <summary>
        /// Stops its export and forgets the bookmark; with delete_data its exported file or folder goes too.
        /// </summary>
        private void _Remove(string bookmark_id, bool delete_data)
        {
            VideoBookmark bookmark = _Bookmark(bookmark_id);
            _StopExport(bookmark_id);
            if (delete_data && File.Exists(bookmark.OutputFilename))
                File.Delete(bookmark.OutputFilename);
            if (delete_data && Directory.Exists(bookmark.OutputFilename))
                Directory.Delete(bookmark.OutputFilename, true);
            lock (_sync)
            {
                _bookmarks.Remove(bookmark_id);
                _progress.Remove(bookmark_id);
                _exports.Remove(bookmark_id);
            }
        }

        private void _UpdateImageLayout(string bookmark_id, bool user_custom_layout, byte[] ilp)
        {
            VideoBookmark bookmark = _Bookmark(bookmark_id);
            bookmark.UseCustomImageLayout = user_custom_layout;
            bookmark.ImageLayoutData = ilp;
        }
        #endregion

        #region Export
        /// <summary>
        /// A new export handler for the bookmark's handler type; for none, the default adorner's, which the bookmark
        /// then takes.
        /// </summary>
        private IBookmarkExportHandler _Handler(VideoBookmark bookmark)
        {
            IBookmarkExportHandler[] handlers = { new FastVideoClipBookmarkHandler(), new VideoClipBookmarkHandler(), new VideoDatabaseBackupBookmarkExportHandler() };
            string handler_type = bookmark.GetHandlerType();
            if (string.IsNullOrEmpty(handler_type))
                bookmark.Properties.Set(_handler_type_key, handler_type = handlers.First(h => h.Adorner.IsDefault).Adorner.HandlerType);
            IBookmarkExportHandler handler = handlers.FirstOrDefault(h => string.Equals(h.Adorner.HandlerType, handler_type, StringComparison.OrdinalIgnoreCase));
            if (handler != null)
                handler.IOGroup = _host.IOGroup;
            return handler;
        }

        /// <summary>
        /// Starts the bookmark's export, at its create time when that is still to come; empty when started or
        /// scheduled, else the reason.
        /// </summary>
        private string _Export(string bookmark_id)
        {
            VideoBookmark bookmark = _Bookmark(bookmark_id);
            IBookmarkExportHandler handler = _Handler(bookmark);
            if (handler == null)
                return "No export handler for the type " + bookmark.GetHandlerType();
            DateTime? create_time = bookmark.IsScheduled();
            BookmarkProgress progress = new BookmarkProgress { ID = bookmark_id, IsScheduled = create_time.HasValue };
            lock (_sync)
            {
                _exports[bookmark_id] = handler;
                _progress[bookmark_id] = progress;
                if (create_time.HasValue)
                    _schedules[bookmark_id] = new Timer(state => _StartScheduled(bookmark_id), null, Math.Max(0, (long)(create_time.Value - DateTime.Now).TotalMilliseconds), Timeout.Infinite);
            }
            if (!create_time.HasValue)
                handler.Start(bookmark, progress);
            _host.Record("Export", "Bookmark " + bookmark_id + " (" + bookmark.GetHandlerType() + ") to " + bookmark.OutputFilename + (create_time.HasValue ? " at " + create_time.Value : string.Empty));
            return string.Empty;
        }

        /// <summary>
        /// Starts a scheduled export now (its create time has come, or a V2 client stops it); false when none waits.
        /// </summary>
        private bool _StartScheduled(string bookmark_id)
        {
            if (!_Unschedule(bookmark_id))
                return false;
            VideoBookmark bookmark = _Bookmark(bookmark_id);
            IBookmarkExportHandler handler;
            BookmarkProgress progress;
            lock (_sync)
            {
                handler = _exports[bookmark_id];
                progress = _progress[bookmark_id];
            }
            bookmark.ClearSchedule();
            handler.Start(bookmark, progress);
            progress.IsScheduled = false;
            return true;
        }

        /// <summary>
        /// Takes the bookmark's export off its wait for the create time; false when it was not waiting.
        /// </summary>
        private bool _Unschedule(string bookmark_id)
        {
            Timer schedule;
            lock (_sync)
                if (_schedules.TryGetValue(bookmark_id, out schedule))
                    _schedules.Remove(bookmark_id);
            if (schedule != null)
                schedule.Dispose();
            return schedule != null;
        }

        private void _StartExport(string bookmark_id)
        {
            string reason = _Export(bookmark_id);
            if (reason.Length > 0)
                throw new InvalidOperationException(reason);
        }

        private void _StopExport(string bookmark_id)
        {
            IBookmarkExportHandler handler;
            lock (_sync)
                _exports.TryGetValue(bookmark_id, out handler);
            if (_Unschedule(bookmark_id))
                lock (_sync)
                    _progress.Remove(bookmark_id);
            if (handler != null)
                handler.Stop(bookmark_id);
        }

        /// <summary>
        /// The export's progress (a new one before any export), with whether the exported data exists.
        /// </summary>
        private BookmarkProgress _Progress(string bookmark_id)
        {
            VideoBookmark bookmark = _Bookmark(bookmark_id);
            BookmarkProgress progress;
            lock (_sync)
                if (!_progress.TryGetValue(bookmark_id, out progress))
                    progress = new BookmarkProgress { ID = bookmark_id };
            IBookmarkExportHandler handler = _Handler(bookmark);
            progress.ExportedDataExists = handler != null && handler.ExportedDataExists(bookmark);
            return progress;
        }
        #endregion
    }
}
