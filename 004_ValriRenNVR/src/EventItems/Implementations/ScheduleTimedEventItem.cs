using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Timers;
using System.Windows;
using System.Windows.Threading;

using ValriRen.NVR.UI.InternalScheduler;
using ValriRen.Utilities.XML;
using Binary = ValriRen.Utilities.XML.Binary;

namespace ValriRen.NVR.EventItems.Implementations
{
    [Serializable]
    [DataContract]
    public class ScheduleTimedEventItem : EventItem
    {
        public ScheduleTimedEventItem()
        {
            Name = "Scheduled";
			EventCheckSchedule = new ScheduleParameters();
			HasConfigutationDialog = true;
			EventCheckScheduleModifiable = false;
        }

		/// <summary>
		/// Stores the schedule itself as the "settings" bytes, unlike the other items, which store
		/// a settings object.
		/// </summary>
		public override bool ShowConfigurationDialog(Window owner)
		{
            // If state not initialized, start new to avoid exceptions.
            if(State == null) State = new ValriRen.NVR.Utilities.BasicPropertyBag();
            

            // Check if schedule parameters is saved in state.
            string key = "settings";
			// Default parameters are used and immediately saved when nothing has been stored yet.
			ScheduleParameters savedscheduleparams = new ScheduleParameters();
			Binary.Serialize serializer = new Binary.Serialize();
			byte[] data = new byte[0];

			data = State.Get<byte[]>(key, new byte[0]);
			if(data.Length != 0 )
			{
				savedscheduleparams = (ScheduleParameters)serializer.FromArray(data);
			}
			else
			{
				// Not saved yet, add initial settings data now.
				// Save the current settings values as the "last used settings"
				State.Set(key, serializer.ToArray( savedscheduleparams));
			}


			bool retval = false;

			// Show the scheduler and get the new values based on 
			ScheduleParameters schedule =  SchedulerUI.Show(owner, savedscheduleparams);

			if(schedule != null)
			{
				// We have some new settings.
				retval = true;

				// Save the schedule settings to the state variable.
				// First capture the name of the eventcheckschedule.
				string eventcheckschedulename = EventCheckSchedule.Name;
				// Replace all the old event check schedule settings with the new.
				EventCheckSchedule = schedule;
				// Insure the name was not overwritten.
				EventCheckSchedule.Name = eventcheckschedulename;
				// Save the event check settings in the state for this item.
				data = serializer.ToArray(EventCheckSchedule);
				// Stored under the same key read above, so the next open starts from this
				// schedule.
				State.Set("settings", data);

				// Update our Display title for this item.
				Title = schedule.ToString();
			}


            return retval;
		}

    }
}
