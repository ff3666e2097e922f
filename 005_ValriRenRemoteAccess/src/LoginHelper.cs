/*
 * Shows the login dialog again and again until the user cancels or the login succeeds, then
 * returns a copy of the connection details that were entered. The dialog collects the host, port
 * and credentials, and login_helper.Login performs the actual login. The remember flag is passed
 * by ref, so the caller sees the checkbox state the user left. The method returns null when the
 * dialog is cancelled or no login succeeds; with fail_silent set, it returns after one accepted
 * dialog whatever the login result.
 */
using System.Collections.Generic;


using System.Windows;
using System.Windows.Controls;

using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;

using ValriRen.NVR.Networking;
using ValriRen.NVR.UserAccess;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.UI.ClientServerCommon;
using ValriRen.NVR.Utilities;

using ValriRen.NVR;

namespace ValriRen.RemoteAccess
{
	public static class LoginHelper
    {
		public static ConnectionInformation DoLogin(Window owner, ref bool remember, ConnectionInformation connection_existing, Dictionary<string, ConnectionInformation> connections_previous, ILoginUIHelper login_helper, bool autologin = false, bool fail_silent = false, IDiscoveryUIHelper DeviceDiscoveryUIHelper = null)
        {
			bool _success = false;
            bool _login_success = false;

			ConnectionInformation ci = null;

			if (login_helper == null)
				login_helper = new DefaultLoginUIHelper();

			do
            {
				WindowLogin window_login = new WindowLogin();
				window_login.Owner = owner;
				window_login.WindowStartupLocation = WindowStartupLocation.CenterOwner;
				window_login.DeviceDiscoveryUIHelper = DeviceDiscoveryUIHelper;
				window_login.AutoLogin = autologin;
				// Auto-login applies only to the first dialog, so after a failed attempt the
				// reopened dialog waits for the user.
				autologin = false;

				_success = false;

				window_login.RememberLoginInfo = remember;
				window_login.PreviousConnections = connections_previous;

				if(connection_existing != null)
					window_login.ConnectionInfo = connection_existing;

				if (window_login.ShowDialog().Value)
				{
					remember = window_login.RememberLoginInfo;

					ci = new ConnectionInformation(window_login.ConnectionInfo);
					// This changes only the local parameter, so the next loop's dialog opens with
					// the values the user just edited.
					connection_existing = window_login.ConnectionInfo; // ( copy back to keep changes mades, like port for example)

					_success = true;

					_login_success = login_helper.Login(owner, ci, fail_silent);

                    // With fail_silent the Login result is ignored, so one accepted dialog always
                    // returns ci.
                    if (fail_silent)
                    {
                        _login_success = true;
                    }
				}
			} while (_success && !_login_success && !fail_silent);

			// A cancelled dialog leaves _login_success false, so cancelling gives null even on a
			// retry.
			if (!_login_success)
            {
                return null;
            }

			return ci;
		}
	}
}
