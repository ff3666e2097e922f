/*
 * Turns queued raw video chunks into whole frames away from the caller's thread. StreamBuildVOPAdd
 * only queues each chunk with its property bag. A 50 ms timer drains the queue, feeds each chunk
 * to an M4VSequenceParser and puts every completed frame, with that chunk's properties, on the
 * base capture queue. A started flag, set only after the parser is initialized, keeps ticks from
 * draining the queue before then. Stop clears that flag before it closes the parser.
 */
namespace ValriRen.NVR.VideoCapture
{
    using ValriRen.NVR.FFMPEG;
    using ValriRen.NVR.FFMPEG.RawVideo;
    using System;
    using System.Collections.Concurrent;
    using System.IO;

    public class StreamCaptureRawM4VQueued : ImageCaptureBase
    {
        private M4VSequenceParser _parser = new M4VSequenceParser();
        
        private ConcurrentQueue<IncomingData> _incoming_queue = new ConcurrentQueue<IncomingData>();

        System.Threading.Timer _t_incoming;

        private int _is_busy = 0;

        /// <summary>
        /// Returns true at once; the setup in _Start runs on a thread-pool thread.
        /// </summary>
        public override bool Start()
        {
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(_Start));
            return true;
        }

        private void _Start(object state)
        {
            base.Start();
            
            AlwaysGetlastImageAdded = true;

            // A timer left over from an earlier start is parked and dropped before the new one is
            // made.
            if (_t_incoming != null)
            {
                _t_incoming.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                _t_incoming = null;
            }

            if (_t_incoming == null)
                _t_incoming = new System.Threading.Timer(_t_cb, null, 50, 50);

            // A parser from an earlier run is closed before a fresh one replaces it.
            if (_parser != null)
                _parser.Close();
            _parser = new M4VSequenceParser();

            _parser.ParseTimeout = 50;
            _parser.Initialize(string.Empty);
            // Marked started last, so ticks that fire while the parser is being set up leave the
            // queue alone.
            _SetStarted();
        }

        private object _sync_started = new object();
        private bool _started = false;
        
        private void _SetStarted()
        {
            lock (_sync_started)
            {
                _started = true;
            }
        }

        private bool _GetStarted()
        {
            bool started = false;
            lock (_sync_started)
            {
                started = _started;
            }

            return started;
        }

        public void StreamBuildVOPAdd(byte[] data, Utilities.BasicPropertyBag properties)
        {
            ObjectPlaneParser parser = new ObjectPlaneParser();
            IncomingData item = new IncomingData(data, properties);

            _incoming_queue.Enqueue(item);
        }

        /// <summary>
        /// Discards queued chunks one at a time until the queue reads empty.
        /// </summary>
        public void Clear()
        {
            while (_incoming_queue.Count > 0)
            {
                IncomingData item = null;
                _incoming_queue.TryDequeue(out item);
            }
        }


        private void _t_cb(object state)
        {
            // Skips the tick while a previous one is still draining; the guard is reset only after
            // the whole drain.
            if (System.Threading.Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
            {
                bool started = _GetStarted();
                if (started)
                {
                    IncomingData item = null;
                    while (_incoming_queue.TryDequeue(out item))
                    {
                        byte[] frame = new byte[] { };
                        // A chunk that does not complete a frame produces no output; only Success
                        // results become frames.
                        FFMPEGResult result = _parser.StreamBuildVOPAdd(item.Data, out frame);

                        if (result == FFMPEGResult.Success)
                        {
                            CapturedData data = new CapturedData();
                            data.Data = new MemoryStream(frame);
                            data.Properties.Add(item.State);
                            Enqueue(data);
                            Dequeue(300);
                        }
                    }
                }

                _is_busy = 0;
            }
        }

        /// <summary>
        /// Clears the started flag so later ticks stop draining, then parks the timer and closes
        /// the parser. Any exception in these steps is swallowed.
        /// </summary>
        public override void Stop()
        {
            base.Stop();

            lock (_sync_started)
            {
                _started = false;
            }

            try
            {
                _t_incoming.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                _t_incoming = null;
                
                _parser.Close();

                _WriteToLog(LoggingBase.LogActivityType.Information, CaptureEngineKey.ToString(), "Stop() Called, FFMPEG Process Terminated.");
            }
            catch (Exception)
            { }
        }


        #region "Inner Class"

        private class IncomingData
        {
            public Utilities.BasicPropertyBag State { get; set; }
            public byte[] Data { get; set; }
            public IncomingData()
            { }
            public IncomingData(byte[] data, Utilities.BasicPropertyBag state )
            {
                Data = data;
                State = state;
            }
        }

        #endregion 
    }
}
