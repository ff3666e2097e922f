using ValriRen.NVR.Logging;
using System;

namespace ValriRen.NVR.ActionItems
{
    // Used as a stub for a logger for those ActionItems that get declared
    // before the logger can be initialied with a reference to the Action Item.
    // Some of the ActionItem don't have ILogger because they are simply dummy items
    // in a list and not actually operable ActionItems used in an action.
    public class ActionItemLoggingShim : ILogMessaging
    {
        public void UIMessage(string message) { }
        public void UIMessage(int deviceid, string message) { }
        public void Message(LoggingBase.LogActivityType activity_type, string section, string message) { }
        public void Message(LoggingBase.LogActivityType activity_type, string category, string section, string message) { }
        public bool CancelRequest() { return false; }
    }
}
