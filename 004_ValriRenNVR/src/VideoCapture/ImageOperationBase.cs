/*
 * One stage of a filter chain. Process queues an ImageData, and a timer started in the constructor
 * drains that queue on thread-pool callbacks, passing each item to Execute. The base Execute
 * stamps per-filter buffer and drop counts, then forwards the item to the stage set by
 * RegisterNext. Subclasses override Execute for their work and can manage the queue with
 * TryGetImage, GetLIFO, FlushQueue and _DisableTimer.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace ValriRen.NVR.VideoCapture
{
    public class ImageOperationBase : LoggingBase
    {
        private System.Threading.Timer _t;
        protected Constants _constants = new Constants();
        private ConcurrentQueue<ImageData> _queue = new ConcurrentQueue<ImageData>();
        private ConcurrentQueue<ImageData> _queue_exit = new ConcurrentQueue<ImageData>();
        private ImageOperationBase _next_filter;
        /// <summary>
        /// Per-ImageKey count of frames a subclass reported through AddFrameDropped; it is a plain
        /// Dictionary with no lock.
        /// </summary>
        private Dictionary<int, int> _frames_dropped = new Dictionary<int, int>();
        public string FilterName { get; set; }
        private int _interval = 1;
        public int BufferLimit { get; set; }
        protected CapturekeyPropertyBag ImageKeyProperties { get; set; }

        public List<Pipeline.PipelineEventType> EventsRaised { get; set; }

        /// <summary>
        /// When true, one tick drains the whole queue; when false, each tick handles at most one
        /// item.
        /// </summary>
        protected bool _always_clear_buffer = true;

        /// <summary>
        /// 0/1 guard so a tick that overlaps a running one returns immediately instead of running
        /// Execute concurrently.
        /// </summary>
        private int _is_busy = 0;
        public ImageOperationBase()
        {
            //should be high as srtreaming data can lock it up...
            BufferLimit = 160;

            ImageKeyProperties = new CapturekeyPropertyBag();

            FilterName = "NOT_SET";
            // The timer is created unarmed, then started with a 1 ms due time and period, so
            // processing begins as soon as the object exists.
            _t = new System.Threading.Timer(_t_cb);
            _t.Change(_interval, _interval);
        }

        /// <summary>
        /// Starts the key's count at zero before incrementing, so the first drop for a key records
        /// 1.
        /// </summary>
        protected void AddFrameDropped(ImageData image_data)
        {
            if (!_frames_dropped.ContainsKey(image_data.ImageKey))
                _frames_dropped[image_data.ImageKey] = 0;
            _frames_dropped[image_data.ImageKey] = _frames_dropped[image_data.ImageKey] + 1;
        }
        protected void _DisableTimer()
        {
            _t.Change(-1, -1);
        }

        private void _t_cb(object state)
        {
            //do not spend more time on this cb if one is running....
            if (System.Threading.Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
            {
                ImageData image_data = null;
                do
                {
                    if (_queue.TryDequeue(out image_data))
                    {
                        Execute(image_data);
                    }
                }
                while ((_queue.Count > 0) && _always_clear_buffer);
                _is_busy = 0;
            }
        }

        /// <summary>
        /// Discards at most the number of items present at the call, and stops early if the queue
        /// runs dry.
        /// </summary>
        protected void FlushQueue()
        {
            ImageData image_data;
            int count = _queue.Count;
            for (int x = 0; x < count; x++)
            {
                if (!_queue.TryDequeue(out image_data)) return;
            }
        }


        /// <summary>
        /// Copies the queue and returns its newest item without removing anything; returns null
        /// when the queue is empty.
        /// </summary>
        protected ImageData GetLIFO()
        {
            List<ImageData> imagedata_list = _queue.ToList();
            ImageData image_data = null;
            if (imagedata_list.Count > 0)
                image_data = imagedata_list[imagedata_list.Count - 1];
            return image_data;
        }

        /// <summary>
        /// Property names are suffixed with FilterName, so a filter named "motion" writes
        /// "buffercount_motion" and, after a drop, "framesdropped_motion".
        /// </summary>
        protected virtual void Execute(ImageData image_data)
        {
            if (_frames_dropped.ContainsKey(image_data.ImageKey))
                image_data.Properties.Set("framesdropped_" + FilterName, _frames_dropped[image_data.ImageKey]);
            image_data.Properties.Set("buffercount_" + FilterName, this._GetQueueCount());
            if (_next_filter != null)
            {
                _next_filter.Process(image_data);
            }
        }
        protected bool TryGetImage(out ImageData image_data)
        {
            image_data = null;
            bool success = _queue.TryDequeue(out image_data);
            return success;
        }
        protected int _GetQueueCount()
        {
            int z = _queue.Count;
            return z;
        }

        public void Process(ImageData image_data)
        {
            _queue.Enqueue(image_data);           
        }

        /// <summary>
        /// Only one next stage is kept; a second call replaces the first.
        /// </summary>
        public void RegisterNext(ImageOperationBase next_filter)
        {
            this._next_filter = next_filter;
        }
    }
}
