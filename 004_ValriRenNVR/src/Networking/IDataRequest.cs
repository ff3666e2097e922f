/*
 * Declares the HTTP POST interface through which remote clients reach the recorder server, grouped
 * by path prefix into search, users, cameras, discovery, live video, recorded playback, bookmarks,
 * file transfer, system control, PTZ, routed calls, logs, storage management, audio, scheduling
 * and area search. WebInvoke maps each operation to a path under the service base address, so the
 * UriTemplate string, not the method name, is what a client posts to. Every operation except
 * ReloadCurrentUserAtServer uses the Wrapped body style, so each argument travels as an element
 * named after its parameter, and those parameter names are part of the wire format. Many
 * operations exchange bare byte arrays or strings whose layout is agreed between client and server
 * rather than described here. Several groups keep work going across calls and tie the calls
 * together with a connection id, session id, file id, bookmark id or device id that the client
 * passes back each time.
 */
namespace ValriRen.NVR.Networking
{
    using ValriRen.NVR.UserAccess;
    using ValriRen.NVR.VideoDatabase;
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.ServiceModel.Web;
    using System.Windows;
    using static ValriRen.NVR.Database.LowLevel.IndexIO;
    using ValriRen.NVR.Database.LowLevel;
    using ValriRen.NVR.UI.FileFolderBrowser;
    using ValriRen.NVR.EventItems;
    using ValriRen.NVR.ActionItems;

    /// <summary>
    /// Marks the interface as a WCF service contract and extends IServiceContractBase, so any
    /// implementing class must also satisfy that interface's members. WCF needs operation names to
    /// be unique within a contract, which is why no method here is overloaded.
    /// </summary>
    [ServiceContract]
    public interface IDataRequest: ValriRen.WCF.IServiceContractBase
    {
        /// <summary>
        /// With the Wrapped style, the request body for this call has one element each for username
        /// and date. The bool array's length, and what each index stands for, are set by the
        /// implementation, not by this signature.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Search/GetDays/")]
        bool[] GetDays(string username, DateTime date);

        /// <summary>
        /// The camera is sent as camera_number, while most other operations use camera_id, so a
        /// client must use this exact name. The result maps an int key to a bool array, and the
        /// contract does not fix what either one measures.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Search/GetHours/")]
        Dictionary<int, bool[]> GetHours(string username, int camera_number, DateTime date);

        /// <summary>
        /// Uses the same username, camera_number and date elements as GetHours but returns a single
        /// flat bool array instead of a keyed map.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Search/GetMinutes/")]
        bool[] GetMinutes(string username, int camera_number, DateTime date);

        /// <summary>
        /// Returns an int-to-string map. The key is an int id, matching the int camera ids that
        /// other operations take, but the contract only fixes the types.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Search/GetNames/")]
        Dictionary<int, string> GetNames(string username);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Search/GetDates/")]
        List<DateTime> GetDates(string username);

        /// <summary>
        /// Looks up one user by name and returns the whole UserInformation object. AddUser and
        /// UpdateUser send back that same type.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Users/GetUser/")]
        UserInformation GetUser(string username);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Users/AddUser/")]
        bool AddUser(UserInformation user);

        /// <summary>
        /// The single argument goes on the wire as ignore_this_username. Renaming the parameter
        /// would change the element name a client has to send.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Users/IsAnyAdminUserLeft/")]
        bool IsAnyAdminUserLeft(string ignore_this_username);

        /// <summary>
        /// The lookup name travels separately from the UserInformation payload, so the two can
        /// differ. How a mismatch between them is handled is decided by the implementation.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Users/UpdateUser/")]
        bool UpdateUser(string find_username, UserInformation user);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Users/RemoveUser/")]
        void RemoveUser(string username);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Users/GetUsers/")]
        List<UserInformation> GetUsers();

        /// <summary>
        /// This is the only Bare operation. Bare allows at most one body parameter, and this one
        /// takes none, so the POST needs no wrapper. Adding a parameter would need either Wrapped
        /// or a single body argument.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, UriTemplate = "Users/ReloadCurrentUserAtServer/")]
        void ReloadCurrentUserAtServer();

        /// <summary>
        /// Returns a string rather than a bool. The password travels in the POST body as an element
        /// named password, next to username.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Users/IsAuthorizedRemoteView/")]
        string IsAuthorizedRemoteView(string username, string password);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Users/IsAuthorizedRemoteSearch/")]
        string IsAuthorizedRemoteSearch(string username, string password);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Users/GetAuthorizedDevices/")]
        List<int> GetAuthorizedDevices(string username);

        /// <summary>
        /// Takes no arguments but still uses Wrapped, so the int result comes back inside a
        /// wrapper. In JSON that wrapper is an object with a GetMaximumSupportedCamerasResult
        /// member rather than a bare number.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Cameras/GetMaximumSupportedCameras")]
        int GetMaximumSupportedCameras();

        /// <summary>
        /// Returns the device list as an opaque byte array. Its serialized layout is defined
        /// outside this interface, and SaveDevices takes the same kind of array back.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Cameras/LoadDevices")]
        byte[] LoadDevices();

        /// <summary>
        /// Accepts a serialized_devices byte array. A client that builds the array in a different
        /// layout from the one the server reads will still be accepted by the contract, because
        /// only the byte[] type is checked here.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Cameras/SaveDevices/")]
        void SaveDevices(byte[] serialized_devices);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Cameras/GetActiveCameraNumbers/")]
        List<int> GetActiveCameraNumbers();

        /// <summary>
        /// Both the keys and the values of the returned map are ints. Which one is a camera id and
        /// which one is a device id is not fixed by this signature.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Cameras/GetActiveDevices/")]
        Dictionary<int, int> GetActiveDevices();

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Cameras/GetQuickSetupTemplates/")]
        Dictionary<string, byte[]> GetQuickSetupTemplates();

        /// <summary>
        /// The argument is posted as cameraid_to_position, a map from int to int. As with every
        /// Dictionary parameter, each key can appear only once, so one call cannot give a camera
        /// two positions.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Cameras/SwapCameraPositions/")]
        void SwapCameraPositions(Dictionary<int,int> cameraid_to_position);

        /// <summary>
        /// Takes a username together with a map from camera id to name, and returns a string rather
        /// than void or bool.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Cameras/SetCameraNames/")]
        string SetCameraNames(String username, Dictionary<int,string> cameraid_to_names);

        /// <summary>
        /// Settings for each camera are exchanged as opaque bytes keyed by camera_id.
        /// SaveImageSettings takes the same id and a data array and reports success as a bool.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Cameras/LoadImageSettings/")]
        byte[] LoadImageSettings(int camera_id);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Cameras/SaveImageSettings/")]
        bool SaveImageSettings(int camera_id, byte[] data);

        /// <summary>
        /// None of the discovery calls take a session or connection id, so the state they start,
        /// poll and stop cannot be selected by anything the caller sends. The int argument is named
        /// devices_to_discover.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Discovery/StartDeviceDiscovery")]
        void StartDeviceDiscovery(int devices_to_discover);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Discovery/StopDeviceDiscovery")]
        void StopDeviceDiscovery();

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Discovery/GetDiscoveredDevices")]
        byte[] GetDiscoveredDevices();

        /// <summary>
        /// Takes no arguments and returns a bool, so a client can poll it between
        /// StartDeviceDiscovery and StopDeviceDiscovery.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Discovery/IsDiscovering")]
        bool IsDiscovering();

        /// <summary>
        /// Credentials are exchanged as a list of string key and value pairs. A list, unlike a
        /// dictionary, can hold the same key more than once.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Discovery/GetPreviousONVIFUserPass/")]
        List<KeyValuePair<string, string>> GetPreviousONVIFUserPass();

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Discovery/SetPreviousONVIFUserPass/")]
        void SetPreviousONVIFUserPass(List<KeyValuePair<string, string>> userpasslist);

        /// <summary>
        /// Both the device argument and the result are opaque byte arrays. The cache variant
        /// further down takes the same argument and has the same return type.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Discovery/GetONVIFDeviceStreams/")]
        byte[] GetONVIFDeviceStreams(byte[] device);

        /// <summary>
        /// Same argument and result types as StartDeviceDiscovery plus GetDiscoveredDevices, but as
        /// one request that returns bytes directly.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Discovery/GetDeviceDiscoveryCache")]
        byte[] GetDeviceDiscoveryCache(int devices_to_discover);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Discovery/GetONVIFDeviceStreamsCache")]
        byte[] GetONVIFDeviceStreamsCache(byte[] device);

        /// <summary>
        /// mode and resolution are plain int codes that are not defined here. last_packet_id is
        /// sent by the client, so the server learns from each request which packet the caller last
        /// received.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Video/GetNextFrame/")]
        FrameData GetNextFrame(int mode, int resolution, int camera_id, int last_packet_id);

        /// <summary>
        /// The camera argument is a List&lt;int&gt; but keeps the singular element name camera_id
        /// on the wire, and it adds a split value alongside mode and resolution.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Video/GetNextFrames/")]
        FrameData GetNextFrames(int mode, int split, int resolution, List<int> camera_id, int last_packet_id);

        /// <summary>
        /// Arguments are named camera_id and resolution. In JSON a wrapped body for this call looks
        /// like {"camera_id":3,"resolution":1}, and misspelled names do not bind to these
        /// parameters.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Video/GetHeader/")]
        byte[] GetHeader(int camera_id, int resolution);

        /// <summary>
        /// The motion calls below are keyed only by camera_id, with no session or connection id.
        /// Points travel as a List of Point values.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Video/SetMotionHighlighting/")]
        void SetMotionHighlighting(int camera_id, bool enable);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Video/GetHighlightedMotionFrame/")]
        byte[] GetHighlightedMotionFrame(int camera_id);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Video/GetMotionPoints/")]
        List<Point> GetMotionPoints(int camera_id);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Video/SetMotionPoints/")]
        void SetMotionPoints(int camera_id, List<Point> points);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Video/GetSampleImage/")]
        FrameData GetSampleImage(int camera_id, int resolution);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Video/GetVideoLoss/")]
        List<int> GetVideoLoss();

        /// <summary>
        /// Mask areas are read as a string and written back through SetMaskAreas as a string named
        /// mask_command. The contract does not parse or check that text.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Video/GetMaskAreas/")]
        string GetMaskAreas(int camera_id);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Video/SetMaskAreas/")]
        void SetMaskAreas(int camera_id, string mask_command);

        /// <summary>
        /// The playback calls carry only connection_id and speed, with no camera or time. Of this
        /// group, only GetStartImage names a camera and a selected_date for a connection.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Search/PlaySingleForward/")]
        SearchImage PlaySingleForward(int connection_id, int speed);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Search/PlaySingleReverse/")]
        SearchImage PlaySingleReverse(int connection_id, int speed);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Search/GetStartImage/")]
        SearchImage GetStartImage(int connection_id, int camera_id, DateTime selected_date);


        /// <summary>
        /// The Encode variants add last_packetid, spelled without an underscore before id, unlike
        /// last_packet_id in the Video group. Clients must match each spelling exactly.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Search/PlaySingleForwardEncode/")]
        SearchImage PlaySingleForwardEncode(int connection_id, int speed, int last_packetid);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Search/PlaySingleReverseEncode/")]
        SearchImage PlaySingleReverseEncode(int connection_id, int speed, int last_packetid);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Search/GetStartImageEncode/")]
        SearchImage GetStartImageEncode(int connection_id, int camera_id, DateTime selected_date, int last_packetid);

        /// <summary>
        /// Resolution travels here as a string per connection_id, while the live video operations
        /// pass resolution as an int code.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Search/GetLastSearchImageResolution/")]
        string GetLastSearchImageResolution(int connection_id);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Search/SetRemoteViewingResolution/")]
        void SetRemoteViewingResolution(int connection_id, string resolution);


        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Search/GetSearchDevices/")]
        List<SearchDeviceInformation> GetSearchDevices(string username);

        /// <summary>
        /// The offset is a double named offset_hours, so fractional hours can be sent.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Search/IsRecording/")]
        bool IsRecording(double offset_hours);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Search/GetAllCameraIDsFromDatabase/")]
        List<int> GetAllCameraIDsFromDatabase(string username);

        /// <summary>
        /// GetBookmarks and GetBookmarksInProgress filter by username, while the single-bookmark
        /// calls below use a bookmark_id string.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Bookmarks/GetBookmarks/")]
        List<VideoBookmark> GetBookmarks(string username);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Bookmarks/SaveBookmarks/")]
        void SaveBookmarks(List<VideoBookmark> bookmarks);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Bookmarks/SaveBookmark/")]
        void SaveBookmark(VideoBookmark bookmark);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Bookmarks/DeleteBookmark/")]
        void DeleteBookmark(string bookmark_id);

        /// <summary>
        /// Returns a string after queuing the bookmark. GetBookmarkProgress and CancelClipCreate
        /// each take a bookmark_id string.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Bookmarks/QueueBookmarkForCreateVideoClip/")]
        string QueueBookmarkForCreateVideoClip(VideoBookmark bookmark);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Bookmarks/GetBookmarksInProgress/")]
        List<BookmarkProgress> GetBookmarksInProgress(string username);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Bookmarks/GetBookmarkProgress/")]
        BookmarkProgress GetBookmarkProgress(string bookmark_id);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Bookmarks/CancelClipCreate/")]
        void CancelClipCreate(string bookmark_id);

        /// <summary>
        /// The bool private_folder argument chooses which folder path comes back as a string.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Bookmarks/GetBookmarkOutputFolder/")]
        string GetBookmarkOutputFolder(bool private_folder);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Bookmarks/GetBookmarkFilenameOnDisk/")]
        string GetBookmarkFilenameOnDisk(string bookmark_id);

        // File transfer

        // Reading file
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Filetransfer/ReadFileFirst/")]
        FindFirstInformation ReadFileFirst(string filename, string optional_fileid);

        /// <summary>
        /// ReadFileFirst above is the only read call that takes a file name. This call and the ones
        /// after it identify the transfer by a fileid string, so a read sequence starts with
        /// ReadFileFirst. Sizes and lengths are long, so files beyond the int range can be
        /// described.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Filetransfer/IsReadComplete/")]
        bool IsReadComplete(string fileid, long file_size);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Filetransfer/GetReadLength/")]
        long GetReadLength(string fileid);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Filetransfer/CloseRead/")]
        void CloseRead(string fileid);

        /// <summary>
        /// chunk_position is an int, while file sizes and read lengths are long. The result type
        /// FindNextInformation is shared with WriteFileNext.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Filetransfer/ReadFileNextByChunk/")]
        FindNextInformation ReadFileNextByChunk(int chunk_position, string fileid);

        /// <summary>
        /// Changes the buffer size for one transfer, identified by its fileid.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Filetransfer/SetFileTransferBufferSize/")]
        void SetFileTransferBufferSize(string fileid, int buffer_size);

        // Writing file
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Filetransfer/WriteFileFirst/")]
        FindFirstInformation WriteFileFirst(string filename, byte[] data, bool overwrite, string optional_fileid, long file_size);

        /// <summary>
        /// WriteFileFirst carries the first data block together with the overwrite flag and the
        /// expected file_size. This follow-up call names the transfer find_id rather than fileid,
        /// and each call sends one more data block.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Filetransfer/WriteFileNext/")]
        FindNextInformation WriteFileNext(string find_id, byte[] data);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Filetransfer/IsWriteComplete/")]
        bool IsWriteComplete(string fileid, long file_size);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Filetransfer/GetWriteLength/")]
        long GetWriteLength(string fileid);

        /// <summary>
        /// The delete flag travels with the close request. IsWriteComplete and GetWriteLength can
        /// be checked beforehand with the same fileid.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Filetransfer/CloseWrite/")]
        void CloseWrite(string fileid, bool delete);

        /// <summary>
        /// Takes a file name and returns a string.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Filetransfer/ExecuteFile/")]
        string ExecuteFile(string filename);

        // System

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "System/ShutDownApplication/")]
        void ShutDownApplication();

        /// <summary>
        /// The system control operations take no arguments. With the Wrapped style, their POST body
        /// carries only an empty wrapper element.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "System/RestartApplication/")]
        void RestartApplication();

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "System/RestartMachine/")]
        void RestartMachine();

        /// <summary>
        /// The return type DeviceInformation belongs to Monitor, not to this namespace.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "System/GetSystemInformation/")]
        Monitor.DeviceInformation GetSystemInformation();

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "System/GetServerSettings/")]
        ServerGeneralSettings GetServerSettings();

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "System/SetServerSettings/")]
        void SetServerSettings(ServerGeneralSettings settings);

        /// <summary>
        /// Capture is restarted for a list of int ids. StopCapture takes the same kind of list,
        /// posted under the name id.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "System/RestartCapture/")]
        void RestartCapture(List<int> device_ids_to_restart);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "System/StopCapture/")]
        void StopCapture(List<int> id);

        /// <summary>
        /// Unlike almost every other operation, camera_id is a string here, and the statistics come
        /// back as a string-to-string map.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "System/GetChannelStatistics/")]
        Dictionary<string, string> GetChannelStatistics(string camera_id);

        /// <summary>
        /// The caption layout is exchanged as a VideoBookmark object, and SetLiveViewCaptionLayout
        /// takes the same type.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "System/GetLiveViewCaptionLayout/")]
        VideoBookmark GetLiveViewCaptionLayout();

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "System/SetLiveViewCaptionLayout/")]
        void SetLiveViewCaptionLayout(VideoBookmark bookmark);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "System/GetVersion/")]
        string GetVersion();

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "System/RestartServerListener/")]
        void RestartServerListener();

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "System/GetServerListeningPort/")]
        int GetServerListeningPort();

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "System/GetTightVNCPort/")]
        int GetTightVNCPort();

        /// <summary>
        /// Takes a host and a port and returns a string.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "System/StartReverseTightVNC/")]
        string StartReverseTightVNC(string host, int port);

        /// <summary>
        /// PTZ calls are keyed by device_id. PTZStartSession returns a bool, and PTZEndSession
        /// takes the same id.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "PTZ/PTZStartSession/")]
        bool PTZStartSession(int device_id);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "PTZ/PTZEndSession/")]
        void PTZEndSession(int device_id);

        /// <summary>
        /// The direction is an enum, DeviceDiscovery.PTZCommands.PTZDirection. The zoom and focus
        /// calls reuse that same enum type for their zoom and focus arguments.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "PTZ/PTZMoveContinous/")]
        void PTZMoveContinous(int device_id, DeviceDiscovery.PTZCommands.PTZDirection direction, int speed);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "PTZ/PTZZoomContinous/")]
        void PTZZoomContinous(int device_id, DeviceDiscovery.PTZCommands.PTZDirection zoom, int speed);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "PTZ/PTZFocusContinous/")]
        void PTZFocusContinous(int device_id, DeviceDiscovery.PTZCommands.PTZDirection focus, int speed);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "PTZ/PTZStop/")]
        void PTZStop(int device_id);

        /// <summary>
        /// Sends both preset_number and preset_name along with speed. Which of the two the server
        /// uses is not set by this contract.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "PTZ/PTZGotoPreset/")]
        void PTZGotoPreset(int device_id, int preset_number, string preset_name, int speed);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "PTZ/PTZLoadPresets/")]
        Dictionary<int, string> PTZLoadPresets(int device_id);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "PTZ/PTZSavePresets/")]
        void PTZSavePresets(int device_id, Dictionary<int, string> presets);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "PTZ/PTZDeletePreset/")]
        void PTZDeletePreset(int device_id, int preset_number);

        /// <summary>
        /// Stores a preset under the given name and returns an int, and PTZDeletePreset takes an
        /// int preset_number.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "PTZ/PTZSetPreset/")]
        int PTZSetPreset(int device_id, string name);

        /// <summary>
        /// The result is typed only as a list of ints, and its length is not fixed by this
        /// contract.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "PTZ/PTZGetMinMaxDefaultSpeed/")]
        List<int> PTZGetMinMaxDefaultSpeed(int device_id);

        /// <summary>
        /// Takes the caller's own presets map together with device_id, so the answer can depend on
        /// what the client sends as well as on the device.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "PTZ/PTZGetFreePresetNumber/")]
        int PTZGetFreePresetNumber(int device_id, Dictionary<int, string> presets);

        /// <summary>
        /// PTZ templates are read and written as whole strings keyed by filename. PTZSetTemplate
        /// reports success as a bool.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "PTZ/PTZGetTemplate/")]
        string PTZGetTemplate(string filename);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "PTZ/PTZSetTemplate/")]
        bool PTZSetTemplate(string filename, string template);

        /// <summary>
        /// Each routed call carries a full ConnectionInformation object instead of an id from an
        /// earlier call, so no call in this group depends on the state of another.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "RoutedActions/RoutedLogin/")]
        string RoutedLogin(ConnectionInformation connection);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "RoutedActions/RoutedGetActiveDevices/")]
        Dictionary<int, int> RoutedGetActiveDevices(ConnectionInformation connection);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "RoutedActions/RoutedGetNames/")]
        Dictionary<int, string> RoutedGetNames(ConnectionInformation connection);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "RoutedActions/RoutedGetSampleImage/")]
        FrameData RoutedGetSampleImage(ConnectionInformation connection, int camera_id, int resolution);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "RoutedActions/RoutedGetServerSettings/")]
        ServerGeneralSettings RoutedGetServerSettings(ConnectionInformation connection);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "RoutedActions/RoutedGetActiveDeviceList/")]
        byte[] RoutedGetActiveDeviceList(ConnectionInformation connection);

        /// <summary>
        /// Both log-folder calls take no arguments and return LogReader.FolderInfo lists.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "LogFile/GetApplicationLogFolderInfo/")]
        List<LogReader.FolderInfo> GetApplicationLogFolderInfo();

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "LogFile/GetDebugLogFolderInfo/")]
        List<LogReader.FolderInfo> GetDebugLogFolderInfo();

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "LogFile/ReadParseLogFile/")]
        List<LoggingBase.LogActivity> ReadParseLogFile(string full_filename);

        /// <summary>
        /// The filter is a Dictionary keyed by bool, so it can hold at most two entries, one for
        /// true and one for false. Results are paged by page_index and page_size, and sorting uses
        /// the field and order_direction strings.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "LogFile/ReadSQLiteLogs/")]
        List<LoggingBase.LogDataModel> ReadSQLiteLogs(DateTime start_time, DateTime end_time, string order_direction, string field, Dictionary<bool, List<string>> filter, string custom_query, int page_index, int page_size);

        // Browse local filesystem for files and folders
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "FileFolderBrowser/GetItems/")]
        List<FileBrowserDataItem> GetItems(int item_type, string path);

        /// <summary>
        /// The out parameter message is sent back inside the Wrapped response beside the bool
        /// result. Out parameters need the Wrapped style, because Bare cannot carry more than one
        /// response value.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "FileFolderBrowser/Delete/")]
        bool Delete(string path, out string message);

        /// <summary>
        /// Returns a bool plus an out message, like Delete and Rename.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "FileFolderBrowser/CreateFolder/")]
        bool CreateFolder(string path, string name, out string message);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "FileFolderBrowser/Rename/")]
        bool Rename(string path, string new_name, out string message);

        /// <summary>
        /// Takes nothing and returns a drive path as a string.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "DBManage/GetFirstAvailableNonOSFixedDrive/")]
        string GetFirstAvailableNonOSFixedDrive();

        /// <summary>
        /// Free space is returned as a long for the given path.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "DBManage/GetFreeSpace/")]
        long GetFreeSpace(string path);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "DBManage/GetDatabaseID/")]
        string GetDatabaseID();

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "DBManage/GetDatapaths/")]
        List<DatapathInformation> GetDatapaths();

        /// <summary>
        /// Returns a SystemTable and also sends back an out string named error in the same wrapped
        /// response.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "DBManage/GetSystemTable/")]
        SystemTable GetSystemTable(string datapath, out string error);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "DBManage/GetMinimumStorageSpaceRequired/")]
        long GetMinimumStorageSpaceRequired();

        /// <summary>
        /// Returns a bool together with two out strings, datapath and error.
        /// percentage_of_freespace is an int, so fractional percentages cannot be sent.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "DBManage/BeginCreateDataPath/")]
        bool BeginCreateDataPath(string location, int percentage_of_freespace, out string datapath, out string error);

        /// <summary>
        /// The amount of free space to use is a long, unlike the int percentage taken by
        /// BeginCreateDataPath.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "DBManage/BeginExpandDataPath/")]
        bool BeginExpandDataPath(string datapath, long freespace_to_use, out string error);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "DBManage/DeleteDatapath/")]
        bool DeleteDatapath(string datapath);

        // Validate path
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "DBManage/IsValidDatapath/")]
        bool IsValidDatapath(string datapath);

        /// <summary>
        /// Status comes back as a string-to-string map with no fixed keys in this contract.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "DBManage/GetDBStatusInfo/")]
        Dictionary<string, string> GetDBStatusInfo();

        /// <summary>
        /// The BookmarksV2 group sits under its own path prefix. Its calls identify bookmarks by
        /// string ids, some parameters named bookmark_id and one named id.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "BookmarksV2/GetBookmarksVersion/")]
        int GetBookmarksVersion();

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "BookmarksV2/GetV2BookmarkIDs/")]
        List<String> GetV2BookmarkIDs(string username);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "BookmarksV2/GetV2BookmarkProgress/")]
        BookmarkProgress GetV2BookmarkProgress(String id);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "BookmarksV2/GetV2Bookmark/")]
        VideoBookmark GetV2Bookmark(string bookmark_id);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "BookmarksV2/AddV2Bookmark/")]
        void AddV2Bookmark(VideoBookmark bookmark);

        /// <summary>
        /// The path is BookmarksV2/UpdateEndTime/, which differs from the method name. The call
        /// takes a target_bookmark_id and a full VideoBookmark.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "BookmarksV2/UpdateEndTime/")]
        void UpdateV2BookmarkEndTime(string target_bookmark_id, VideoBookmark bookmark);

        /// <summary>
        /// Properties are sent as a Utilities.BasicPropertyBag and keyed by bookmark_id.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "BookmarksV2/UpdateV2BookmarkProperties/")]
        void UpdateV2BookmarkProperties(string bookmark_id, Utilities.BasicPropertyBag properties);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "BookmarksV2/StartV2Bookmark/")]
        void StartV2Bookmark(string bookmark_id);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "BookmarksV2/StopV2Bookmark/")]
        void StopV2Bookmark(string bookmark_id);

        /// <summary>
        /// Takes a bookmark_id and a username and returns a string.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "BookmarksV2/CloneV2Bookmark/")]
        string CloneV2Bookmark(string bookmark_id, string username);

        /// <summary>
        /// The delete_data flag travels with the removal request.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "BookmarksV2/RemoveV2Bookmark/")]
        void RemoveV2Bookmark(string bookmark_id, bool delete_data);



        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "BookmarksV2/UpdateV2BookmarkHandlerType/")]
        void UpdateV2BookmarkHandlerType(string bookmark_id, string handler_type);

        /// <summary>
        /// The layout payload, ilp, is an opaque byte array sent with the user_custom_layout bool.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "BookmarksV2/UpdateV2BookmarkImageLayoutParamerters/")]
        void UpdateV2BookmarkImageLayoutParamerters(string bookmark_id, bool user_custom_layout, byte[] ilp);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "BookmarksV2/UpdateV2BookmarkNotes/")]
        void UpdateV2BookmarkNotes(string bookmark_id, string notes);

        /// <summary>
        /// The audio calls are keyed by a sessionid string plus cameraid, spelled without the
        /// underscore used by camera_id in the Video group.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Audio/GetWavePlayerSpecs/")]
        WavePlayerSpecifications GetWavePlayerSpecs(String sessionid);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Audio/ToggleAudio/")]
        bool ToggleAudio(String sessionid, int cameraid, bool turn_on_server_audio);

        /// <summary>
        /// Each call returns one byte array for the given sessionid and cameraid.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Audio/GetNextSample/")]
        byte[] GetNextSample(String sessionid, int cameraid);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Audio/CanSupportLiveAudio/")]
        bool CanSupportLiveAudio(String sessionid, int cameraid);

        /// <summary>
        /// Aux recording is controlled by cameraid alone, with no sessionid, and IsAuxRecording
        /// reads back its state as a bool.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Audio/StartAuxRecording/")]
        void StartAuxRecording(int cameraid);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Audio/StopAuxRecording/")]
        void StopAuxRecording(int cameraid);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Audio/IsAuxRecording/")]
        bool IsAuxRecording(int cameraid);

        /// <summary>
        /// Returns the folder path as a String.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Audio/GetAuxRecodingFolder/")]
        String GetAuxRecodingFolder();

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Audio/GetAuxRecordingDeviceIDs/")]
        List<int> GetAuxRecordingDeviceIDs();

        /// <summary>
        /// The path is Schedule/ScheduleAdd/ while the method is named ScheduleAddJob. The job is
        /// sent as a whole EventItem.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Schedule/ScheduleAdd/")]
        void ScheduleAddJob(EventItem item);

        /// <summary>
        /// Builds an ActionItem from a name string, and ScheduleCreateEvent does the same for an
        /// EventItem.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Schedule/ScheduleCreateAction/")]
        ActionItem ScheduleCreateAction(string name);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Schedule/ScheduleCreateEvent/")]
        EventItem ScheduleCreateEvent(string name);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Schedule/ScheduleGetActionNames/")]
        List<string> ScheduleGetActionNames();

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Schedule/ScheduleGetEventNames/")]
        List<string> ScheduleGetEventNames();

        /// <summary>
        /// Removes a job by name string. The path Schedule/ScheduleRemove/ differs from the method
        /// name ScheduleRemoveJob.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Schedule/ScheduleRemove/")]
        void ScheduleRemoveJob(string name);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Schedule/ScheduleGetExistingEvents/")]
        List<EventItem> ScheduleGetExistingEvents();

        /// <summary>
        /// The area-search calls are tied together by a sessionid string. SetStartImage and Start
        /// also name a camera and a start time.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "AreaSearch/SetStartImage/")]
        void AreaSearchSetStartImage(string sessionid, int camera_id, DateTime start);

        /// <summary>
        /// The window is given as a TimeSpan duration, along with int skip_frames and
        /// motion_delay_interval_seconds values.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "AreaSearch/Start/")]
        void AreaSearchStart(string sessionid, int cameraid, DateTime start, TimeSpan duration, int skip_frames, int motion_delay_interval_seconds);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "AreaSearch/Stop/")]
        void AreaSearchStop(string sessionid);

        /// <summary>
        /// Sends a list of Points and a float threshold named motion_trigger_amount for the
        /// session.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "AreaSearch/UpdateMotionTriggerPoints/")]
        void AreaSearchUpdateMotionTriggerPoints(string sessionid, List<Point> points, float motion_trigger_amount);

        /// <summary>
        /// The two request ids, last_image_requestid and last_motiontime_requestid, are sent
        /// separately, so the image and the motion time can each be tracked on their own, along
        /// with an int resolution.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "AreaSearch/GetImage/")]
        FrameData AreaSearchGetImage(string sessionid, int last_image_requestid, int last_motiontime_requestid, int resolution);
    }
}
