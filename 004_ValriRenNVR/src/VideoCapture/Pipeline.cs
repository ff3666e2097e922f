/*
 * Moves frames from capture sources through a chain of image operations. A 1 ms timer pulls images
 * from every registered source and hands each one to the first operation. RegisterOperation links
 * each newly added operation to the previous one, so the rest of the processing continues from
 * stage to stage. Sources are kept in a list guarded by a lock, with an Interlocked flag so that
 * only one timer tick works at a time. The nested PipelineEventHandler, shared by every Pipeline
 * through a static field, queues events from any thread and delivers them to subscribers on its
 * own timer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ValriRen.NVR.VideoCapture;

namespace ValriRen.NVR.VideoCapture
{
    /// <summary>
    /// Multithreaded, Atomised Pipeline . ImageData.Properties Dictionary used to store data for each stage in pipeline
    /// Use Pipeline for simple cross-threading
    /// </summary>
    public class Pipeline : ValriRen.NVR.LoggingBase
    {
        /// <summary>
        /// Static reference to event notifications
        /// Subscribe with the following code:
        /// Pipeline.PipelineEvents.AddEventSubcriber(<-event type->, <-callback function->)
        /// That it is, you will then receive event notifications as per the callback you gave above
        /// </summary>
        public static PipelineEventHandler PipelineEvents = new PipelineEventHandler();

        /// <summary>
        /// Operations in registration order; element 0 receives every image, and each element
        /// forwards to the one after it.
        /// </summary>
        private List<ImageOperationBase> _operations = new List<ImageOperationBase>();
        /// <summary>
        /// Capture sources, each with a distinct CaptureEngineKey; read and changed only under
        /// _sync_imagesource.
        /// </summary>
        private List<ImageCaptureBase> _image_capture = new List<ImageCaptureBase>();

        private bool _started = false;
        private Timer _t_imagesource = null;
        private object _sync_imagesource = new object();
        /// <summary>
        /// Set to 1 while a _Process tick is running; ticks that find it set do nothing.
        /// </summary>
        private int _is_busy_imagesource = 0;

        public Pipeline()
        {

        }

        /// <summary>
        /// Add additional operations to perform on the image
        /// </summary>
        /// <param name="operation_filter"></param>
        public void RegisterOperation(ImageOperationBase operation_filter)
        {
            _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.DebugData, "Registering filter : " + operation_filter.FilterName);
            // Operations can only be added while the pipeline is stopped; after Start they are
            // logged and dropped.
            if (!_started)
            {
                _operations.Add(operation_filter);
                if (_operations.Count>1)
                {
                    // Links the previous last operation to the new one. Example: registering A, B,
                    // C calls A.RegisterNext(B), then B.RegisterNext(C).
                    _operations[_operations.Count - 2].RegisterNext(_operations[_operations.Count-1]);
                }
            }
            else
                _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.Error, "Filter not registered, pipeline already in operation, " + operation_filter.FilterName);
        }

        /// <summary>
        /// Set The buffer limit for each stage in the pipeline. A greater buffer size results in greater image delay
        /// </summary>
        /// <param name="buffer_limit"></param>
        public void SetBufferLimit(int buffer_limit)
        {
            // The limit is never below 10, e.g. a request for 4 becomes 10. It applies only to
            // operations registered so far.
            if (buffer_limit < 10)
                buffer_limit = 10;

            foreach (ImageOperationBase op in _operations)
            {
                op.BufferLimit = buffer_limit;
            }
        }

        /// <summary>
        /// Push image into pipepline
        /// </summary>
        /// <param name="state"></param>
        private void _Push(object state)
        {
            // Requires at least one registered operation; with an empty list, indexing element 0
            // throws.
            ImageData data = (ImageData)state;

            _operations[0].Process(data);
        }

        /// <summary>
        /// Null sources and sources whose CaptureEngineKey is already present are logged and not
        /// added.
        /// </summary>
        public void AddSource(ImageCaptureBase image_capture)
        {
            if (image_capture != null)
            {
                _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.Information, "Adding new image source : " + image_capture.CaptureEngineKey);

                lock (_sync_imagesource)
                {
                    bool key_exists = false;

                    for (int i = 0; i < this._image_capture.Count; i++)
                    {
                        key_exists = _image_capture[i].CaptureEngineKey == image_capture.CaptureEngineKey;

                        if (key_exists)
                            break;
                    }

                    if (!key_exists)
                    {
                        _image_capture.Add(image_capture);
                    }
                    else
                        _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.Error, "Image source not added, key already exists : " + image_capture.CaptureEngineKey);
                }
            }
            else
                _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.Error, "Image source not added, source was null" );
        }

        /// <summary>
        /// Removes the first source with the given key; an unknown key is logged as an error and
        /// nothing changes.
        /// </summary>
        public void RemoveSource(int capture_key)
        {
            lock (_sync_imagesource)
            {
                int index_removed = -1;

                for (int index = 0; index < _image_capture.Count; index++)
                {
                    if (_image_capture[index].CaptureEngineKey == capture_key)
                    {
                        index_removed = index;
                        break;
                    }
                }

                if (index_removed > -1)
                {
                    _image_capture.RemoveAt(index_removed);

                    _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.Information, "Image source removed, id : " + capture_key.ToString());
                }
                else
                    _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.Error, "Failed to remove image , id : " + capture_key.ToString());
            }
        }

        /// <summary>
        /// Only empties the list; the sources themselves are not stopped here.
        /// </summary>
        public void RemoveAllSources()
        {
            _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.Information, "Begin remove all image sources");

            lock (_sync_imagesource)
            {
                this._image_capture.Clear();
            }
        }

        /// <summary>
        /// Adds each source in turn through the single-source overload, so null and duplicate
        /// entries are logged and skipped one by one.
        /// </summary>
        public void AddSource(List<ImageCaptureBase> image_capture)
        {
            foreach (ImageCaptureBase capture in image_capture)
            {
                AddSource(capture);
            }
        }

        /// <summary>
        /// Start the ball rolling
        /// </summary>
        public void Start()
        {
            _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.DebugData, "PipelinePump start requested.");
            if (!_started)
            {
                _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.Information, "PiplinePump Starting..");
                _started = true;
                // First tick after 30 ms, then every 1 ms. The busy flag in _Process keeps ticks
                // from overlapping.
                _t_imagesource = new Timer(_Process, null, 30, 1);

                // PipelineEvents is static, so this starts the one event dispatcher that every
                // Pipeline shares.
                PipelineEvents.Start();
            }
            else
                _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.DebugData, "PipelinePump already running.");
        }

        public void Stop()
        {
            // Change(-1, -1) suspends the timer without disposing it; a tick that is already
            // running finishes. This requires that Start has run, because _t_imagesource is
            // created there.
            _t_imagesource.Change(-1, -1);
            PipelineEvents.Stop();
            // With _started false again, operations can be registered and Start creates a new pump
            // timer.
            _started = false;
        }

        /// <summary>
        /// Pull images from each source and push them into the pipeline
        /// </summary>
        private void _Process(object state)
        {
            // CompareExchange sets the flag from 0 to 1 in one step, so at most one tick processes
            // sources at a time and overlapping ticks are skipped, not queued.
            if (Interlocked.CompareExchange(ref _is_busy_imagesource, 1, 0) == 0)
            {
                lock (_sync_imagesource)
                {
                    for (int i = 0; i < _image_capture.Count; i++)
                    {
                        ImageData data = null;

                        // Drains a source in one tick: it keeps pulling while the last image
                        // reports buffercount_capture above 0. Example: counts 2, 1, 0 push three
                        // images; a null image also ends the loop.
                        do
                        {
                            data = _image_capture[i].GetImageThreadSafe();

                            if (data != null)
                            {
                                _Push(data);
                            } 

                        } while (data != null && data.Properties.Get<int>("buffercount_capture", 0) > 0);
                    }
                }

                // Cleared only after the source lock is released, so the next tick can enter.
                _is_busy_imagesource = 0;
            }
        }

        #region PipelineEvents
        public enum PipelineEventType
        {
            MotionDetection,
            VideoLoss,
            ReconnectionAttempts
        }

        /// <summary>
        /// Pairs the event type a subscriber wants with the callback that receives each matching
        /// event's State.
        /// </summary>
        public class PipelineEventMethod
        {
            public PipelineEventType RespondToEvent { get; set; }

            public WaitCallback Callback { get; set; }

            public PipelineEventMethod(PipelineEventType respond_to, WaitCallback cb)
            {
                RespondToEvent = respond_to;
                Callback = cb;
            }
        }

        /// <summary>
        /// A queued event: its type selects subscribers, and State is passed to them unchanged.
        /// </summary>
        public class PipelineEvent
        {
            public PipelineEventType EventType { get; set; }

            public object State { get; set; }

            public PipelineEvent(PipelineEventType event_type, object state)
            {
                EventType = event_type;
                State = state;
            }
        }

        /// <summary>
        /// Collects events from any thread and delivers them in batches on a 1 ms timer.
        /// Subscribers and the queue share one lock.
        /// </summary>
        public class PipelineEventHandler
        {
            private Timer _t_events = null;
            private List<PipelineEventMethod> _event_methods = new List<PipelineEventMethod>();
            private Queue<PipelineEvent> _events = new Queue<PipelineEvent>();
            private int _is_busy_events = 0;
            private object _sync = new object();

            /// <summary>
            /// Duplicates are not checked; a callback registered twice receives each event twice.
            /// </summary>
            public void AddEventSubcriber(PipelineEventType respond_to, WaitCallback cb)
            {
                lock (_sync)
                {
                    _event_methods.Add(new PipelineEventMethod(respond_to, cb));
                }
            }

            public void RemoveEventSubscribers()
            {
                lock (_sync)
                {
                    _event_methods.Clear();
                }
            }

            public void AddEvent(PipelineEvent e)
            {
                lock (_sync)
                {
                    _events.Enqueue(e);
                }
            }

            /// <summary>
            /// Creates a new timer with a 1 ms due time and period; Stop suspends it.
            /// </summary>
            public void Start()
            {
                _t_events = new Timer(_Events);
                _t_events.Change(1, 1);
            }

            public void Stop()
            {
                _t_events.Change(-1, -1);
            }

            /// <summary>
            /// Delivers every queued event to every subscriber of that event's type, subscriber by
            /// subscriber in registration order, with events in queue order. Then it empties the
            /// queue.
            /// </summary>
            private void _Events(object state)
            {
                if (Interlocked.CompareExchange(ref _is_busy_events, 1, 0) == 0)
                {
                    // Callbacks run synchronously on the timer thread while holding _sync, so a
                    // slow callback delays delivery and blocks AddEvent on other threads.
                    lock (_sync)
                    {
                        //For each registered event call back
                        foreach (PipelineEventMethod e in _event_methods)
                        {
                            //Get all events fore the event type
                            foreach (PipelineEvent ev in _events)
                            {
                                if (e.RespondToEvent == ev.EventType)
                                {
                                    //Call back with event
                                    e.Callback.Invoke(ev.State);
                                }
                            }
                        }

                        // Events with no matching subscriber are discarded here, together with
                        // those already delivered.
                        _events.Clear();
                    }

                    // Reset after the lock is released so that the next tick can dispatch.
                    _is_busy_events = 0;
                }
            }
        }
        #endregion
    }
}
