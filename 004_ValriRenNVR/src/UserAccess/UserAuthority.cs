/*
 * Bit flags for user permissions; the Tcp names are aliases of the same bits.
 */
using System;

namespace ValriRen.NVR.UserAccess
{
    [Flags]
    public enum UserAuthority
    {
        /// <summary>
        /// Zero, so HasFlag(LiveView) is true for every value.
        /// </summary>
        LiveView = 0,
        SearchView = 1,
        SetupCameras = 2,
        SetupUsers = 4,
        ExportVideo = 8,
        Shutdown = 16,
        PTZControl = 32,
        RemoteAccess = 64,
        /// <summary>
        /// 255 sets all eight low bits, including 128, which has no name here.
        /// </summary>
        All = 255,
        TcpAdmin = SetupCameras,
        TcpUserManager = SetupUsers,
        TcpSearch = SearchView,
        TcpBookmark = ExportVideo,
        TcpPTZ = PTZControl,
        TcpShutdownRestart = Shutdown
    }
}
