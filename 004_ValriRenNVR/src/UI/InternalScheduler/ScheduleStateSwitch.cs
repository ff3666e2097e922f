/*
 * Names three schedule states: started, ended and running.
 */
namespace ValriRen.NVR.UI.InternalScheduler
{
    public enum ScheduleStateSwitch
    {
        Started,
        Ended,
        Running
    }
}
