/*
 * Base for capture engines: subclasses push frames and status messages through Enqueue into a
 * concurrent queue, and consumers pull them through GetImageOutsideLock, which wraps each item in
 * an ImageData with connection counters, resolutions and decoder statistics. Start arms a
 * one-second watchdog timer that compares the time of the last real frame against
 * InitialReconnectTimeoutSeconds before the first frame or ReconnectTimeoutSeconds after it. Once
 * that is exceeded, the watchdog calls Stop and then Start, unless an outside Stop was requested.
 * Stop empties the queue, queues a "disconnected" message and disarms the timer. Items carrying
 * "connecting" or "disconnected" are message images and never count as activity. The shared flags
 * _reconnecting, _initial_connection and _image_received decide whether a consumer sees a message
 * as connecting, disconnected or reconnecting.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace ValriRen.NVR.VideoCapture
{
    public class ImageCaptureBase : LoggingBase
    {
       
        /// <summary>
        /// FIFO of frames and message images waiting for a consumer; capture threads write it while
        /// GetImageOutsideLock, Dequeue and _Stop remove from it.
        /// </summary>
        private ConcurrentQueue<CapturedData> _image_queue = new ConcurrentQueue<CapturedData>();

        /// <summary>
        /// Watchdog timer; null means the engine is stopped, and IsRunning reports exactly that.
        /// </summary>
        private System.Threading.Timer _t_inactivity_reconnect;
        /// <summary>
        /// Year 1 is a sentinel for "no activity recorded yet"; while it holds, the watchdog never
        /// decides to reconnect.
        /// </summary>
        private DateTime _last_activity = new DateTime(1, 1, 1);
        /// <summary>
        /// Counts every watchdog restart and is never reset; it is reported plus one, so the first
        /// connection shows as attempt 1.
        /// </summary>
        private int _reconnect_attempts_all = 0;
        /// <summary>
        /// Counts restarts since the last real frame; Enqueue resets it to zero on each frame.
        /// </summary>
        private int _reconnect_attempts_sincelast = 0;

        public int CaptureEngineKey { get; set; }
        public DeviceDiscovery.CaptureDevice Device { get; set; }
        public string SourceResolution { get; set; }
        public string DecodedResolution { get; set; }
        public string FFMPEG_FPS { get; set; }
        public string ElapsedTime { get; set; }
        public string DuplicatedFrames { get; set; }
        public string Bitrate { get; set; }
        public string FramesDropped { get; set; }
        /// <summary>
        /// Seconds without a real frame before the watchdog restarts the engine; this value applies
        /// until the first frame arrives, and again after a plain disconnect.
        /// </summary>
        public int InitialReconnectTimeoutSeconds { get; set; }
        /// <summary>
        /// Inactivity limit in seconds used once a real frame has been received.
        /// </summary>
        public int ReconnectTimeoutSeconds { get; set; }

        protected string _last_error = string.Empty;
        /// <summary>
        /// When true, GetImageOutsideLock bypasses the queue and lets _GetNextImage fill the image.
        /// </summary>
        protected bool _single_call = false;
        /// <summary>
        /// Lets resolution parsing treat the first match as the source resolution and later ones as
        /// decoded; Start clears it.
        /// </summary>
        protected bool _source_res_set = false;
        /// <summary>
        /// Chooses between the initial and the regular timeout; it is cleared by the first real
        /// frame and set again by a disconnect seen outside a reconnect.
        /// </summary>
        private bool _initial_connection = true;
        /// <summary>
        /// Set by the watchdog when the timeout has passed; it makes GetImageOutsideLock relabel
        /// status messages as "reconnecting".
        /// </summary>
        private bool _reconnecting = false;
        /// <summary>
        /// True only around the watchdog's own Stop call, so _Stop can tell a restart from an
        /// ordinary stop and keep _image_received.
        /// </summary>
        private bool _reconnect_called_stop = false;
        /// <summary>
        /// True once a real frame has been enqueued; only a stop that is not a reconnect clears it.
        /// </summary>
        private bool _image_received = false;
        /// <summary>
        /// 0/1 guard taken with CompareExchange, so a timer tick that overlaps a running one
        /// returns at once instead of restarting twice.
        /// </summary>
        private int _is_busy = 0;

        private object _sync = new object();
        private Constants _constants = new Constants();

        private bool _AlwaysGetlastImageAdded = false;
        /// <summary>
        /// When set, consumers read the newest item through LastAddedCapturedData instead of taking
        /// the oldest from the queue; GetImageOutsideLock then leaves the queue itself untouched.
        /// </summary>
        protected bool AlwaysGetlastImageAdded
        {
            set { _AlwaysGetlastImageAdded = value; }
            get
            {
                return _AlwaysGetlastImageAdded;
            }
        }


        private object _sync_last_added = new object();
        private CapturedData _LastAddedCapturedData;
        /// <summary>
        /// Reading takes and clears the slot under its lock, so each added item is handed out at
        /// most once; a second read before the next Enqueue yields null, and GetImageOutsideLock
        /// then returns null.
        /// </summary>
        public CapturedData LastAddedCapturedData
        {
            get{
                CapturedData LastAdded = null;
                lock(_sync_last_added)
                    {
                        LastAdded = _LastAddedCapturedData;
                        _LastAddedCapturedData = null;
                    }
                return LastAdded;
            }
            set
            {
                lock (_sync_last_added)
                {                    
                    _LastAddedCapturedData = value;
                }
            }
        }

        private int _image_counter = 0;

        /// <summary>
        /// Writes the "connecting" text into a message image. Once _last_error holds text, the
        /// message becomes an error plus a retry notice. For example, with "Connection Failed" it
        /// reads "Connection Error : Connection Failed", a newline, then "Retrying" and the device
        /// label.
        /// </summary>
        protected void _UpdateConnectingMessage(CapturedData cd)
        {
            if (string.IsNullOrWhiteSpace(_last_error))
                cd.Properties.Set("connecting", "Connecting To " + System.Environment.NewLine + _GetConnectionMessage());
            else cd.Properties.Set("connecting", "Connection Error : " + _last_error + System.Environment.NewLine + "Retrying " + _GetConnectionMessage());
        }

        /// <summary>
        /// Watchdog tick, once per second. It decides under _sync whether the timeout has passed,
        /// then restarts under _sync_external_stop_calls so an outside Stop cannot interleave. For
        /// example, after a first frame with ReconnectTimeoutSeconds 10 and the last frame 12 s
        /// ago, 12 &gt;= 10, so Stop and then Start run.
        /// </summary>
        private void _t_inactivity_reconnect_cb(object state)
        {
            //do not spend more time on this cb if one is running....
            if (System.Threading.Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
            {
                bool isreconnecting = false;

                lock (_sync)
                {
                    if (_last_activity.Year != 1)
                    {
                        if (_initial_connection)
                            isreconnecting = System.DateTime.Now.Subtract(_last_activity).TotalSeconds >= this.InitialReconnectTimeoutSeconds;
                        else
                            isreconnecting = System.DateTime.Now.Subtract(_last_activity).TotalSeconds >= this.ReconnectTimeoutSeconds;
                    }
                    // Stored so GetImageOutsideLock labels the disconnected and connecting
                    // messages produced by this restart as reconnecting.
                    _reconnecting = isreconnecting;
                }

                // Monitor locks are reentrant, so the Stop call below can take this lock again on
                // the same thread without blocking.
                lock (_sync_external_stop_calls)
                {
                    if ((isreconnecting == true) && (_external_stop_called == false))
                    {
                        _reconnect_attempts_all++;
                        _reconnect_attempts_sincelast++;
                        _WriteToLog(LogActivityType.Information, CaptureEngineKey.ToString(), "Reconnection Attempt " + _reconnect_attempts_all.ToString());
                        // This flag brackets the Stop call so _Stop treats it as a restart and
                        // keeps _image_received.
                        _reconnect_called_stop = true;
                        Stop();
                        _reconnect_called_stop = false;
                        Start();
                    }
                }

                // Releases the busy guard; only the callback that won the CompareExchange reaches
                // this line.
                _is_busy = 0;
            }
        }

        /// <summary>
        /// Arms the timer at a 1000 ms due time and period, creating it the first time, or disarms
        /// it and drops the reference. Both happen under _sync, so IsRunning sees either the old
        /// state or the new one.
        /// </summary>
        private void _EnableActivityTimer(bool enable)
        {
            lock (_sync)
            {
                if (enable)
                {
                    if (_t_inactivity_reconnect == null)
                    {
                        _t_inactivity_reconnect = new System.Threading.Timer(new System.Threading.TimerCallback(_t_inactivity_reconnect_cb), null, 1000, 1000);
                    }
                    else _t_inactivity_reconnect.Change(1000, 1000);
                }
                else
                {
                    if (_t_inactivity_reconnect != null)
                    {
                        _t_inactivity_reconnect.Change(-1, -1);
                        _t_inactivity_reconnect = null;
                    }
                }
            }
        }

        /// <summary>
        /// Stamps the item with device and timing properties, queues it and publishes it as the
        /// newest item. A "disconnected" message first empties the queue, so it is the next thing
        /// consumers see. Only real frames refresh _last_activity, end the initial-connection phase
        /// and reset the attempts counted since the last frame.
        /// </summary>
        protected void Enqueue(CapturedData ms)
        {
            _NewImagePropertiesInsert(ms);
            ms.Properties.Set("capturemode_name", ClassName);

           if (ms.Properties.Exists("disconnected"))
            {
                CapturedData dummy_data;
                // The count is taken before the loop, so only items already present are removed;
                // items added concurrently can survive.
                int image_count = Enumerable.Count(_image_queue);
                for (int x = 0; x < image_count; x++)
                {
                    _image_queue.TryDequeue(out dummy_data);
                }
            }

            _image_queue.Enqueue(ms);
            LastAddedCapturedData = ms;
            if (!_IsMessageImage(ms.Properties))
            {
                _reconnect_attempts_sincelast = 0;
                _initial_connection = false;
                _last_activity = DateTime.Now;
                _image_received = true;
            }
        }

        private void _NewImagePropertiesInsert(CapturedData ms)
        {
            ms.Properties.Set("ipaddress", this.Device.DeviceURI.Host);
            ms.Properties.Set("elapsedtime", this.ElapsedTime);
            ms.Properties.Set("receivetime", System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff"));
            // The depth is read before this item is queued, so it counts only the items ahead of
            // it.
            ms.Properties.Set("buffercount_streamcapture", this._image_queue.Count);
        }

        /// <summary>
        /// A message image is any item carrying "connecting" or "disconnected"; everything else
        /// counts as a frame and as activity.
        /// </summary>
        private bool _IsMessageImage(Utilities.BasicPropertyBag properties)
        {
            bool is_message_image = false;
            if (is_message_image == false)
                is_message_image = properties.Exists("connecting");
            if (is_message_image == false)
                is_message_image = properties.Exists("disconnected");
            return is_message_image;
        }

        /// <summary>
        /// Removes the oldest item only when more than if_count_greater items are queued, and
        /// returns null otherwise. StreamCapture calls Dequeue(300) after each frame: at 301 items
        /// one is removed, so the depth settles at 300.
        /// </summary>
        protected CapturedData Dequeue(int if_count_greater)
        {
            CapturedData ms = null;
            if (_image_queue.Count > if_count_greater)
                _image_queue.TryDequeue(out ms);
            return ms;
        }

        /// <summary>
        /// Builds the ImageData for a consumer, or returns null when no item is available. It
        /// copies the frame data and captured properties, overlays counters, resolutions and ffmpeg
        /// statistics, and rewrites status markers according to the reconnect flags. It takes no
        /// lock of its own.
        /// </summary>
        public ImageData GetImageOutsideLock()
        {
            ImageData id = new ImageData();
            id.TimeReceived = DateTime.Now;
            id.ImageKey = this.CaptureEngineKey;
            id.Properties.Set("imagekey", CaptureEngineKey);

            
            if (!_single_call)
            {
                CapturedData cd;
             
                // Newest-item mode skips any older frames; otherwise items come out in arrival
                // order.
                if (_AlwaysGetlastImageAdded == true)
                {
                    cd = LastAddedCapturedData;
                }
             
                else _image_queue.TryDequeue(out cd);

                if (cd != null)
                {
                    // Read before the merge and written back after it, so the output carries the
                    // address stamped when the item was enqueued.
                    string ipaddress = string.Empty; //used becasue we want to maintain the reconnect ip address....
                    id.Data = cd.Data;
                    ipaddress = cd.Properties.Get("ipaddress", "NOT_SET");
                    id.Properties.Set("buffercount_capture", _image_queue.Count);
                    id.Properties.Set("elapsedtime", cd.Properties.Get<string>("elapsedtime", "NOT_SET"));
                    id.Properties.Set("count", _image_counter);
                    _image_counter++;

                    // Properties set after this merge are written last, so the counters,
                    // resolutions and statistics below sit on top of what the captured item
                    // carried.
                    id.Properties.Add(cd.Properties);

                    // Plus one so the first connection reports 1; after two watchdog restarts it
                    // reports 3.
                    id.Properties.Set(this._constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.CONNECTIONATTEMPTS_ALL, _reconnect_attempts_all + 1);
                    id.Properties.Set(this._constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.CONNECTIONATTEMPTS_SINCELAST, _reconnect_attempts_sincelast);


                    id.Properties.Set("ipaddress", ipaddress);
                    if (!string.IsNullOrEmpty(SourceResolution))
                        id.Properties.Set("resolution_source", SourceResolution);

                    if (!string.IsNullOrEmpty(DecodedResolution))
                        id.Properties.Set("resolution_decoded", DecodedResolution);


                    // A connecting message before any real frame marks a fresh connection, so the
                    // reconnect label is dropped.
                    if ((id.Properties.Exists("connecting")) && (this._image_received == false))
                    {
                        this._reconnecting = false;
                        this._WriteToLog(LogActivityType.DebugData, this.CaptureEngineKey.ToString(), "Connecting, Reconnecting:" + _reconnecting.ToString());
                    }

                    if (id.Properties.Exists("disconnected"))
                    {
                        this._WriteToLog(LogActivityType.DebugData, this.CaptureEngineKey.ToString(), "Disconnected, Reconnecting:" + _reconnecting.ToString());
                        // Before any frame, a disconnect ends reconnect labelling; if no reconnect
                        // is in progress, the next connection is treated as initial and uses
                        // InitialReconnectTimeoutSeconds.
                        if ((_reconnecting == true) && (this._image_received == false))
                            this._reconnecting = false;
                        if (_reconnecting == false)
                            this._initial_connection = true;
                    }

                    // During a reconnect, both status markers are replaced by a single
                    // "reconnecting" flag.
                    if (_reconnecting)
                    {
                        id.Properties.Remove("connecting");
                        id.Properties.Remove("disconnected");
                        id.Properties.Set("reconnecting", true);
                    }

                    if (!string.IsNullOrEmpty(FFMPEG_FPS))
                        id.Properties.Set("fps_ffmpeg", FFMPEG_FPS);

                    if (!string.IsNullOrEmpty(DuplicatedFrames))
                        id.Properties.Set("duplicatedframes_ffmpeg", DuplicatedFrames);

                    if (!string.IsNullOrEmpty(Bitrate))
                        id.Properties.Set(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.BITRATE_FROMFFMPEG, Bitrate);

                    if (!string.IsNullOrEmpty(FramesDropped))
                        id.Properties.Set("framesdropped_ffmpeg", FramesDropped);
                }
                else id = null;
            }
            else
            {
                // In single-call mode the subclass fills the image; the base _GetNextImage does
                // nothing, so only the key, time and "imagekey" remain set.
                _GetNextImage(ref id);
            }
            return id;
        }

        /// <summary>
        /// Returns exactly what GetImageOutsideLock returns, with no locking added.
        /// </summary>
        public ImageData GetImageThreadSafe()
        {
            ImageData id = null;  
            id = GetImageOutsideLock();
            return id;
        }

        /// <summary>
        /// Clears the external-stop flag, resets per-connection statistics, and stamps now as the
        /// last activity so the timeout counts from this start before arming the watchdog. It
        /// returns false; overrides report their own result.
        /// </summary>
        public virtual bool Start()
        {
            this._WriteToLog(LogActivityType.DebugData, this.CaptureEngineKey.ToString(), "ImageCaptureBase::Start() called");
            this._external_stop_called = false;

            this.SourceResolution = string.Empty;
            this.ElapsedTime = string.Empty;
            this._source_res_set = false;

            this._last_activity = System.DateTime.Now;
            this._EnableActivityTimer(true);
            return false;
        }

        /// <summary>
        /// The engine counts as running while the watchdog timer reference is set.
        /// </summary>
        public virtual bool IsRunning()
        {
            bool running = false;
            lock (_sync)
            {
                running = (_t_inactivity_reconnect != null);
            }
            return running;
        }
        /// <summary>
        /// Marks the stop as external under the lock shared with the watchdog, so a tick in
        /// progress cannot restart the engine afterwards.
        /// </summary>
        public virtual void Stop()
        {
            lock (_sync_external_stop_calls)
            {
                _external_stop_called = true;
                _Stop();
            }
        }

        private object _sync_external_stop_calls = new object();
        private bool _external_stop_called = false;
        protected bool ExternalStopCalled()
        {
            bool called = false;
            lock (_sync_external_stop_calls)
            {
                called = _external_stop_called;
            }
            return called;
        }

        /// <summary>
        /// Empties the queue, queues a disconnected message through Enqueue, which clears again and
        /// leaves activity untouched, and then disarms the watchdog. _image_received survives only
        /// when the watchdog called this as part of a restart.
        /// </summary>
        private void _Stop()
        {
            this._WriteToLog(LogActivityType.DebugData, this.CaptureEngineKey.ToString(), "ImageCaptureBase::_Stop() called");
            bool reconnect_called = false;

            CapturedData disconnected_message;
            CapturedData dummy_data;
            var count = _image_queue.Count;
            for (int x = 0; x < count; x++)
            {
                _image_queue.TryDequeue(out dummy_data);
            }

            reconnect_called = _reconnect_called_stop;

            disconnected_message = new CapturedData();
            disconnected_message.Data = null;
            disconnected_message.Properties.Set("disconnected", "Disconnected " + _GetConnectionMessage());
            this.Enqueue(disconnected_message);
            this._EnableActivityTimer(false);

            this._WriteToLog(LogActivityType.DebugData, this.CaptureEngineKey.ToString(), "Reconnect called _Stop() : " + reconnect_called.ToString());
            if (reconnect_called == false)
                this._image_received = false;
        }
        /// <summary>
        /// Label such as "Front [host:port]" when the device has a friendly name, or just
        /// "host:port" when it has none.
        /// </summary>
        protected string _GetConnectionMessage()
        {
            return (string.IsNullOrWhiteSpace(this.Device.FriendlyName) ? string.Empty : this.Device.FriendlyName + " [") + this.Device.DeviceURI.Host.ToString() + ":" + this.Device.DeviceURI.Port.ToString() + (string.IsNullOrWhiteSpace(this.Device.FriendlyName) ? string.Empty : "]");
        }

        /// <summary>
        /// Hook for single-call mode; the base version leaves the image unchanged.
        /// </summary>
        protected virtual void _GetNextImage(ref ImageData image_data)
        {
        }
        
    }
}
