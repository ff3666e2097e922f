namespace ValriRen.RemoteAccess
{
    /// <summary>
    /// Live menu selections
    /// </summary>
    public enum LiveMenuSelections
    {
        /// <summary>
        /// Explicit numbers keep each selection stable. default(LiveMenuSelections) is
        /// Setup, not All.
        /// </summary>
        Setup = 0,
        ViewServerCameraPositions = 1,
        Users = 2,
        MotionEditor = 3,
        Resolution = 4,
        UploadFile = 5,
        RemoteSettings = 6,
        LiveSetupCaptions = 7,
        Exit = 8,
        Server = 9,
        LocalChannelStats = 10,
        RemoteChannelStats = 11,
        QuickSetup = 12,
        NameCameras = 13,
        ExternalExe = 14,
        ServerCaptions = 15,
        LogsOnServerDebug = 16,
        LogsOnServerApplication = 17,
        Restart = 18,
        ServerCameraPositions = 19,
        VNC = 20,
        DBManagement = 21,
        DownloadFile = 22,
        LogsOnClientDebug = 23,
        ReverseVNC = 24,
        AuxRecording = 25,
        Schedule = 26,
        /// <summary>
        /// All is the last value, 27, not 0. New entries placed before it would shift nothing,
        /// because every value is explicit.
        /// </summary>
        All = 27,
    }
}
