using System;
using System.Net.Sockets;

namespace ValriRen.Server.Divis.Utilities
{
    /// <summary>
    /// A TCP connect that gives up after a set time.
    /// </summary>
    public static class TcpClientWithConnectTimeout
    {
        #region Methods

        /// <summary>
        /// True when a TCP connection to host:port is made within timeout_ms.
        /// </summary>
        public static bool RemoteEndpointConnectable(string host, int port, int timeout_ms)
        {
            using (TcpClient client = new TcpClient())
            {
                try
                {
                    IAsyncResult connecting = client.BeginConnect(host, port, null, null);
                    if (!connecting.AsyncWaitHandle.WaitOne(timeout_ms))
                    {
                        return false;
                    }
                    client.EndConnect(connecting);
                    return client.Connected;
                }
                catch (SocketException)
                {
                    return false;
                }
            }
        }

        #endregion
    }
}
