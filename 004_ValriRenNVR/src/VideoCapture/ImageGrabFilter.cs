/*
 * Turns image-grab requests carried in pipeline image data into pending per-connection jobs. A 30
 * ms timer then fetches the next frames for each job from a remote data service, decoding MPEG4
 * frames or cutting composite images into per-device crops. Execute keeps at most one pending job
 * per connection key (client IP plus port) under _sync. The timer callback removes each pending
 * job before fetching it, so each request yields at most one fetch. Results land in
 * _parsed_image_data under the connection key followed by a device or frame ID, and GetImageData
 * takes them out from there.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.ServiceModel;
using System.IO;

using ValriRen.WCF.Utilities;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.Networking;
using ValriRen.NVR.FFMPEG;
using ValriRen.Utilities.UI;

namespace ValriRen.NVR.VideoCapture
{
    public class ImageGrabFilter : ImageOperationBase
    {
        #region Class Members

        /// <summary>
        /// Guards _job_bag and _last_camid, which both Execute and the timer callback use.
        /// </summary>
        private object _sync = new object(); 
        /// <summary>
        /// Set to 1 while a timer callback runs, so overlapping ticks skip instead of running
        /// _GrabImage concurrently. This also limits _last_packet_id, _mp4_decoder and _decoder to
        /// one thread at a time.
        /// </summary>
        private int _is_busy = 0; 
        
        /// <summary>
        /// Holds the latest frame per key, which is the connection key plus a device or frame ID. A
        /// newer frame overwrites an unread one, and GetImageData removes a frame when it reads it.
        /// </summary>
        private ConcurrentDictionary<string, FrameData> _parsed_image_data = 
            new ConcurrentDictionary<string, FrameData>();
        
        private Timer _t;
        private Timer _t2_imageget;
        
        /// <summary>
        /// At most one pending job per connection key; the timer removes each job before fetching
        /// it.
        /// </summary>
        private Dictionary<string, ImageGrabJob> _job_bag = 
            new Dictionary<string, ImageGrabJob>();

        /// <summary>
        /// Last packet ID received per connection key, sent back to GetNextFrames as the resume
        /// point. A connection with no history is seeded with -1 or -2.
        /// </summary>
        private Dictionary<string, int> _last_packet_id = 
            new Dictionary<string, int>();

        /// <summary>
        /// A single decoder shared by all connections; it is replaced whenever a mode-0 job marked
        /// Reset returns data.
        /// </summary>
        private FrameDecoder _decoder = new FrameDecoder();
        /// <summary>
        /// Device IDs per connection that may be grabbed, filled from outside through
        /// ActiveDeviceIDs. Requests for any connection missing here are dropped.
        /// </summary>
        private ConcurrentDictionary<string, List<int>> _ActiveDeviceIDs = new ConcurrentDictionary<string, List<int>>();
        /// <summary>
        /// Last device requested per connection, which _ResetJob compares against to detect a
        /// camera switch.
        /// </summary>
        private Dictionary<string, int> _last_camid = new Dictionary<string, int>();
        private int _is_busy_mp4 = 0;
        /// <summary>
        /// One capture-settings set per connection key, created on first grab.
        /// </summary>
        private Dictionary<string, MP4StreamDecoderSet> _mp4_decoder = new Dictionary<string, MP4StreamDecoderSet>();
        private ConcurrentDictionary<int, string> _meta_data = new ConcurrentDictionary<int, string>();
        private byte[] _buffering_image;
        private int _Split;
 
        #endregion
        #region Filter Implementation

        /// <summary>
        /// The buffering image is built before the timer starts, so it exists on the first tick.
        /// </summary>
        public ImageGrabFilter()
        {
            FilterName = "ImageGrabFilter";
            _CreateBufferingImage();
            _t = new Timer(_t_cb);
            _t.Change(30, 30);
        }
        public bool GetImageData(string connection_id, out FrameData frame_data)
        {
            // TryRemove makes reads consuming: a second call for the same key returns false until
            // the timer stores a new frame.
            bool ret = _parsed_image_data.TryRemove(connection_id, out frame_data);
            return ret;
        }
        protected override void Execute(ImageData image_data)
        {
            // Only data tagged signalimagegrab is handled as a grab request; all other data goes
            // to the base filter.
            if (image_data.Properties.Exists("signalimagegrab"))
            {
                ImageGrabJob job = new ImageGrabJob();
                var job_data = image_data.Properties.Get<BasicPropertyBag>("signalimagegrab", new BasicPropertyBag());

                job.ConnectionID = job_data.Get<string>("connectionid", string.Empty);

                job.TransmitResolution = 
                    job_data.Get<int>("transmitresolution", 3);

                // An incoming request always names one device; the list form lets a pending job
                // gather several devices for split grabs.
                job.DeviceID = new List<int>() { 
                    job_data.Get<int>("remotedeviceid", -1) 
                };

                job.Client = job_data.Get<WCFClientHelper<IDataRequest>>(
                    "connection", null);

                job.Stopped = job_data.Get<bool>("stop", false);
                job.Mode = job_data.Get<int>("mode", 1);
                
                lock(_sync)
                {
                    // Requests for connections not listed in ActiveDeviceIDs are dropped without
                    // reaching the base filter.
                    if (_ActiveDeviceIDs.ContainsKey(job.GetConnectionID()))
                    {
                        // With no pending job for this connection, the request becomes the pending
                        // job as it is, without checking its device against the active list.
                        if (!_job_bag.ContainsKey(job.GetConnectionID()) && !job.Stopped)
                        {
                            _job_bag[job.GetConnectionID()] = job;
                            _ResetJob(job);
                        }
                        else
                        {
                            if (!job.Stopped)
                            {
                                // A pending job exists, so only its device list changes.
                                // Remove-then-add keeps each device once and moves this one to the
                                // end. Other fields of the incoming request, such as Mode, are not
                                // copied to the pending job, though _ResetJob still records this
                                // device as the connection's last camera.
                                if (_ActiveDeviceIDs[job.GetConnectionID()].Contains(job.DeviceID[0]))
                                {
                                    _ResetJob(job);
                                    _job_bag[job.GetConnectionID()].DeviceID.Remove(job.DeviceID[0]);
                                    _job_bag[job.GetConnectionID()].DeviceID.Add(job.DeviceID[0]);
                                }
                            }
                            else if (_job_bag.ContainsKey(job.GetConnectionID()))
                            {
                                // A stop request removes the device from the pending job; with no
                                // pending job it has no effect.
                                _job_bag[job.GetConnectionID()].DeviceID.Remove(job.DeviceID[0]);
                            }
                        }
                    }
                }
            }
            else
                base.Execute(image_data);
        }
        public ConcurrentDictionary<string, List<int>> ActiveDeviceIDs
        {
            get { return _ActiveDeviceIDs; }
            set { _ActiveDeviceIDs = value; }
        }
        public int Split
        {
            get { return _Split; }
            set { _Split = value; }
        }

        #endregion
        #region Helpers

        /// <summary>
        /// Sets Reset when the job's device differs from the last one seen on the connection, then
        /// records the new device. The first request compares against -1, so device 3 gives Reset
        /// true, and a repeat request for 3 gives false.
        /// </summary>
        private void _ResetJob(ImageGrabJob new_job)
        {
            if (!_last_camid.ContainsKey(new_job.GetConnectionID()))
                _last_camid[new_job.GetConnectionID()] = -1;

            new_job.Reset = new_job.DeviceID[0] != _last_camid[new_job.GetConnectionID()];
            _last_camid[new_job.GetConnectionID()] = new_job.DeviceID[0];
            
        }
        #region Timer Callback

        private void _t_cb(object state)
        {
            if (Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
            {
                string[] job_keys = new string[0];

                lock (_sync)
                {
                    // Keys are copied under the lock so Execute can keep adding jobs while the
                    // fetches below run unlocked.
                    job_keys = new string[_job_bag.Keys.Count];
                    _job_bag.Keys.CopyTo(job_keys, 0);
                }
                if (job_keys.Length > 0)
                {
                    for (int i = 0; i < job_keys.Length; i++)
                    {
                        ImageGrabJob job = null;
                        lock (_sync)
                        {
                            // Removing the job before fetching makes it one-shot; a request
                            // arriving during the fetch becomes a new pending job.
                            job = _job_bag[job_keys[i]];
                            _job_bag.Remove(job_keys[i]);
                        }
                        try
                        {
                            _GrabImage(job.Client, _Split, job);
                        }
                        catch (Exception ex)
                        {
                            // A failing fetch is logged and skipped so the remaining jobs still
                            // run.
                            Debug.WriteLine(ex.Message);
                        }
                    }
                }
                _is_busy = 0;
            }
        }

        #region Helper - Grab Image

        private void _GrabImage(
            WCFClientHelper<IDataRequest> client, int split, ImageGrabJob job)
        {
            #region Validation

            // A single device never needs cropping, so split is forced to 1. With several devices
            // the Split property is used, and a value of 1 or less fetches only DeviceID[0].
            if (job.DeviceID.Count == 1) 
                split = 1;            
                
            #endregion
            #region Prepare
            
            // A job whose devices were all removed by stop requests fetches nothing.
            if (job.DeviceID.Count == 0)
                return;

            // Same value as the job's GetConnectionID, since client is the job's Client.
            string key = client.IPAddress + client.Port.ToString();
            
            // On a camera switch in mode 0 the packet history is dropped, so the stream restarts
            // from the seed value.
            if(job.Mode == 0 && job.Reset)
            {
                 _last_packet_id.Remove(key);
            }
            // The seed is -1 in mode 1 and -2 in any other mode.
            if (!_last_packet_id.ContainsKey(key))
                _last_packet_id[key] = job.Mode == 1 ? -1 : -2;
            
            if(!_mp4_decoder.ContainsKey(key))
                _mp4_decoder[key] = new MP4StreamDecoderSet();

            
                  FrameData rt_frame = null;
                  ServiceResult<FrameData> rt = null;

                // Simple is written first and mode 0 overwrites it with MPEG4, so every mode other
                // than 0 ends up Simple.
                _mp4_decoder[key].Properties.Set("capturemode_type", "Simple");
                _mp4_decoder[key].Properties.Set("capturemode_transmitresolution", job.TransmitResolution);
                if(job.Mode == 0)
                {
                    _mp4_decoder[key].Properties.Set("capturemode_type", "MPEG4");
                    
                } 
                #endregion
            #region Get Actual Image Data
                if(split <= 1)
                {
                    _mp4_decoder[key].DeviceID = job.DeviceID[0];
                    rt = client.CallProcedure((service) =>
                                      service.GetNextFrames(job.Mode, 
                                          1,
                                          job.TransmitResolution,
                                          new List<int>() { job.DeviceID[0] },
                                          _last_packet_id[key]));
                }
                else
                {
                    // A split grab asks for all of the job's devices in one composite frame.
                    rt = client.CallProcedure((service) =>
                                      service.GetNextFrames(job.Mode, 
                                          split,
                                          job.TransmitResolution,
                                          job.DeviceID,
                                          _last_packet_id[key]));
                }


                // Only a successful call with data advances the packet ID; after a failure the
                // next grab retries from the same point.
                if (rt.IsSuccess && rt.ResultData != null)
                {
                    rt_frame = rt.ResultData;
                    if (job.Mode == 0)
                    {
                        if (!rt_frame.IsDataNullorZeroLength())
                        {
                            // Replacing the shared decoder discards state built from the previous
                            // camera's stream.
                            if (job.Reset)
                            {
                                Debug.WriteLine("RESETTING DECODER");
                                _decoder = new FrameDecoder();
                            }
                            // The decoded image replaces the raw payload in Data[0], and the
                            // buffering image is passed to the decoder.
                            rt_frame.Data[0] = _decoder.Decode(rt_frame,_buffering_image);
                        }
                    }

                    _last_packet_id[key] = rt_frame.PacketID;
                }

            #endregion
            #region Finalize

            // A failed call still reaches this point with an empty frame, which stores nothing
            // unless VideoLoss is set.
            if (rt_frame == null)
                rt_frame = new FrameData();

            // A frame with no image but VideoLoss set gets a 320x240 blue placeholder reading
            // Video Loss.
            if (rt_frame.IsDataNullorZeroLength() && rt_frame.VideoLoss)
            {
                rt_frame.SetDataToZerolength();
                rt_frame.Data[0] = General.CreateImage(new Size(320, 240),
                    Color.Blue, Color.White, "Video Loss");
                rt_frame.Width = 320; rt_frame.Height = 240;
            }

            if (!rt_frame.IsDataNullorZeroLength())
            {
                if (split > 1)
                {
                    // Crops are keyed by the frame IDs in the metadata, not by the job's device
                    // list.
                    List<FrameData> splitted_data = CropImage(rt_frame.Data[0], rt_frame.MetaData);
                    foreach (FrameData fd in splitted_data)
                    {
                        _parsed_image_data[key + fd.PacketID.ToString()] = fd;
                    }
                }
                else
                {
                    // The key is the connection key followed by the device ID with no separator,
                    // which is the form callers pass to GetImageData.
                    _parsed_image_data[key + job.DeviceID[0].ToString()] = rt_frame;
                }
            }
            #endregion
        } 

        #endregion
        /// <summary>
        /// Builds a 640x480 black JPEG at quality 100 with Buffering... written 40 pixels above the
        /// bottom edge.
        /// </summary>
        private void _CreateBufferingImage()
        {
            ValriRen.Utilities.UI.Graphics g = new ValriRen.Utilities.UI.Graphics();
            Bitmap img = g.CreateImage(new Size(640, 480),
                Color.Black);

            g.WriteOnImage(img, "Buffering...", 
                new Point(10, img.Height - 40), Color.White);
            _buffering_image = g.BitmapToJpegToBuffer(img, 100);
        }
        #endregion
        #endregion
        #region Cropping Related

        /// <summary>
        /// Cuts one JPEG per metadata rectangle out of the composite image, and each output's
        /// PacketID is that rectangle's frame ID. Blank metadata or no parsed rectangles returns an
        /// empty list, so nothing is stored for that grab.
        /// </summary>
        private List<FrameData> CropImage(byte[] image_data, string metadata)
        {
            List<FrameData> out_data = new List<FrameData>();

            if (!string.IsNullOrWhiteSpace(metadata))
            {
                using (MemoryStream ms = new MemoryStream(image_data))
                using (Bitmap img = new Bitmap(ms))
                {

                FrameMetaData md = ParseFrameMetaData(metadata, true);
                if (md.Frames.Count > 0)
                {
                    foreach (int key in md.Frames.Keys)
                    {
                        ValriRen.Utilities.UI.Graphics g = new ValriRen.Utilities.UI.Graphics();
                        using (Bitmap bmp = g.CreateImage(md.Frames[key].Size, Color.Green))

                        using (System.Drawing.Graphics imgGraphics = System.Drawing.Graphics.FromImage(bmp))
                        {
                            // The target bitmap is exactly the rectangle's size, and the source
                            // region is drawn at its origin at the same size.
                            imgGraphics.DrawImage(img,
                                new Rectangle(new Point(0, 0), md.Frames[key].Size),
                                md.Frames[key].X, md.Frames[key].Y,
                                md.Frames[key].Width, md.Frames[key].Height,
                                GraphicsUnit.Pixel);

                            MemoryStream ms2 = new MemoryStream();
                            bmp.Save(ms2, System.Drawing.Imaging.ImageFormat.Jpeg);

                            FrameData fd = new FrameData();
                            fd.PacketID = key; fd.Data.Add(ms2.ToArray());
                            ms2.Dispose();
                            fd.Width = md.Frames[key].Width; 
                            fd.Height = md.Frames[key].Height;

                            out_data.Add(fd);
                        }
                    }
                }
                }
            }

            return out_data;
        }

        /// <summary>
        /// Expects semicolon-separated fields: split, frame count, then one pid,x,y,width,height
        /// entry per frame. For 4;2;1,0,0,320,240;2,320,0,320,240 this gives Split 4 and FrameCount
        /// 2. It also gives frame 1 at (0,0) and frame 2 at (320,0), each 320x240.
        /// </summary>
        private FrameMetaData ParseFrameMetaData(string meta, bool parse_frame_data_also = true)
        {
            FrameMetaData ret = new FrameMetaData();

            if (!string.IsNullOrWhiteSpace(meta))
            {
                string[] s = meta.Split(';');
                // With fewer than three fields the result keeps its defaults and has no
                // rectangles.
                if (s.Length > 2)
                {
                    int temp;
                    //Split
                    if (Int32.TryParse(s[0], out temp))
                    {
                        ret.Split = temp;

                        //FrameCount
                        if (Int32.TryParse(s[1], out temp))
                        {
                            ret.FrameCount = temp;
                        }
                    }

                    // Frame entries are read only when a positive frame count parsed, and that
                    // count is not compared with the number of entries.
                    if (ret.FrameCount > 0 & parse_frame_data_also)
                    {
                        //Go Thru Image map
                        for (int i = 2; i < s.Length; i++)
                        {
                            string[] sp = s[i].Split(',');
                            // Entries without exactly five fields, or with any field that does not
                            // parse, are skipped.
                            if (sp.Length == 5)
                            {
                                if (Int32.TryParse(sp[0], out temp))
                                {
                                    int pid = temp;
                                    //X
                                    if (Int32.TryParse(sp[1], out temp))
                                    {
                                        int x = temp;
                                        //Y
                                        if (Int32.TryParse(sp[2], out temp))
                                        {
                                            int y = temp;
                                            //Width
                                            if (Int32.TryParse(sp[3], out temp))
                                            {
                                                int width = temp;
                                                //Height
                                                if (Int32.TryParse(sp[4], out temp))
                                                {
                                                    int height = temp;

                                                    Rectangle rect = new Rectangle(x, y, width, height);
                                                    // A repeated frame ID makes Add throw, which ends
                                                    // that grab in the timer callback's catch.
                                                    ret.Frames.Add(pid, rect);

                                                }
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return ret;
        }

        #endregion
        #region Structures

        private class ImageGrabJob
        {
            public string ConnectionID { get; set; }
            public List<int> DeviceID { get; set; }
            public int TransmitResolution { get; set; }
            public WCFClientHelper<IDataRequest> Client { get; set; }
            public bool Stopped { get; set; }
            public int Mode { get; set; } 
            public bool Reset { get; set; }

            public ImageGrabJob()
            {
                Stopped = false;
                Reset = false;
            }
            /// <summary>
            /// Joins client IP and port without a separator, or returns empty when there is no
            /// client. The result is the key for _job_bag, _last_camid and ActiveDeviceIDs.
            /// </summary>
            public string GetConnectionID()
            {
                if (Client != null)
                    return Client.IPAddress + Client.Port.ToString();
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Per-connection capture settings. The grab code sets the capture mode and transmit
        /// resolution in Properties, and sets DeviceID for unsplit grabs.
        /// </summary>
        private class MP4StreamDecoderSet
        {
            public int DeviceID { get; set; }
            public bool FirstConnect { get; set; }
            public int LastTransmitResolution { get; set; }
            public StreamCaptureRawM4VQueued Capture { get; set; }
            public BasicPropertyBag Properties { get; set; }
            public int Split { get; set; }
            public MP4StreamDecoderSet()
            {
                FirstConnect = true;
                LastTransmitResolution = -1;
                Split = 1;
                DeviceID = -1;
                Properties = new BasicPropertyBag();
            }
        } 

        private class FrameMetaData
        {
            public int Split { get; set; }
            public int FrameCount { get; set; }
            public Dictionary<int, Rectangle> Frames { get; set; }

            public FrameMetaData()
            {
                Frames = new Dictionary<int, Rectangle>();
            }
        }
        #endregion
    }
}
