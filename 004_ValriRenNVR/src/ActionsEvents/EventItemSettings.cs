/*
 * Base settings for event items, carrying the schedule on which an event is checked;
 * Browsable(false) hides it from the property grid.
 */
using ValriRen.NVR.UI.InternalScheduler;
using System;
using System.Runtime.Serialization;

namespace ValriRen.NVR.ActionsEvents
{
    [Serializable]
    [DataContract]
    public class EventItemSettings : ApplicationConfigurationObject
    {
        [DataMember]
        [System.ComponentModel.Browsable(false)]
        public ScheduleParameters EventCheckSchedule { get; set; }
    }
}
