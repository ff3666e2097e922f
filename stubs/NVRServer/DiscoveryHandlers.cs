// Stand-in for the NVR server's device discovery (it scans no network: a run finds nothing and a stream look-up
// gives the device back as sent), the announcement that NVRDiscovery listens for, and the routed operations, which
// it forwards to the NVR that the connection names.
using System;
using System.Collections.Generic;
using System.Linq;
using ValriRen.NVR;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.Networking;
using ValriRen.NVR.UserAccess;
using ValriRen.Utilities.XML.Binary;
using ValriRen.WCF.Utilities;

namespace NVRServer
{
    public class DiscoveryHandlers
    {
        #region Private Fields
        private const string USERPASS_SETTING = "NVRServer.ONVIFUserPass";
        private NVRServerHost _host;
        private Serialize _serializer = new Serialize();
        private UDPBroadcastServer _announcer = new UDPBroadcastServer();
        private Dictionary<int, List<CaptureDevice>> _found = new Dictionary<int, List<CaptureDevice>>();
        private int _last_type = -1;
        private Dictionary<string, WCFClientHelper<IDataRequest>> _routes = new Dictionary<string, WCFClientHelper<IDataRequest>>();
        private object _sync = new object();
        #endregion

        #region Constructor
        public DiscoveryHandlers(NVRServerHost host)
        {
            _host = host;
            DataRequest r = host.Request;
            r.StartDeviceDiscoveryEvent += _StartDeviceDiscovery;
            r.StopDeviceDiscoveryEvent += () => host.Record("StopDeviceDiscovery", "No discovery runs");
            r.IsDiscoveringEvent += () => false;
            r.GetDiscoveredDevicesEvent += () => _Found(_last_type);
            r.GetDeviceDiscoveryCacheEvent += _Found;
            r.GetONVIFDeviceStreamsEvent += device => device;
            r.GetONVIFDeviceStreamsCacheEvent += device => device;
            r.GetPreviousONVIFUserPassEvent += () => SystemStorage.GetPrivate(USERPASS_SETTING, new List<KeyValuePair<string, string>>());
            r.SetPreviousONVIFUserPassEvent += list => SystemStorage.SetPrivate(USERPASS_SETTING, new List<KeyValuePair<string, string>>(list));

            r.RoutedLoginEvent += _RoutedLogin;
            r.RoutedGetActiveDevicesEvent += connection => _Route(connection, s => s.GetActiveDevices());
            r.RoutedGetNamesEvent += connection => _Route(connection, s => s.GetNames(connection.User.Username));
            r.RoutedGetSampleImageEvent += (connection, camera_id, resolution) => _Route(connection, s => s.GetSampleImage(camera_id, resolution));
            r.RoutedGetServerSettingsEvent += connection => _Route(connection, s => s.GetServerSettings());
            r.RoutedGetActiveDeviceListEvent += _RoutedGetActiveDeviceList;
        }
        #endregion

        #region Announcement
        /// <summary>
        /// Answers NVRDiscovery's signal with this server as a serialized CaptureDevice; the listener's failure is
        /// logged, the server runs on without it.
        /// </summary>
        public void Start()
        {
            _announcer.GetMessageToBroadcast += (sender, e) => e.Message = _serializer.ToArray(_Announcement());
            bool listening = _announcer.Start();
            _host.Record("Start", "NVR announcement " + (listening ? "listening on port " + _announcer.SignalPort : "not listening: the port " + _announcer.SignalPort + " is taken"));
        }

        public void Stop()
        {
            _announcer.Stop();
        }

        private CaptureDevice _Announcement()
        {
            ServerGeneralSettings general = _host.GetServerSettings();
            CaptureDevice device = new CaptureDevice();
            device.DeviceURI = new UriBuilder("http", "localhost", _host.IntSetting("port")).Uri;
            device.FriendlyName = general.SiteName;
            device.Properties.Set("name", general.SiteName);
            device.Properties.Set("serialnumber", general.SerialNumber);
            device.Properties.Set("version", _host.Setting("version"));
            return device;
        }
        #endregion

        #region Discovery
        private void _StartDeviceDiscovery(int devices_to_discover)
        {
            lock (_sync)
            {
                _last_type = devices_to_discover;
                _found[devices_to_discover] = new List<CaptureDevice>();
            }
            _host.Record("StartDeviceDiscovery", "Devices of type " + devices_to_discover + ": no network scan runs here, none found");
        }

        private byte[] _Found(int devices_to_discover)
        {
            lock (_sync)
                return _serializer.ToArray(_found.ContainsKey(devices_to_discover) ? _found[devices_to_discover] : new List<CaptureDevice>());
        }
        #endregion

        #region Routed
        private ServiceResult<T> _Call<T>(ConnectionInformation connection, Func<IDataRequest, T> call)
        {
            WCFClientHelper<IDataRequest> client;
            lock (_routes)
            {
                string key = connection.Host + ":" + connection.Port;
                if (!_routes.TryGetValue(key, out client))
                {
                    _routes[key] = client = new WCFClientHelper<IDataRequest>
                    {
                        IPAddress = connection.Host,
                        Port = connection.Port,
                        ServiceName = _host.Constants.APPLICATION.WCFSERVICE.Name,
                        ServiceType = _host.Binding,
                        MaximumMessageSize = int.MaxValue
                    };
                }
            }
            return client.CallProcedure(call);
        }

        /// <summary>
        /// The answer of the routed NVR; a failed call fails this one with its reason.
        /// </summary>
        private T _Route<T>(ConnectionInformation connection, Func<IDataRequest, T> call)
        {
            ServiceResult<T> result = _Call(connection, call);
            if (!result.IsSuccess)
                throw new InvalidOperationException(connection.GetKey() + ": " + result.Message + ", " + result.ExtendedMessage);
            return result.ResultData;
        }

        /// <summary>
        /// Blank when the routed NVR knows the user and password, else the reason.
        /// </summary>
        private string _RoutedLogin(ConnectionInformation connection)
        {
            ServiceResult<UserInformation> result = _Call(connection, s => s.GetUser(connection.User.Username));
            string reason = string.Empty;
            if (!result.IsSuccess)
                reason = connection.GetKey() + ": " + result.Message + ", " + result.ExtendedMessage;
            else if (result.ResultData == null)
                reason = "Unknown user " + connection.User.Username + " at " + connection.GetKey();
            else if (result.ResultData.Password != connection.User.Password)
                reason = "Wrong password for " + connection.User.Username + " at " + connection.GetKey();
            _host.Record("RoutedLogin", connection.GetKey() + ": " + (reason.Length == 0 ? "logged in" : reason));
            return reason;
        }

        private byte[] _RoutedGetActiveDeviceList(ConnectionInformation connection)
        {
            byte[] data = _Route(connection, s => s.LoadDevices());
            List<CaptureDevice> devices = data.Length > 0 ? (List<CaptureDevice>)_serializer.FromArray(data) : new List<CaptureDevice>();
            return _serializer.ToArray(devices.Where(d => d.Properties.Get(_host.Constants.VIDEOCAPTURE.DEVICE.PROPERTIES.ACTIVE, false)).ToList());
        }
        #endregion
    }
}
