/*
 * Spinner control that places nine dots on a circle when it loads. While it is visible, a
 * dispatcher timer turns the dots as a group by 36 degrees every 75 ms. Visibility changes start
 * and stop the timer, and unloading stops it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Shapes;

using ValriRen.WPF.Utilities;

namespace ValriRen.NVR.UI.ProgressUI
{
    public partial class CirularProgress : UserControl
    {
        private readonly DispatcherTimer animationTimer;

        public CirularProgress()
        {
            InitializeComponent();
            // ContextIdle priority lets ticks yield to input and rendering work on the UI
            // dispatcher.
            animationTimer = new DispatcherTimer(DispatcherPriority.ContextIdle, this.Dispatcher);
            animationTimer.Interval = new TimeSpan(0, 0, 0, 0, 75);
        }

        /// <summary>
        /// Each call attaches another Tick handler, so Start and Stop must alternate. Two Starts in
        /// a row would rotate 72 degrees per tick.
        /// </summary>
        private void Start()
        {
            animationTimer.Tick += new EventHandler(HandleAnimationTick);
            animationTimer.Start();
        }

        public void ChangeColour(Brush colour)
        {
            C0.Fill = colour;
            C1.Fill = colour;
            C2.Fill = colour;
            C3.Fill = colour;
            C4.Fill = colour;
            C5.Fill = colour;
            C6.Fill = colour;
            C7.Fill = colour;
            C8.Fill = colour;
        }

        public void ChangeOpacity(double opacity)
        {
            C0.Opacity = opacity;
            C1.Opacity = opacity;
            C2.Opacity = opacity;
            C3.Opacity = opacity;
            C4.Opacity = opacity;
            C5.Opacity = opacity;
            C6.Opacity = opacity;
            C7.Opacity = opacity;
            C8.Opacity = opacity;
        }

        public void Stop()
        {
            animationTimer.Stop();
            // A new delegate for the same instance method compares equal, so this removes one
            // earlier subscription.
            animationTimer.Tick -= new EventHandler(HandleAnimationTick);
        }

        private void HandleAnimationTick(object sender, EventArgs e)
        {
            // Ten ticks make a full turn, about 750 ms at the 75 ms interval. The modulo keeps the
            // angle between 0 and 324.
            SpinnerRotate.Angle = (SpinnerRotate.Angle + 36) % 360;
        }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            // The step is π/5, a tenth of a circle, so nine dots leave one empty slot that makes
            // the rotation visible. For example, C0 at angle π lands at Left 50, Top 0.
            SetPosition(C0, Math.PI, 0, 0.6283185307179586);
            SetPosition(C1, Math.PI, 1, 0.6283185307179586);
            SetPosition(C2, Math.PI, 2, 0.6283185307179586);
            SetPosition(C3, Math.PI, 3, 0.6283185307179586);
            SetPosition(C4, Math.PI, 4, 0.6283185307179586);
            SetPosition(C5, Math.PI, 5, 0.6283185307179586);
            SetPosition(C6, Math.PI, 6, 0.6283185307179586);
            SetPosition(C7, Math.PI, 7, 0.6283185307179586);
            SetPosition(C8, Math.PI, 8, 0.6283185307179586);
        }

        private void SetPosition(Ellipse ellipse, double offset, double posOffSet, double step)
        {
            // Radius 50 around (50,50), so positions span 0 to 100 on both axes. These values set
            // each dot's top-left corner.
            ellipse.SetValue(Canvas.LeftProperty, 50 + Math.Sin(offset + (posOffSet * step)) * 50);
            ellipse.SetValue(Canvas.TopProperty, 50 + Math.Cos(offset + (posOffSet * step)) * 50);
        }

        private void HandleUnloaded(object sender, RoutedEventArgs e)
        {
            Stop();
        }

        private void HandleVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool isvisible = (bool)e.NewValue;
            if (isvisible)
                Start();
            else
                Stop();
        }

    }
}
