// Stands in for an ONVIF camera (a network video transmitter): an HttpListener on
// http://127.0.0.1:<port>/onvif/ that answers SOAP 1.2 requests of the device, media, imaging and PTZ
// services from the camera description it is set up with. The operation is picked by the body's first
// element; Basic auth and WS-Security headers are ignored. Image settings, encoder settings and presets
// are kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace OnvifCamera
{
    /// <summary>
    /// One media profile: an H264 stream, optionally with a PTZ configuration.
    /// </summary>
    public class CameraProfile
    {
        public string Token = "Profile_1";
        public string Encoding = "H264";
        public int Width = 1280;
        public int Height = 720;
        public int FrameRateLimit = 25;
        public bool PTZ = true;

        public string EncoderToken { get { return "VideoEncoder_" + Token; } }
        public string PTZToken { get { return "PTZ_" + Token; } }
    }

    public class Camera
    {
        private static readonly XNamespace SOAP = "http://www.w3.org/2003/05/soap-envelope";
        private static readonly XNamespace TT = "http://www.onvif.org/ver10/schema";
        private static readonly XNamespace TDS = "http://www.onvif.org/ver10/device/wsdl";
        private static readonly XNamespace TRT = "http://www.onvif.org/ver10/media/wsdl";
        private static readonly XNamespace TIMG = "http://www.onvif.org/ver20/imaging/wsdl";
        private static readonly XNamespace TPTZ = "http://www.onvif.org/ver20/ptz/wsdl";
        private const string VIDEO_SOURCE = "VideoSource_1";
        private static readonly string[] IMAGE_SETTINGS = { "Brightness", "ColorSaturation", "Contrast", "Sharpness" };

        public string Manufacturer = "ValriRen";
        public string Model = "OnvifCamera";
        public string FirmwareVersion = "1.0";
        public string SerialNumber = "0001";
        public string HardwareId = "1";
        public List<CameraProfile> Profiles = new List<CameraProfile>() { new CameraProfile() };

        /// <summary>
        /// Brightness, ColorSaturation, Contrast and Sharpness of the one video source, each 0..100.
        /// </summary>
        public Dictionary<string, float> ImageSettings = IMAGE_SETTINGS.ToDictionary(name => name, name => 50f);
        /// <summary>
        /// Preset token to preset name.
        /// </summary>
        public Dictionary<string, string> Presets = new Dictionary<string, string>();
        /// <summary>
        /// Pan, tilt and zoom velocity of the running continuous move; zero when stopped.
        /// </summary>
        public float[] Velocity = new float[3];
        public string LastPreset = string.Empty;

        private HttpListener _listener;
        private volatile bool _stopped = false;
        private int _preset_count = 0;

        public int Port { get; private set; }
        public string DeviceServiceUri { get { return _Address("device_service"); } }

        /// <summary>
        /// Starts answering on the given port, or on a free one when port is 0.
        /// </summary>
        public void Start(int port = 0)
        {
            if (port == 0)
            {
                TcpListener free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                port = ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
            }
            Port = port;
            _listener = new HttpListener();
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/onvif/");
            _listener.Start();
            new Thread(_Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _stopped = true;
            _listener.Close();
        }

        private string _Address(string service)
        {
            return "http://127.0.0.1:" + Port + "/onvif/" + service;
        }

        private void _Serve()
        {
            while (!_stopped)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception) when (_stopped)
                {
                    break;
                }
                ThreadPool.QueueUserWorkItem(state => _Answer(context));
            }
        }

        private void _Answer(HttpListenerContext context)
        {
            XElement body;
            int status = 200;
            try
            {
                XElement request = XDocument.Load(context.Request.InputStream).Root.Element(SOAP + "Body").Elements().First();
                lock (this)
                {
                    body = _Operation(request);
                }
            }
            catch (Exception ex)
            {
                status = 500;
                // Every failure, including an unknown operation or a missing token, comes back as
                // an env:Sender fault with the exception text and no subcode. An ONVIF camera
                // answers with subcodes such as ter:ActionNotSupported or ter:NoProfile, and uses
                // env:Receiver for unsupported actions.
                body = new XElement(SOAP + "Fault",
                    new XElement(SOAP + "Code", new XElement(SOAP + "Value", "env:Sender")),
                    new XElement(SOAP + "Reason", new XElement(SOAP + "Text", new XAttribute(XNamespace.Xml + "lang", "en"), ex.Message)));
            }
            XElement envelope = new XElement(SOAP + "Envelope",
                new XAttribute(XNamespace.Xmlns + "env", SOAP), new XAttribute(XNamespace.Xmlns + "tt", TT),
                new XAttribute(XNamespace.Xmlns + "tds", TDS), new XAttribute(XNamespace.Xmlns + "trt", TRT),
                new XAttribute(XNamespace.Xmlns + "timg", TIMG), new XAttribute(XNamespace.Xmlns + "tptz", TPTZ),
                new XElement(SOAP + "Body", body));
            byte[] data = new UTF8Encoding(false).GetBytes(envelope.ToString(SaveOptions.DisableFormatting));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/soap+xml; charset=utf-8";
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }

        private XElement _Operation(XElement request)
        {
            XNamespace ns = request.Name.Namespace;
            XElement response = new XElement(ns + (request.Name.LocalName + "Response"));
            switch (request.Name.LocalName)
            {
                #region device
                case "GetSystemDateAndTime":
                    DateTime now = DateTime.UtcNow;
                    response.Add(new XElement(TDS + "SystemDateAndTime",
                        new XElement(TT + "DateTimeType", "Manual"), new XElement(TT + "DaylightSavings", false),
                        new XElement(TT + "UTCDateTime",
                            new XElement(TT + "Time", new XElement(TT + "Hour", now.Hour), new XElement(TT + "Minute", now.Minute), new XElement(TT + "Second", now.Second)),
                            new XElement(TT + "Date", new XElement(TT + "Year", now.Year), new XElement(TT + "Month", now.Month), new XElement(TT + "Day", now.Day)))));
                    break;
                case "GetDeviceInformation":
                    response.Add(new XElement(TDS + "Manufacturer", Manufacturer), new XElement(TDS + "Model", Model),
                        new XElement(TDS + "FirmwareVersion", FirmwareVersion), new XElement(TDS + "SerialNumber", SerialNumber),
                        new XElement(TDS + "HardwareId", HardwareId));
                    break;
                case "GetCapabilities":
                    List<string> categories = request.Elements(TDS + "Category").Select(c => c.Value).ToList();
                    Func<string, bool> wanted = category => categories.Count == 0 || categories.Contains("All") || categories.Contains(category);
                    response.Add(new XElement(TDS + "Capabilities",
                        wanted("Device") ? new XElement(TT + "Device", new XElement(TT + "XAddr", _Address("device_service"))) : null,
                        wanted("Imaging") ? new XElement(TT + "Imaging", new XElement(TT + "XAddr", _Address("Imaging"))) : null,
                        wanted("Media") ? new XElement(TT + "Media", new XElement(TT + "XAddr", _Address("Media"))) : null,
                        wanted("PTZ") && Profiles.Any(p => p.PTZ) ? new XElement(TT + "PTZ", new XElement(TT + "XAddr", _Address("PTZ"))) : null));
                    break;
                case "GetDiscoveryMode":
                    response.Add(new XElement(TDS + "DiscoveryMode", "Discoverable"));
                    break;
                #endregion

                #region media
                case "GetProfiles":
                    response.Add(Profiles.Select(p => new XElement(TRT + "Profiles", new XAttribute("token", p.Token), new XAttribute("fixed", true),
                        new XElement(TT + "Name", p.Token), _EncoderConfiguration(TT + "VideoEncoderConfiguration", p),
                        p.PTZ ? _PTZConfiguration(TT + "PTZConfiguration", p) : null)));
                    break;
                case "GetSnapshotUri":
                    // Only the address is built. The listener takes only paths under /onvif/, so
                    // no image is served at /snapshot/, whereas a camera returns a JPEG there.
                    response.Add(_MediaUri("http://127.0.0.1:" + Port + "/snapshot/" + _Profile(request.Element(TRT + "ProfileToken").Value).Token + ".jpg"));
                    break;
                case "GetStreamUri":
                    string token = _Profile(request.Element(TRT + "ProfileToken").Value).Token;
                    bool http = request.Element(TRT + "StreamSetup").Element(TT + "Transport").Element(TT + "Protocol").Value == "HTTP";
                    // The RTSP address has no port and nothing listens for it, nor for the HTTP
                    // /stream/ path, so no video is delivered, unlike a camera.
                    response.Add(_MediaUri(http ? "http://127.0.0.1:" + Port + "/stream/" + token : "rtsp://127.0.0.1/" + token));
                    break;
                case "GetVideoSources":
                    response.Add(new XElement(TRT + "VideoSources", new XAttribute("token", VIDEO_SOURCE), new XElement(TT + "Framerate", Profiles[0].FrameRateLimit),
                        new XElement(TT + "Resolution", new XElement(TT + "Width", Profiles[0].Width), new XElement(TT + "Height", Profiles[0].Height))));
                    break;
                case "GetVideoEncoderConfigurationOptions":
                    response.Add(new XElement(TRT + "Options", _Range("QualityRange", 0, 10),
                        new XElement(TT + "H264",
                            new[] { 1920, 1280, 640 }.Select(w => new XElement(TT + "ResolutionsAvailable", new XElement(TT + "Width", w), new XElement(TT + "Height", w * 9 / 16))),
                            _Range("GovLengthRange", 1, 300), _Range("FrameRateRange", 1, 30), _Range("EncodingIntervalRange", 1, 1),
                            new XElement(TT + "H264ProfilesSupported", "Main"))));
                    break;
                case "GetVideoEncoderConfigurations":
                    response.Add(Profiles.Select(p => _EncoderConfiguration(TRT + "Configurations", p)));
                    break;
                case "SetVideoEncoderConfiguration":
                    XElement configuration = request.Element(TRT + "Configuration");
                    // Only Encoding, Resolution and FrameRateLimit are kept. Quality, GovLength
                    // and BitrateLimit are read back as the fixed values of _EncoderConfiguration.
                    // The new values are not checked against the offered options, where a camera
                    // rejects unsupported settings with a fault.
                    CameraProfile profile = Profiles.First(p => p.EncoderToken == configuration.Attribute("token").Value);
                    profile.Encoding = configuration.Element(TT + "Encoding").Value;
                    profile.Width = (int)configuration.Element(TT + "Resolution").Element(TT + "Width");
                    profile.Height = (int)configuration.Element(TT + "Resolution").Element(TT + "Height");
                    profile.FrameRateLimit = (int)configuration.Element(TT + "RateControl").Element(TT + "FrameRateLimit");
                    break;
                #endregion

                #region imaging
                case "GetImagingSettings":
                    _VideoSource(request);
                    response.Add(new XElement(TIMG + "ImagingSettings", IMAGE_SETTINGS.Select(name => new XElement(TT + name, ImageSettings[name]))));
                    break;
                case "GetOptions":
                    _VideoSource(request);
                    response.Add(new XElement(TIMG + "ImagingOptions", IMAGE_SETTINGS.Select(name => _Range(name, 0, 100))));
                    break;
                case "SetImagingSettings":
                    _VideoSource(request);
                    foreach (XElement setting in request.Element(TIMG + "ImagingSettings").Elements().Where(e => IMAGE_SETTINGS.Contains(e.Name.LocalName)))
                    {
                        // Any float is stored without checking it against the 0..100 range that
                        // GetOptions reports, where a camera refuses out-of-range settings with a
                        // fault.
                        ImageSettings[setting.Name.LocalName] = (float)setting;
                    }
                    break;
                #endregion

                #region ptz
                case "GetConfigurations":
                    response.Add(Profiles.Where(p => p.PTZ).Select(p => _PTZConfiguration(TPTZ + "PTZConfiguration", p)));
                    break;
                case "GetConfigurationOptions":
                    response.Add(new XElement(TPTZ + "PTZConfigurationOptions", new XElement(TT + "Spaces"),
                        new XElement(TT + "PTZTimeout", new XElement(TT + "Min", "PT1S"), new XElement(TT + "Max", "PT60S"))));
                    break;
                case "ContinuousMove":
                    XElement velocity = request.Element(TPTZ + "Velocity");
                    XElement pan_tilt = velocity.Element(TT + "PanTilt");
                    XElement zoom = velocity.Element(TT + "Zoom");
                    // The Timeout of the request is ignored and nothing moves. The velocity simply
                    // stays until Stop or the next ContinuousMove, while a camera ends the move
                    // when the timeout runs out.
                    Velocity = new float[] { pan_tilt == null ? 0 : (float)pan_tilt.Attribute("x"), pan_tilt == null ? 0 : (float)pan_tilt.Attribute("y"), zoom == null ? 0 : (float)zoom.Attribute("x") };
                    break;
                case "Stop":
                    if ((bool?)request.Element(TPTZ + "PanTilt") ?? true)
                        Velocity[0] = Velocity[1] = 0;
                    if ((bool?)request.Element(TPTZ + "Zoom") ?? true)
                        Velocity[2] = 0;
                    break;
                case "SetPreset":
                    string preset_token = (string)request.Element(TPTZ + "PresetToken");
                    if (string.IsNullOrEmpty(preset_token))
                        preset_token = "Preset_" + (++_preset_count);
                    else
                        _Preset(preset_token);
                    // Only the name is kept, with no camera position. GotoPreset therefore just
                    // records the token in LastPreset instead of moving.
                    Presets[preset_token] = (string)request.Element(TPTZ + "PresetName") ?? preset_token;
                    response.Add(new XElement(TPTZ + "PresetToken", preset_token));
                    break;
                case "GetPresets":
                    response.Add(Presets.Select(p => new XElement(TPTZ + "Preset", new XAttribute("token", p.Key), new XElement(TT + "Name", p.Value))));
                    break;
                case "GotoPreset":
                    LastPreset = _Preset(request.Element(TPTZ + "PresetToken").Value);
                    break;
                case "RemovePreset":
                    Presets.Remove(_Preset(request.Element(TPTZ + "PresetToken").Value));
                    break;
                #endregion

                default:
                    throw new NotSupportedException("The operation " + request.Name.LocalName + " is not supported.");
            }
            return response;
        }

        #region helpers
        private CameraProfile _Profile(string token)
        {
            CameraProfile profile = Profiles.FirstOrDefault(p => p.Token == token);
            if (profile == null)
                throw new ArgumentException("No profile " + token);
            return profile;
        }

        private string _Preset(string token)
        {
            if (!Presets.ContainsKey(token))
                throw new ArgumentException("No preset " + token);
            return token;
        }

        private void _VideoSource(XElement request)
        {
            if (request.Element(TIMG + "VideoSourceToken").Value != VIDEO_SOURCE)
                throw new ArgumentException("No video source " + request.Element(TIMG + "VideoSourceToken").Value);
        }

        private static XElement _Range(string name, int min, int max)
        {
            return new XElement(TT + name, new XElement(TT + "Min", min), new XElement(TT + "Max", max));
        }

        private static XElement _MediaUri(string uri)
        {
            return new XElement(TRT + "MediaUri", new XElement(TT + "Uri", uri), new XElement(TT + "InvalidAfterConnect", false),
                new XElement(TT + "InvalidAfterReboot", false), new XElement(TT + "Timeout", "PT0S"));
        }

        private static XElement _EncoderConfiguration(XName name, CameraProfile profile)
        {
            return new XElement(name, new XAttribute("token", profile.EncoderToken),
                new XElement(TT + "Name", profile.EncoderToken), new XElement(TT + "UseCount", 1), new XElement(TT + "Encoding", profile.Encoding),
                new XElement(TT + "Resolution", new XElement(TT + "Width", profile.Width), new XElement(TT + "Height", profile.Height)),
                new XElement(TT + "Quality", 5),
                new XElement(TT + "RateControl", new XElement(TT + "FrameRateLimit", profile.FrameRateLimit), new XElement(TT + "EncodingInterval", 1), new XElement(TT + "BitrateLimit", 4096)),
                new XElement(TT + "H264", new XElement(TT + "GovLength", 30), new XElement(TT + "H264Profile", "Main")),
                new XElement(TT + "Multicast", new XElement(TT + "Address", new XElement(TT + "Type", "IPv4"), new XElement(TT + "IPv4Address", "0.0.0.0")),
                    new XElement(TT + "Port", 0), new XElement(TT + "TTL", 1), new XElement(TT + "AutoStart", false)),
                new XElement(TT + "SessionTimeout", "PT60S"));
        }

        private static XElement _PTZConfiguration(XName name, CameraProfile profile)
        {
            return new XElement(name, new XAttribute("token", profile.PTZToken), new XElement(TT + "Name", profile.PTZToken),
                new XElement(TT + "UseCount", 1), new XElement(TT + "NodeToken", "PTZNode_1"));
        }
        #endregion
    }
}
