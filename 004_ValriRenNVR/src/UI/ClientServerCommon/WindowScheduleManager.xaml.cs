using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using ValriRen.NVR.EventItems;
using ValriRen.WPF.Utilities;

using ValriRen.NVR.ActionItems;
using System;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for WindowScheduleManager.xaml
    /// </summary>
    public partial class WindowScheduleManager : Window
    {
        #region PROPERTIE
        /// <summary>
        /// Helper object for the schedule manager (creates events and actions, adds and removes jobs)
        /// </summary>
        public IScheduleManagerUIHelper ScheduleManagerUIHelper{ get; set; }
        #endregion
        #region FIELD
        /// <summary>
        /// List box rows; each row wraps one EventItem that is also registered as a job through the
        /// helper.
        /// </summary>
        private ObservableCollection<ScheduledItemDataSource> _data = new ObservableCollection<ScheduledItemDataSource>();
        #endregion
        #region CONSTRUCTOR
        /// <summary>
        /// Constructor
        /// </summary>
        public WindowScheduleManager()
        {
            InitializeComponent();
            // ScheduleManagerUIHelper must be set before the window loads; every handler uses it
            // with no null check.
            this.Loaded += WindowScheduleManager_Loaded;
        }
        #endregion
        #region EVENTHANDLER
        #region SYSTEM
        /// <summary>
        /// On start up
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WindowScheduleManager_Loaded(object sender, RoutedEventArgs e)
        {
            //Data binding
            ListBoxSchedules.DataContext = _data;
            //Retrieve the known global jobs
            List<EventItem> _gjs = ScheduleManagerUIHelper.GetExistingEvents();
            //Re-populate the new jobs into datasource and add to binding
            foreach (EventItem _ei in _gjs)
            {
                // Existing jobs are only shown here, not re-added, so their schedule names are
                // kept.
                ScheduledItemDataSource _dsi = new ScheduledItemDataSource(_ei);
                _data.Add(_dsi);
            }
        }
        #endregion
        #region USERINTERFACE
        /// <summary>
        /// 'Add' button pressed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonAddSchedule_Click(object sender, RoutedEventArgs e)
        {
            // The event is chosen first; if the action is then cancelled the event is dropped and
            // nothing is registered.
            EventItem _event_item = _GetEvent();
            //If an event created
            if (_event_item != null)
            {
                //Generate action
                ActionItem _action_item = _GetAction();
                //If an action created
                if (_action_item != null)
                {
                    //Create scheduled job
                    _event_item.ActionItem = _action_item;
                    //Create datasource
                    ScheduledItemDataSource _dsi = new ScheduledItemDataSource(_event_item);
                    //Add datasource to listview
                    _AdddataSource(_dsi);
                }
                //Action was cancelled
                else
                {
                    _event_item = null;
                }
            }
        }
        /// <summary>
        /// Gets an event that needs to be activated
        /// </summary>
        /// <returns></returns>
        private EventItem _GetEvent()
        {
            // Stays null when the menu or the event's own dialog is cancelled.
            EventItem _event_item = null;
            //Get event names
            List<String> _event_names = new List<string>();
            // The menu index is used straight back into this list, so its order must match what
            // the menu shows.
            _event_names=ScheduleManagerUIHelper.GetEventNames();

            //Selection menu
            int _s = SelectionMenuHelper.ShowDialogA(this, "Select Event", -1, "Cancel",_event_names.ToArray());
            
            //If user didn't cancel menu
            if (_s != -1)
            {
                //Create event
                _event_item = ScheduleManagerUIHelper.CreateEvent((string)_event_names[_s]);

                //If event has configuration dialog
                if (_event_item.HasConfigutationDialog)
                {
                    //If user didn;t cancel dialog
                    if (!_event_item.ShowConfigurationDialog(this))
                        //Discard event
                        _event_item = null;
                }
            }
            //Event created
            return _event_item;
        }
        /// <summary>
        /// Gets an action that needs to be invoked after an event
        /// </summary>
        /// <returns></returns>
        private ActionItem _GetAction()
        {
            // Stays null when the menu or the action's own dialog is cancelled.
            ActionItem _action_item = null;
            //List of actions
            List<String> _action_names = new List<string>();

            //Get action names
            _action_names= ScheduleManagerUIHelper.GetActionNames();

            //Selection menu
            int _s = SelectionMenuHelper.ShowDialogA(this, "Select Action", -1, "Cancel",_action_names.ToArray());
            
            //If user selected an action
            if (_s != -1)
            {
                //Create action item
                _action_item = ScheduleManagerUIHelper.CreateAction((string)_action_names[_s]);

                //If action has modifyable options...
                if (_action_item.HasConfigutationDialog)
                {
                    //...and uses didn't cancel from that dialog
                    if (!_action_item.ShowConfigurationDialog(this))
                        //Discard action
                        _action_item = null;
                }
            }
            //Complete actions
            return _action_item;
        }
        /// <summary>
        /// Request to modify event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListBoxSchedules_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            //Was an event selected...
            if (ListBoxSchedules.SelectedItem != null)
            {
                //Data
                ScheduledItemDataSource _s_dsi = (ScheduledItemDataSource)ListBoxSchedules.SelectedItem;

                //Selection menu
                int _s = -1;
                // The menu returns the index of the chosen option (0 to 3) or -1 on Cancel; the
                // branches below test these indexes, so reordering the options changes what each
                // one does.
                _s = SelectionMenuHelper.ShowDialogA
                            (
                            this,
                            "Scheduled Job:" + System.Environment.NewLine + _s_dsi.Title,-1,"Cancel",
                            "Change To New Event",
                            "Modify Existing Event Properties",
                            "Change To New Action",
                            "Modify Existing Action Properties"
                            );
                //Change to new event
                if (_s == 0)
                {
                    //Get new event
                    EventItem result = _GetEvent();
                    //If one created
                    if (result != null)
                    {
                        //Transfer existing action to new event
                        result.ActionItem = _s_dsi.ActionItem;

                        // A change is applied as remove then add, so the job is registered again
                        // under a fresh schedule name.
                        _RemoveDataSource(_s_dsi);
                        _s_dsi = new ScheduledItemDataSource(result);
                        _AdddataSource(_s_dsi);
                    }
                }
                //Request is to edit existing event
                if (_s == 1)
                {
                    //If the event has options...
                    if (_s_dsi.Eventitem.HasConfigutationDialog)
                    {
                        //If event changed, we need to update
                        if (_s_dsi.Eventitem.ShowConfigurationDialog(this))
                        {
                            // The edited event keeps its object, but it is removed and added again
                            // so the scheduler picks up the new settings under a new name.
                            _RemoveDataSource(_s_dsi);
                            _s_dsi = new ScheduledItemDataSource(_s_dsi.Eventitem);
                            _AdddataSource(_s_dsi);
                        }
                    }
                    else
                        //May as well get the hint
                        SelectionMenuHelper.ShowDialogA(this, "This Event Has No Modifiable Properties",-1,"Ok");
                }
                //Request is to change action (while keeping event)
                if (_s == 2)
                {
                    //Get new action
                    ActionItem _a = _GetAction();
                    //If action is provided, (i.e. no cancel)
                    if (_a != null)
                    {
                        // The old job must be removed while it still has its old schedule name;
                        // adding renames it.
                        _RemoveDataSource(_s_dsi);

                        //Assign new action to event
                        _s_dsi.Eventitem.ActionItem = _a;

                        //Refresh data
                        _s_dsi = new ScheduledItemDataSource(_s_dsi.Eventitem);

                        _AdddataSource(_s_dsi);
                    }
                }
                //Request to modify atction options
                if (_s == 3)
                {
                    //If the action has options
                    if (_s_dsi.ActionItem.HasConfigutationDialog)
                    {
                        // The action belongs to the event, so the whole event job is registered
                        // again after the action changes.
                        if (_s_dsi.ActionItem.ShowConfigurationDialog(this))
                        {
                            _RemoveDataSource(_s_dsi);
                            _s_dsi = new ScheduledItemDataSource(_s_dsi.Eventitem);

                            _AdddataSource(_s_dsi);
                        }
                    }
                    else
                        //May as well get the hint
                        SelectionMenuHelper.ShowDialogA(this, "This Action Has No Modifiable Properties",-1,"Ok");
                }
            }
        }
        /// <summary>
        /// Add new events to TaskScheduler
        /// </summary>
        /// <param name="ds"></param>
        private void _AdddataSource(ScheduledItemDataSource ds)
        {
            //Set event schedule Name to unique id, so that the task scheduler can identify it
            ds.Eventitem.EventCheckSchedule.Name = Guid.NewGuid().ToString();
            //Add to data source
            _data.Add(ds);
            //Add to task scheduler
            ScheduleManagerUIHelper.AddJob(ds.Eventitem);
        }
        /// <summary>
        /// Removes events from TaskScheduler
        /// </summary>
        /// <param name="ds"></param>
        private void _RemoveDataSource(ScheduledItemDataSource ds)
        {
            //Remove from listbox
            _data.Remove(ds);
            //Remove from task scheduler
            ScheduleManagerUIHelper.RemoveJob(ds.Eventitem.EventCheckSchedule.Name);
        }

        /// <summary>
        /// Delete a selected event from Task Scheduler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonRemoveSchedule_Click(object sender, RoutedEventArgs e)
        {
            //Was an event selected...
            if (ListBoxSchedules.SelectedItem != null)
            {
                //Data
                ScheduledItemDataSource _s_dsi = (ScheduledItemDataSource)ListBoxSchedules.SelectedItem;
                
                //Selection menu
                int _s = -1;
                _s = SelectionMenuHelper.ShowDialogA
                            (this,
                            "Permanently Remove Selected Event?",-1,"Cancel",
                            "Yes","No"
                            );
                //Delete existing event
                if (_s == 0)
                {
                    _RemoveDataSource(_s_dsi);
                }
            }
            //No event was selected
            else
            {
                SelectionMenuHelper.ShowDialogA(this, "Select An Event",-1,"Ok");
            }
        }

        /// <summary>
        /// Close the dialog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // No DialogResult is set; each change has already been sent to the scheduler as it was
            // made.
            this.Close();
        }
        #endregion
        #endregion
    }
}
