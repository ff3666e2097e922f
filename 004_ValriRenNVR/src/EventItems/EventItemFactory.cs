/*
 * Event factory: its override fills the shared list with four event prototypes only, so Create and
 * GetNames cover events and not actions.
 */
using ValriRen.NVR.ActionItems;
using ValriRen.NVR.EventItems.Implementations;

namespace ValriRen.NVR.EventItems
{
    public class EventItemFactory : ActionItemFactory
    {
        protected override void _MasterList()
        {
            items.Add(new ScheduleTimedEventItem());
            items.Add(new BufferOverrunEventItem());
            items.Add(new WatchForEventSignalEventItem());
            items.Add(new MotionDetectedEventItem());
        }
    }
}
