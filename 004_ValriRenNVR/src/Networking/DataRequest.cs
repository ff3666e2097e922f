/*
 * Exposes a WCF service contract as one shared object in which each contract operation except Ping
 * forwards its arguments unchanged to a public event of the same name and returns whatever the
 * attached handler gives back. The hosting program subscribes handlers to these events, so the
 * real work lives in those handlers: live frames, users, discovery, playback, bookmarks, file
 * transfer, PTZ, logs, storage, audio, scheduling and area search. A request travels from the
 * client through the WCF dispatcher to the single instance, on to the event, into the handler, and
 * back as the serialized return value and any out values. The class keeps no state beyond its
 * event subscriptions and checks no arguments. Every handler must be attached before clients call
 * in, because raising an event with no subscriber throws NullReferenceException and the client
 * receives a fault.
 */
using ValriRen.WCF.Utilities;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.Threading.Tasks;

namespace ValriRen.NVR.Networking
{ 
    /// <summary>
    /// Implementation of the interface
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = false, AddressFilterMode = AddressFilterMode.Any)]
    public class DataRequest : IDataRequest, ValriRen.WCF.IServiceContractBase
    {
        /// <summary>
        /// Each operation below pairs a delegate type, an event of that type and a method that
        /// raises it with the same arguments in the same order, so the delegate signature must stay
        /// in step with the interface method. GetNextFrame hands mode, resolution, camera_id and
        /// last_packet_id to the handler untouched; what last_packet_id does to the result is
        /// decided entirely there.
        /// </summary>
        public delegate FrameData GetNextFrameDelegate(int mode, int resolution, int camera_id, int last_packet_id);
        /// <summary>
        /// Because this is an event, outside code can only add or remove handlers and only this
        /// class can raise it. With InstanceContextMode.Single, one set of subscriptions serves
        /// every client connection for the life of the host.
        /// </summary>
        public event GetNextFrameDelegate GetNextFrameEvent;
        /// <summary>
        /// GetNextFrames takes a list of camera ids plus a split value and still returns a single
        /// FrameData, so combining several cameras into one result is the handler's job.
        /// </summary>
        public delegate FrameData GetNextFramesDelegate(int mode, int split, int resolution, List<int> camera_id, int last_packet_id);
        public event GetNextFramesDelegate GetNextFramesEvent;
        /// <summary>
        /// The header comes back as a raw byte array that this class never inspects; its layout is
        /// agreed between the handler and the client.
        /// </summary>
        public delegate byte[] GetHeaderDelegate(int camera_id, int resolution);
        public event GetHeaderDelegate GetHeaderEvent;

        // IDataRequest
        public FrameData GetNextFrame(int mode, int resolution, int camera_id, int last_packet_id)
        {
            // Raising the event directly means a null event field, which is the state when nothing
            // is subscribed, throws NullReferenceException. With IncludeExceptionDetailInFaults
            // set to false, the client then gets a general fault without the exception text. The
            // same holds for every forwarding method below.
            return GetNextFrameEvent(mode, resolution, camera_id, last_packet_id);
        }
        public FrameData GetNextFrames(int mode, int split, int resolution, List<int> camera_id, int last_packet_id)
        {
            // If several handlers are subscribed to a delegate that returns a value, all of them
            // run in subscription order and the caller receives only the last one's result.
            return GetNextFramesEvent(mode, split, resolution, camera_id, last_packet_id);
        }
        public byte[] GetHeader(int camera_id, int resolution)
        {
            // The header for one camera at one resolution is whatever the handler returns,
            // including null.
            return GetHeaderEvent(camera_id, resolution);
        }

        // IServiceContractBase
        public void Ping()
        {
            // do nothing
        }

        /// <summary>
        /// User lookups go through this event, which takes only a username and returns the user
        /// record the handler builds.
        /// </summary>
        public delegate UserAccess.UserInformation GetUserDelegate(string username);
        public event GetUserDelegate GetUserEvent;

        public UserAccess.UserInformation GetUser(string username)
        {
            // Worked case of the multicast rule: with two handlers that return a user record and
            // then null, GetUser returns null.
            return GetUserEvent(username);
        }

        /// <summary>
        /// Runs GetUserEvent on a thread-pool thread through Task.Run and resumes with its result
        /// once awaited. An exception thrown by the handler is rethrown at the await rather than at
        /// the call.
        /// </summary>
        private async Task<UserAccess.UserInformation> AsyncGetUserEvent(string username)
        {
            // The lambda reads the GetUserEvent field when it runs on the pool thread, not when
            // this method is entered, so handlers added or removed in between are the ones that
            // count.
            UserAccess.UserInformation user = await Task.Run(() => { return GetUserEvent(username); });
            return user;
        }

        /// <summary>
        /// AddUser returns the handler's bool; this class attaches no meaning of its own to true or
        /// false.
        /// </summary>
        public delegate bool AddUserDelegate(UserAccess.UserInformation user);
        public event AddUserDelegate AddUserEvent;
        public bool AddUser(UserAccess.UserInformation user)
        {
            return AddUserEvent(user);
        }

        /// <summary>
        /// IsAnyAdminUserLeft only relays ignore_this_username; the answer is entirely the
        /// handler's. With handlers returning true and then false, the caller sees false.
        /// </summary>
        public delegate bool IsAnyAdminUserLeftDelegate(string ignore_this_username);
        public event IsAnyAdminUserLeftDelegate IsAnyAdminUserLeftEvent;
        public bool IsAnyAdminUserLeft(string ignore_this_username)
        {
            return IsAnyAdminUserLeftEvent(ignore_this_username);
        }

        /// <summary>
        /// The lookup name and the new user record are sent as separate arguments, so the handler
        /// receives both the name to search for and the replacement data in one call.
        /// </summary>
        public delegate bool UpdateUserDelegate(string find_username, UserAccess.UserInformation user);
        public event UpdateUserDelegate UpdateUserEvent;
        public bool UpdateUser(string find_username, UserAccess.UserInformation user)
        {
            return UpdateUserEvent(find_username,user);
        }

        /// <summary>
        /// For void events every subscribed handler runs in order. If one throws, the later ones
        /// are skipped and the exception ends the call as a fault.
        /// </summary>
        public delegate void RemoveUserDelegate(string username);
        public event RemoveUserDelegate RemoveUserEvent;
        public void RemoveUser(string username)
        {
            RemoveUserEvent(username);
        }

        /// <summary>
        /// GetUsers takes no input, and whatever list the handler returns, empty or null, is what
        /// the client gets.
        /// </summary>
        public delegate List<UserAccess.UserInformation> GetUsersDelegate();
        public event GetUsersDelegate GetUsersEvent;

        public List<UserAccess.UserInformation> GetUsers()
        {
            return GetUsersEvent();
        }

        /// <summary>
        /// The camera limit is an int produced by the handler; nothing here caps or checks it.
        /// </summary>
        public delegate int GetMaximumSupportedCamerasDelegate();
        public event GetMaximumSupportedCamerasDelegate GetMaximumSupportedCamerasEvent;

        public int GetMaximumSupportedCameras()
        {
            return GetMaximumSupportedCamerasEvent();
        }

        /// <summary>
        /// ReloadCurrentUserAtServer carries no arguments, so any notion of which user is current
        /// has to be held by the handler.
        /// </summary>
        public delegate void ReloadCurrentUserAtServerDelegate();
        public event ReloadCurrentUserAtServerDelegate ReloadCurrentUserAtServerEvent;
        public void ReloadCurrentUserAtServer()
        {
            ReloadCurrentUserAtServerEvent();
        }

        /// <summary>
        /// devices_to_discover is passed through without a range check, so zero or negative values
        /// reach the handler as they are.
        /// </summary>
        public delegate void StartDeviceDiscoveryDelegate(int devices_to_discover);
        public event StartDeviceDiscoveryDelegate StartDeviceDiscoveryEvent;
        public void StartDeviceDiscovery(int devices_to_discover)
        {
            StartDeviceDiscoveryEvent(devices_to_discover);
        }

        /// <summary>
        /// StopDeviceDiscovery has no arguments; whatever discovery the handler is running is its
        /// own state.
        /// </summary>
        public delegate void StopDeviceDiscoveryDelegate();
        public event StopDeviceDiscoveryDelegate StopDeviceDiscoveryEvent;
        public void StopDeviceDiscovery()
        {
            StopDeviceDiscoveryEvent();
        }

        /// <summary>
        /// Discovered devices arrive as an opaque byte array whose format is shared between the
        /// handler and the client.
        /// </summary>
        public delegate byte[] GetDiscoveredDevicesDelegate();
        public event GetDiscoveredDevicesDelegate GetDiscoveredDevicesEvent;
        public byte[] GetDiscoveredDevices()
        {
            return GetDiscoveredDevicesEvent();
        }

        /// <summary>
        /// IsDiscovering lets a client poll discovery state, since StartDeviceDiscovery itself
        /// returns nothing.
        /// </summary>
        public delegate bool IsDiscoveringDelegate();
        public event IsDiscoveringDelegate IsDiscoveringEvent;
        public bool IsDiscovering()
        {
            return IsDiscoveringEvent();
        }

        /// <summary>
        /// Stored ONVIF credentials travel as a list of string pairs in both directions and are
        /// neither inspected nor filtered here.
        /// </summary>
        public delegate List<KeyValuePair<string, string>> GetPreviousONVIFUserPassDelegate();
        public event GetPreviousONVIFUserPassDelegate GetPreviousONVIFUserPassEvent;
        public List<KeyValuePair<string,string>> GetPreviousONVIFUserPass()
        {
            return GetPreviousONVIFUserPassEvent();
        }

        /// <summary>
        /// The whole list is handed over in one call; any merging with earlier entries is the
        /// handler's choice.
        /// </summary>
        public delegate void SetPreviousONVIFUserPassDelegate(List<KeyValuePair<string,string>> userpasslist);
        public event SetPreviousONVIFUserPassDelegate SetPreviousONVIFUserPassEvent;
        public void SetPreviousONVIFUserPass(List<KeyValuePair<string,string>> userpasslist)
        {
            SetPreviousONVIFUserPassEvent(userpasslist);
        }

        /// <summary>
        /// The device goes in as serialized bytes and the streams come back as serialized bytes;
        /// neither side is decoded in this class.
        /// </summary>
        public delegate byte[] GetONVIFDeviceStreamsDelegate(byte[] serialized_device);
        public event GetONVIFDeviceStreamsDelegate GetONVIFDeviceStreamsEvent;
        public byte[] GetONVIFDeviceStreams(byte[] serialized_device)
        {
            return GetONVIFDeviceStreamsEvent(serialized_device);
        }

        /// <summary>
        /// LoadDevices returns the handler's serialized device list unchanged.
        /// </summary>
        public delegate byte[] LoadDevicesDelegate();
        public event LoadDevicesDelegate LoadDevicesEvent;
        public byte[] LoadDevices()
        {
            return LoadDevicesEvent();
        }

        /// <summary>
        /// The delegate names its parameter data while the method names it serialized_devices; only
        /// position matters when the event is raised, so the two names need not match.
        /// </summary>
        public delegate void SaveDevicesDelegate(byte[] data);
        public event SaveDevicesDelegate SaveDevicesEvent;
        public void SaveDevices(byte[] serialized_devices)
        {
            SaveDevicesEvent(serialized_devices);
        }

        /// <summary>
        /// RestartCapture relays the id list as given, including an empty list or duplicate ids.
        /// </summary>
        public delegate void RestartCaptureDelegate(List<int> device_ids_to_restart);
        public event RestartCaptureDelegate RestartCaptureEvent;
        public void RestartCapture(List<int> device_ids_to_restart)
        {
            RestartCaptureEvent(device_ids_to_restart);
        }

        /// <summary>
        /// GetActiveCameraNumbers returns the handler's list with no sorting or filtering.
        /// </summary>
        public delegate List<int> GetActiveCameraNumbersDelegate();
        public event GetActiveCameraNumbersDelegate GetActiveCameraNumbersEvent;
        public List<int> GetActiveCameraNumbers()
        {
            return GetActiveCameraNumbersEvent();
        }

        /// <summary>
        /// Motion highlighting is switched per camera_number with a plain bool, and the handler
        /// holds the on or off state.
        /// </summary>
        public delegate void SetMotionHighlightingDelegate(int camera_number, bool enable);
        public event SetMotionHighlightingDelegate SetMotionHighlightingEvent;
        public void SetMotionHighlighting(int camera_number, bool enable)
        {
            SetMotionHighlightingEvent(camera_number, enable);
        }

        /// <summary>
        /// The highlighted frame is raw bytes for one camera, returned exactly as the handler
        /// produced them.
        /// </summary>
        public delegate byte[] GetHighlightedMotionFrameDelegate(int camera_number);
        public event GetHighlightedMotionFrameDelegate GetHighlightedMotionFrameEvent;
        public byte[] GetHighlightedMotionFrame(int camera_number)
        {
            return GetHighlightedMotionFrameEvent(camera_number);
        }

        /// <summary>
        /// Motion points use System.Windows.Point, so this contract depends on the WPF base types
        /// on both ends of the connection.
        /// </summary>
        public delegate List<System.Windows.Point> GetMotionPointsDelegate(int camera_number);
        public event GetMotionPointsDelegate GetMotionPointsEvent;
        public List<System.Windows.Point> GetMotionPoints(int camera_number)
        {
            return GetMotionPointsEvent(camera_number);
        }

        /// <summary>
        /// The point list replaces or amends the camera's points according to the handler; this
        /// method only forwards it.
        /// </summary>
        public delegate void SetMotionPointsDelegate(int camera_number, List<System.Windows.Point> points);
        public event SetMotionPointsDelegate SetMotionPointsEvent;
        public void SetMotionPoints(int camera_number, List<System.Windows.Point> points)
        {
            SetMotionPointsEvent(camera_number, points);
        }

        /// <summary>
        /// GetDays returns a bool array whose length and indexing for the given date are set by the
        /// handler.
        /// </summary>
        public delegate bool[] GetDaysDelegate(string username, DateTime date);
        public event GetDaysDelegate GetDaysEvent;
        public bool[] GetDays(string username, DateTime date)
        {
            return GetDaysEvent(username, date);
        }

        /// <summary>
        /// GetHours returns a dictionary from int keys to bool arrays for one camera and date; the
        /// key meaning comes from the handler.
        /// </summary>
        public delegate Dictionary<int, bool[]> GetHoursDelegate(string username, int camera_number, DateTime date);
        public event GetHoursDelegate GetHoursEvent;
        public Dictionary<int, bool[]> GetHours(string username, int camera_number, DateTime date)
        {
            return GetHoursEvent(username, camera_number, date);
        }

        /// <summary>
        /// GetMinutes has the same inputs as GetHours but returns one flat bool array.
        /// </summary>
        public delegate bool[] GetMinutesDelegate(string username, int camera_number, DateTime date);
        public event GetMinutesDelegate GetMinutesEvent;
        public bool[] GetMinutes(string username, int camera_number, DateTime date)
        {
            return GetMinutesEvent(username, camera_number, date);
        }

        /// <summary>
        /// The parameter name usernme is used as it stands, and the argument goes to the handler
        /// under that name.
        /// </summary>
        public delegate Dictionary<int, string> GetNamesDelegate(string usernme);
        public event GetNamesDelegate GetNamesEvent;
        public Dictionary<int, string> GetNames(string usernme)
        {
            return GetNamesEvent(usernme);
        }

        /// <summary>
        /// connection_id identifies a playback session that lives in the handler; this class keeps
        /// no per-connection state.
        /// </summary>
        public delegate SearchImage PlaySingleForwardDelegate(int connection_id, int speed);
        public event PlaySingleForwardDelegate PlaySingleForwardEvent;
        public SearchImage PlaySingleForward(int connection_id, int speed)
        {
            return PlaySingleForwardEvent(connection_id, speed);
        }

        /// <summary>
        /// Reverse playback mirrors PlaySingleForward, taking the same connection_id and speed.
        /// </summary>
        public delegate SearchImage PlaySingleReverseDelegate(int connection_id, int speed);
        public event PlaySingleReverseDelegate PlaySingleReverseEvent;
        public SearchImage PlaySingleReverse(int connection_id, int speed)
        {
            return PlaySingleReverseEvent(connection_id, speed);
        }

        /// <summary>
        /// GetStartImage is given a camera, a date and the session id, which lets the handler
        /// position that session before forward or reverse stepping.
        /// </summary>
        public delegate SearchImage GetStartImageDelegate(int connection_id, int camera_id, DateTime selected_date);
        public event GetStartImageDelegate GetStartImageEvent;
        public SearchImage GetStartImage(int connection_id, int camera_id, DateTime selected_date)
        {
            return GetStartImageEvent(connection_id, camera_id, selected_date);
        }

        /// <summary>
        /// The Encode variants add last_packetid to the plain calls and otherwise pass the same
        /// session and speed values.
        /// </summary>
        public delegate SearchImage PlaySingleForwardEncodeDelegate(int connection_id, int speed, int last_packetid);
        public event PlaySingleForwardEncodeDelegate PlaySingleForwardEncodeEvent;
        public SearchImage PlaySingleForwardEncode(int connection_id, int speed, int last_packetid)
        {
            return PlaySingleForwardEncodeEvent(connection_id, speed, last_packetid);
        }

        /// <summary>
        /// Reverse counterpart of PlaySingleForwardEncode, with the same three arguments in the
        /// same order.
        /// </summary>
        public delegate SearchImage PlaySingleReverseEncodeDelegate(int connection_id, int speed, int last_packetid);
        public event PlaySingleReverseEncodeDelegate PlaySingleReverseEncodeEvent;
        public SearchImage PlaySingleReverseEncode(int connection_id, int speed, int last_packetid)
        {
            return PlaySingleReverseEncodeEvent(connection_id, speed, last_packetid);
        }

        /// <summary>
        /// Encoded start image: the GetStartImage arguments followed by last_packetid.
        /// </summary>
        public delegate SearchImage GetStartImageEncodeDelegate(int connection_id, int camera_id, DateTime selected_date, int last_packetid);
        public event GetStartImageEncodeDelegate GetStartImageEncodeEvent;
        public SearchImage GetStartImageEncode(int connection_id, int camera_id, DateTime selected_date, int last_packetid)
        {
            return GetStartImageEncodeEvent(connection_id, camera_id, selected_date, last_packetid);
        }

        /// <summary>
        /// Returns the resolution as a string for the given connection; its format is whatever the
        /// handler writes.
        /// </summary>
        public delegate string GetLastSearchImageResolutionDelegate(int connection_id);
        public event GetLastSearchImageResolutionDelegate GetLastSearchImageResolutionEvent;
        public string GetLastSearchImageResolution(int connection_id)
        {
            return GetLastSearchImageResolutionEvent(connection_id);
        }

        /// <summary>
        /// The resolution is sent as a string, not the int used by the live-frame calls, and is
        /// stored against connection_id by the handler.
        /// </summary>
        public delegate void SetRemoteViewingResolutionDelegate(int connection_id, string resolution);
        public event SetRemoteViewingResolutionDelegate SetRemoteViewingResolutionEvent;
        public void SetRemoteViewingResolution(int connection_id, string resolution)
        {
            SetRemoteViewingResolutionEvent(connection_id, resolution);
        }

        /// <summary>
        /// Bookmarks are fetched per username; any filtering by user is done in the handler.
        /// </summary>
        public delegate List<VideoDatabase.VideoBookmark> GetBookmarksDelegate(string username);
        public event GetBookmarksDelegate GetBookmarksEvent;
        public List<VideoDatabase.VideoBookmark> GetBookmarks(string username)
        {
            return GetBookmarksEvent(username);
        }

        /// <summary>
        /// SaveBookmarks sends the whole list at once, while SaveBookmark just below sends a single
        /// entry.
        /// </summary>
        public delegate void SaveBookmarksDelegate(List<VideoDatabase.VideoBookmark> bookmarks);
        public event SaveBookmarksDelegate SaveBookmarksEvent;
        public void SaveBookmarks(List<VideoDatabase.VideoBookmark> bookmarks)
        {
            SaveBookmarksEvent(bookmarks);
        }

        /// <summary>
        /// SaveBookmark forwards one bookmark to its own event, separate from the list version.
        /// </summary>
        public delegate void SaveBookmarkDelegate(VideoDatabase.VideoBookmark bookmark);
        public event SaveBookmarkDelegate SaveBookmarkEvent;
        public void SaveBookmark(VideoDatabase.VideoBookmark bookmark)
        {
            SaveBookmarkEvent(bookmark);
        }

        /// <summary>
        /// Bookmarks are deleted by string id; an unknown id is handled or rejected by the handler,
        /// not here.
        /// </summary>
        public delegate void DeleteBookmarkDelegate(string bookmark_id);
        public event DeleteBookmarkDelegate DeleteBookmarkEvent;
        public void DeleteBookmark(string bookmark_id)
        {
            DeleteBookmarkEvent(bookmark_id);
        }

        /// <summary>
        /// GetActiveDevices returns an int-to-int dictionary exactly as built by the handler.
        /// </summary>
        public delegate Dictionary<int, int> GetActiveDevicesDelegate();
        public event GetActiveDevicesDelegate GetActiveDevicesEvent;
        public Dictionary<int, int> GetActiveDevices()
        {
            return GetActiveDevicesEvent();
        }

        /// <summary>
        /// Queuing returns a string from the handler, which the client can later pass to the
        /// progress and cancel calls.
        /// </summary>
        public delegate string QueueBookmarkForCreateVideoClipDelegate(VideoDatabase.VideoBookmark bookmark);
        public event QueueBookmarkForCreateVideoClipDelegate QueueBookmarkForCreateVideoClipEvent;
        public string QueueBookmarkForCreateVideoClip(VideoDatabase.VideoBookmark bookmark)
        {
            return QueueBookmarkForCreateVideoClipEvent(bookmark);
        }

        /// <summary>
        /// Lists the in-progress entries for a username, as reported by the handler.
        /// </summary>
        public delegate List<BookmarkProgress> GetBookmarksInProgressDelegate(string username);
        public event GetBookmarksInProgressDelegate GetBookmarksInProgressEvent;
        public List<BookmarkProgress> GetBookmarksInProgress(string username)
        {
            return GetBookmarksInProgressEvent(username);
        }

        /// <summary>
        /// Cancellation is keyed by bookmark_id and returns nothing, so the client learns the
        /// outcome only by polling progress.
        /// </summary>
        public delegate void CancelClipCreateDelegate(string bookmark_id);
        public event CancelClipCreateDelegate CancelClipCreateEvent;
        public void CancelClipCreate(string bookmark_id)
        {
            CancelClipCreateEvent(bookmark_id);
        }

        /// <summary>
        /// private_folder selects between two output folders inside the handler; this method only
        /// relays the bool.
        /// </summary>
        public delegate string GetBookmarkOutputFolderDelegate(bool private_folder);
        public event GetBookmarkOutputFolderDelegate GetBookmarkOutputFolderEvent;
        public string GetBookmarkOutputFolder(bool private_folder)
        {
            return GetBookmarkOutputFolderEvent(private_folder);
        }

        /// <summary>
        /// Maps a bookmark id to a file name on the server's disk, as resolved by the handler.
        /// </summary>
        public delegate string GetBookmarkFilenameOnDiskDelegate(string bookmark_id);
        public event GetBookmarkFilenameOnDiskDelegate GetBookmarkFilenameOnDiskEvent;
        public string GetBookmarkFilenameOnDisk(string bookmark_id)
        {
            return GetBookmarkFilenameOnDiskEvent(bookmark_id);
        }

        /// <summary>
        /// The read calls (ReadFileFirst, ReadFileNextByChunk, GetReadLength, IsReadComplete,
        /// CloseRead) all relay a fileid, so open-transfer state lives in the handlers. Nothing
        /// here checks that an id came from ReadFileFirst or enforces call order.
        /// </summary>
        public delegate FindFirstInformation ReadFileFirstDelegate(string filename, string optional_fileid);
        public event ReadFileFirstDelegate ReadFileFirstEvent;
        public FindFirstInformation ReadFileFirst(string filename, string optional_fileid)
        {
            return ReadFileFirstEvent(filename, optional_fileid);
        }

        /// <summary>
        /// Given the id and the expected total size as a long, the handler decides whether the read
        /// is finished.
        /// </summary>
        public delegate bool IsReadCompleteDelegate(string fileid, long file_size);
        public event IsReadCompleteDelegate IsReadCompleteEvent;
        public bool IsReadComplete(string fileid, long file_size)
        {
            return IsReadCompleteEvent(fileid, file_size);
        }

        /// <summary>
        /// GetReadLength returns the handler's long count for the id.
        /// </summary>
        public delegate long GetReadLengthDelegate(string fileid);
        public event GetReadLengthDelegate GetReadLengthEvent;
        public long GetReadLength(string fileid)
        {
            return GetReadLengthEvent(fileid);
        }

        /// <summary>
        /// CloseRead is one-way in effect, returning nothing once the handler finishes with the id.
        /// </summary>
        public delegate void CloseReadDelegate(string fileid);
        public event CloseReadDelegate CloseReadEvent;
        public void CloseRead(string fileid)
        {
            CloseReadEvent(fileid);
        }

        /// <summary>
        /// chunk_position is an int while file sizes in this group are long, so the handler has to
        /// map chunk positions onto long offsets.
        /// </summary>
        public delegate FindNextInformation ReadFileNextByChunkDelegate(int chunk_position, string fileid);
        public event ReadFileNextByChunkDelegate ReadFileNextByChunkEvent;
        public FindNextInformation ReadFileNextByChunk(int chunk_position,string fileid)
        {
            return ReadFileNextByChunkEvent(chunk_position,fileid);
        }

        /// <summary>
        /// The buffer size is set per fileid and passed as given, including zero or negative
        /// values.
        /// </summary>
        public delegate void SetFileTransferBufferSizeDelegate(string fileid, int buffer_size);
        public event SetFileTransferBufferSizeDelegate SetFileTransferBufferSizeEvent;

        public void SetFileTransferBufferSize(string fileid, int buffer_size)
        {
            SetFileTransferBufferSizeEvent(fileid,buffer_size);
        }

        /// <summary>
        /// WriteFileFirst carries the first block of data, the overwrite flag, an optional id and
        /// the total file_size in one call. A later WriteFileNext refers to the transfer by the id
        /// the handler issues here.
        /// </summary>
        public delegate FindFirstInformation WriteFileFirstDelegate(string filename, byte[] data, bool overwrite, string optional_fileid, long file_size);
        public event WriteFileFirstDelegate WriteFileFirstEvent;
        public FindFirstInformation WriteFileFirst(string filename, byte[] data, bool overwrite, string optional_fileid, long file_size)
        {
            return WriteFileFirstEvent(filename, data, overwrite, optional_fileid, file_size);
        }

        /// <summary>
        /// WriteFileNext sends the following block under find_id, and the handler returns the
        /// next-step information.
        /// </summary>
        public delegate
        FindNextInformation WriteFileNextDelegate(string find_id, byte[] data);
        public event WriteFileNextDelegate WriteFileNextEvent;
        public FindNextInformation WriteFileNext(string find_id, byte[] data)
        {
            return WriteFileNextEvent(find_id, data);
        }

        /// <summary>
        /// Mirrors IsReadComplete for writes, with the id and the expected long size.
        /// </summary>
        public delegate bool IsWriteCompleteDelegate(string fileid, long file_size);
        public event IsWriteCompleteDelegate IsWriteCompleteEvent;
        public bool IsWriteComplete(string fileid, long file_size)
        {
            return IsWriteCompleteEvent(fileid, file_size);
        }

        /// <summary>
        /// GetWriteLength reports how much the handler has taken in so far for the id.
        /// </summary>
        public delegate long GetWriteLengthDelegate(string fileid);
        public event GetWriteLengthDelegate GetWriteLengthEvent;
        public long GetWriteLength(string fileid)
        {
            return GetWriteLengthEvent(fileid);
        }

        /// <summary>
        /// The delete flag is passed to the handler together with the id when the write is closed.
        /// </summary>
        public delegate void CloseWriteDelegate(string fileid, bool delete);
        public event CloseWriteDelegate CloseWriteEvent;
        public void CloseWrite(string fileid, bool delete)
        {
            CloseWriteEvent(fileid, delete);
        }

        /// <summary>
        /// ExecuteFile passes the file name straight through and returns the handler's string
        /// result.
        /// </summary>
        public delegate string ExecuteFileDelegate(string filename);
        public event ExecuteFileDelegate ExecuteFileEvent;
        public string ExecuteFile(string filename)
        {
            return ExecuteFileEvent(filename);
        }

        /// <summary>
        /// ShutDownApplication returns to the client only after every subscribed handler has
        /// returned.
        /// </summary>
        public delegate void ShutDownApplicationDelegate();
        public event ShutDownApplicationDelegate ShutDownApplicationEvent;
        public void ShutDownApplication()
        {
            ShutDownApplicationEvent();
        }

        /// <summary>
        /// RestartApplication follows the same rule: the reply waits for the handlers to finish.
        /// </summary>
        public delegate void RestartApplicationDelegate();
        public event RestartApplicationDelegate RestartApplicationEvent;
        public void RestartApplication()
        {
            RestartApplicationEvent();
        }

        /// <summary>
        /// RestartMachine has no arguments and returns nothing; all behaviour comes from the
        /// handler.
        /// </summary>
        public delegate void RestartMachineDelegate();
        public event RestartMachineDelegate RestartMachineEvent;
        public void RestartMachine()
        {
            RestartMachineEvent();
        }

        /// <summary>
        /// Progress for a single bookmark by id, unlike GetBookmarksInProgress, which lists them
        /// per user.
        /// </summary>
        public delegate BookmarkProgress GetBookmarkProgressDelegate(string bookmark_id);
        public event GetBookmarkProgressDelegate GetBookmarkProgressEvent;
        public BookmarkProgress GetBookmarkProgress(string bookmark_id)
        {
            return GetBookmarkProgressEvent(bookmark_id);
        }

        /// <summary>
        /// Authorization returns a string rather than a bool, and the username and password are
        /// passed to the handler unchanged.
        /// </summary>
        public delegate string IsAuthorizedRemoteViewDelegate(string username, string password);
        public event IsAuthorizedRemoteViewDelegate IsAuthorizedRemoteViewEvent;
        public string IsAuthorizedRemoteView(string username, string password)
        {
            return IsAuthorizedRemoteViewEvent(username, password);
        }

        /// <summary>
        /// Same shape as IsAuthorizedRemoteView, but raises a separate event so the two checks can
        /// be handled differently.
        /// </summary>
        public delegate string IsAuthorizedRemoteSearchDelegate(string username, string password);
        public event IsAuthorizedRemoteSearchDelegate IsAuthorizedRemoteSearchEvent;
        public string IsAuthorizedRemoteSearch(string username, string password)
        {
            return IsAuthorizedRemoteSearchEvent(username, password);
        }

        /// <summary>
        /// Returns the device ids the handler allows for a username.
        /// </summary>
        public delegate List<int> GetAuthorizedDevicesDelegate(string username);
        public event GetAuthorizedDevicesDelegate GetAuthorizedDevicesEvent;
        public List<int> GetAuthorizedDevices(string username)
        {
            return GetAuthorizedDevicesEvent(username);
        }

        /// <summary>
        /// Server settings go out as a ServerGeneralSettings object and come back through
        /// SetServerSettings.
        /// </summary>
        public delegate ServerGeneralSettings GetServerSettingsDelegate();
        public event GetServerSettingsDelegate GetServerSettingsEvent;
        public ServerGeneralSettings GetServerSettings()
        {
            return GetServerSettingsEvent();
        }

        /// <summary>
        /// The settings object is handed over whole; any validation is up to the handler.
        /// </summary>
        public delegate void SetServerSettingsDelegate(ServerGeneralSettings settings);
        public event SetServerSettingsDelegate SetServerSettingsEvent;
        public void SetServerSettings(ServerGeneralSettings settings)
        {
            SetServerSettingsEvent(settings);
        }

        /// <summary>
        /// StopCapture takes a list named id that holds any number of device ids, and it is
        /// forwarded unchanged.
        /// </summary>
        public delegate void StopCaptureDelegate(List<int> id); 
        public event StopCaptureDelegate StopCaptureEvent;
        public void StopCapture(List<int> id)
        {
            StopCaptureEvent(id);
        }

        /// <summary>
        /// Templates come back keyed by string with raw byte values that are not inspected here.
        /// </summary>
        public delegate Dictionary<string, byte[]> GetQuickSetupTemplatesDelegate();
        public event GetQuickSetupTemplatesDelegate GetQuickSetupTemplatesEvent;
        public Dictionary<string,byte[]> GetQuickSetupTemplates()
        {
            return GetQuickSetupTemplatesEvent();
        }

        /// <summary>
        /// Search devices are listed per username in the handler's result.
        /// </summary>
        public delegate List<SearchDeviceInformation> GetSearchDevicesDelegate(string username);
        public event GetSearchDevicesDelegate GetSearchDevicesEvent;
        public List<SearchDeviceInformation> GetSearchDevices(string username)
        {
            return GetSearchDevicesEvent(username);
        }

        /// <summary>
        /// The caption layout is carried in a VideoDatabase.VideoBookmark, and the same type is
        /// used for reading and writing it.
        /// </summary>
        public delegate VideoDatabase.VideoBookmark GetLiveViewCaptionLayoutDelegate();
        public event GetLiveViewCaptionLayoutDelegate GetLiveViewCaptionLayoutEvent;
        public VideoDatabase.VideoBookmark GetLiveViewCaptionLayout()
        {
            return GetLiveViewCaptionLayoutEvent();
        }

        /// <summary>
        /// Setting the layout sends a whole bookmark object to the handler.
        /// </summary>
        public delegate void SetLiveViewCaptionLayoutDelegate(VideoDatabase.VideoBookmark bookmark);
        public event SetLiveViewCaptionLayoutDelegate SetLiveViewCaptionLayoutEvent;
        public void SetLiveViewCaptionLayout(VideoDatabase.VideoBookmark bookmark)
        {
            SetLiveViewCaptionLayoutEvent(bookmark);
        }

        /// <summary>
        /// PTZ calls address a camera by device_id. PTZStartSession returns the handler's bool, and
        /// PTZEndSession below closes the session; this class keeps no record of open sessions.
        /// </summary>
        public delegate bool PTZStartSessionDelegate(int device_id);
        public event PTZStartSessionDelegate PTZStartSessionEvent;
        public bool PTZStartSession(int device_id)
        {
            return PTZStartSessionEvent(device_id);
        }

        /// <summary>
        /// PTZEndSession only relays the id and does not check that a session was started.
        /// </summary>
        public delegate void PTZEndSessionDelegate(int device_id);
        public event PTZEndSessionDelegate PTZEndSessionEvent;
        public void PTZEndSession(int device_id)
        {
            PTZEndSessionEvent(device_id);
        }

        /// <summary>
        /// Continuous pan or tilt takes a PTZDirection and a speed; stopping is a separate PTZStop
        /// call.
        /// </summary>
        public delegate void PTZMoveContinousDelegate(int device_id, DeviceDiscovery.PTZCommands.PTZDirection direction, int speed);
        public event PTZMoveContinousDelegate PTZMoveContinousEvent;
        public void PTZMoveContinous(int device_id, DeviceDiscovery.PTZCommands.PTZDirection direction, int speed)
        {
            PTZMoveContinousEvent(device_id, direction, speed);
        }

        /// <summary>
        /// Zoom reuses the PTZDirection type for its zoom argument.
        /// </summary>
        public delegate void PTZZoomContinousDelegate(int device_id, DeviceDiscovery.PTZCommands.PTZDirection zoom, int speed);
        public event PTZZoomContinousDelegate PTZZoomContinousEvent;
        public void PTZZoomContinous(int device_id, DeviceDiscovery.PTZCommands.PTZDirection zoom, int speed)
        {
            PTZZoomContinousEvent(device_id, zoom, speed);
        }

        /// <summary>
        /// Focus also reuses PTZDirection, with its own event.
        /// </summary>
        public delegate void PTZFocusContinousDelegate(int device_id, DeviceDiscovery.PTZCommands.PTZDirection focus, int speed);
        public event PTZFocusContinousDelegate PTZFocusContinousEvent;
        public void PTZFocusContinous(int device_id, DeviceDiscovery.PTZCommands.PTZDirection focus, int speed)
        {
            PTZFocusContinousEvent(device_id, focus ,speed);
        }

        /// <summary>
        /// PTZStop ends any continuous movement for the device, as carried out by the handler.
        /// </summary>
        public delegate void PTZStopDelegate(int device_id);
        public event PTZStopDelegate PTZStopEvent;
        public void PTZStop(int device_id)
        {
            PTZStopEvent(device_id);
        }

        /// <summary>
        /// Going to a preset passes both the number and the name, and the handler decides which one
        /// to use.
        /// </summary>
        public delegate void PTZGotoPresetDelegate(int device_id, int preset_number, string preset_name, int speed);
        public event PTZGotoPresetDelegate PTZGotoPresetEvent;
        public void PTZGotoPreset(int device_id, int preset_number, string preset_name, int speed)
        {
            PTZGotoPresetEvent(device_id, preset_number, preset_name, speed);
        }

        /// <summary>
        /// Presets come back as a number-to-name dictionary for the device.
        /// </summary>
        public delegate Dictionary<int, string> PTZLoadPresetsDelegate(int device_id);
        public event PTZLoadPresetsDelegate PTZLoadPresetsEvent;
        public Dictionary<int, string> PTZLoadPresets(int device_id)
        {
            return PTZLoadPresetsEvent(device_id);
        }

        /// <summary>
        /// The full preset dictionary is saved in one call.
        /// </summary>
        public delegate void PTZSavePresetsDelegate(int device_id, Dictionary<int, string> presets);
        public event PTZSavePresetsDelegate PTZSavePresetsEvent;
        public void PTZSavePresets(int device_id, Dictionary<int,string> presets)
        {
            PTZSavePresetsEvent(device_id, presets);
        }

        /// <summary>
        /// Deletes by preset number; the name is not sent.
        /// </summary>
        public delegate void PTZDeletePresetDelegate(int device_id, int preset_number);
        public event PTZDeletePresetDelegate PTZDeletePresetEvent;
        public void PTZDeletePreset(int device_id, int preset_number)
        {
            PTZDeletePresetEvent(device_id, preset_number);
        }

        /// <summary>
        /// PTZSetPreset returns the int preset number chosen by the handler for the given name.
        /// </summary>
        public delegate int PTZSetPresetDelegate(int device_id, string name);
        public event PTZSetPresetDelegate PTZSetPresetEvent;
        public int PTZSetPreset(int device_id, string name)
        {
            return PTZSetPresetEvent(device_id, name);
        }

        /// <summary>
        /// The delegate type is named PTZPTZGetMinMaxDefaultSpeedDelegate while its event and
        /// method use PTZGetMinMaxDefaultSpeed; the list length and order come from the handler.
        /// </summary>
        public delegate List<int> PTZPTZGetMinMaxDefaultSpeedDelegate(int device_id);
        public event PTZPTZGetMinMaxDefaultSpeedDelegate PTZGetMinMaxDefaultSpeedEvent;
        public List<int> PTZGetMinMaxDefaultSpeed(int device_id)
        {
            return PTZGetMinMaxDefaultSpeedEvent(device_id);
        }

        /// <summary>
        /// The client sends the presets it knows and the handler picks a free number from them.
        /// </summary>
        public delegate int PTZGetFreePresetNumberDelegate(int device_id, Dictionary<int, string> presets);
        public event PTZGetFreePresetNumberDelegate PTZGetFreePresetNumberEvent;
        public int PTZGetFreePresetNumber(int device_id, Dictionary<int, string> presets)
        {
            return PTZGetFreePresetNumberEvent(device_id, presets);
        }

        /// <summary>
        /// The version string is supplied entirely by the handler.
        /// </summary>
        public delegate string GetVersionDelegate();
        public event GetVersionDelegate GetVersionEvent;
        public string GetVersion()
        {
            return GetVersionEvent();
        }

        /// <summary>
        /// Sample image for one camera at one resolution, returned as FrameData like the live-frame
        /// calls.
        /// </summary>
        public delegate FrameData GetSampleImageDelegate(int camera_id, int resolution);
        public event GetSampleImageDelegate GetSampleImageEvent;
        public FrameData GetSampleImage(int camera_id, int resolution)
        {
            return GetSampleImageEvent(camera_id, resolution);
        }

        /// <summary>
        /// offset_hours is a double, so fractional offsets such as 5.5 reach the handler unrounded.
        /// </summary>
        public delegate bool IsRecordingDelegate(double offset_hours);
        public event IsRecordingDelegate IsRecordingEvent;
        public bool IsRecording(double offset_hours)
        {
            return IsRecordingEvent(offset_hours);
        }

        /// <summary>
        /// Every Routed call takes a ConnectionInformation first, leaving the handler to act
        /// against the connection it describes instead of this server.
        /// </summary>
        public delegate string RoutedLoginDelegate(ConnectionInformation connection);
        public event RoutedLoginDelegate RoutedLoginEvent;
        public string RoutedLogin(ConnectionInformation connection)
        {
            return RoutedLoginEvent(connection);
        }

        /// <summary>
        /// Routed form of GetActiveDevices, taking the connection as its only input.
        /// </summary>
        public delegate Dictionary<int, int> RoutedGetActiveDevicesDelegate(ConnectionInformation connection);
        public event RoutedGetActiveDevicesDelegate RoutedGetActiveDevicesEvent;
        public Dictionary<int, int> RoutedGetActiveDevices(ConnectionInformation connection)
        {
            return RoutedGetActiveDevicesEvent(connection);
        }

        /// <summary>
        /// Returns the active device list as opaque bytes for the given connection.
        /// </summary>
        public delegate byte[] RoutedGetActiveDeviceListDelegate(ConnectionInformation connection);
        public event RoutedGetActiveDeviceListDelegate RoutedGetActiveDeviceListEvent;
        public byte[] RoutedGetActiveDeviceList(ConnectionInformation connection)
        {
            return RoutedGetActiveDeviceListEvent(connection);
        }

        /// <summary>
        /// Routed form of GetNames, with no username argument.
        /// </summary>
        public delegate Dictionary<int, string> RoutedGetNamesDelegate(ConnectionInformation connection);
        public event RoutedGetNamesDelegate RoutedGetNamesEvent;
        public Dictionary<int, string> RoutedGetNames(ConnectionInformation connection)
        {
            return RoutedGetNamesEvent(connection);
        }

        /// <summary>
        /// Routed sample image, taking the connection followed by the camera and resolution used by
        /// GetSampleImage.
        /// </summary>
        public delegate FrameData RoutedGetSampleImageDelegate(ConnectionInformation connection, int camera_id, int resolution);
        public event RoutedGetSampleImageDelegate RoutedGetSampleImageEvent;
        public FrameData RoutedGetSampleImage(ConnectionInformation connection, int camera_id, int resolution)
        {
            return RoutedGetSampleImageEvent(connection, camera_id, resolution);
        }

        /// <summary>
        /// Routed settings read; there is no routed setter in this class.
        /// </summary>
        public delegate ServerGeneralSettings RoutedGetServerSettingsDelegate(ConnectionInformation connection);
        public event RoutedGetServerSettingsDelegate RoutedGetServerSettingsEvent;
        public ServerGeneralSettings RoutedGetServerSettings(ConnectionInformation connection)
        {
            return RoutedGetServerSettingsEvent(connection);
        }

        /// <summary>
        /// Application and debug log folders raise separate events that return the same FolderInfo
        /// list type.
        /// </summary>
        public delegate List<LogReader.FolderInfo> GetApplicationLogFolderInfoDelegate();
        public event GetApplicationLogFolderInfoDelegate GetApplicationLogFolderInfoEvent;
        public List<LogReader.FolderInfo> GetApplicationLogFolderInfo()
        {
            return GetApplicationLogFolderInfoEvent();
        }

        /// <summary>
        /// Debug-log counterpart of GetApplicationLogFolderInfo.
        /// </summary>
        public delegate List<LogReader.FolderInfo> GetDebugLogFolderInfoDelegate();
        public event GetDebugLogFolderInfoDelegate GetDebugLogFolderInfoEvent;
        public List<LogReader.FolderInfo> GetDebugLogFolderInfo()
        {
            return GetDebugLogFolderInfoEvent();
        }

        /// <summary>
        /// Takes a full file name and returns parsed LogActivity entries from the handler.
        /// </summary>
        public delegate List<LoggingBase.LogActivity> ReadParseLogFileDelegate(string full_filename);
        public event ReadParseLogFileDelegate ReadParseLogFileEvent;
        public List<LoggingBase.LogActivity> ReadParseLogFile(string full_filename)
        {
            return ReadParseLogFileEvent(full_filename);
        }

        /// <summary>
        /// GetVideoLoss returns an int list built by the handler.
        /// </summary>
        public delegate List<int> GetVideoLossDelegate();
        public event GetVideoLossDelegate GetVideoLossEvent;
        public List<int> GetVideoLoss()
        {
            return GetVideoLossEvent();
        }

        /// <summary>
        /// System information is returned as a Monitor.DeviceInformation object.
        /// </summary>
        public delegate Monitor.DeviceInformation GetSystemInformationDelegate();
        public event GetSystemInformationDelegate GetSystemInformationEvent;
        public Monitor.DeviceInformation GetSystemInformation()
        {
            return GetSystemInformationEvent();
        }

        /// <summary>
        /// devices_to_get is passed without a range check, like devices_to_discover.
        /// </summary>
        public delegate byte[] GetDeviceDiscoveryCacheDelegate(int devices_to_get);
        public event GetDeviceDiscoveryCacheDelegate GetDeviceDiscoveryCacheEvent;
        public byte[] GetDeviceDiscoveryCache(int devices_to_get)
        {
            return GetDeviceDiscoveryCacheEvent(devices_to_get);
        }

        /// <summary>
        /// Cached variant of GetONVIFDeviceStreams, likewise working on serialized bytes.
        /// </summary>
        public delegate byte[] GetONVIFDeviceStreamsCacheDelegate(byte[] device);
        public event GetONVIFDeviceStreamsCacheDelegate GetONVIFDeviceStreamsCacheEvent;
        public byte[] GetONVIFDeviceStreamsCache(byte[] device)
        {
            return GetONVIFDeviceStreamsCacheEvent(device);
        }

        /// <summary>
        /// camera_id is a string here, unlike the int ids used elsewhere in this class.
        /// </summary>
        public delegate Dictionary<string,string> GetChannelStatisticsDelegate(string camera_id);
        public event GetChannelStatisticsDelegate GetChannelStatisticsEvent;
        public Dictionary<string,string> GetChannelStatistics(string camera_id)
        {
            return GetChannelStatisticsEvent(camera_id);
        }

        /// <summary>
        /// The camera-to-position map is passed whole, so the handler sees every requested change
        /// in one call.
        /// </summary>
        public delegate void SwapCameraPositionsDelegate(Dictionary<int, int> cameraid_to_position);
        public event SwapCameraPositionsDelegate SwapCameraPositionsEvent;
        public void SwapCameraPositions(Dictionary<int, int> cameraid_to_position)
        {
            SwapCameraPositionsEvent(cameraid_to_position);
        }

        /// <summary>
        /// Returns the port number the handler reports as an int.
        /// </summary>
        public delegate int GetTightVNCPortDelegate();
        public event GetTightVNCPortDelegate GetTightVNCPortEvent;
        public int GetTightVNCPort()
        {
            return GetTightVNCPortEvent();
        }

        /// <summary>
        /// item_type and path are passed unchanged, and the handler lists the entries.
        /// </summary>
        public delegate List<UI.FileFolderBrowser.FileBrowserDataItem> GetItemsDelegate(int item_type, string path);
        public event GetItemsDelegate GetItemsEvent;
        public List<UI.FileFolderBrowser.FileBrowserDataItem> GetItems(int item_type, string path)
        {
            return GetItemsEvent(item_type, path);
        }

        /// <summary>
        /// An out parameter passes through the event: C# requires every handler to assign message,
        /// and the caller receives the last handler's value along with its bool. WCF returns
        /// message in the reply.
        /// </summary>
        public delegate bool DeleteDelegate(string path, out string message);
        public event DeleteDelegate DeleteEvent;
        public bool Delete(string path, out string message)
        {
            return DeleteEvent(path, out message);
        }

        /// <summary>
        /// CreateFolder reports success as a bool and its reason through message, following the
        /// same out rule.
        /// </summary>
        public delegate bool CreateFolderDelegate(string path, string name, out string message);
        public event CreateFolderDelegate CreateFolderEvent;
        public bool CreateFolder(string path, string name, out string message)
        {
            return CreateFolderEvent(path, name, out message);
        }

        /// <summary>
        /// Rename uses the same bool-plus-message pattern.
        /// </summary>
        public delegate bool RenameDelegate(string path, string new_name, out string message);
        public event RenameDelegate RenameEvent;
        public bool Rename(string path, string new_name, out string message)
        {
            return RenameEvent(path, new_name, out message);
        }

        /// <summary>
        /// The drive string comes from the handler.
        /// </summary>
        public delegate string GetFirstAvailableNonOSFixedDriveDelegate();
        public event GetFirstAvailableNonOSFixedDriveDelegate GetFirstAvailableNonOSFixedDriveEvent;
        public string GetFirstAvailableNonOSFixedDrive()
        {
            return GetFirstAvailableNonOSFixedDriveEvent();
        }

        /// <summary>
        /// GetFreeSpace returns the handler's long for the path.
        /// </summary>
        public delegate long GetFreeSpaceDelegate(string path);
        public event GetFreeSpaceDelegate GetFreeSpaceEvent;
        public long GetFreeSpace(string path)
        {
            return GetFreeSpaceEvent(path);
        }

        /// <summary>
        /// The database id is returned as a string.
        /// </summary>
        public delegate string GetDatabaseIDDelegate();
        public event GetDatabaseIDDelegate GetDatabaseIDEvent;
        public string GetDatabaseID()
        {
            return GetDatabaseIDEvent();
        }

        /// <summary>
        /// Lists DatapathInformation entries as the handler reports them.
        /// </summary>
        public delegate List<Database.LowLevel.DatapathInformation> GetDatapathsDelegate();
        public event GetDatapathsDelegate GetDatapathsEvent;
        public List<Database.LowLevel.DatapathInformation> GetDatapaths()
        {
            return GetDatapathsEvent();
        }

        /// <summary>
        /// The table comes back as the return value, with any error text in the out parameter
        /// error.
        /// </summary>
        public delegate Database.LowLevel.IndexIO.SystemTable GetSystemTableDelegate(string datapath, out string error);
        public event GetSystemTableDelegate GetSystemTableEvent;
        public Database.LowLevel.IndexIO.SystemTable GetSystemTable(string datapath, out string error)
        {
            return GetSystemTableEvent(datapath, out error);
        }

        /// <summary>
        /// Returns the long minimum that the handler computes.
        /// </summary>
        public delegate long GetMinimumStorageSpaceRequiredDelegate();
        public event GetMinimumStorageSpaceRequiredDelegate GetMinimumStorageSpaceRequiredEvent;
        public long GetMinimumStorageSpaceRequired()
        {
            return GetMinimumStorageSpaceRequiredEvent();
        }

        /// <summary>
        /// Two out values come back here: datapath for the created path and error for a failure
        /// message. percentage_of_freespace is forwarded as an int with no range check, so values
        /// above 100 or below 0 reach the handler.
        /// </summary>
        public delegate bool BeginCreateDataPathDelegate(string location, int percentage_of_freespace, out string datapath, out string error);
        public event BeginCreateDataPathDelegate BeginCreateDataPathEvent;
        public bool BeginCreateDataPath(string location, int percentage_of_freespace, out string datapath, out string error)
        {
            return BeginCreateDataPathEvent(location, percentage_of_freespace, out datapath, out error);
        }

        /// <summary>
        /// Expansion takes an absolute long amount rather than a percentage and reports failure
        /// through error.
        /// </summary>
        public delegate bool BeginExpandDataPathDelegate(string datapath, long freespace_to_use, out string error);
        public event BeginExpandDataPathDelegate BeginExpandDataPathEvent;
        public bool BeginExpandDataPath(string datapath, long freespace_to_use, out string error)
        {
            return BeginExpandDataPathEvent(datapath, freespace_to_use, out error);
        }

        /// <summary>
        /// DeleteDatapath returns the handler's bool.
        /// </summary>
        public delegate bool DeleteDatapathDelegate(string datapath);
        public event DeleteDatapathDelegate DeleteDatapathEvent;
        public bool DeleteDatapath(string datapath)
        {
            return DeleteDatapathEvent(datapath);
        }

        /// <summary>
        /// IsValidDatapath is a bool check done entirely by the handler.
        /// </summary>
        public delegate bool IsValidDatapathDelegate(string datapath);
        public event IsValidDatapathDelegate IsValidDatapathEvent;
        public bool IsValidDatapath(string datapath)
        {
            return IsValidDatapathEvent(datapath);
        }

        /// <summary>
        /// Status information comes back as string pairs.
        /// </summary>
        public delegate Dictionary<string, string> GetDBStatusInfoDelegate();
        public event GetDBStatusInfoDelegate GetDBStatusInfoEvent;
        public Dictionary<string, string> GetDBStatusInfo()
        {
            return GetDBStatusInfoEvent();
        }

        /// <summary>
        /// PTZ templates are read as a string keyed by file name.
        /// </summary>
        public delegate string PTZGetTemplateDelegate(string filename);
        public event PTZGetTemplateDelegate PTZGetTemplateEvent;
        public string PTZGetTemplate(string filename)
        {
            return PTZGetTemplateEvent(filename);
        }

        /// <summary>
        /// The template text is written under a file name and the handler reports success.
        /// </summary>
        public delegate bool PTZSetTemplateDelegate(string filename, string template);
        public event PTZSetTemplateDelegate PTZSetTemplateEvent;
        public bool PTZSetTemplate(string filename, string template)
        {
            return PTZSetTemplateEvent(filename, template);
        }

        /// <summary>
        /// Mask areas come back as a string per camera.
        /// </summary>
        public delegate string GetMaskAreasDelegate(int camera_id);
        public event GetMaskAreasDelegate GetMaskAreasEvent;
        public string GetMaskAreas(int camera_id)
        {
            return GetMaskAreasEvent(camera_id);
        }

        /// <summary>
        /// The mask is sent as a command string rather than structured data.
        /// </summary>
        public delegate void SetMaskAreasDelegate(int camera_id, string mask_command);
        public event SetMaskAreasDelegate SetMaskAreasEvent;
        public void SetMaskAreas(int camera_id, string mask_command)
        {
            SetMaskAreasEvent(camera_id, mask_command);
        }

        /// <summary>
        /// Query arguments are forwarded as given. Because filter is keyed by bool, it can hold at
        /// most two lists (true and false); paging uses page_index and page_size as the handler
        /// interprets them.
        /// </summary>
        public delegate List<LoggingBase.LogDataModel> ReadSQLiteLogsDelegate(DateTime start_time, DateTime end_time, string order_direction, string field, Dictionary<bool, List<string>> filter, string custom_query, int page_index, int page_size);
        public event ReadSQLiteLogsDelegate ReadSQLiteLogsEvent;
        public List<LoggingBase.LogDataModel> ReadSQLiteLogs(DateTime start_time, DateTime end_time, string order_direction, string field, Dictionary<bool, List<string>> filter, string custom_query, int page_index, int page_size)
        {
            return ReadSQLiteLogsEvent(start_time, end_time, order_direction, field, filter, custom_query, page_index, page_size);
        }

        /// <summary>
        /// The bookmarks version number is an int from the handler, giving clients a way to tell
        /// which bookmark calls apply.
        /// </summary>
        public delegate int GetBookmarksVersionDelegate();
        public event GetBookmarksVersionDelegate GetBookmarksVersionEvent;
        public int GetBookmarksVersion()
        {
            return GetBookmarksVersionEvent();
        }

        /// <summary>
        /// V2 bookmarks are listed by id for a username, and the other V2 calls below address them
        /// by those ids.
        /// </summary>
        public delegate List<string> GetV2BookmarkIDsDelegate(string username);
        public event GetV2BookmarkIDsDelegate GetV2BookmarkIDsEvent;
        public List<string> GetV2BookmarkIDs(string username)
        {
            return GetV2BookmarkIDsEvent(username);
        }

        /// <summary>
        /// Progress for one V2 bookmark by id.
        /// </summary>
        public delegate BookmarkProgress GetV2BookmarkProgressDelegate(string id);
        public event GetV2BookmarkProgressDelegate GetV2BookmarkProgressEvent;
        public BookmarkProgress GetV2BookmarkProgress(string id)
        {
            return GetV2BookmarkProgressEvent(id);
        }

        /// <summary>
        /// Fetches the full V2 bookmark object.
        /// </summary>
        public delegate VideoDatabase.VideoBookmark GetV2BookmarkDelegate(string bookmark_id);
        public event GetV2BookmarkDelegate GetV2BookmarkEvent;
        public VideoDatabase.VideoBookmark GetV2Bookmark(string bookmark_id)
        {
            return GetV2BookmarkEvent(bookmark_id);
        }

        /// <summary>
        /// AddV2Bookmark sends a whole bookmark and returns nothing.
        /// </summary>
        public delegate void AddV2BookmarkDelegate(VideoDatabase.VideoBookmark bookmark);
        public event AddV2BookmarkDelegate AddV2BookmarkEvent;
        public void AddV2Bookmark(VideoDatabase.VideoBookmark bookmark)
        {
            AddV2BookmarkEvent(bookmark);
        }

        /// <summary>
        /// The target id and a bookmark object are both sent; the handler decides which fields of
        /// the object it applies.
        /// </summary>
        public delegate void UpdateV2BookmarkEndTimeDelegate(string target_bookmark_id, VideoDatabase.VideoBookmark bookmark);
        public event UpdateV2BookmarkEndTimeDelegate UpdateV2BookmarkEndTimeEvent;
        public void UpdateV2BookmarkEndTime(string target_bookmark_id, VideoDatabase.VideoBookmark bookmark)
        {
            UpdateV2BookmarkEndTimeEvent(target_bookmark_id, bookmark);
        }

        /// <summary>
        /// Returns the camera ids the handler finds for a username.
        /// </summary>
        public delegate List<int> GetAllCameraIDsFromDatabaseDelegate(string username);
        public event GetAllCameraIDsFromDatabaseDelegate GetAllCameraIDsFromDatabaseEvent;
        public List<int> GetAllCameraIDsFromDatabase(string username)
        {
            return GetAllCameraIDsFromDatabaseEvent(username);
        }

        /// <summary>
        /// Properties travel as a BasicPropertyBag and are not inspected here.
        /// </summary>
        public delegate void UpdateV2BookmarkPropertiesDelegate(string bookmark_id, Utilities.BasicPropertyBag properties);
        public event UpdateV2BookmarkPropertiesDelegate UpdateV2BookmarkPropertiesEvent;
        public void UpdateV2BookmarkProperties(string bookmark_id, Utilities.BasicPropertyBag properties)
        {
            UpdateV2BookmarkPropertiesEvent(bookmark_id, properties);
        }

        /// <summary>
        /// Start and stop below are separate void calls keyed by id, so the client sees no result
        /// from either.
        /// </summary>
        public delegate void StartV2BookmarkDelegate(string bookmark_id);
        public event StartV2BookmarkDelegate StartV2BookmarkEvent;
        public void StartV2Bookmark(string bookmark_id)
        {
            StartV2BookmarkEvent(bookmark_id);
        }

        /// <summary>
        /// StopV2Bookmark is the counterpart of StartV2Bookmark, keyed by the same id.
        /// </summary>
        public delegate void StopV2BookmarkDelegate(string bookmark_id);
        public event StopV2BookmarkDelegate StopV2BookmarkEvent;
        public void StopV2Bookmark(string bookmark_id)
        {
            StopV2BookmarkEvent(bookmark_id);
        }

        /// <summary>
        /// Cloning returns a string from the handler, and the username is passed along with the
        /// source id.
        /// </summary>
        public delegate string CloneV2BookmarkDelegate(string bookmark_id, string username);
        public event CloneV2BookmarkDelegate CloneV2BookmarkEvent;
        public string CloneV2Bookmark(string bookmark_id, string username)
        {
            return CloneV2BookmarkEvent(bookmark_id, username);
        }

        /// <summary>
        /// delete_data tells the handler whether stored data goes along with the bookmark.
        /// </summary>
        public delegate void RemoveV2BookmarkDelegate(string bookmark_id, bool delete_data);
        public event RemoveV2BookmarkDelegate RemoveV2BookmarkEvent;
        public void RemoveV2Bookmark(string bookmark_id, bool delete_data)
        {
            RemoveV2BookmarkEvent(bookmark_id, delete_data);
        }

        /// <summary>
        /// The handler type is set as a plain string.
        /// </summary>
        public delegate void UpdateV2BookmarkHandlerTypeDelegate(string bookmark_id, string handler_type);
        public event UpdateV2BookmarkHandlerTypeDelegate UpdateV2BookmarkHandlerTypeEvent;
        public void UpdateV2BookmarkHandlerType(string bookmark_id, string handler_type)
        {
            UpdateV2BookmarkHandlerTypeEvent(bookmark_id, handler_type);
        }

        /// <summary>
        /// ilp is an opaque byte array, sent with the user_custom_layout flag.
        /// </summary>
        public delegate void UpdateV2BookmarkImageLayoutParamertersDelegate(string bookmark_id, bool user_custom_layout, byte[] ilp);
        public event UpdateV2BookmarkImageLayoutParamertersDelegate UpdateV2BookmarkImageLayoutParamertersEvent;
        public void UpdateV2BookmarkImageLayoutParamerters(string bookmark_id, bool user_custom_layout, byte[] ilp)
        {
            UpdateV2BookmarkImageLayoutParamertersEvent(bookmark_id, user_custom_layout, ilp);
        }

        /// <summary>
        /// Notes are replaced with the given string, as carried out by the handler.
        /// </summary>
        public delegate void UpdateV2BookmarkNotesDelegate(string bookmark_id, string notes);
        public event UpdateV2BookmarkNotesDelegate UpdateV2BookmarkNotesEvent;
        public void UpdateV2BookmarkNotes(string bookmark_id, string notes)
        {
            UpdateV2BookmarkNotesEvent(bookmark_id, notes);
        }

        /// <summary>
        /// The host and port are passed to the handler unchanged, and its string result is
        /// returned.
        /// </summary>
        public delegate string StartReverseTightVNCDelegate(string host, int port);
        public event StartReverseTightVNCDelegate StartReverseTightVNCEvent;
        public string StartReverseTightVNC(string host, int port)
        {
            return StartReverseTightVNCEvent(host, port);
        }

        /// <summary>
        /// Audio calls are keyed by sessionid, which this class never checks.
        /// </summary>
        public delegate WavePlayerSpecifications GetWavePlayerSpecsDelegate(string sessionid);
        public event GetWavePlayerSpecsDelegate GetWavePlayerSpecsEvent;
        public WavePlayerSpecifications GetWavePlayerSpecs(string sessionid)
        {
            return GetWavePlayerSpecsEvent(sessionid);
        }

        /// <summary>
        /// turn_on_server_audio is relayed alongside the session and camera ids, and the handler's
        /// bool comes back.
        /// </summary>
        public delegate bool ToggleAudioDelegate(string sessionid, int cameraid, bool turn_on_server_audio);
        public event ToggleAudioDelegate ToggleAudioEvent;
        public bool ToggleAudio(string sessionid, int cameraid, bool turn_on_server_audio)
        {
            return ToggleAudioEvent(sessionid, cameraid, turn_on_server_audio);
        }

        /// <summary>
        /// Each call returns the next audio sample bytes for the session and camera.
        /// </summary>
        public delegate byte[] GetNextSampleDelegate(string sessionid, int cameraid);
        public event GetNextSampleDelegate GetNextSampleEvent;
        public byte[] GetNextSample(string sessionid, int cameraid)
        {
            return GetNextSampleEvent(sessionid, cameraid);
        }

        /// <summary>
        /// CanSupportLiveAudio gives a yes or no per session and camera.
        /// </summary>
        public delegate bool CanSupportLiveAudioDelegate(string sessionid, int cameraid);
        public event CanSupportLiveAudioDelegate CanSupportLiveAudioEvent;
        public bool CanSupportLiveAudio(string sessionid, int cameraid)
        {
            return CanSupportLiveAudioEvent(sessionid,cameraid);
        }

        /// <summary>
        /// Start, stop and the check below form the aux recording controls, each keyed by cameraid.
        /// </summary>
        public delegate void StartAuxRecordingDelegate(int cameraid);
        public event StartAuxRecordingDelegate StartAuxRecordingEvent;
        public void StartAuxRecording(int cameraid)
        {
            StartAuxRecordingEvent(cameraid);
        }

        /// <summary>
        /// StopAuxRecording has no return value, so the client has to call IsAuxRecording to
        /// confirm the change.
        /// </summary>
        public delegate void StopAuxRecordingDelegate(int cameraid);
        public event StopAuxRecordingDelegate StopAuxRecordingEvent;
        public void StopAuxRecording(int cameraid)
        {
            StopAuxRecordingEvent(cameraid);
        }

        /// <summary>
        /// IsAuxRecording reports the handler's recording state for the camera.
        /// </summary>
        public delegate bool IsAuxRecordingDelegate(int cameraid);
        public event IsAuxRecordingDelegate IsAuxRecordingEvent;
        public bool IsAuxRecording(int cameraid)
        {
            return IsAuxRecordingEvent(cameraid);
        }

        /// <summary>
        /// The method name GetAuxRecodingFolder is used as it stands; it returns the folder string
        /// from the handler.
        /// </summary>
        public delegate string GetAuxRecodingFolderDelegate();
        public event GetAuxRecodingFolderDelegate GetAuxRecodingFolderEvent;
        public string GetAuxRecodingFolder()
        {
            return GetAuxRecodingFolderEvent();
        }
        /// <summary>
        /// Lists the device ids currently aux recording, as the handler reports them.
        /// </summary>
        public delegate List<int> GetAuxRecordingDeviceIDsDelegate();
        public event GetAuxRecordingDeviceIDsDelegate GetAuxRecordingDeviceIDsEvent;
        public List<int> GetAuxRecordingDeviceIDs()
        {
            return GetAuxRecordingDeviceIDsEvent();
        }

        /// <summary>
        /// RestartServerListener takes no arguments; its effect depends wholly on the handler.
        /// </summary>
        public delegate void RestartServerListenerDelegate();
        public event RestartServerListenerDelegate RestartServerListenerEvent;
        public void RestartServerListener()
        {
            RestartServerListenerEvent();
        }

        /// <summary>
        /// Returns the listening port as an int.
        /// </summary>
        public delegate int GetServerListeningPortDelegate();
        public event GetServerListeningPortDelegate GetServerListeningPortEvent;
        public int GetServerListeningPort()
        {
            return GetServerListeningPortEvent();
        }

        /// <summary>
        /// Lists recorded dates for a username.
        /// </summary>
        public delegate List<DateTime> GetDatesDelegate(string username);
        public event GetDatesDelegate GetDatesEvent;
        public List<DateTime> GetDates(string username)
        {
            return GetDatesEvent(username);
        }

        /// <summary>
        /// Names are set per camera id in one dictionary, and a string result comes back.
        /// </summary>
        public delegate string SetCameraNamesDelegate(string username, Dictionary<int,string> cameraid_to_names);
        public event SetCameraNamesDelegate SetCameraNamesEvent;
        public string SetCameraNames(string username, Dictionary<int, string> cameraid_to_names)
        {
            return SetCameraNamesEvent(username,cameraid_to_names);
        }

        /// <summary>
        /// Image settings are opaque bytes per camera.
        /// </summary>
        public delegate byte[] LoadImageSettingsDelegate(int camera_id);
        public event LoadImageSettingsDelegate LoadImageSettingsEvent;
        public byte[] LoadImageSettings(int camera_id)
        {
            return LoadImageSettingsEvent(camera_id);
        }

        /// <summary>
        /// Saving returns the handler's bool.
        /// </summary>
        public delegate bool SaveImageSettingsDelegate(int camera_id, byte[] data);
        public event SaveImageSettingsDelegate SaveImageSettingsEvent;
        public bool SaveImageSettings(int camera_id, byte[] data)
        {
            return SaveImageSettingsEvent(camera_id, data);
        }

        /// <summary>
        /// Scheduling works on EventItem and ActionItem objects built by the handler.
        /// ScheduleCreateEvent and ScheduleCreateAction produce them, and ScheduleAddJob and
        /// ScheduleRemoveJob change the schedule.
        /// </summary>
        public delegate void ScheduleAddJobDelegate(EventItems.EventItem item);
        public event ScheduleAddJobDelegate ScheduleAddJobEvent;
        public void ScheduleAddJob(EventItems.EventItem item)
        {
            ScheduleAddJobEvent(item);
        }

        /// <summary>
        /// Creates an action by name and returns the handler's ActionItem.
        /// </summary>
        public delegate ActionItems.ActionItem ScheduleCreateActionDelegate(string name);
        public event ScheduleCreateActionDelegate ScheduleCreateActionEvent;
        public ActionItems.ActionItem ScheduleCreateAction(string name)
        {
            return ScheduleCreateActionEvent(name);
        }

        /// <summary>
        /// ScheduleCreateEvent raises ScheduleCreateEventEvent; the doubled word comes from joining
        /// the method name with the Event suffix.
        /// </summary>
        public delegate EventItems.EventItem ScheduleCreateEventDelegate(string name);
        public event ScheduleCreateEventDelegate ScheduleCreateEventEvent;
        public EventItems.EventItem ScheduleCreateEvent(string name)
        {
            return ScheduleCreateEventEvent(name);
        }

        /// <summary>
        /// Returns the known action names.
        /// </summary>
        public delegate List<string> ScheduleGetActionNamesDelegate();
        public event ScheduleGetActionNamesDelegate ScheduleGetActionNamesEvent;
        public List<string> ScheduleGetActionNames()
        {
            return ScheduleGetActionNamesEvent();
        }

        /// <summary>
        /// Returns the known event names.
        /// </summary>
        public delegate List<string> ScheduleGetEventNamesDelegate();
        public event ScheduleGetEventNamesDelegate ScheduleGetEventNamesEvent;
        public List<string> ScheduleGetEventNames()
        {
            return ScheduleGetEventNamesEvent();
        }

        /// <summary>
        /// Jobs are removed by name only.
        /// </summary>
        public delegate void ScheduleRemoveJobDelegate(string name);
        public event ScheduleRemoveJobDelegate ScheduleRemoveJobEvent;
        public void ScheduleRemoveJob(string name)
        {
            ScheduleRemoveJobEvent(name);
        }

        /// <summary>
        /// Returns the existing event items.
        /// </summary>
        public delegate List<EventItems.EventItem> ScheduleGetExistingEventsDelegate();
        public event ScheduleGetExistingEventsDelegate ScheduleGetExistingEventsEvent;
        public List<EventItems.EventItem> ScheduleGetExistingEvents()
        {
            return ScheduleGetExistingEventsEvent();
        }

        /// <summary>
        /// Area search is keyed by sessionid. AreaSearchSetStartImage, AreaSearchStart,
        /// AreaSearchUpdateMotionTriggerPoints, AreaSearchGetImage and AreaSearchStop each relay
        /// that id, and this class does not enforce their order.
        /// </summary>
        public delegate void AreaSearchSetStartImageDelegate(string sessionid, int camera_id, DateTime start);
        public event AreaSearchSetStartImageDelegate AreaSearchSetStartImageEvent;
        public void AreaSearchSetStartImage(string sessionid, int camera_id, DateTime start)
        {
            AreaSearchSetStartImageEvent(sessionid, camera_id, start);
        }

        /// <summary>
        /// duration is a TimeSpan, and skip_frames and motion_delay_interval_seconds are ints
        /// passed without checks.
        /// </summary>
        public delegate void AreaSearchStartDelegate(string sessionid, int cameraid, DateTime start, TimeSpan duration, int skip_frames, int motion_delay_interval_seconds);
        public event AreaSearchStartDelegate AreaSearchStartEvent;
        public void AreaSearchStart(string sessionid, int cameraid, DateTime start, TimeSpan duration, int skip_frames, int motion_delay_interval_seconds)
        {
            AreaSearchStartEvent(sessionid, cameraid, start, duration, skip_frames, motion_delay_interval_seconds);
        }

        /// <summary>
        /// AreaSearchStop only needs the session id.
        /// </summary>
        public delegate void AreaSearchStopDelegate(string sessionid);
        public event AreaSearchStopDelegate AreaSearchStopEvent;
        public void AreaSearchStop(string sessionid)
        {
            AreaSearchStopEvent(sessionid);
        }

        /// <summary>
        /// motion_trigger_amount is a float sent with the new points.
        /// </summary>
        public delegate void AreaSearchUpdateMotionTriggerPointsDelegate(string sessionid, List<System.Windows.Point> points, float motion_trigger_amount);
        public event AreaSearchUpdateMotionTriggerPointsDelegate AreaSearchUpdateMotionTriggerPointsEvent;
        public void AreaSearchUpdateMotionTriggerPoints(string sessionid, List<System.Windows.Point> points, float motion_trigger_amount)
        {
            AreaSearchUpdateMotionTriggerPointsEvent(sessionid, points, motion_trigger_amount);
        }

        /// <summary>
        /// AreaSearchGetImage passes two separate request ids, one for images and one for motion
        /// times, together with the resolution, so the handler can track each kind of result on its
        /// own.
        /// </summary>
        public delegate FrameData AreaSearchGetImageDelegate(string sessionid, int last_image_requestid, int last_motiontime_requestid, int resolution);
        public event AreaSearchGetImageDelegate AreaSearchGetImageEvent;
        public FrameData AreaSearchGetImage(string sessionid, int last_image_requestid, int last_motiontime_requestid, int resolution)
        {
            return AreaSearchGetImageEvent(sessionid, last_image_requestid, last_motiontime_requestid, resolution);
        }
    }
}
