/*
 * Logs in through a routed RemoteProcedureCalls. Login succeeds only when an RPC object was
 * supplied and RoutedLogin returns null, empty or whitespace; owner and fail_silent are not used.
 */
using System.Windows;
using ValriRen.NVR;
using ValriRen.NVR.Networking;

namespace ValriRen.RemoteAccess
{
    public class RoutedLoginUIHelper : ILoginUIHelper
    {
        private RemoteProcedureCalls _rpc;
        public RoutedLoginUIHelper(RemoteProcedureCalls rpc)
        {
            _rpc = rpc;
        }

        public bool Login(Window owner, ConnectionInformation connection, bool fail_silent = false)
        {
            var result = (_rpc != null);
            if (result)
            {
                result = (string.IsNullOrWhiteSpace(_rpc.RoutedLogin(connection)));
            }
            return result;
        }
    }
}
