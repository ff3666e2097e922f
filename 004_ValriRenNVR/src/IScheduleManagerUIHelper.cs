using System;
using System.Collections.Generic;

namespace ValriRen.NVR
{
    /// <summary>
    /// Contract for the schedule manager interface: list event and action names, create either by
    /// name, add or remove jobs, and list existing events.
    /// </summary>
    public interface IScheduleManagerUIHelper
    {
        List<String> GetEventNames();
        List<String> GetActionNames();
        ValriRen.NVR.ActionItems.ActionItem CreateAction(string name);
        ValriRen.NVR.EventItems.EventItem CreateEvent(string name);
        void AddJob(ValriRen.NVR.EventItems.EventItem item);
        void RemoveJob(string name);
        List<ValriRen.NVR.EventItems.EventItem> GetExistingEvents();
    }
}
