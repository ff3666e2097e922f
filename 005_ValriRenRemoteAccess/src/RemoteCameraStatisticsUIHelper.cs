/*
 * Gives the channel statistics UI its data from a remote server by passing each request to a
 * RemoteProcedureCalls instance bound to the given owner window and connection. The constructor
 * also builds the connection's client when none exists, so later calls through that connection
 * find one in place.
 */
using System.Collections.Generic;
using ValriRen.NVR.Database.LowLevel;
using ValriRen.NVR.Networking;
using ValriRen.NVR.UI.ClientServerCommon;
using ValriRen.NVR.UserAccess;
using ValriRen.WCF.Utilities;
using System.Windows;
using ValriRen.NVR.UI.ProgressUI;
using ValriRen.NVR.UI.FileFolderBrowser;

using Point = System.Windows.Point;
using Rect = System.Windows.Rect;

namespace ValriRen.RemoteAccess
{
    public class RemoteCameraStatisticsUIHelper : ValriRen.NVR.UI.ClientServerCommon.IChannelStatisticsUIHelper
    {
        private RemoteProcedureCalls _RPC;

        public RemoteCameraStatisticsUIHelper(Window owner, ConnectionInformation connection)
        {
            _RPC = new RemoteProcedureCalls(owner, connection);
            // The RPC wrapper is created before this check, so it receives the connection while
            // Client may still be null.
            if (connection.Client == null)
            {
                connection.Client = ClientBuilder.Build(connection, -1);
            }
        }

        public Dictionary<int, string> GetChannels()
        {
            return _RPC.GetCameraNames("CAMERAIDS");
        }

        public Dictionary<string, string> GetChannelStatistics(string camera_id)
        {
            return _RPC.GetCameraStatistics(camera_id);
        }
    }
}
