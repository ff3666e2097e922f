/*
 * Fetches encoded packets for a camera from a remote service and decodes them locally by piping
 * them into a StreamCaptureRawM4V ffmpeg process. Two timers tick every millisecond on their own.
 * One requests the stream header when needed, then the next packets, and writes them to the
 * decoder's input. The other takes the decoder's newest image and either queues it or stores it as
 * the last added item. _first_connect and _last_transmit_resolution decide when the decoder
 * restarts, and each timer has its own busy flag so its ticks never overlap.
 */
using ValriRen.NVR.Networking;
using ValriRen.NVR.Utilities;
using ValriRen.WCF.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
namespace ValriRen.NVR.VideoCapture
{
    public class PacketGrabber : ImageCaptureBase
    {
        private WCFClientHelper<IDataRequest> _client = new WCFClientHelper<IDataRequest>();
        private Timer _t_packetget;
        private Timer _t2_imageget;
        private int _is_busy = 0;
        private int _is_busy2 = 0;
        /// <summary>
        /// Holds the packets waiting to be written to the decoder, header first; the list is
        /// emptied after each write pass.
        /// </summary>
        private List<byte[]> _queue = new List<byte[]>();
        private StreamCaptureRawM4V _capture;
        /// <summary>
        /// When true, the next packet tick restarts the decoder and requests a header.
        /// </summary>
        private bool _first_connect = true;
        /// <summary>
        /// A value of -2 marks a failed request, and 0 is sent after a fresh header.
        /// </summary>
        private int _last_packet_id = -2;
        private int _TransmitResolution = 0;
        private Object _sync_transmit_resolution = new Object();
        /// <summary>
        /// Holds the resolution the current decoder was started for; a different TransmitResolution
        /// triggers a restart.
        /// </summary>
        private int _last_transmit_resolution = 0;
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

        public WCFClientHelper<IDataRequest> Client { get; set; }

        public override bool Start()
        {
            // This is set before the base start, so _GetImage queues each image instead of only
            // replacing the last added item.
            AlwaysGetlastImageAdded = false;
            bool ret = base.Start();
            if (Client != null)
            {
                CapturedData caps = new CapturedData();
                caps.Data = null;
                caps.Properties.Set("connecting", "Connecting To " + _GetConnectionMessage());
                Enqueue(caps);
                _first_connect = true;
                _client = Client;
                if (_t_packetget == null)
                {
                    _t_packetget = new Timer(_t_cb, null, -1, -1);
                    _t2_imageget = new Timer(_t2_cb, null, -1, -1);
                }
                // The timers are armed only when the client reports a connection; otherwise Start
                // returns false and nothing is fetched.
                ret = _client.IsConnected();
                if (ret)
                {
                    // Because _first_connect is still true, the first packet tick stops this
                    // decoder and starts a new one.
                    ret = _InitMP4Decoder();
                    // Both timers start after 1 s and then tick every 1 ms.
                    _t_packetget.Change(1000, 1);
                    _t2_imageget.Change(1000, 1);
                }
            }
            return ret;
        }

        /// <summary>
        /// Builds a one-stream device whose capture type is FFMPEGRawM4VType, so the decoder's
        /// ffmpeg reads from standard input. The decoder's Start only queues the launch, so it
        /// returns true before the process exists.
        /// </summary>
        private bool _InitMP4Decoder()
        {
            _capture = new StreamCaptureRawM4V();
            ValriRen.NVR.DeviceDiscovery.CaptureDevice capDevice = new DeviceDiscovery.CaptureDevice();
            ValriRen.NVR.DeviceDiscovery.DeviceMediaStream ds = new DeviceDiscovery.DeviceMediaStream();
            ds.MediaStream = new Uri("http://127.0.0.1");
            ds.CaptureType = new FFMPEGRawM4VType();
            capDevice.MediaStreams.Add(ds);
            _capture.Device = capDevice;
            _capture.InitialReconnectTimeoutSeconds = 31000000;
            _capture.ReconnectTimeoutSeconds = 31000000;
            return _capture.Start();
        }

        private void _t_cb(object state)
        {
            // Only one packet tick runs at a time, and the flag is cleared with a plain write
            // after the grab.
            if (Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
            {
                _GrabPackets();
                _is_busy = 0;
            }
        }

        private void _t2_cb(object state)
        {
            if (Interlocked.CompareExchange(ref _is_busy2, 1, 0) == 0)
            {
                _GetImage();
                _is_busy2 = 0;
            }
        }

        private void _GrabPackets()
        {
            FrameData frame = null;
            byte[] header = new byte[0];

            try
            {
                // The resolution is read once through the locked property, so the header, the
                // request and the comparison in one tick all use the same value.
                int tr = TransmitResolution;
                if (!_first_connect)
                    _first_connect = _last_transmit_resolution != tr;
                // Suppose the resolution changes from 0 to 1. The tick stops the decoder, starts a
                // new one, drops queued packets and fetches the header for 1, so the new process
                // gets that header before any packet.
                if (_first_connect)
                {
                    if (_capture != null)
                        _capture.Stop();
                    _InitMP4Decoder();
                    _queue.Clear();
                    header = _client.TheService.GetHeader(Device.ID, tr);
                    _first_connect = false;
                    _last_packet_id = 0;
                    _last_transmit_resolution = tr;
                }
                // This calls the service directly, so a failure arrives as an exception and is
                // handled below.
                frame = _client.TheService.GetNextFrame(0, tr, Device.ID, _last_packet_id);
                _last_packet_id = frame.PacketID;
            }
            catch (Exception e)
            {
                // On failure the connection is checked again and the next request uses -2. The
                // tick still writes a header if one was fetched before the failure.
                Debug.WriteLine(e.Message);
                _client.IsConnected();
                _last_packet_id = -2;
                frame = new FrameData();
            }

            if (header.Length != 0)
                _queue.Add(header);

            if (frame.Data.Count > 0)
            {
                _queue.AddRange(frame.Data);
            }

            if (_queue.Count > 0)
            {
                // Each packet is written and flushed to ffmpeg's standard input in order.
                for (int i = 0; i < _queue.Count; i++)
                {
                    Debug.WriteLine("Packet length : " + _queue[i].Length.ToString());
                    _capture.StreamBuildVOPAdd(_queue[i]);
                }
                _queue.Clear();
            }
        }

        private bool _GetImage()
        {
            bool ret = false;
            var image_out = _capture.GetImageThreadSafe();
            ret = image_out != null && image_out.Data != null;
            if (ret)
            {
                CapturedData cd = new CapturedData();
                cd.Data = image_out.Data;
                cd.Properties.Add(image_out.Properties);
                // With AlwaysGetlastImageAdded, only the newest image is kept; otherwise the image
                // is queued and Dequeue(300) follows, as in the other engines.
                if (AlwaysGetlastImageAdded)
                    LastAddedCapturedData = cd;
                else
                {
                    Enqueue(cd);
                    Dequeue(300);
                }
            }
            else
                Debug.WriteLine("packet grabber _getImage:nothing");
            return ret;
        }

        public override void Stop()
        {
            // Stopping the decoder kills its ffmpeg process, and then both timers are disabled.
            // Ticks already running can still finish.
            base.Stop();
            if (_capture != null)
                _capture.Stop();
            if (_t_packetget != null)
                _t_packetget.Change(-1, -1);
            if (_t2_imageget != null)
                _t2_imageget.Change(-1, -1);
        }
    }
}
