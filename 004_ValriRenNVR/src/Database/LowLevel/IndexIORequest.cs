/*
 * Describes one queued index operation: the datapath, the action, its priority, and an untyped
 * State payload whose expected type depends on the action. The handler reports completion in two
 * ways. DoRequestCompleted raises RequestCompleted on a thread-pool thread. When WillWaitForResult
 * is true, SignalStopWaiting stores a result and releases a caller blocked in WaitForResult.
 * WillWaitForResult must be set to true before either waiting or signalling, because its setter
 * creates the wait handle.
 */
using System;
using System.Threading;

using ValriRen.NVR.Utilities;

namespace ValriRen.NVR.Database.LowLevel
{
    public class IndexIORequest : LoggingBase
    {
        public string DataPath { get; set; }
        public object State { get; set; }
        public RequestPriority Priority { get; set; }
        public RequestAction Action { get; set; }
        public string ID { get; set; }


        public event EventHandler<RequestCompletedEventArgs> RequestCompleted;
        /// <summary>
        /// Setting true creates a new unsignalled handle, replacing any earlier one; setting false
        /// leaves the existing handle as it is.
        /// </summary>
        public bool WillWaitForResult 
        {
            get { return _WillWaitForResult; }
            set 
            {
                _WillWaitForResult = value;
                if (_WillWaitForResult) _auto_reset = new ManualResetEvent(false);
            }
        }

        private bool _WillWaitForResult = false;

        private ManualResetEvent _auto_reset = null;
        /// <summary>
        /// Result handed to the waiter; it is replaced by SignalStopWaiting before the handle is
        /// set.
        /// </summary>
        private IOResult _wait_result = new IOResult();

        public class RequestCompletedEventArgs : EventArgs 
        {
            public String DataPath { get; set; }
            public IndexIO.DatafileInfo DataFileInformation { get; set; }
            public IOResult Result { get; set; }
            public RequestCompletedEventArgs() { }
        }

        public IndexIORequest()
        {
            Priority = RequestPriority.Normal;
            State = null;
            Action = RequestAction.Unknown;
            // The ID is the first seven characters of a new GUID string, a short tag used in log
            // messages.
            ID = Guid.NewGuid().ToString().Substring(0, 7);
        }

        public IndexIORequest(RequestAction action, RequestPriority priority, string datapath)
        {
            Priority = priority;
            Action = action;
            DataPath = datapath;
            State = null;
            ID = Guid.NewGuid().ToString().Substring(0, 7);
        }

        /// <summary>
        /// The handler call is queued to the thread pool, so subscribers don't hold up the
        /// handler's batch loop; with no subscriber nothing is queued.
        /// </summary>
        public void DoRequestCompleted(RequestCompletedEventArgs e) 
        {
            if (RequestCompleted != null)
            {
                ThreadPool.QueueUserWorkItem(
                    new WaitCallback(_DoRequestCompleted),
                    e
                );
            }
        }

        public Boolean IsRequestCompletedListening()
        {
            return RequestCompleted != null;
        }


        private void _DoRequestCompleted(object state) 
        {
            // Copies the delegate to a local so a subscriber removed between the check and the
            // call can't leave it null.
            EventHandler<RequestCompletedEventArgs> handler = RequestCompleted;
            if (handler != null) handler(this, (RequestCompletedEventArgs)state);
        }

        /// <summary>
        /// Blocks for up to the given milliseconds. When signalled, it disposes the handle and
        /// returns the result stored by SignalStopWaiting. On timeout it logs the request ID and
        /// returns a new Error result.
        /// </summary>
        public IOResult WaitForResult(int millisecondstimeout) 
        {
            IOResult r = new IOResult();
            if (_auto_reset.WaitOne(millisecondstimeout))
            {
                _auto_reset.Dispose();
                r = _wait_result;
            }
            else 
            {
                _WriteToLog(LogActivityType.Error, "WaitForResult", "IndexIORequest, Request : " + ID + ", " + this.Action.ToString() + " timed out, timeout : " + millisecondstimeout.ToString());
                r = new IOResult(IOResult.DatabaseResult.Error, "IndexIORequest, Request : " + this.Action.ToString() + " timed out, timeout : " + millisecondstimeout.ToString());
            }
            return r;
        }

        public void SignalStopWaiting(IOResult result) 
        {
            // The result is stored before the handle is set, so the woken waiter reads the new
            // value.
            _wait_result = result;
            _auto_reset.Set();
        }

    }
}
