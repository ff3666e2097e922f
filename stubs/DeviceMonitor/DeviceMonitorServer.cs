// Stand-in for the device monitor web service (the host behind Networking/Monitor's "MonitorDomain"):
// answers api/devices/GetVerbose, GetBasic, getip and postdevice from its own device table.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace DeviceMonitor
{
    /// <summary>
    /// One NVR as the monitor knows it, in the JSON shape Monitor reads.
    /// </summary>
    public class Device
    {
        public int ID { get; set; }
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        public string SerialNumber { get; set; }
        public string InternalIP { get; set; }
        public string ExternalIP { get; set; }
        public string Port { get; set; }
        public string Version { get; set; }
        public string LastUpdateTime { get; set; }
        public int MaximumCamerasSupported { get; set; }
        public string MachineKey { get; set; }
        public Dictionary<string, string> Data { get; set; }
    }

    /// <summary>
    /// Serves the device table over HTTP on the prefix, e.g. "http://127.0.0.2:80/" (Monitor's URLs have
    /// no port, so the stand-in listens on port 80 of a loopback address).
    /// </summary>
    public class DeviceMonitorServer
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, Device> _devices = new Dictionary<string, Device>(StringComparer.OrdinalIgnoreCase);
        private readonly JavaScriptSerializer _json = new JavaScriptSerializer();
        private Thread _thread;

        public DeviceMonitorServer(string prefix)
        {
            _listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(_Listen) { IsBackground = true };
            _thread.Start();
        }

        public void Stop()
        {
            _listener.Stop();
            _listener.Close();
        }

        /// <summary>
        /// Adds the device, or replaces the one with its serial number, and gives back the stored record.
        /// </summary>
        public Device AddDevice(Device device)
        {
            lock (_devices)
            {
                Device known;
                device.ID = _devices.TryGetValue(device.SerialNumber, out known) ? known.ID : _devices.Count + 1;
                device.Success = true;
                device.ErrorMessage = string.Empty;
                device.LastUpdateTime = DateTimeOffset.Now.ToString("o");
                _devices[device.SerialNumber] = device;
                return device;
            }
        }

        private void _Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    // Stop ends the wait with an exception.
                    return;
                }
                _Answer(context);
            }
        }

        /// <summary>
        /// The path names the call; Monitor's URLs may carry a trailing "/" after the path or the query.
        /// </summary>
        private void _Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string call = request.Url.AbsolutePath.TrimEnd('/').Split('/').Last().ToLowerInvariant();
            string serial = (request.QueryString["serialnumber"] ?? string.Empty).TrimEnd('/');
            int status = 200;
            string body;
            Device device;
            lock (_devices)
            {
                _devices.TryGetValue(serial, out device);
            }

            switch (call)
            {
                case "getverbose":
                    if (device == null)
                    {
                        status = 404;
                        body = "[ERROR] 404 Device Not Found";
                    }
                    else
                        body = _json.Serialize(device);
                    break;
                case "getbasic":
                    body = _json.Serialize(device == null
                        ? new { IP = "[ERROR] Device Not Found", Port = string.Empty, Data = string.Empty }
                        : new { IP = device.ExternalIP, Port = device.Port, Data = _json.Serialize(device.Data) });
                    break;
                case "getip":
                    body = request.RemoteEndPoint.Address.ToString();
                    break;
                case "postdevice":
                    using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    {
                        Device posted = _json.Deserialize<Device>(reader.ReadToEnd());
                        if (posted == null || string.IsNullOrWhiteSpace(posted.SerialNumber))
                        {
                            status = 400;
                            body = "[ERROR] 400 No Serial Number";
                        }
                        else
                        {
                            posted.ExternalIP = request.RemoteEndPoint.Address.ToString();
                            body = _json.Serialize(AddDevice(posted));
                        }
                    }
                    break;
                default:
                    status = 404;
                    body = "[ERROR] 404 Page Not Found";
                    break;
            }

            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = status == 200 && call != "getip" ? "application/json" : "text/plain";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }

    public static class Program
    {
        /// <summary>
        /// DeviceMonitor.exe [prefix]: serves until Enter is pressed; the prefix defaults to http://127.0.0.2:80/.
        /// </summary>
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.2:80/";
            DeviceMonitorServer server = new DeviceMonitorServer(prefix);
            server.Start();
            Console.WriteLine("Device monitor stand-in listening on " + prefix + "; press Enter to stop.");
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
            server.Stop();
        }
    }
}
