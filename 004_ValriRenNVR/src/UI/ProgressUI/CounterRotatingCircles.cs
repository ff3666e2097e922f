/*
 * Builds a two-ring busy indicator directly on a caller's panel. Construction adds an outer and an
 * inner dashed ellipse, centres both on a point, scales them and starts endless rotations in
 * opposite directions, with the inner ring at half the outer's speed. Settings come from the
 * nested params class, whose constructors all start from the same defaults. The instance keeps
 * both ellipses so their colour, opacity and animation can be changed or halted later. The shapes
 * stay on the panel after Stop.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Shapes;

using System.Windows.Media.Animation;

namespace ValriRen.NVR.UI.ProgressUI
{
    public class CounterRotatingCircles
    {
        /// <summary>
        /// Input for the constructor. It is read once when the rings are created, so later changes
        /// to an instance have no effect on existing rings.
        /// </summary>
        public class CounterRotatingCirclesParams
        {
            public Panel DrawingSurface { get; set; }

            public Point CenterLocation { get; set; }

            public double Scale { get; set; }

            public double SecondsPerRotation { get; set; }

            public Brush OuterRingColour { get; set; } // the outer ring colour.

            public Brush InnerRingColour { get; set; } // the inner ring colour

            /// <summary>
            /// No constructor parameter sets this, so it stays 1.0 unless assigned before the rings
            /// are built.
            /// </summary>
            public double Opacity { get; set; }


            public CounterRotatingCirclesParams()
            {
                _Init_Defaults();
            }

            /// <summary>
            /// Opacity keeps its default here.
            /// </summary>
            public CounterRotatingCirclesParams(Panel drawing_surface, Point center_location,
                double scale, double rotation_seconds, Brush outer_ring, Brush inner_ring)
            {
                _Init_Defaults();

                DrawingSurface = drawing_surface;
                CenterLocation = center_location;
                Scale = scale;
                SecondsPerRotation = rotation_seconds;
                OuterRingColour = outer_ring;
                InnerRingColour = inner_ring;
            }

            public CounterRotatingCirclesParams(Panel drawing_surface, Point center_location)
            {
                _Init_Defaults();

                DrawingSurface = drawing_surface;
                CenterLocation = center_location;
            }

            /// <summary>
            /// Every constructor calls this first, so later assignments override these values.
            /// </summary>
            private void _Init_Defaults()
            {
                Scale = 0.6;
                SecondsPerRotation = 0.8;
                OuterRingColour = Brushes.SteelBlue;
                InnerRingColour = Brushes.Gray;
                Opacity = 1.0;
            }

        }

        /// <summary>
        /// Set together with _ellipse_inner only at the end of construction, so the two are either
        /// both null or both set. The public methods check both.
        /// </summary>
        private Ellipse _ellipse_outer = null;

        private Ellipse _ellipse_inner = null;

        public CounterRotatingCircles(CounterRotatingCirclesParams circle_params)
        {
            _CreateCounterRotatingCircles(circle_params);
        }

        private void _CreateCounterRotatingCircles(CounterRotatingCirclesParams circle_params)
        {
            // Unscaled geometry: the outer ring is 255 wide with a 35-thick stroke, and
            // stroke_diff leaves a 7-unit gap between the rings.
            double overall_width = 255.0;
            double stroke_thickness = 35.0;
            double stroke_diff = 7.0;

            Point center_location = circle_params.CenterLocation;

            Ellipse e = new Ellipse();
            e.Stroke = circle_params.OuterRingColour;
            e.Opacity = circle_params.Opacity;
            e.HorizontalAlignment = HorizontalAlignment.Left;
            e.VerticalAlignment = VerticalAlignment.Center;
            e.Width = overall_width;
            e.Height = overall_width;
            e.StrokeThickness = stroke_thickness;
            // Dash and gap lengths are multiples of the stroke thickness, so {4, 1} gives dashes
            // 140 long with gaps of 35 along the ring.
            e.StrokeDashArray = new DoubleCollection() { 4, 1 };

            // Child order matters: index 0 is the rotation and index 1 is the scale. Stop and the
            // helper methods cast by these indices.
            e.RenderTransform = new TransformGroup();
            ((TransformGroup)e.RenderTransform).Children.Add(new RotateTransform());
            ((TransformGroup)e.RenderTransform).Children.Add(new ScaleTransform());
            // A centre origin makes the ring spin and shrink about its own middle rather than its
            // top-left corner.
            e.RenderTransformOrigin = new Point(0.5, 0.5);

            // Canvas.Left and Canvas.Top take effect only when DrawingSurface is a Canvas, though
            // any Panel is accepted.
            circle_params.DrawingSurface.Children.Add(e);

            // Centres the unscaled ring: with a centre of (200,200), Left and Top are 200 − 127.5
            // = 72.5. The scale is applied at render time around the centre origin, so at the
            // default 0.6 the outer ring appears 153 wide but keeps the same centre, while layout
            // still reserves 255.
            Canvas.SetLeft(e, center_location.X - e.Width * 0.5);
            Canvas.SetTop(e, center_location.Y - e.Height * 0.5);

            // rotation
            DoubleAnimation da = new DoubleAnimation();
            da.From = 0;
            da.To = 360;
            // The outer ring takes SecondsPerRotation per turn, 0.8 seconds by default.
            da.Duration = new Duration(System.TimeSpan.FromSeconds(circle_params.SecondsPerRotation));
            da.RepeatBehavior = RepeatBehavior.Forever;

            ((RotateTransform)((TransformGroup)e.RenderTransform).Children[0]).
                BeginAnimation(RotateTransform.AngleProperty, da);

            ((ScaleTransform)((TransformGroup)e.RenderTransform).Children[1]).ScaleX = circle_params.Scale;
            ((ScaleTransform)((TransformGroup)e.RenderTransform).Children[1]).ScaleY = circle_params.Scale;

            // second ellipse

            Ellipse e2;

            e2 = new Ellipse();
            e2.Stroke = circle_params.InnerRingColour;
            e2.Opacity = circle_params.Opacity;
            e2.HorizontalAlignment = HorizontalAlignment.Left;
            e2.VerticalAlignment = VerticalAlignment.Center;
            // 255 − 2 × 35 − 7 = 178, so the inner ring sits inside the outer stroke with a small
            // gap.
            e2.Width = overall_width - stroke_thickness * 2.0 - stroke_diff;
            e2.Height = e2.Width;
            e2.StrokeThickness = stroke_thickness;
            // With a 35 stroke, dashes of 70 separated by gaps of 3.5 make the inner ring look
            // almost solid.
            e2.StrokeDashArray = new DoubleCollection() { 2, 0.1 };

            e2.RenderTransform = new TransformGroup();
            ((TransformGroup)e2.RenderTransform).Children.Add(new RotateTransform());
            ((TransformGroup)e2.RenderTransform).Children.Add(new ScaleTransform());
            e2.RenderTransformOrigin = new Point(0.5, 0.5);

            circle_params.DrawingSurface.Children.Add(e2);

            Canvas.SetLeft(e2, center_location.X - e2.Width * 0.5);
            Canvas.SetTop(e2, center_location.Y - e2.Height * 0.5);

            // rotation
            da = new DoubleAnimation();
            // Running from 360 to 0 turns the inner ring the opposite way. The doubled duration,
            // 1.6 seconds by default, halves its speed.
            da.From = 360;
            da.To = 0;
            da.Duration = new Duration(System.TimeSpan.FromSeconds(circle_params.SecondsPerRotation * 2.0));
            da.RepeatBehavior = RepeatBehavior.Forever;

            ((RotateTransform)((TransformGroup)e2.RenderTransform).Children[0]).
                BeginAnimation(RotateTransform.AngleProperty, da);

            ((ScaleTransform)((TransformGroup)e2.RenderTransform).Children[1]).ScaleX = circle_params.Scale;
            ((ScaleTransform)((TransformGroup)e2.RenderTransform).Children[1]).ScaleY = circle_params.Scale;

            // Stored only after both rings are built and animating.
            _ellipse_outer = e;
            _ellipse_inner = e2;

        }

        /// <summary>
        /// Repeats the animation and scale steps used for each ring during construction. It relies
        /// on the rotate-then-scale child order.
        /// </summary>
        private void _ApplyAnimation(Ellipse ellipse, DoubleAnimation da, double scale)
        {
            ((RotateTransform)((TransformGroup)ellipse.RenderTransform).Children[0]).
                BeginAnimation(RotateTransform.AngleProperty, da);

            ((ScaleTransform)((TransformGroup)ellipse.RenderTransform).Children[1]).ScaleX = scale;
            ((ScaleTransform)((TransformGroup)ellipse.RenderTransform).Children[1]).ScaleY = scale;
        }

        /// <summary>
        /// Mirrors the shared ring setup except for the dash pattern and adding the ring to the
        /// panel. It uses OuterRingColour for the stroke on every ring and positions by
        /// CenterLocation.
        /// </summary>
        private void _ApplyCommonParams(Ellipse ellipse, double overall_width,
            double stroke_thickness, CounterRotatingCirclesParams circle_params)
        {
            ellipse.Stroke = circle_params.OuterRingColour;
            ellipse.Opacity = circle_params.Opacity;
            ellipse.HorizontalAlignment = HorizontalAlignment.Left;
            ellipse.VerticalAlignment = VerticalAlignment.Center;
            ellipse.Width = overall_width;
            ellipse.Height = overall_width;
            ellipse.StrokeThickness = stroke_thickness;

            ellipse.RenderTransform = new TransformGroup();
            ((TransformGroup)ellipse.RenderTransform).Children.Add(new RotateTransform());
            ((TransformGroup)ellipse.RenderTransform).Children.Add(new ScaleTransform());
            ellipse.RenderTransformOrigin = new Point(0.5, 0.5);

            Canvas.SetLeft(ellipse, circle_params.CenterLocation.X - ellipse.Width * 0.5);
            Canvas.SetTop(ellipse, circle_params.CenterLocation.Y - ellipse.Height * 0.5);
        }

        /// <summary>
        /// Both rings get the same brush, so the separate outer and inner colours are not kept.
        /// </summary>
        public void ChangeColour(Brush colour)
        {
            if ((_ellipse_inner != null) && (_ellipse_outer != null))
            {
                _ellipse_outer.Stroke = colour;
                _ellipse_inner.Stroke = colour;
            }
        }

        public void ChangeOpacity(double opacity)
        {
            if ((_ellipse_inner != null) && (_ellipse_outer != null))
            {
                _ellipse_inner.Opacity = opacity;
                _ellipse_outer.Opacity = opacity;
            }
        }

        /// <summary>
        /// Passing null removes the rotation animations, so each angle returns to its base value of
        /// 0. The rings remain on the panel, and this class offers no way to restart them.
        /// </summary>
        public void Stop()
        {
            if ((_ellipse_inner != null) && (_ellipse_outer != null))
            {
                ((RotateTransform)((TransformGroup)_ellipse_inner.RenderTransform).Children[0]).BeginAnimation(RotateTransform.AngleProperty, null);
                ((RotateTransform)((TransformGroup)_ellipse_outer.RenderTransform).Children[0]).BeginAnimation(RotateTransform.AngleProperty, null);
            }
        }

    }
}
