/*
 * WatchForEventSignalEventItem is an event that fires on a named signal. Before its dialog it gets
 * the available signal names through an EventSignalActionItem and stores them in the static
 * EventWatchData, which the items source for TriggerEventItem reads to fill its dropdown. As in
 * the motion event, ModifyEventCheckSchedule must return true before the property grid is shown,
 * and a confirmed grid is read back from State to set the Title.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Timers;
using System.Windows;
using System.Windows.Threading;

using ValriRen.NVR.ActionItems.Implementations;
using ValriRen.NVR.UI.InternalScheduler;
using ValriRen.Utilities.XML;
using System.ComponentModel;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace ValriRen.NVR.EventItems.Implementations
{
    [Serializable]
    [DataContract]
    public class WatchForEventSignalEventItem : EventItem
    {
        public WatchForEventSignalEventItem()
        {
            Name = "Event Signal Watch";
            HasConfigutationDialog = true;
            EventCheckScheduleModifiable = true;
        }

        public static List<string> EventWatchData = new List<string>();

        public override bool ShowConfigurationDialog(Window owner)
        {
            // A throwaway EventSignalActionItem is made only for its name lookup; the result
            // replaces the shared static list.
            EventSignalActionItem eventname_getter = new EventSignalActionItem();
            EventWatchData = eventname_getter.GetEventSignalNames(ServerSettingAccessor);

            WatchForEventSignalEventItemSettings settings = GetSettings<WatchForEventSignalEventItemSettings>(this);

            bool outcome = ModifyEventCheckSchedule(owner, settings);

            if (outcome)
            {
                outcome = ShowConfigurationDialog<WatchForEventSignalEventItemSettings>(owner, this);

                if (outcome)
                {
                    settings = GetSettings<WatchForEventSignalEventItemSettings>(this);

                    if (settings != null)
                    {
                        // Example: TriggerEventItem "DoorOpen" gives "Watch For A Signal Named :
                        // DoorOpen"; with no name chosen the title ends after the colon.
                        Title = "Watch For A Signal Named : " + settings.TriggerEventItem;
                    }
                }
            }

            return outcome;
        }

        [Serializable]
        [DataContract]
        public class WatchForEventSignalEventItemSettings : ValriRen.NVR.ActionsEvents.EventItemSettings
        {
            public WatchForEventSignalEventItemSettings()
            { }

            [Category("Trigger Action On")]
            [DisplayName("Event Name")]
            [Description("The name of the event whose signal to watch for.")]
            [ItemsSource(typeof(EventItemListItemsSource))]    
            [DataMember]
            public string TriggerEventItem { get; set; }
        }

        public class EventItemListItemsSource : IItemsSource
        {
            public ItemCollection GetValues()
            {
                ItemCollection retval = new ItemCollection();

                List<string> aivailablenames = WatchForEventSignalEventItem.EventWatchData;

                // Copies each name in list order; an empty list gives an empty dropdown.
                for (int i = 0; i < aivailablenames.Count; i++)
                {
                    retval.Add(aivailablenames[i]);
                }
                return retval;
            }
        }
    }
}
