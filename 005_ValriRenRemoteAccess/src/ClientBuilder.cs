/*
 * Creates and caches WCF client helpers for reaching a recorder's data-request service, one per
 * connection key from GetKeyByUser, and tracks the session id tied to each key. Build resolves the
 * address either from the host and port as given or, for a serial number, from the device
 * monitor's lookup. It then configures the client either for a relay endpoint or for a direct
 * service with an endpoint behaviour. The inspector callback handed to that behaviour writes the
 * key's stored session id into the state dictionary it receives. The security-exception callback
 * fills that id in, either from the cache or by fetching the user over the same client.
 */
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System;
using Microsoft.ServiceBus;
using ValriRen.NVR;
using ValriRen.NVR.UserAccess;
using ValriRen.NVR.Networking;
using static ValriRen.NVR.Networking.Monitor;
using ValriRen.WCF.Utilities;

namespace ValriRen.RemoteAccess
{
    public static class ClientBuilder
    {
        /// <summary>
        /// These gateway settings are public and static, and Build overwrites all three each time
        /// it creates a new client, before the relay branch reads them.
        /// </summary>
        public static string GatewayNamespace = string.Empty;
        public static string GatewayKey= string.Empty;
        public static string GatewaySAS = string.Empty;
        /// <summary>
        /// Serialises ClientSecurityExceptionCallback so that concurrent callbacks do not check the
        /// cache, fetch the user and write session ids at the same time.
        /// </summary>
        private static object _sync = new object();
        private static string _session_id = string.Empty;

        /// <summary>
        /// Pairs a client helper with the session id last recorded for its connection key;
        /// SessionID stays null until SetSessionID or the security callback assigns it.
        /// </summary>
        public class SessionConnection
        {
            public string SessionID{get;set;}
            public WCFClientHelper<IDataRequest> Client { get; set; }
        }

        /// <summary>
        /// Cache keyed by ConnectionInformation.GetKeyByUser; each fresh Build stores a new
        /// SessionConnection, which drops any session id held under that key.
        /// </summary>
        private static ConcurrentDictionary<string, SessionConnection> _connections = new ConcurrentDictionary<string, SessionConnection>();
        /// <summary>
        /// When false, Build creates a new client on every call but still overwrites the cached
        /// entry for the key.
        /// </summary>
        private static bool _reuse_connections = true;

        public static void ReuseConnections(bool reuse)
        {
            _reuse_connections = reuse;
        }

        /// <summary>
        /// A retries value of -1 leaves the helper's own ConnectionRetries untouched; 0 or more is
        /// applied, and only on the direct, non-relay path.
        /// </summary>
        public static WCFClientHelper<IDataRequest> Build(ConnectionInformation connection, int retries = -1)
        {
            // A cached client is returned only when the key is present and reuse is on; if either
            // condition fails, a new client is built.
            if ((!_connections.ContainsKey(connection.GetKeyByUser())) || (!_reuse_connections))
            {
                // Make sure to get the correct external ip address
                DeviceInformation device_information = null;
                // For a serial number the host string is looked up through the device monitor; an
                // unsuccessful lookup falls back to treating the host as an address.
                if (connection.IsSerialNumber())
                {
                    device_information = new DeviceInformation();
                    device_information.SerialNumber = connection.Host;
                    device_information = ValriRen.NVR.Networking.Monitor.GetDeviceVerbose(device_information.SerialNumber);
                    if (!device_information.Success)
                    {
                        device_information = null;
                    }
                }

                var gw_device = new WCFClientHelper<ValriRen.NVR.Networking.IDataRequest>();
                if (device_information == null)
                {
                    // When we can't determine serial number we will just try connecting to the provided host
                    gw_device.IPAddress = connection.Host;
                    gw_device.Port = connection.Port;
                }
                else
                {
                    gw_device.IPAddress = device_information.ExternalIP;
                    int port = 0;
                    // If the reported port does not parse as an integer, Port keeps the helper's
                    // default rather than taking the connection's port.
                    if (int.TryParse(device_information.Port, out port))
                    {
                        gw_device.Port = port;
                    }
                }
                
                var gateway_suffix = new Constants().APPLICATION.WCFSERVICE.GATEWAY_SUFFIX;
                ClientBuilder.GatewayNamespace = @"examplerelay";
                ClientBuilder.GatewayKey = @"devices_send_listen";
                ClientBuilder.GatewaySAS = @"<SHARED_ACCESS_KEY>";
                // The address is upper-cased and checked for the gateway suffix; a match selects
                // the relay binding, while anything else, including an empty address, goes to the
                // direct service.
                if ((!String.IsNullOrEmpty(gw_device.IPAddress)) && (gw_device.IPAddress.ToUpper().Contains(gateway_suffix)))
                {
                    gw_device.ServiceType = WCFServiceType.NetTcp;
                    gw_device.AlternateBinding = new NetTcpRelayBinding();
                    NetTcpRelayBinding bind = ((NetTcpRelayBinding)gw_device.AlternateBinding);
                    bind.MaxReceivedMessageSize = 2147483647;
                    bind.ReaderQuotas.MaxArrayLength = int.MaxValue;
                    // The relay path is the address with the suffix removed and lowered, so an
                    // address made of a device name plus the suffix becomes an sb URI under
                    // GatewayNamespace whose path is just that name in lower case.
                    gw_device.AlternateEndpointAddress = new System.ServiceModel.EndpointAddress(ServiceBusEnvironment.CreateServiceUri("sb", GatewayNamespace, gw_device.IPAddress.ToUpper().Replace(gateway_suffix, string.Empty).ToLower()));
                    // Relay clients authenticate with a shared access signature built from
                    // GatewayKey and GatewaySAS.
                    var tokenProvider = TokenProvider.CreateSharedAccessSignatureTokenProvider(GatewayKey, GatewaySAS);
                    gw_device.CustomBehaviors.Add(new TransportClientEndpointBehavior { TokenProvider = tokenProvider });
                    gw_device.ServiceMessageSecurityExceptionCallBack = ClientSecurityExceptionCallbackNetTcp;
                }
                else
                {
                    gw_device.ServiceName = new Constants().APPLICATION.WCFSERVICE.Name;
                    gw_device.MaximumMessageSize = Int32.MaxValue;
                    // The behaviour is given the connection key and _MessageInspectorCB, so the
                    // session id stored under that key can be placed into the message state.
                    gw_device.CustomBehaviors.Add(new NVRClientEndpointBehavior(connection.GetKeyByUser(), _MessageInspectorCB));
                    if (retries > -1)
                    {
                        gw_device.ConnectionRetries = retries;
                    }
                    // Storing the connection here lets ClientSecurityExceptionCallback recover it
                    // from the helper it is handed.
                    gw_device.ServiceMessageSecurityExceptionData = connection;
                    gw_device.ServiceMessageSecurityExceptionCallBack = ClientSecurityExceptionCallback;
                }
                // The entry is written on both paths, so relay clients are cached as well.
                _connections[connection.GetKeyByUser()] = new SessionConnection();
                _connections[connection.GetKeyByUser()].Client = gw_device;
                return gw_device;
            }
            else
            {
                return _connections[connection.GetKeyByUser()].Client;
            }
        }

        /// <summary>
        /// state must be a Dictionary&lt;string, string&gt;. The session_id entry gets an empty
        /// string when the key is not cached, or null when it is cached but no id was recorded.
        /// </summary>
        private static void _MessageInspectorCB(string clientid, object state)
        {
            ((Dictionary<string, string>)state)["session_id"] = GetSessionID(clientid);
        }

        /// <summary>
        /// Does nothing for a key that Build has not cached, so an id set before the first Build
        /// for that key is not kept.
        /// </summary>
        public static void SetSessionID(string connection_key, string session_id)
        {
            if (_connections.ContainsKey(connection_key))
            {
                _connections[connection_key].SessionID = session_id;
            }
        }

        public static string GetSessionID(string connection_key)
        {
            var result = string.Empty;
            if (_connections.ContainsKey(connection_key))
            {
                result = _connections[connection_key].SessionID;
            }
            return result;
        }

        /// <summary>
        /// state is the client helper that raised the security exception, and the lock covers both
        /// the cache check and the user fetch. A cached session id is reused unless the helper
        /// reports it was disconnected. Otherwise the user is requested over the same helper, and
        /// the password held in the connection is compared with the returned one.
        /// </summary>
        private static ServiceResult ClientSecurityExceptionCallback(object state)
        {
            var result = new ServiceResult() { Result = ServiceResultType.Negative };
            lock (_sync)
            {
                var wcfhdl = (WCFClientHelper<IDataRequest>)state;
                var connection = (ConnectionInformation)wcfhdl.ServiceMessageSecurityExceptionData;
                if ((_connections.ContainsKey(connection.GetKeyByUser())) && (!String.IsNullOrEmpty(_connections[connection.GetKeyByUser()].SessionID)) && (!wcfhdl.WasDisconnected))
                {
                    connection.User.SessionID = _connections[connection.GetKeyByUser()].SessionID;
                    result.Result = ServiceResultType.Positive;
                }
                else
                {
                    // getuser.Result is reassigned step by step: Unverified if no user came back,
                    // then Unverified if the passwords differ; each step runs only while
                    // getuser.IsSuccess still holds.
                    var getuser = wcfhdl.CallProcedure<UserInformation>((service) =>
                    {
                        return service.GetUser(connection.User.Username);
                    });
                    if (getuser.IsSuccess)
                    {
                        if (getuser.IsSuccess)
                        {
                            getuser.Result = (getuser.ResultData != null ? ServiceResultType.Positive : ServiceResultType.Unverified);
                        }
                        if (getuser.IsSuccess)
                        {
                            getuser.Result = (connection.User.Password == getuser.ResultData.Password ? ServiceResultType.Positive : ServiceResultType.Unverified);
                        }
                        if (getuser.IsSuccess)
                        {
                            ClientBuilder.SetSessionID(connection.GetKeyByUser(), getuser.ResultData.SessionID);
                            connection.User.SessionID = getuser.ResultData.SessionID;
                            // If this key was never cached, SetSessionID above did nothing, so the
                            // helper is registered here and the id is then set on the entry.
                            if (!_connections.ContainsKey(connection.GetKeyByUser()))
                            {
                                _connections[connection.GetKeyByUser()] = new SessionConnection();
                                _connections[connection.GetKeyByUser()].Client = wcfhdl;
                            }
                            _connections[connection.GetKeyByUser()].SessionID = connection.User.SessionID;
                        }
                    }
                    // The outcome mirrors the fetch, so a failed call passes its own Result
                    // through unchanged.
                    result.Result = getuser.Result;
                }
            }
            return result;
        }

        /// <summary>
        /// Relay clients do not re-authenticate, and any security exception on them is reported as
        /// Positive.
        /// </summary>
        private static ServiceResult ClientSecurityExceptionCallbackNetTcp(object state)
        {
            var result = new ServiceResult() { Result = ServiceResultType.Positive };
            return result;
        }
    }
}
