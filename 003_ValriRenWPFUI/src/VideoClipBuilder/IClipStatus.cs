using System.ServiceModel;

using ValriRen.WCF;

namespace VideoClipBuilder.Common
{
    /// <summary>
    /// The DVR's video clip server: its bookmarks and their clips, its files and debug logs, its VNC port,
    /// version and system facts. Called over REST as well as NetTcp, so each operation takes at most one
    /// parameter.
    /// </summary>
    [ServiceContract]
    public interface IClipStatus : IServiceContractBase
    {
        #region Bookmarks

        /// <summary>
        /// The IDs of the bookmarks the server holds.
        /// </summary>
        [OperationContract]
        string[] GetStatusList();

        /// <summary>
        /// The progress of a bookmark's clip; null for an unknown ID.
        /// </summary>
        [OperationContract]
        ProgressDetails GetStatus(string id);

        /// <summary>
        /// The bookmark of an ID; null for an unknown ID.
        /// </summary>
        [OperationContract]
        BookmarkDetails GetBookmark(string id);

        [OperationContract]
        void DeleteBookmark(string id);

        #endregion

        #region Files and debug logs

        /// <summary>
        /// The names of the files the server offers.
        /// </summary>
        [OperationContract]
        string[] GetFiles();

        [OperationContract]
        bool DeleteFile(string filename);

        /// <summary>
        /// Copies the debug logs to where GetFiles lists them.
        /// </summary>
        [OperationContract]
        bool CopyDebugLogs();

        [OperationContract]
        bool DeleteDebugLogs();

        /// <summary>
        /// Whether the server writes debug logs.
        /// </summary>
        [OperationContract]
        bool GetServerDebugStatus();

        [OperationContract]
        void ToggleServerDebugStatus();

        #endregion

        #region Server

        /// <summary>
        /// The port of the DVR's VNC server; 0 or below when it has none.
        /// </summary>
        [OperationContract]
        int GetVNCPort();

        [OperationContract]
        int GetServerVersion();

        [OperationContract]
        int GetServerVersionMinor();

        /// <summary>
        /// A Hashtable of the machine's facts, binary-serialized.
        /// </summary>
        [OperationContract]
        byte[] GetSystemInformation();

        /// <summary>
        /// The cameras that have lost their video.
        /// </summary>
        [OperationContract]
        int[] CamerasWithVideoLoss();

        /// <summary>
        /// The cameras that have lost their video within the last given hours.
        /// </summary>
        [OperationContract]
        int[] CamerasWithVideoLossEx(int hours);

        /// <summary>
        /// Whether there is recorded video since the given hours before now.
        /// </summary>
        [OperationContract]
        bool RecordingExistsFromOffset(int hour_offset);

        #endregion
    }
}
