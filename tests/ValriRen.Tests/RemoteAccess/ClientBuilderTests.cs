using Microsoft.ServiceBus;
using ValriRen.NVR;
using ValriRen.NVR.Networking;
using ValriRen.NVR.UserAccess;
using ValriRen.RemoteAccess;
using ValriRen.Tests.WCF;
using ValriRen.WCF.Utilities;
using Xunit;

namespace ValriRen.Tests.RemoteAccess
{
    public class ClientBuilderTests
    {
        private static ConnectionInformation _Connection(string host, int port, string username, string password)
        {
            return new ConnectionInformation { Host = host, Port = port, User = new UserInformation { Username = username, Password = password } };
        }

        [Fact]
        public void LoginOverNetTcpGetsTheServersSessionAndAWrongPasswordIsUnverified()
        {
            TestStorage.Init();
            int port = WCFHelperTests.FreePort();
            int calls = 0;
            DataRequest service = new DataRequest();
            // Counts how often the server looks up the user, to show that the second login reuses
            // the stored session.
            service.GetUserEvent += username =>
            {
                calls++;
                return new UserInformation { Username = username, Password = "secret", SessionID = "session-" + username };
            };
            WCFServerHelper<DataRequest> server = new WCFServerHelper<DataRequest> { ServiceType = WCFServiceType.NetTcp, Port = port, ServiceName = new Constants().APPLICATION.WCFSERVICE.Name };
            Assert.True(server.Start(service, typeof(IDataRequest)), server.ErrorMessage);
            try
            {
                ConnectionInformation connection = _Connection("127.0.0.1", port, "operator", "secret");
                WCFClientHelper<IDataRequest> client = ClientBuilder.Build(connection);
                client.ServiceType = WCFServiceType.NetTcp;

                // The login goes through the callback that the client runs on a message-security
                // fault.
                ServiceResult login = client.ServiceMessageSecurityExceptionCallBack(client);

                Assert.True(login.IsSuccess, login.Message + " " + login.ExtendedMessage);
                Assert.Equal("session-operator", ClientBuilder.GetSessionID(connection.GetKeyByUser()));
                // A second call succeeds without another user lookup, because the session is kept
                // under the connection's user key.
                Assert.True(client.ServiceMessageSecurityExceptionCallBack(client).IsSuccess);
                Assert.Equal(1, calls);
                client.Close();

                ConnectionInformation wrong = _Connection("127.0.0.1", port, "operator", "guess");
                WCFClientHelper<IDataRequest> wrong_client = ClientBuilder.Build(wrong);
                wrong_client.ServiceType = WCFServiceType.NetTcp;

                ServiceResult denied = wrong_client.ServiceMessageSecurityExceptionCallBack(wrong_client);

                // A wrong password gives Unverified rather than a transport error, and no session
                // is stored for it.
                Assert.Equal(ServiceResultType.Unverified, denied.Result);
                Assert.False(denied.IsSuccess);
                Assert.True(string.IsNullOrEmpty(ClientBuilder.GetSessionID(wrong.GetKeyByUser())));
                wrong_client.Close();
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void BuildCachesOneClientPerUserUnlessReuseIsOffAndRoutesGatewayHostsThroughTheRelay()
        {
            TestStorage.Init();
            // Port 1 has no server behind it; the test only inspects the clients that Build
            // returns.
            ConnectionInformation connection = _Connection("127.0.0.1", 1, "cache", "pass");
            WCFClientHelper<IDataRequest> first = ClientBuilder.Build(connection);
            Assert.Same(first, ClientBuilder.Build(connection));
            // When the caller sets no service type, Build gives REST.
            Assert.Equal(WCFServiceType.REST, first.ServiceType);
            try
            {
                // Reuse is a process-wide switch, so finally turns it back on for the other tests.
                ClientBuilder.ReuseConnections(false);
                Assert.NotSame(first, ClientBuilder.Build(connection));
            }
            finally
            {
                ClientBuilder.ReuseConnections(true);
            }

            // A host of the form name@GATEWAY goes over NetTcp through the relay, and the part
            // before @ becomes the endpoint path: "nvr7" gives "/nvr7".
            WCFClientHelper<IDataRequest> gateway = ClientBuilder.Build(_Connection("nvr7@GATEWAY", 1, "cache", "pass"));

            Assert.Equal(WCFServiceType.NetTcp, gateway.ServiceType);
            Assert.IsType<NetTcpRelayBinding>(gateway.AlternateBinding);
            Assert.Equal("/nvr7", gateway.AlternateEndpointAddress.Uri.AbsolutePath);
        }
    }
}
