/*
 * Logs a user in over a direct client. It builds or reuses the cached client, fetches the user
 * through a UserManager and records the user's session id against the connection key. When the
 * connection has no site name, it fills one in from the server settings.
 */
using System;
using System.Windows;
using ValriRen.Utilities.File;
using ValriRen.NVR;
using ValriRen.NVR.Networking;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.UserAccess;

namespace ValriRen.RemoteAccess
{
    public class DefaultLoginUIHelper : ILoginUIHelper
    {
        public bool Login(Window owner, ConnectionInformation connection, bool fail_silent = false)
        {
            // Passing 0 sets ConnectionRetries to zero whenever a new direct client is built.
            connection.Client = ClientBuilder.Build(connection, 0); // This is required for managers


            var user_manager = new UserManager();
            user_manager.Client = connection.Client;
            // With fail_silent set, no owner window is given to the manager.
            if (!fail_silent) { user_manager.OwnerWindow = owner; }
            UserInformation user = null;
            if (user_manager.GetUser(connection, out user))
            {
                connection.User = user;
                ClientBuilder.SetSessionID(connection.GetKeyByUser(), user.SessionID);
                if (String.IsNullOrWhiteSpace(connection.SiteName))
                {
                    var rpc = new RemoteProcedureCalls(null, connection);
                    var server_settings = rpc.GetServerSettings();
                    if (server_settings != null)
                    {
                        // A null or empty site name in the settings is stored as an empty string.
                        connection.SiteName = (String.IsNullOrEmpty(server_settings.SiteName) ? String.Empty : server_settings.SiteName);
                    }
                }
                return true;
            }
            else
            {
                connection = null;
            }
            return false;
        }
    }
}
