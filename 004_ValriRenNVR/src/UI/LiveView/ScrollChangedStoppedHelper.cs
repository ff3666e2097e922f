/*
 * Raises ScrollChangeStoppedEvent once scrolling on a ScrollViewer has paused for 450 ms, turning
 * a burst of ScrollChanged events into one notification. Each ScrollChanged stores its arguments
 * and restarts a DispatcherTimer. When the timer finally ticks, it stops itself and passes the
 * last stored arguments to subscribers, with the ScrollViewer as sender.
 */
using System;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ValriRen.NVR.UI.LiveView
{
    public class ScrollChangedStoppedHelper
    {
        private ScrollChangedEventArgs _e;
        public event EventHandler<ScrollChangedEventArgs> ScrollChangeStoppedEvent;
        public bool Enabled { get; set; }
        public bool MonitorVertical { get; set; }
        public bool MonitorHorizontal { get; set; }
        

        private DispatcherTimer timer = new DispatcherTimer();
        private ScrollViewer _scroll_viewer = null;

        private double _last_vertical_offset = -999999999;
        private double _last_horizontal_offset = -999999999;

        public ScrollChangedStoppedHelper(ScrollViewer scroll_viewer)
        {
            MonitorVertical = true;
            MonitorHorizontal = true;
            Enabled = true;
            _scroll_viewer = scroll_viewer;
            // Example: changes at 0, 200 and 300 ms produce one event at about 750 ms.
            timer.Interval = new TimeSpan(0, 0, 0, 0, 450);
            timer.Tick += new EventHandler(Timer_Tick);


            scroll_viewer.ScrollChanged += new ScrollChangedEventHandler(scroll_viewer_ScrollChanged);
        }

        private void scroll_viewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Only the latest arguments are kept. Stopping before starting makes the countdown
            // restart from this change.
            _e = e;
            if (timer.IsEnabled)
                timer.Stop();
            timer.Start();
            
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Stopping here means each pause produces a single event.
            timer.Stop();
            // Suppressed when Enabled is false or when both scroll bars are Disabled.
            if (Enabled && ((_scroll_viewer.VerticalScrollBarVisibility != ScrollBarVisibility.Disabled) ||
                (_scroll_viewer.HorizontalScrollBarVisibility != ScrollBarVisibility.Disabled)))
            {
                // Copied to a local so an unsubscribe between the null check and the call cannot
                // leave a null delegate.
                EventHandler<ScrollChangedEventArgs> handler = ScrollChangeStoppedEvent;
                if (handler != null)
                {
                    handler(_scroll_viewer, _e);
                }
            }
            _last_vertical_offset = _e.VerticalOffset;
            _last_horizontal_offset = _e.HorizontalOffset;
        }
    }
}
