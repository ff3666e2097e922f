using System;
using System.Collections.Generic;
using System.Threading;

namespace ValriRen.NVR.UI.InternalScheduler
{
    public class ScheduleProcessor
    {
         private Timer _t;
        private const int TIMER_CHECK_INTERVAL = 200;
        private object _sync = new object();
        private List<SchedulerItem> _scheuled_items = new List<SchedulerItem>();
        private int _is_busy = 0;


        public ScheduleProcessor()
        {
            _t = new Timer(new TimerCallback(_t_callback));
        }

        public void Start()
        {
            Start(TIMER_CHECK_INTERVAL);
        }

        public void Start(int check_interval_milliseconds)
        {
            lock (_sync)
            {
                // A due time of 0 runs the first check at once, then every
                // check_interval_milliseconds.
                _t.Change(0, check_interval_milliseconds);
            }
        }

        public void Stop()
        {
            lock (_sync)
            {
                // -1 for both values disables the timer; a callback already running still
                // finishes.
                _t.Change(-1, -1);
            }
        }

        public void Add(SchedulerItem item)
        {
            lock (_sync)
            {
                _scheuled_items.Add(item);
            }
        }

        /// <summary>
        /// Removes only the first item with a matching ID; an unknown ID is ignored.
        /// </summary>
        public void Remove(string id)
        {
            lock (_sync)
            {
                int _index_to_remove = -1;
                for (int i = 0; i < _scheuled_items.Count; i++)
                {
                    if (_scheuled_items[i].ID == id)
                    {
                        _index_to_remove = i;
                        break;
                    }
                }

                if (_index_to_remove > -1)
                    _scheuled_items.RemoveAt(_index_to_remove);
            }
        }

        /// <summary>
        /// Timer callback method.  Process on scheduled items to see if their time is up to start.
        /// </summary>
        /// <param name="state"></param>
        private void _t_callback(object state)
        {
            //if its 0, it becomes 1 and does the if.  if its anythign else it returns
            if (System.Threading.Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
            {
                // Held for the whole pass so Add and Remove cannot change the list while it is
                // being enumerated.
                lock (_sync)
                {
                    foreach (var _item in _scheuled_items)
                    {
                        _DoScheduleCheck(_item);
                    }
                }
                // Cleared outside the lock; a timer tick that arrives while a check is running is
                // dropped rather than queued.
                _is_busy = 0;
            }
        }

        private void _DoScheduleCheck(object state)
        {
            var _item = (SchedulerItem)state;            

            List<ScheduleParameters> _schedules = _item.Schedules;

            foreach (ScheduleParameters _schedule in _schedules)
            {
                // Runs on every check, so InitialStart must do nothing after its first call.
                _schedule.InitialStart();//only runs on initial item put into the schedule.  This sets the initial start time for stuff like the interval stuff.


                bool _run_state = false;
                bool _interval_due = true;
                //if the startdate has past
                if (_schedule.StartDate.IsPast())
                {                   
                    _run_state = true;

                    //if theres an enddate, and it hasnt past
                    if (_schedule.EndDate != null)
                    {
                        if (!_schedule.EndDate.IsPast())
                            _run_state = true;
                        else
                            _run_state = false;
                    }
                  
                    //no other past events marked this item as done 
                    if (_run_state)
                    {                       
                        //if theres an interval
                        if (_schedule.Interval != null)
                        {
                            //if a last tick exists
                            if (_schedule.Interval.LastTick != null)
                            {
                                //check the interval to see if its time to do another tick
                                var _now = DateTime.Now;
                                // LastTick is set both here and when the callback fires, so the
                                // interval counts from the latest of the two.
                                var _time_that_has_past = _now.Subtract((DateTime)_schedule.Interval.LastTick);
                                _interval_due = _time_that_has_past >= _schedule.Interval.OccuranceInterval;

                                if (_interval_due)
                                    _schedule.Interval.LastTick = DateTime.Now;
                            }
                            else
                            {
                                // No tick yet, so the first check inside the window runs at once;
                                // LastTick is then set only if the trigger state fires.
                                _run_state = true;
                            }                            
                        }

                        //if no other events marked this item as done 
                        if (_run_state)
                        {//if theres recurring time                            
                            if (_schedule.RecurringTime != null)
                            {
                                // A recurring time window restricts a schedule: outside today's
                                // day or time range it never runs, whatever the date and interval
                                // checks gave.
                                _run_state = false;
                                if (_schedule.RecurringTime.IsToday())
                                    _run_state = _schedule.RecurringTime.IsWithinTime();
                            }


                        }                     
                    }
                }



                // Each schedule is flipped by its own checks, so its state does not depend on the
                // order of the item's schedules.
                bool _schedule_state_just_switched = FlipSwitch(_schedule, _run_state ? ScheduleStateSwitch.Running : ScheduleStateSwitch.Ended);

                

                // Compares against the state after FlipSwitch; a TriggerOn of Ended fires only on
                // the transition, and Running fires while that state holds, once per interval if set.
                // With an interval, Started also fires again each time the interval is due while the
                // schedule runs.
                if ((_schedule.TriggerOn == _schedule.CurrentScheduleState
                    || (_schedule.TriggerOn == ScheduleStateSwitch.Started && _schedule.CurrentScheduleState == ScheduleStateSwitch.Running && _schedule.Interval != null))
                    && (_schedule.CurrentScheduleState != ScheduleStateSwitch.Ended || _schedule_state_just_switched)
                    && (_schedule.CurrentScheduleState != ScheduleStateSwitch.Running || _interval_due))
                {                  
                    //trigger the callback
                    if (_schedule.Interval != null)
                        _schedule.Interval.LastTick = DateTime.Now;

                    // The callback runs on the thread pool so a slow job never holds _sync or
                    // delays the other items; callbacks for the same item can overlap.
                    ThreadPool.QueueUserWorkItem(_item.CallBack.Invoke, _item.Data);
                }
                   
            }
        }

        /// <summary>
        /// Advances one schedule's state: Ended goes to Started on the first Running tick, Started
        /// goes to Running on the next, and Ended is entered from any state. Returns true only on
        /// the Ended-to-Started and Running/Started-to-Ended edges.
        /// </summary>
        private bool FlipSwitch(ScheduleParameters schedule, ScheduleStateSwitch just_happened)
        {
            bool _flipped = false;

            var _real_time_state = schedule.CurrentScheduleState;

            switch (just_happened)
            {
                case ScheduleStateSwitch.Started:
                    if (_real_time_state == ScheduleStateSwitch.Ended)
                    {
                        _flipped = true;
                    }
                    _real_time_state = ScheduleStateSwitch.Started;
                    break;
                case ScheduleStateSwitch.Ended:
                    if (_real_time_state == ScheduleStateSwitch.Running || _real_time_state == ScheduleStateSwitch.Started)
                    {
                        _flipped = true;                        
                    }
                    _real_time_state = ScheduleStateSwitch.Ended;
                    break;
                case ScheduleStateSwitch.Running:
                    if (_real_time_state == ScheduleStateSwitch.Ended)
                    {
                        _flipped = true;
                        // A Running signal from Ended only reaches Started this tick, so a
                        // TriggerOn of Running fires one check interval later than a TriggerOn of
                        // Started.
                        _real_time_state = ScheduleStateSwitch.Started;
                    }
                    else if (_real_time_state == ScheduleStateSwitch.Started)
                    {
                        _real_time_state = ScheduleStateSwitch.Running;
                    }

                    break;
            }

            schedule.CurrentScheduleState = _real_time_state;
            return _flipped;
        }
    }
}
