/*
 * Provides a queue-driven processing stage: a 1 ms timer drains InputQueue and passes each item to
 * ProcessImage, which does nothing unless a subclass overrides it.
 */
using System.Collections.Concurrent;
using System.Threading;

namespace ValriRen.NVR.VideoCapture
{
    public class ImageProcessingCompartmentBase : LoggingBase
    {
        public ConcurrentQueue<ImageData> InputQueue { get; set; }
        public ConcurrentQueue<ImageData> OutputQueue { get; set; }
    
        private Timer _t;
            
        private int _is_busy = 0; 

        public ImageProcessingCompartmentBase()
        {
            InputQueue = new ConcurrentQueue<ImageData>();
            OutputQueue = new ConcurrentQueue<ImageData>();
            _t = new Timer(_t_cb);
            _t.Change(1, 1);
        }

        private void _t_cb(object state)
        {
            // Overlapping ticks skip, so items are processed on one thread at a time in queue
            // order.
            if(Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
            {
                ImageData image_data = null;

                while (InputQueue.TryDequeue(out image_data))
                    ProcessImage(image_data);

                _is_busy = 0;
            }
        }

        protected virtual void ProcessImage(ImageData image_data)
        {
            
        }
    }
}
