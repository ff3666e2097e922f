/*
 * Holds the latest frame from the pipeline so network clients can poll for it. On the pipeline
 * side, ProcessImage replaces the stored bytes under _sync, increments a packet id for each
 * captured frame and signals _manual_reset. On the client side, GetNextImage returns the stored
 * frame, resized if asked, only when the caller's packet id differs from the current one. Video
 * loss swaps in a generated placeholder once, without changing the packet id.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Drawing;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.Networking;
using ValriRen.NVR.VideoCapture;


namespace ValriRen.NVR.VideoCapture
{
    public class NetworkStreamingCompartment : ImageProcessingCompartmentBase
    {
        public bool Streaming { get; set; }

        private byte[] _last_image = new byte[] { };
        private bool _last_image_videoloss = false;
        private int _last_packet_id = 0;
        private object _sync = new object();
        private object _sync_dsplay = new object();

        /// <summary>
        /// Starts signalled, so the first IsReady call returns true before any frame arrives.
        /// </summary>
        private ManualResetEvent _manual_reset = new ManualResetEvent(true);
        private Size _remotedisplay_size = new Size(320,240);


        public NetworkStreamingCompartment()
        {
            Streaming = false;
        }

        /// <summary>
        /// Sizes with zero or negative width are ignored and the previous display size is kept.
        /// </summary>
        public void SetRemoteDisplaySize(Size size)
        {
            lock (_sync_dsplay)
            {
                if (size.Width > 0)
                    _remotedisplay_size = new Size(size.Width, size.Height);
            }
        }

        /// <summary>
        /// Tests the event without blocking and resets it when it is set, so each signal is
        /// reported to one IsReady call; later calls return false until ProcessImage runs again.
        /// </summary>
        public bool IsReady()
        {
            bool result = _manual_reset.WaitOne(0);

            //if true auto reset again
            if (result) _manual_reset.Reset();

            return result;
        }

        protected override void ProcessImage(ImageData image_data)
        {
            image_data.Properties.Set("buffercount_NetworkStreamingCompartmentINPUT", InputQueue.Count);
            lock (_sync)
            {
                if (image_data.IsCapturedImage())
                {
                    _last_image_videoloss = false;
                    _last_image = image_data.Data.ToArray();
                    _last_packet_id += 1;
                    // Wraps back to 0 once the id overflows past int.MaxValue, keeping ids
                    // non-negative.
                    if (_last_packet_id < 0) _last_packet_id = 0;
                }
                else if (image_data.IsVideoLoss() && (!_last_image_videoloss))
                {
                    _last_image = ValriRen.NVR.Utilities.General.CreateVideoLossImage();
                    _last_image_videoloss = true;
                }
                // Signals for every frame handled here, including repeated video-loss frames that
                // change nothing.
                _manual_reset.Set();
            }            
        }

        public FrameData GetNextImage(int last_packetid, int resolution,Size? size=null,bool stretch_if_original_smaller = false)
        {
            var result = new FrameData();
            lock (_sync)
            {               
                // Any mismatch counts as new, so a client that missed several frames, or starts
                // with an id that never matched, gets the current frame.
                if (last_packetid != _last_packet_id)
                {
                    if (_last_image.Length != 0)
                    {
                        Size ImageSize;
                        ImageSize = new Size();

                        // With resolution -1 or lower the stored bytes go out unresized and
                        // ImageSize stays 0x0, so Width and Height are reported as 0; an explicit
                        // size takes precedence over the resolution code.
                        if (resolution > -1)                        
                            result.Data.Add(ValriRen.NVR.Utilities.General.ResizeImage(_last_image, (size != null) ? size.Value : _GetDisplayResolution(resolution), true,out ImageSize,true,stretch_if_original_smaller));                        
                        else                        
                            result.Data.Add(_last_image);

                        result.Width = (int)ImageSize.Width;
                        result.Height = (int)ImageSize.Height;

                    }
                    result.PacketID = _last_packet_id;
                    _WriteToLog(LoggingBase.LogActivityType.DebugData, "GetNextImage", "last image id : " + result.PacketID.ToString() + ", image size : " + ((result.Data.Count == 1) ? result.Data[0].Length.ToString() : "0"));
                }
                else
                {
                    // With an unchanged id no image data is returned, only the id and, during
                    // video loss, the VideoLoss flag.
                    result.PacketID = _last_packet_id;
                    if(_last_image_videoloss)
                    {                        
                        result.VideoLoss = _last_image_videoloss;
                        _WriteToLog(LoggingBase.LogActivityType.DebugData, "GetNextImage", "last image id : " + result.PacketID.ToString() + ", image in video loss");
                    }
                    else _WriteToLog(LoggingBase.LogActivityType.DebugData, "GetNextImage", "last image id : " + result.PacketID.ToString() + ", image id unchanged no image sent");
                }
            }
            return result;
        }

        public FrameData GetNextPackets(ref int last_packetid, int resolution)
        {
            return null;
        }
        
        /// <summary>
        /// Falls back to the remote display size when the string for the resolution code does not
        /// parse as a size.
        /// </summary>
        private Size _GetDisplayResolution(int resolution)
        {
          Size Default = new Size(_remotedisplay_size.Width, _remotedisplay_size.Height);
          
          lock (_sync_dsplay)
          {
              string resolution_str = ValriRen.NVR.Utilities.General.GetSupportedResolution(resolution);
              if (!ValriRen.NVR.Utilities.General.TryParseResolution(resolution_str, out Default))
              {
                  //set to video source 
                  Default = new Size(_remotedisplay_size.Width, _remotedisplay_size.Height);
              }                  
          }
          
          return Default;
        }
    }
}
