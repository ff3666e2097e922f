/*
 * Adapts an event item, with its action and schedule, for display in a scheduler list, builds a
 * readable description from them, and supplies a one-row design-time collection. The wrapper reads
 * the schedule and action from the event item once, at construction; later changes go through its
 * own properties.
 */
using ValriRen.NVR.ActionItems;
using ValriRen.NVR.ActionItems.Implementations;
using ValriRen.NVR.EventItems;
using ValriRen.NVR.EventItems.Implementations;
using ValriRen.NVR.UI.InternalScheduler;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    public class ScheduledItemDesignTimeData : ObservableCollection<ScheduledItemDataSource>
    {
        public ScheduledItemDesignTimeData()
        {
            ScheduleParameters sp = new ScheduleParameters();

            StartDateTime sd = new StartDateTime();

            sp.StartDate = sd;

            ScheduleInterval i = new ScheduleInterval();
            i.OccuranceInterval = new TimeSpan(0, 0, 10);
            sp.Interval = i;
            Recurring rt = new Recurring();
            rt.DayOfTheWeek = new Dictionary<DayOfWeek, bool>();
            rt.DayOfTheWeek.Add(DayOfWeek.Friday, true);

            sp.RecurringTime = rt;

            // The displayed row wraps a timed event item that has empty schedule parameters and a
            // RestartCaptureActionItem action.
            ScheduleTimedEventItem sda = new ScheduleTimedEventItem();
            sda.EventCheckSchedule = new ScheduleParameters();
            sda.ActionItem = new RestartCaptureActionItem();
            ScheduledItemDataSource row = new ScheduledItemDataSource(sda);

            this.Add(row);
        }
    }

    public class ScheduledItemDataSource : INotifyPropertyChanged
    {
        private ScheduleParameters _sp;
        private ActionItem _action_item;
        private EventItem _event_item;

        public string Title
        {
            get
            {
                // Falls back to the action's Name when its Title is null or empty; the setter
                // writes the Title through to the action item.
                return !string.IsNullOrEmpty(_action_item.Title) ? _action_item.Title : _action_item.Name;
            }
            set
            {
                _action_item.Title = value;
            }
        }

        public ScheduleParameters ScheduleParameters
        {
            get { return _sp; }
            set { _sp = value; }
        }

        public ActionItem ActionItem
        {
            get { return _action_item; }
            set { _action_item = value; }
        }

        public EventItem Eventitem
        {
            get { return _event_item; }
            set { _event_item = value; }
        }

        /// <summary>
        /// Built on each read as the schedule text followed by the event and action names, for
        /// example schedule text + ", Do Event : E, Then If Event Happens Run : A"; the setter
        /// keeps nothing.
        /// </summary>
        public string Description
        {
            get
            {
                string ret = string.Empty;
                if (_event_item != null)
                {
                    ret = ", Do Event : " + (!string.IsNullOrEmpty(_event_item.Title) ? _event_item.Title : _event_item.Name) + ", Then If Event Happens";
                }
                if (_action_item != null)
                {
                    ret = ret + " Run : " + (!string.IsNullOrEmpty(_action_item.Title) ? _action_item.Title : _action_item.Name);
                }
                return _sp.ToString() + ret;
            }
            set
            {
                string d = value;
            }
        }
        /// <summary>
        /// The event item must not be null, and Description needs its schedule to be non-null,
        /// while Title needs its action to be non-null.
        /// </summary>
        public ScheduledItemDataSource(EventItem event_item)
        {
            _sp = event_item.EventCheckSchedule;
            _event_item = event_item;
            _action_item = event_item.ActionItem;
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
