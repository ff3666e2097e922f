/*
 * Design-time collection holding one sample log activity, stamped with the current time, for
 * previewing log views in a designer.
 */
using static ValriRen.NVR.LoggingBase;
using System;
using System.Collections.ObjectModel;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    public class LogActivityDesignTimeData : ObservableCollection<LogActivity>
    {
        public LogActivityDesignTimeData()
        {
            LogActivity la = new LogActivity(
                "SomeClassBase",
                DateTime.Now,
                "DebugData",
                "Activity Key",
                "This is the message that will be displayed");
            this.Add(la);
        }
    }
}
