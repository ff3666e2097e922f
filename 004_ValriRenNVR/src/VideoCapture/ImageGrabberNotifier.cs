/*
 * Pulls frames from a remote recorder over a WCF client by sending frame request signals
 * downstream and collecting the replies from a loopback filter. Start returns at once and runs
 * _Start on a new thread. When no Client was set, _Start copies its settings from the device's
 * selected ImageGrabberType, queues a placeholder frame, then connects through _InitConnection.
 * Only a successful connection starts the timer, which on each tick calls _SignalGrabImage and
 * then _GrabWaitingImage. Both use the same key from _BuildConnectionId, so the signal and the
 * returned frame meet in the loopback filter. Stop sends a stop signal under that key, parks the
 * timer and blocks further ticks through _is_busy.
 */
namespace ValriRen.NVR.VideoCapture
{
    using ValriRen.WCF.Utilities;
    using ValriRen.NVR.Utilities;
    using ValriRen.NVR.DeviceDiscovery;
    using ValriRen.NVR.Networking;
    using ValriRen.Utilities.XML.Binary;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Threading;

    public class ImageGrabberNotifier : ImageCaptureBase
    {
        /// <summary>
        /// Working client for every call. _Start replaces it with Client when one is found, but
        /// Stop and _BuildConnectionId read it even if that never happened.
        /// </summary>
        private WCFClientHelper<IDataRequest> _client = new WCFClientHelper<IDataRequest>();
        /// <summary>
        /// Poll timer, created stopped in _Start and started only after a successful connection.
        /// Stop parks it with infinite times instead of disposing it, so a later _Start reuses the
        /// same timer.
        /// </summary>
        private Timer _t = null;

        /// <summary>
        /// Tick guard: 0 idle, 1 tick running, 2 stopped. _t_cb only enters by swapping 0 to 1 and
        /// only resets from 1, so the 2 set by Stop blocks every later tick until _Start sets 0
        /// again.
        /// </summary>
        private int _is_busy = 0;

        public int RemoteDeviceID
        {
            get { return _RemoteDeviceID; }
            set { _RemoteDeviceID = value; }
        }
        
        /// <summary>
        /// Filter the returned frames are read from by connection id. With none set, ticks still
        /// send signals but never produce a frame.
        /// </summary>
        public ImageGrabFilter ImageGrabFilterLoopback { get; set; }

        private int _last_packet_id = -1;
        private int _TransmitResolution = 0;
        private object _sync_transmit_resolution = new object();

        public int TransmitResolution
        {
            get 
            {
                int value = 0;
                lock (_sync_transmit_resolution)
                {
                    value = _TransmitResolution;
                }
                return value;
            }
            set 
            {
                lock (_sync_transmit_resolution)
                {
                    _TransmitResolution = value;
                }
            }
        }
        
        /// <summary>
        /// -1 means not yet resolved. _InitConnection then looks the id up by camera number, and
        /// the signals fall back to the local Device.ID.
        /// </summary>
        private int _RemoteDeviceID = -1;
        
        public FIFOLock SyncObject { get { return _SyncObject; } set { _SyncObject = value; } }

        /// <summary>
        /// Lock that engines given the same instance share. Its SharedState also caches each
        /// server's downloaded device list (see _InitConnection).
        /// </summary>
        private FIFOLock _SyncObject = new FIFOLock();

        /// <summary>
        /// Values of <see cref="Mode"/>, sent to the server's GetNextFrames as the frame request mode.
        /// </summary>
        public enum ImageNotifierMode
        {
            ClientRequestsUrls = 0,
            ServerProvidesUrls = 1
        }

        /// <summary>
        /// Defaults to 1 (ServerProvidesUrls); PacketGrabNotifierType sets 0. Sent unchanged as the
        /// "mode" signal value.
        /// </summary>
        private int _Mode = 1;

        public int Mode
        {
            get { return _Mode; }
            set { _Mode = value; }
        }

        public WCFClientHelper<IDataRequest> Client { get; set; }

        /// <summary>
        /// Returns true without waiting for the connection. A failure shows only in _last_error and
        /// in the timer never starting.
        /// </summary>
        public override bool Start()
        {
            System.Threading.Thread thread = new System.Threading.Thread(_Start);
            thread.Start();

            return true;
        }

        public void _Start(object state)
        {
            bool result = base.Start();

            // Timer period in ms. Stays 1 unless a configured rate between 1 and 29 fps gives a
            // longer one.
            int t_interval = 1;

            // Without a preset client, all connection settings come from the selected stream's
            // capture type, which must be an ImageGrabberType or the casts throw.
            if (Client == null)
            {
                DeviceMediaStream selected_stream = Device.GetSelectedMediaStream();
                Client = ((ImageGrabberType)selected_stream.CaptureType).Client;
                InitialReconnectTimeoutSeconds = ((ImageGrabberType)selected_stream.CaptureType).InitialReconnectTimeoutSeconds;
                ReconnectTimeoutSeconds = ((ImageGrabberType)selected_stream.CaptureType).ReconnectTimeoutSeconds;
                _TransmitResolution = ((ImageGrabberType)selected_stream.CaptureType).TransmitResolution;
                _RemoteDeviceID = ((ImageGrabberType)selected_stream.CaptureType).RemoteDeviceID;

                int fps = ((ImageGrabberType)selected_stream.CaptureType).FPS;
                if (fps > 0 && fps < 30)
                {
                    // E.g. 5 fps gives 200 ms, and 7 fps gives round(142.86) = 143 ms.
                    t_interval = Convert.ToInt32(Math.Round(1000.0 / fps));
                }
            }

            if (Client != null)
            {
                CapturedData image_data = new CapturedData();
                image_data.Data = null;   //frame not yet retrieved
                // A frame with no data carries the connecting message downstream while the
                // connection is being made.
                _UpdateConnectingMessage(image_data);
                Enqueue(image_data);
                
                _client = Client;
                
                if (_t == null)
                    _t = new Timer(_t_cb, null, Timeout.Infinite, Timeout.Infinite);

                result = _InitConnection();

                if (result)
                {
                    // Cleared here because a previous Stop leaves the guard at 2, which would
                    // otherwise block every tick.
                    _is_busy = 0;
                    if (!ExternalStopCalled())
                    {
                        // First tick after one second, then every t_interval ms. Skipped if Stop
                        // was called during the connection attempt.
                        _t.Change(1000, t_interval);
                    }
                }
            }
        }

        /// <summary>
        /// Checks the link and the login through the client's security callback. When no remote
        /// device id is known, it resolves one from the configured camera number. Holds SyncObject
        /// throughout, so engines sharing it log in and download the device list one at a time.
        /// Each failure path returns false with _last_error set; an exception is logged and treated
        /// as a failed connection.
        /// </summary>
        private bool _InitConnection()
        {
            bool result = false;

            try
            {
                _SyncObject.Enter();
                result = _client.IsConnected();
                if (result)
                {
                    result = _client.ServiceMessageSecurityExceptionCallBack != null;
                    if (result)
                    {
                        ServiceResult call_result = _client.ServiceMessageSecurityExceptionCallBack(_client);
                        // The success flag alone decides the result; the result types below only
                        // choose the log entry and the error text.
                        result = call_result.IsSuccess;
                        if (call_result.Result == ServiceResultType.InvalidLogin)
                        {
                            _WriteToLog(LoggingBase.LogActivityType.Information, "Start", "Login Error " + _client.IPAddress + ":" + _client.Port.ToString());
                            _last_error = "Invalid Login";
                        }
                        else if (call_result.Result == ServiceResultType.NoResult)
                        {
                            _WriteToLog(LoggingBase.LogActivityType.Information, "Start", "Connection Failed " + _client.IPAddress + ":" + _client.Port.ToString());
                            _last_error = "Connection Failed";
                        }
                        else if (call_result.Result == ServiceResultType.Success)
                        {
                            if (_RemoteDeviceID == -1)
                            {
                                DeviceMediaStream selected_stream = Device.GetSelectedMediaStream();
                                int camera_number = ((ImageGrabberType)selected_stream.CaptureType).RemoteCameraNumber;
                                if (camera_number > -1)
                                {
                                    //download device id by camera_number
                                    byte[] devicesdata = new byte[] { };
                                    // Cache key built from the server address, the port and
                                    // "devices", so engines sharing SyncObject download the list
                                    // once per server.
                                    string devices_state_key = _client.IPAddress + _client.Port.ToString() + "devices";
                                    if (!_SyncObject.SharedState.Exists(devices_state_key))
                                    {
                                        var listrsp = Client.CallProcedure<byte[]>(service => service.LoadDevices());
                                        // An empty list counts as a failure and is not cached.
                                        result = listrsp.IsSuccess && listrsp.ResultData.Length > 0;
                                        if (result)
                                        {
                                            devicesdata = listrsp.ResultData;
                                            _SyncObject.SharedState.Set(devices_state_key, devicesdata);
                                        }
                                    }
                                    else
                                    {
                                        devicesdata = _SyncObject.SharedState.Get<byte[]>(devices_state_key, new byte[] { });
                                        result = devicesdata.Length > 0;
                                    }

                                    if (result)
                                    {
                                        Constants constants = new Constants();
                                        var ser = new Serialize();
                                        // The bytes hold a serialized List<CaptureDevice>; the
                                        // first active device whose camera number matches is
                                        // chosen.
                                        List<CaptureDevice> devices_collection = (List<CaptureDevice>)ser.FromArray(devicesdata);
                                        foreach (CaptureDevice dev in devices_collection)
                                        {
                                            if (dev.Properties.Get<bool>(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.ACTIVE, false)
                                                && dev.Properties.Get<int>(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NUMBER, -1) == camera_number)
                                            {
                                                _RemoteDeviceID = dev.ID;
                                                break;
                                            }
                                        }

                                        if (_RemoteDeviceID == -1)
                                        {
                                            result = false;
                                            _last_error = "Camera #" + camera_number.ToString() + " Not Active";
                                        }
                                    }
                                    else
                                    {
                                        result = false;
                                        _last_error = "No Cameras Available";
                                    }
                                }
                                else
                                {
                                    result = false;
                                    _last_error = "Camera # Missing";
                                }
                                
                            }
                        }
                    }
                    else
                        _last_error = "Login Information Missing";
                }
                else
                    _last_error = "Connection Failed";
            }
            catch (Exception ex)
            {
                result = false;
                _WriteToLog(LoggingBase.LogActivityType.DebugData, "Start", "Failed to connect to NVR, " + _client.ErrorMessage + ", " + ex.Message);
                _last_error = "Connection Failed";
            }
            finally
            {
                // Released in finally, so a thrown call never leaves other engines waiting on the
                // shared lock.
                _SyncObject.Exit();
            }

            System.Diagnostics.Debug.WriteLine("connection started : " + result.ToString() + " connection " + _client.IPAddress + ":" + _client.Port.ToString() + " " + _RemoteDeviceID);

            return result;
        }

        /// <summary>
        /// Timer callback. An overlapping tick returns at once instead of waiting, so a slow round
        /// trip drops ticks rather than stacking them.
        /// </summary>
        private void _t_cb(object state)
        {
            if (Interlocked.CompareExchange(ref _is_busy, 1, 0) != 0)
                return;
            try
            {
                if (!ExternalStopCalled())
                {
                    _SignalGrabImage();
                    _GrabWaitingImage();
                }
                else
                {
                    // Once an external stop is seen, a tick only runs the base stop and sends no
                    // more signals.
                    base.Stop();    //clean up timer stuff
                }
            }
            finally
            {
                // Resets only from 1, so a 2 written by Stop during this tick is kept.
                Interlocked.CompareExchange(ref _is_busy, 0, 1);
            }
        }

        /// <summary>
        /// Sends a frame with no image. Its signalimagegrab bag tells downstream code which remote
        /// device to request, over which connection, at which resolution and mode, and under which
        /// connection id to return the frame. The resolution text is cleared because this frame has
        /// no picture.
        /// </summary>
        private void _SignalGrabImage()
        {
            CapturedData data = new CapturedData();
            Utilities.BasicPropertyBag signal = new Utilities.BasicPropertyBag();
            signal.Set("transmitresolution", _TransmitResolution);
            // Uses the local device id while no remote id has been resolved.
            signal.Set("remotedeviceid", (_RemoteDeviceID == -1 ? this.Device.ID : _RemoteDeviceID));
            signal.Set("connection", _client);
            signal.Set("connectionid", _BuildConnectionId());
            signal.Set("mode", _Mode);
            data.Properties.Set("signalimagegrab", signal);
            SourceResolution = string.Empty;
            DecodedResolution = SourceResolution;
            Enqueue(data);
            Dequeue(100);
        }

        /// <summary>
        /// Joins the address, port and device id with no separator. _GrabWaitingImage and Stop
        /// match on this key, so all callers must build it the same way.
        /// </summary>
        private string _BuildConnectionId()
        {
            return _client.IPAddress + _client.Port.ToString() + (_RemoteDeviceID == -1 ? this.Device.ID : _RemoteDeviceID).ToString();
        }

        //run in timer
        private void _GrabWaitingImage()
        {
            // Only the first buffer in fdata.Data is used as the frame. Its length is stored as
            // the frame size, and the width and height become the resolution text, e.g. 640 and
            // 480 give 640x480.
            if (ImageGrabFilterLoopback != null)
            {
                FrameData fdata = null;
                string connection_id = _BuildConnectionId();
                if (ImageGrabFilterLoopback.GetImageData(connection_id, out fdata))
                {
                    CapturedData data = new CapturedData();
                    data.Data = new MemoryStream(fdata.Data[0]);
                    data.Properties.Set(new Constants().VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.FRAMESIZE, fdata.Data[0].Length);
                    SourceResolution = fdata.Width.ToString() + "x" + fdata.Height.ToString();
                    DecodedResolution = SourceResolution;
                    Enqueue(data);
                    Dequeue(1);
                }
            }
        }

        /// <summary>
        /// Sends a stop signal with stop set under the same connection id, without resolution or
        /// mode, so downstream handling can end this remote stream.
        /// </summary>
        public override void Stop()
        {
            //signal remote disconnect
            Interlocked.Exchange(ref _is_busy, 2);
            // The guard is set to 2 first, so no tick starts a new signal while the stop signal is
            // being sent.
            CapturedData data = new CapturedData();
            Utilities.BasicPropertyBag signal = new Utilities.BasicPropertyBag();
            signal.Set("connectionid", _BuildConnectionId());
            signal.Set("stop", true);
            signal.Set("remotedeviceid", (_RemoteDeviceID == -1 ? this.Device.ID : _RemoteDeviceID));
            signal.Set("connection", _client);
            data.Properties.Set("signalimagegrab", signal);
            SourceResolution = string.Empty;
            DecodedResolution = SourceResolution;
            Enqueue(data);
            if (_t != null)
                _t.Change(Timeout.Infinite, Timeout.Infinite);

            base.Stop();
        }
    }
}
