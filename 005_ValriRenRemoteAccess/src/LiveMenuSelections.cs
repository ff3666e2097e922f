namespace ValriRen.RemoteAccess
{
    /// <summary>
    /// Live menu selections
    /// </summary>
    public enum LiveMenuSelections
    {
        /// <summary>
        /// Explicit numbers keep each selection stable. default(LiveMenuSelections) is
        /// SetupCameras, not None.
        /// </summary>
        SetupCameras = 0,
        SetupCamerasSelected = 1,
        UserManagement = 2,
        MotionConfiguration = 3,
        ChangeResolution = 4,
        UploadFile = 5,
        ApplicationSettings = 6,
        LiveViewCaptions = 7,
        Exit = 8,
        ServerSettings = 9,
        LocalChannelLogs = 10,
        RemoteChannelLogs = 11,
        SetupCamerasQuick = 12,
        NameCameras = 13,
        StartExternalExe = 14,
        ServerLiveViewCaptions = 15,
        ServerDebugLogs = 16,
        ServerApplicationLogs = 17,
        ServerRestartOptions = 18,
        SetServerCameraPositions = 19,
        VNC = 20,
        ManageDatabase = 21,
        FileManager = 22,
        ClientDebugLogs = 23,
        ReverseVNC = 24,
        AuxillaryRecordings = 25,
        Scheduling = 26,
        /// <summary>
        /// None is the last value, 27, not 0. New entries placed before it would shift nothing,
        /// because every value is explicit.
        /// </summary>
        None = 27,
    }
}
