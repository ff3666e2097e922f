/*
 * Runs a caller-supplied action over a list of items, again and again on a timer. Start wraps the
 * list and action in a WorkGroup that is passed as the timer state. Add and Remove queue changes
 * under _sync, and each tick merges them into that list before running. Each item normally runs on
 * its own thread, with the tick waiting up to WorkItemTimeout per item. When IsWindowsXP returns
 * true, items run one after another on the timer thread instead. The timer is paused during a pass
 * and rearmed afterwards unless Stop was called. OneWorkItemDone is raised after each item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using ValriRen.Utilities.SystemTools;

namespace SiteManager.Utility
{
    /// <summary>
    /// 
    /// Multiply Do Work
    /// 
    /// </summary>
    public class ConcurrentWork<T>
    {
        /// <summary>
        /// Both are read only in Start, so a change made after Start applies from the next Start.
        /// </summary>
        public TimeSpan WorkRunInterval      { get; set; }
        public TimeSpan WorkItemTimeout      { get; set; }
        
        
        private class WorkGroup<U>
        {
            public WorkGroup()
            {
                WorkItems = new List<U>();
            }
            public List<U>  WorkItems   { get; set; }
            public Action<U> Work       { get; set; }
        
            public void Remove(U item)
            {
                WorkItems.Remove(item);
            }

        }

        private class WorkItem<U>
        {
            public U Item                               { get; set; }
            public Action<U> Work                       { get; set; }
            public ManualResetEvent WorkCompleteSignal  { get; set; }
        }
        
        private Timer          _t;
        private int            _work_run_interval;
        private int            _work_item_timeout;
        private bool           _isrunning;
        private bool           _stop_requested;
        public object          _stop_sync = new object();
        private object         _sync       = new object();
        private WorkGroup<T>   _new_work_items = new WorkGroup<T>();
        private WorkGroup<T>   _remove_work_items = new WorkGroup<T>();

        private bool _remove_all = false;
        
        /// <summary>
        /// Defaults give one pass per hour and a 30-second wait per item.
        /// </summary>
        public ConcurrentWork()
        {
            WorkRunInterval     = new TimeSpan(1, 0, 0);
            WorkItemTimeout     = new TimeSpan(0, 0, 30);
        }
        
        /// <summary>
        /// Does nothing while already running. The first pass comes one second after Start, then
        /// one every WorkRunInterval. The list passed in is used directly as the run list, so later
        /// Add and Remove calls change it.
        /// </summary>
        public void Start(List<T> work_items, Action<T> work)
        {
            if (_isrunning == false)
            {
                lock (_stop_sync)
                {
                    _stop_requested = false;
                }
                _work_run_interval  = (int)(WorkRunInterval.TotalMilliseconds);
                _work_item_timeout  = (int)(WorkItemTimeout.TotalMilliseconds);
                
                WorkGroup<T> work_group     = new WorkGroup<T>();
                work_group.WorkItems        = work_items;
                work_group.Work             = work;

                // Kept so that Add can run a new item at once with the same action Start was
                // given.
                _new_work_items.Work        = work;

                _t = new Timer(_CheckStatus, work_group, 1000, _work_run_interval);
                
                _isrunning = true;
            }
        }

        /// <summary>
        /// The item joins the run list at the next tick. With run_immediately it also starts now on
        /// its own thread, so it can run twice close together.
        /// </summary>
        public void Add(T item, bool run_immediately)
        {
            lock (_sync)
            {
                _new_work_items.WorkItems.Add(item);
            }

            if (run_immediately == true)
            {
                WorkItem<T> w = new WorkItem<T>();
                w.Item = item;
                w.Work = _new_work_items.Work;
                _DoOneWorkItemAsync(w);
            }
        }


        /// <summary>
        /// Takes effect at the next tick. List.Remove drops only the first equal item and does
        /// nothing if the item is absent.
        /// </summary>
        public void Remove(T item)
        {
            lock (_sync)
            {
                
                _remove_work_items.WorkItems.Add(item);
            }
        }

        /// <summary>
        /// Stops future ticks. A pass already in progress checks the flag before each item and then
        /// skips rearming the timer. Threads already running are not interrupted.
        /// </summary>
        public void Stop()
        {
            _StopRequest();
            if (_t != null)
            {
                _t.Change(Timeout.Infinite, Timeout.Infinite);
            }
            _isrunning = false;
        }

        private void _StopRequest()
        {
            lock (_stop_sync)
            {
                _stop_requested = true;
            }
        }
        private bool _IsStopRequested()
        {
            bool ret_val;
            lock (_stop_sync)
            {
                ret_val = _stop_requested;
            }
            return ret_val;
        }
        
        private void _CheckStatus(object state)
        {
            WorkGroup<T> work_group = (WorkGroup<T>)state;

            lock (_sync)
            {
                foreach (T w in _new_work_items.WorkItems)
                {
                    work_group.WorkItems.Add(w);
                }
                _new_work_items.WorkItems.Clear();

                // Removals are applied after additions, so an item that is added and removed in
                // the same interval never runs.
                foreach (T w in _remove_work_items.WorkItems)
                {
                    work_group.Remove(w);
                }
                _remove_work_items.WorkItems.Clear();
            }


            // Pausing here keeps a second tick from starting while this pass is still running,
            // since a pass can outlast the interval.
            _t.Change(Timeout.Infinite, Timeout.Infinite);
            {
                List<ManualResetEvent> signals = new List<ManualResetEvent>();
                for (int i = 0; i < work_group.WorkItems.Count; i++)
                {
                    if (_IsStopRequested() == true)
                    {
                        break;
                    }

                    WorkItem<T> w = new WorkItem<T>();
                    w.Item = work_group.WorkItems[i];
                    w.Work = work_group.Work;

                    // In the threaded case every item is started before any wait begins, so the
                    // items run in parallel.
                    if (ValriRen.Utilities.SystemTools.OperatingSystem.IsWindowsXP() == false)
                    {
                        w.WorkCompleteSignal = new ManualResetEvent(false);
                        _DoOneWorkItemAsync(w);
                        signals.Add(w.WorkCompleteSignal);
                    }
                    else
                    {
                        _DoOneWorkItem(w);
                    }
                }

                if (signals.Count > 0)
                {
                    List<ManualResetEvent> timedout_items = new List<ManualResetEvent>();
                    foreach (ManualResetEvent signal in signals)
                    {
                        // Waits on one signal at a time, each for up to _work_item_timeout ms, so
                        // the total wait grows with the item count. For example, three hung items
                        // with a 30 s timeout hold the tick for about 90 s. A thread that times
                        // out keeps running.
                        if (WaitHandle.WaitAll(new WaitHandle[] { signal }, _work_item_timeout) == false)
                        {
                            timedout_items.Add(signal);
                        }
                    }
                    int num_timedout = timedout_items.Count;
                    int total = signals.Count();
                    timedout_items.Clear();
                    signals.Clear();
                }

                // If Stop arrived during the pass the timer stays paused; otherwise the next pass
                // starts one interval from now.
                if (_IsStopRequested() == false)
                {
                    _t.Change(_work_run_interval, _work_run_interval);
                }
            }
        }


        private void _DoOneWorkItemAsync(WorkItem<T> work_item)
        {
            Thread runner   = new Thread(_DoOneWorkItem);
            runner.Start(work_item);
        }

        /// <summary>
        /// Runs on a worker thread or, in the sequential case, on the timer thread, so
        /// OneWorkItemDone is raised on those threads and not on the UI thread. The signal is set
        /// before the event is raised, so a waiting tick can continue while handlers run.
        /// </summary>
        private void _DoOneWorkItem(object  state)
        {
            WorkItem<T> work_item = (WorkItem<T>)state;
            work_item.Work(work_item.Item);
            if (work_item.WorkCompleteSignal != null)
            {
                work_item.WorkCompleteSignal.Set();
            }

            if (OneWorkItemDone != null)
            {
                OneWorkItemDoneEventArgs e = new OneWorkItemDoneEventArgs();
                e.WorkItem = work_item.Item;
                OneWorkItemDone(this, e);
            }
        }

        public class OneWorkItemDoneEventArgs : EventArgs
        {
            public T WorkItem { get; set; }
        }
        public event EventHandler<OneWorkItemDoneEventArgs> OneWorkItemDone;
    }
}
