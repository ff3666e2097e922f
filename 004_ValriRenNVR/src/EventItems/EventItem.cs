/*
 * An action item that wraps another ActionItem together with a schedule for checking the event,
 * which by default runs every second. ModifyEventCheckSchedule lets the user switch between that
 * default and a custom schedule, and it keeps this item and the given settings object in step.
 * When run, the item records itself and the wrapped action in the state bag, then hands over to
 * the base action.
 */
using ValriRen.NVR.ActionItems;
using ValriRen.NVR.ActionsEvents;
using ValriRen.NVR.UI.InternalScheduler;
using System;
using System.Runtime.Serialization;
using System.Timers;
using System.Windows;

namespace ValriRen.NVR.EventItems
{
    [Serializable]
    [DataContract]
    public class EventItem : ActionItem
    {
        #region Properties
        [DataMember]
        public ScheduleParameters EventCheckSchedule { get; set; }

        [DataMember]
        public ActionItem ActionItem { get; set; }
        /// <summary>
        /// This property is not a DataMember, so data-contract serialization does not write it.
        /// </summary>
        public bool EventCheckScheduleModifiable { get; set; }
        #endregion

        #region Constructors/Destructor
        public EventItem()
        {
            _SetDefaulRunSchedule();
        }

        void _SetDefaulRunSchedule()
        {
            this.EventCheckSchedule = new ScheduleParameters();
            this.EventCheckSchedule.Interval = new ScheduleInterval();
            EventCheckSchedule.Interval.OccuranceInterval = new TimeSpan(0, 0, 1);
        }
        #endregion

        #region ActionsEvents implementation
        /// <summary>
        /// The state must be a BasicPropertyBag or the cast throws, and ActionItem must be set
        /// before its State is written.
        /// </summary>
        public override void DoAction(object state)
        {
            ((Utilities.BasicPropertyBag)state).Set("action", this.ActionItem);
            ((Utilities.BasicPropertyBag)state).Set("source", this);

            this.ActionItem.State.Set("source", this.ActionItem);

            if (String.IsNullOrEmpty(this.Title)) this.Title = "Title Not Set";

            base.DoAction(state);
        }

        /// <summary>
        /// Returns true when the schedule was changed or cannot be modified, and false when the
        /// user backs out of either menu.
        /// </summary>
        public bool ModifyEventCheckSchedule(Window owner, EventItemSettings settings)
        {
            int selection = -1;
            if (EventCheckScheduleModifiable)
            {
                string currentText = "(Currently Selected)";
                selection = ValriRen.NVR.UI.SelectionMenuHelper.ShowDialogA(
                                owner,
                                "Select One"
                                , -1
                                , "Cancel"
                                , "This Event runs all the time. " + ((settings.EventCheckSchedule == null) ? currentText : String.Empty)
                                , "This Event runs at specific times. " + ((settings.EventCheckSchedule != null) ? currentText : String.Empty)
                            );

                if (selection != -1)
                {
                    // A null schedule in settings stands for "runs all the time", which is also
                    // how the menu marks the current choice. This item goes back to the one-second
                    // default.
                    if (selection == 0)
                    {
                        settings.EventCheckSchedule = null;
                        _SetDefaulRunSchedule();
                    }

                    if (selection == 1)
                    {
                        ScheduleParameters parms = SchedulerUI.Show(owner, settings.EventCheckSchedule);
                        if (parms != null)
                        {
                            // The new schedule keeps the old one's name.
                            parms.Name = this.EventCheckSchedule.Name;
                            settings.EventCheckSchedule = parms;
                            this.EventCheckSchedule = parms;
                        }
                        else
                            selection = -1;
                    }

                    if (selection != -1)
                        SetSettings<EventItemSettings>(this, settings);
                }
            }
            else
                selection = 0;

            return (selection != -1);
        }
        #endregion
    }
}
