/*
 * Supplies camera statistics to the UI by passing each request to a remote procedure call proxy
 * tied to one server connection. The constructor builds that proxy from the owner window and
 * connection, and gives the connection a client from ClientBuilder when it has none.
 */
using System.Collections.Generic;

using System.Windows;

using ValriRen.Diagnostics;
using ValriRen.Diagnostics.Log;
using ValriRen.DataTypeExtensions;
using ValriRen.WCF.Utilities;
using ValriRen.RemoteAccess;
using ValriRen.NVR;
using ValriRen.NVR.Cameras;
using ValriRen.NVR.Networking;
using ValriRen.NVR.Client.Networking;
using ValriRen.NVR.UI.ClientServerCommon;

namespace AlraNia
{
    public class RemoteCameraStatisticsUIHelper : IChannelStatisticsUIHelper
    {
        #region ==================== Member Variables =============================

        /// <summary>
        /// Set once in the constructor and reused for every statistics request.
        /// </summary>
        private RemoteProcedureCalls _RPC;

        #endregion

        #region ==================== Constructors =============================

        public RemoteCameraStatisticsUIHelper(Window owner, ConnectionInformation connection)
        {
            _RPC = new RemoteProcedureCalls(owner, connection);

            // A client already on the connection is kept, so only a missing one is built here.
            if(connection.Client == null)
                connection.Client = ClientBuilder.Build(connection, -1);
        }

        #endregion

        #region ================== Public Methods =========================

        /// <summary>
        ///     Returns the name and value of each statistic from the specified camera.
        /// </summary>
        /// <param name="camera_id">Unique identifier of the camera.</param>
        /// <returns>A dictionary of key/value pairs.</returns>
        public Dictionary<string, string> GetChannelStatistics(string camera_id)
        {
            // The remote call's dictionary is returned unchanged, with no filtering or caching in
            // this class.
            return _RPC.GetCameraStatistics(camera_id);
        }

        #endregion
    }
}
