/*
 * Event item with a fixed check schedule built in its constructor.
 */
using ValriRen.NVR.UI.InternalScheduler;
using System;
using System.Runtime.Serialization;

namespace ValriRen.NVR.EventItems.Implementations
{
    [Serializable]
    [DataContract]
    public class BufferOverrunEventItem : EventItem
    {
        public BufferOverrunEventItem()
        {
            Name = "Buffer Overrun";
			EventCheckSchedule = new ScheduleParameters();
			// TimeSpan(0, 0, 1) is one second to the start, and TimeSpan(0, 5, 0) below is a
			// five-minute repeat interval.
			EventCheckSchedule.StartTimeSpan = new TimeSpan(0, 0, 1);
			EventCheckSchedule.Interval = new ScheduleInterval();
            EventCheckSchedule.Interval.OccuranceInterval = new TimeSpan(0, 5, 0);
        }
    }
}
