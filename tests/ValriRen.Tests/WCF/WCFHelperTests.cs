/*
 * Tests the WCF server and client helpers with one NetTcp round trip on loopback. It also provides
 * FreePort, which the HTTP-hosting test classes use as well.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using ValriRen.WCF.Utilities;
using Xunit;
using BinarySerialize = ValriRen.Utilities.XML.Binary.Serialize;

namespace ValriRen.Tests.WCF
{
    public class WCFHelperTests
    {
        /// <summary>
        /// Static and guarded by a lock, so every caller in the run shares one record of the ports
        /// already handed out.
        /// </summary>
        private static readonly HashSet<int> _ports_given = new HashSet<int>();

        /// <summary>
        /// A port free now and not given to another test of this run, so that two servers never share one.
        /// </summary>
        internal static int FreePort()
        {
            lock (_ports_given)
            {
                while (true)
                {
                    // Port 0 lets the OS pick a free port, and Stop releases it. The loop repeats
                    // until it gets a port not handed out before.
                    TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
                    listener.Start();
                    int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                    listener.Stop();
                    if (_ports_given.Add(port))
                        return port;
                }
            }
        }

        [Fact]
        public void ACommandRoundTripsOverNetTcpAndFailsAsCommunicationAfterStop()
        {
            int port = FreePort();
            BasicServiceContract service = new BasicServiceContract();
            // The handler writes name plus question into the same Data dictionary, so "ask" with
            // 42 should return "ask:42".
            service.CommandEvent += (sender, e) => e.Data["answer"] = e.Name + ":" + e.Data["question"];
            WCFServerHelper<BasicServiceContract> server = new WCFServerHelper<BasicServiceContract> { ServiceType = WCFServiceType.NetTcp, Port = port, ServiceName = "BasicService" };
            Assert.True(server.Start(service, typeof(IBasicServiceContract)), server.ErrorMessage);
            WCFClientHelper<IBasicServiceContract> client = new WCFClientHelper<IBasicServiceContract> { ServiceType = WCFServiceType.NetTcp, IPAddress = "127.0.0.1", Port = port, ServiceName = "BasicService", ConnectionRetries = 0 };
            BinarySerialize serializer = new BinarySerialize();
            try
            {
                Assert.True(client.Connect(), client.ErrorMessage);

                // The request dictionary travels as bytes from the binary serializer, and the
                // reply's bytes are deserialized back the same way.
                ServiceResult<byte[]> reply = client.CallProcedure(s => s.Command("ask", serializer.ToArray(new Dictionary<string, object> { { "question", 42 } })));

                Assert.True(reply.IsSuccess, reply.ExtendedMessage);
                Assert.Equal("ask:42", ((Dictionary<string, object>)serializer.FromArray(reply.ResultData))["answer"]);
            }
            finally
            {
                // Stopping in finally closes the host even when an assertion fails.
                server.Stop();
            }

            // After the server stops, the call reports a CommunicationFailure result instead of
            // throwing.
            ServiceResult after_stop = client.CallProcedure(s => s.Command("ask", new byte[0]));
            Assert.False(after_stop.IsSuccess);
            Assert.Equal(ServiceResultType.CommunicationFailure, after_stop.Result);
            client.Close();
        }
    }
}
