using System;
using System.Linq;
using ValriRen.NVR.Utilities;
using System.Threading;
using ValriRen.Utilities.XML;
using Binary = ValriRen.Utilities.XML.Binary;
using ValriRen.NVR.EventItems;

namespace ValriRen.NVR.ActionItems
{
    public abstract class ActionCallback
    {
        /// <summary>
        /// 1 while a callback runs, 0 otherwise; changed atomically so overlapping timer ticks are
        /// skipped.
        /// </summary>
        private int _is_busy = 0;

        public abstract void ActionCB(object state);

        public string Name { get; set; }

        protected ActionItem GetEventAction(object state)
        {
            return GetState(state).Get<ActionItem>("action", null);
        }

        protected ActionItem GetSourceAction(object state)
        {
            return GetState(state).Get<ActionItem>("source", null);
        }

        /// <summary>
        /// A null state yields an empty bag, so lookups return their defaults instead of throwing.
        /// </summary>
        protected BasicPropertyBag GetState(object state)
        {

            BasicPropertyBag bag = new BasicPropertyBag();
            if (state != null)
                bag = (BasicPropertyBag)state;
            return bag;
        }

        /// <summary>
        /// Returns default(T), usually null, when no settings bytes are stored; callers must check.
        /// </summary>
        protected T GetSettings<T>(object state)
        {
            T retval = default(T);

            // Retrieve the settings from the state as an array of bytes.
            byte[] data = GetState(state).Get<byte[]>("settings", new byte[0]);
            if(data.Length != 0 )
            {                
                // Use the serializer tool to convert the array into the expected object type.
                Binary.Serialize serializer = new Binary.Serialize();
                retval = (T)serializer.FromArray(data);                
            }
                                           
            return retval;
        }

        protected bool CanEnterCallback()
        {
            //interlocked reads and sets the value in sequential manner
            // if value = 1, op fails since it's already been incremented
            // if value == 0, set to 1 and allow callback to occur
            return 0 == Interlocked.CompareExchange(ref _is_busy, 1, 0);
        }

        /// <summary>
        /// Must be called on every exit path after a successful CanEnterCallback, or later
        /// callbacks never run.
        /// </summary>
        protected void BeforeExitCallback()
        {
            _is_busy = 0;
        }

        /// <summary>
        /// GetSourceAction returns null when no "source" entry is present, which would throw here.
        /// </summary>
        protected void LogActionStarted(object state)
        {
            // Log a message about the action occurance.
            GetSourceAction(state).ActionLogging.Message(LoggingBase.LogActivityType.Application, "Action Started", Name + ", " + GetSourceAction(state).Title);
        }

        protected void LogEventTripped(object state)
        {
            // Log a message about the event tripping.
            GetSourceAction(state).ActionLogging.Message(LoggingBase.LogActivityType.Application, "Event Tripped", Name + ", " + GetSourceAction(state).Title);
        }
    }
}
