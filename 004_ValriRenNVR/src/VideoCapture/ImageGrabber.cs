/*
 * Pulls single frames for one camera from a remote NVR service through a WCF client and queues
 * them as CapturedData. Start returns at once and runs _Start on a new thread. _Start takes the
 * client and settings from the stream's ImageGrabberType, queues a connecting item, logs in
 * through _InitConnection and then arms a timer whose ticks call _GrabImage. The FIFOLock in
 * SyncObject is held around both login and each frame request, and its SharedState caches the
 * remote device list per server, so grabbers given the same lock share both. Stop parks the busy
 * flag at 2 and disables the timer.
 */
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.Networking;
using ValriRen.NVR.Utilities;
using ValriRen.Utilities.XML.Binary;
using ValriRen.WCF.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace ValriRen.NVR.VideoCapture
{
    public class ImageGrabber : ImageCaptureBase
    {
        /// <summary>
        /// The timer is created disabled, kept across restarts, and armed only after a successful
        /// login.
        /// </summary>
        Timer _t;
        private WCFClientHelper<IDataRequest> _client = new WCFClientHelper<IDataRequest>();
        /// <summary>
        /// The flag is 0 when idle and 1 while a tick runs. It is 2 after Stop, which refuses
        /// further ticks until _Start resets it to 0.
        /// </summary>
        private int _is_busy = 0;
        /// <summary>
        /// Holds the packet id of the last frame received, which is sent with the next request; it
        /// is -1 before any frame.
        /// </summary>
        private int _last_packet_id = -1;
        private int _TransmitResolution = 0;
        private Object _sync_transmit_resolution = new Object();
        /// <summary>
        /// A value of -1 means unresolved, and frames are then requested for the local Device.ID.
        /// _InitConnection or ImageGrabberType fills it.
        /// </summary>
        private int _RemoteDeviceID = -1;
        public int RemoteDeviceID { get { return _RemoteDeviceID; } set { _RemoteDeviceID = value; } }
        FIFOLock _SyncObject = new FIFOLock();
        public FIFOLock SyncObject { get { return _SyncObject; } set { _SyncObject = value; } }
        /// <summary>
        /// Access goes through the lock here, but _Start and _GrabImage use the backing field
        /// directly.
        /// </summary>
        public int TransmitResolution
        {
            get
            {
                int ret = 0;
                lock (_sync_transmit_resolution)
                {
                    ret = _TransmitResolution;
                }
                return ret;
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
        /// When Client is set before Start, _Start skips reading ImageGrabberType, so the tick
        /// period stays at 1 ms.
        /// </summary>
        public WCFClientHelper<IDataRequest> Client { get; set; }

        private bool _ParseMetaData = false;
        public bool ParseMetaData { get { return _ParseMetaData; } set { _ParseMetaData = value; } }

        /// <summary>
        /// The login outcome never reaches this return value; it shows only in the queued items and
        /// in _last_error.
        /// </summary>
        public override bool Start()
        {
            Thread t = new Thread(_Start);
            t.Start();
            return true;
        }


        public void _Start(Object state)
        {
            bool ret = base.Start();
            // This is the timer period, which stays 1 ms unless a usable FPS is read below.
            int timeout_ms = 1;
            if (Client == null)
            {
                // The selected stream's capture type must be an ImageGrabberType, since each cast
                // result is dereferenced.
                ValriRen.NVR.DeviceDiscovery.DeviceMediaStream ds = Device.GetSelectedMediaStream();
                Client = (ds.CaptureType as ImageGrabberType).Client;
                InitialReconnectTimeoutSeconds = (ds.CaptureType as ImageGrabberType).InitialReconnectTimeoutSeconds;
                ReconnectTimeoutSeconds = (ds.CaptureType as ImageGrabberType).ReconnectTimeoutSeconds;
                _TransmitResolution = (ds.CaptureType as ImageGrabberType).TransmitResolution;
                _RemoteDeviceID = (ds.CaptureType as ImageGrabberType).RemoteDeviceID;
                int fps = (ds.CaptureType as ImageGrabberType).FPS;
                // Only 1 to 29 fps sets a period. For example, 4 fps gives 250 ms and 7 fps gives
                // Math.Round(142.86) = 143 ms. 0, or 30 and above, keep 1 ms, and the busy flag
                // stops ticks from overlapping.
                if (fps > 0 && fps < 30)
                {
                    timeout_ms = Convert.ToInt32(Math.Round((1000.0 / fps)));
                }
            }
            if (Client != null)
            {
                // An item with null Data is filled by _UpdateConnectingMessage and queued ahead of
                // any image.
                CapturedData caps = new CapturedData();
                caps.Data = null;
                _UpdateConnectingMessage(caps);
                Enqueue(caps);
                _client = Client;
                if (_t == null)
                    _t = new Timer(_t_cb, null, -1, -1);
                // If login fails the timer is never armed, so no frames are requested and
                // _last_error holds the reason.
                ret = _InitConnection();
                if (ret)
                {
                    // This clears a 2 left by an earlier Stop so that ticks can run again.
                    _is_busy = 0;
                    if (!ExternalStopCalled())
                    {
                        // The first tick comes after 1 s and then every timeout_ms. Arming is
                        // skipped if a stop was requested while connecting.
                        _t.Change(1000, timeout_ms);
                    }
                }
            }
        }
        /// <summary>
        /// Checks the connection, runs the login callback and, when needed, resolves the remote
        /// device id, all while holding the FIFOLock. It returns true only when the path taken
        /// succeeds, and it leaves a status text in _last_error that is logged at the end.
        /// </summary>
        private bool _InitConnection()
        {
            List<int> ls_ids = new List<int>();
            bool ret = false;
            ServiceResult result;
            try
            {
                this._SyncObject.Enter();
                ret = _client.IsConnected();
                if (ret)
                {
                    // A null login callback counts as missing login data and fails with Login
                    // Information Missing.
                    ret = _client.ServiceMessageSecurityExceptionCallBack != null;
                    if (ret)
                    {
                        result = _client.ServiceMessageSecurityExceptionCallBack.Invoke(_client);
                        // Result types not handled below keep IsSuccess as the outcome.
                        ret = result.IsSuccess;

                        if (result.Result == ServiceResultType.InvalidLogin)
                        {
                            _WriteToLog(LoggingBase.LogActivityType.Information, "Start", "Login Error " + _client.IPAddress + ":" + _client.Port.ToString());
                            _last_error = "Invalid Login";
                        }
                        else if (result.Result == ServiceResultType.ConnectionFailed)
                        {
                            _WriteToLog(LoggingBase.LogActivityType.Information, "Start", "Connection Failed " + _client.IPAddress + ":" + _client.Port.ToString());
                            _last_error = "Connection Failed";
                        }
                        else if (result.Result == ServiceResultType.AlreadyLoggedIn)
                        {
                            // The lookup runs only while _RemoteDeviceID is -1; once it is
                            // resolved, ret stays result.IsSuccess.
                            if (_RemoteDeviceID == -1)
                            {
                                var ds = Device.GetSelectedMediaStream();
                                int remote_camera_number = (ds.CaptureType as ImageGrabberType).RemoteCameraNumber;
                                // A camera number below 0 means none is configured, which fails
                                // with Camera # Missing.
                                if (remote_camera_number > -1)
                                {
                                    byte[] data = new byte[0];
                                    // The address, port and devices are joined with no separator,
                                    // so host and 8000 give host8000devices. Grabbers sharing the
                                    // lock and the server then reuse one download.
                                    string key = _client.IPAddress + _client.Port.ToString() + "devices";
                                    if (!_SyncObject.SharedState.Exists(key))
                                    {
                                        // Only a successful, non-empty list is cached, so a failed
                                        // load is tried again on the next login.
                                        var devices = Client.CallProcedure(service => service.LoadDevices());
                                        ret = devices.IsSuccess && devices.ResultData.Length > 0;
                                        if (ret)
                                        {
                                            data = devices.ResultData;
                                            _SyncObject.SharedState.Set(key, data);
                                        }
                                    }
                                    else
                                    {
                                        data = _SyncObject.SharedState.Get<byte[]>(key, new byte[0]);
                                        ret = data.Length > 0;
                                    }
                                    if (ret)
                                    {
                                        Constants constants = new Constants();
                                        Serialize serialize = new Serialize();
                                        // If the bytes do not deserialize to a
                                        // List<CaptureDevice>, the cast yields null and the loop
                                        // throws. The catch then reports Connection Failed.
                                        List<CaptureDevice> capdevices = serialize.FromArray(data) as List<CaptureDevice>;
                                        int remotedevice_id = -1;
                                        foreach (CaptureDevice capdevice in capdevices)
                                        {
                                            // The first device that is active and has a matching
                                            // CAMERA_NUMBER is used. Matching but inactive devices
                                            // are skipped, which leads to Camera #N Not Active.
                                            if (capdevice.Properties.Get(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.ACTIVE, false) == true)
                                            {
                                                if (capdevice.Properties.Get(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NUMBER, -1) == remote_camera_number)
                                                {
                                                    // The id confirms that the camera exists and is
                                                    // kept as _RemoteDeviceID for frame requests.
                                                    remotedevice_id = capdevice.ID;
                                                    _RemoteDeviceID = remotedevice_id;
                                                    break;
                                                }
                                            }
                                        }
                                        if (remotedevice_id == -1)
                                        {
                                            ret = false;
                                            _last_error = "Camera #" + remote_camera_number.ToString() + " Not Active";
                                        }
                                        else
                                            _last_error = "Connected Successfully";
                                    }
                                    else
                                    {
                                        ret = false;
                                        _last_error = "No Cameras Available";
                                    }
                                }
                                else
                                {
                                    ret = false;
                                    _last_error = "Camera # Missing";
                                }
                            }
                        }

                    }
                    else
                    {
                        _last_error = "Login Information Missing";
                        ret = false;
                    }
                }
                else
                {
                    _last_error = "Connection Failed";
                    ret = false;
                }
            }
            catch (Exception e)
            {
                // Any exception from the check, the callback or the device load fails the attempt,
                // and finally still releases the lock.
                ret = false;
                _WriteToLog(LoggingBase.LogActivityType.DebugData, "Start", "Failed to connect to NVR, " + _client.ErrorMessage + ", " + e.Message);
                _last_error = "Connection Failed";
            }
            finally
            {
                this._SyncObject.Exit();
            }
            _WriteToLog(LoggingBase.LogActivityType.DebugData, "Start", "NVR Connection result : " + _last_error);
            return ret;
        }
        /// <summary>
        /// Compare-exchange from 0 to 1 lets one tick through at a time and refuses ticks while the
        /// flag is 1 or 2.
        /// </summary>
        private void _t_cb(object state)
        {
            if (Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
            {
                // Once an external stop is seen, the tick stops the base engine instead of
                // grabbing.
                if (!ExternalStopCalled())
                {
                    try
                    {
                        // This is the same lock that login holds, so a frame request waits for any
                        // connection attempt sharing it.
                        this._SyncObject.Enter();
                        _GrabImage();
                    }
                    finally
                    {
                        this._SyncObject.Exit();
                    }
                }
                else
                {
                    base.Stop();
                }
                // Only 1 is reset to 0. If Stop set 2 during the tick, the flag stays 2 and later
                // ticks stay refused.
                Interlocked.CompareExchange(ref _is_busy, 0, 1);
            }
        }

        /// <summary>
        /// Requests the frame after _last_packet_id and queues its first image with the size and
        /// resolution. A failed call leaves an empty FrameData and keeps _last_packet_id unchanged.
        /// </summary>
        private void _GrabImage()
        {
            FrameData frame = null;
            // The remote device id is used once resolved; otherwise the local Device.ID is used.
            ServiceResult<FrameData> result = _client.CallProcedure(service => service.GetNextFrame(1, _TransmitResolution, _RemoteDeviceID == -1 ? Device.ID: _RemoteDeviceID, _last_packet_id));
            if (result.IsSuccess)
            {
                frame = result.ResultData;
                _last_packet_id = frame.PacketID;
            }
            
            if (frame == null)
                frame = new FrameData();
            // Video loss with no image data is replaced by a 320x240 blue image with the text
            // Video Loss.
            if (frame.Data.Count == 0 && frame.VideoLoss)
            {
                frame.Data.Add(NVR.Utilities.General.CreateImage(new System.Drawing.Size(320, 240), System.Drawing.Color.Blue, System.Drawing.Color.White, "Video Loss"));
                frame.Width = 320;
                frame.Height = 240;
            }
            if (frame.Data.Count > 0)
            {
                // Only the first image in Data is used.
                byte[] imageframe = frame.Data[0];
                CapturedData cd = new CapturedData();
                cd.Data = new MemoryStream(imageframe);
                
                cd.Properties.Set(new Constants().VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.FRAMESIZE, imageframe.Length);
                // For example, a width of 640 and a height of 480 give 640x480. Decoded and source
                // resolution are reported the same because nothing is decoded here.
                SourceResolution = frame.Width.ToString() + "x" + frame.Height.ToString();
                DecodedResolution = SourceResolution;
                Enqueue(cd);
                Dequeue(300);
            }            
        }
        public override void Stop()
        {
            // Setting 2 first refuses any tick that starts after this point. Then the timer is
            // disabled, and the base engine stops last.
            Interlocked.Exchange(ref _is_busy, 2);
            if (_t != null)
                _t.Change(-1, -1);
            base.Stop();
        }

    }
}
