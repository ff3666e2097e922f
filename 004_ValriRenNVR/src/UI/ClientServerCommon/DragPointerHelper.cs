/*
 * Lets the user drag from one camera button to another across a shared StackPanel and reports the
 * pair of buttons. A press on a button records the start button and point. The first move shows a
 * thick, translucent green line at that point, and later moves stretch the line and shade the
 * button under its end dark grey. On release, the line's end is hit-tested against each button's
 * rectangle and DragEnd is raised with both buttons. Leaving the panel cancels the drag. The
 * line's Y values are kept relative to the bottom of the last button, so that offset is subtracted
 * when drawing and added back before hit-testing.
 */
using ValriRen.Utilities.UI.Drawing;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    public class DragPointerHelper
    {
        /// <summary>
        /// Carries the button pressed at the start of the drag and the button under the line's end
        /// at release; both may be the same button if the drag ends where it began.
        /// </summary>
        public class DragEndEventArgs : EventArgs
        {
            public Button StartButton { get; set; }
            public Button EndButton { get; set; }
            public DragEndEventArgs(Button start_button, Button end_button)
            {
                StartButton = start_button;
                EndButton = end_button;
            }
        }

        /// <summary>
        /// Raised only when a press was followed by at least one move and the release point falls
        /// inside a button's rectangle; a plain click never raises it.
        /// </summary>
        public event EventHandler<DragEndEventArgs> DragEnd;

        private StackPanel StackPanelCameraButtons;
        private Button[] _camera_buttons = null;
        /// <summary>
        /// Set by a press on a button and cleared by a release or by leaving the panel; moves are
        /// ignored unless it is set.
        /// </summary>
        private bool _leftbtn_down = false;
        private Point _init_position = new Point();
        /// <summary>
        /// Tells a drag from a click: it is set on the first move after a press, so a release
        /// without movement skips the hit test.
        /// </summary>
        private bool _mouse_move = false;
        private Line _line = new Line();
        /// <summary>
        /// Index into the button array of the button currently shaded, or -1 when none is.
        /// </summary>
        private int _last_button_entered = -1;
        /// <summary>
        /// Background of the first button, used to restore any shaded button; the constructor reads
        /// element 0, so the button array must not be empty.
        /// </summary>
        private Brush _button_original_colour = null;
        private List<System.Drawing.Rectangle> _button_rectangles = new List<System.Drawing.Rectangle>();
        private Button _start_button = null;
        private Button _end_button = null;

        public DragPointerHelper(StackPanel button_stackpanel, Button[] camera_buttons)
        {
            StackPanelCameraButtons = button_stackpanel;
            _camera_buttons = camera_buttons;

            // Setup the line that will be used as the pointer
            StackPanelCameraButtons.Children.Add(_line);
            _line.Stroke = new SolidColorBrush(Colors.Green);
            _line.StrokeStartLineCap = PenLineCap.Round;
            _line.StrokeEndLineCap = PenLineCap.Triangle;
            _line.StrokeThickness = 35;
            _line.Opacity = 0.6;
            _line.Visibility = Visibility.Hidden;

            // record the default colour
            _button_original_colour = _camera_buttons[0].Background;

            // Tunnelling preview events reach these handlers before the buttons' own bubbling
            // mouse handling runs.
            for (int i = 0; i < _camera_buttons.Length; i++)
            {
                _camera_buttons[i].PreviewMouseLeftButtonDown += StackPanelCameraButtons_MouseLeftButtonDown;
                _camera_buttons[i].PreviewMouseMove += StackPanelCameraButtons_MouseMove;
                _camera_buttons[i].PreviewMouseLeftButtonUp += StackPanelCameraButtons_MouseLeftButtonUp;
            }

            // Mouse leave is watched on the panel, not on the buttons, so moving from one button
            // to another keeps the drag alive while leaving the whole panel cancels it.
            StackPanelCameraButtons.MouseLeave += StackPanelCameraButtons_MouseLeave;
        }

        private void StackPanelCameraButtons_MouseLeave(object sender, MouseEventArgs e)
        {
            _mouse_move = false;
            _leftbtn_down = false;
            _line.Visibility = Visibility.Hidden;
            if (_last_button_entered > -1) _camera_buttons[_last_button_entered].Background = _button_original_colour;
            _last_button_entered = -1;
        }

        private void StackPanelCameraButtons_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _leftbtn_down = true;
            // Taken relative to the panel so it shares a coordinate space with the rectangles
            // built by _GetButtonRectangles.
            _init_position = e.GetPosition(StackPanelCameraButtons);
            _start_button = (Button)sender;
            _end_button = null;
        }

        private void StackPanelCameraButtons_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_leftbtn_down)
            {
                _leftbtn_down = false;

                if (_mouse_move)
                {
                    _mouse_move = false;
                    // Rectangles are rebuilt from the current layout at release; the first
                    // rectangle that contains the end point wins.
                    _button_rectangles = _GetButtonRectangles();
                    // Adds the content bottom back to Y2 to return to panel coordinates; for
                    // example, a Y2 of -120 with a content bottom of 400 gives a panel Y of 280.
                    System.Drawing.Point end_point = new System.Drawing.Point(Convert.ToInt32(_line.X2), Convert.ToInt32(_line.Y2 + _GetContentBottom(e)));
                    ValriRen.Utilities.UI.Drawing.RectangleGeometry rg = new ValriRen.Utilities.UI.Drawing.RectangleGeometry();
                    for (int i = 0; i < _button_rectangles.Count; i++)
                    {
                        if (_button_rectangles[i].Contains(end_point))
                        {
                            _end_button = _camera_buttons[i];
                            break;
                        }
                    }

                    // No event is raised when the release lands outside every button or when
                    // nothing has subscribed.
                    if (_end_button != null && DragEnd != null)
                    {
                        DragEndEventArgs ea = new DragEndEventArgs(_start_button, _end_button);
                        DragEnd(this, ea);
                    }
                }
            }

            // The line is hidden and collapsed to the origin on every release, whether or not a
            // drag took place.
            _line.Visibility = Visibility.Hidden;
            _line.X1 = 0;
            _line.X2 = 0;
            _line.Y1 = 0;
            _line.Y2 = 0;
        }

        /// <summary>
        /// Builds one integer rectangle per button, in array order, from each button's top-left
        /// corner in panel coordinates and its Width and Height rounded to whole pixels; index i in
        /// the result maps back to _camera_buttons[i].
        /// </summary>
        private List<System.Drawing.Rectangle> _GetButtonRectangles()
        {
            List<System.Drawing.Rectangle> rects = new List<System.Drawing.Rectangle>();

            for (int i = 0; i < _camera_buttons.Length; i++)
            {
                var pos = _camera_buttons[i].TransformToAncestor(StackPanelCameraButtons).Transform(new Point(0, 0));
                pos = _camera_buttons[i].TransformToAncestor(StackPanelCameraButtons).Transform(new Point(0, 0));
                System.Drawing.Size size = new System.Drawing.Size(Convert.ToInt32(_camera_buttons[i].Width), Convert.ToInt32(_camera_buttons[i].Height));
                System.Drawing.Rectangle returnme = new System.Drawing.Rectangle(new System.Drawing.Point(Convert.ToInt32(pos.X), Convert.ToInt32(pos.Y)), size);
                rects.Add(returnme);
            }
            return rects;
        }

        private void StackPanelCameraButtons_MouseMove(object sender, MouseEventArgs e)
        {
            if (_leftbtn_down)
            {
                double content_bottom = _GetContentBottom(e);
                // The first move after a press only anchors both line ends at the press point and
                // shows the line; stretching starts on the next move.
                if (!_mouse_move)
                {
                    _mouse_move = true;
                    _line.X1 = _init_position.X;
                    // Example: a press at panel Y 150, with the last button ending at 400, stores
                    // Y1 as -250.
                    _line.Y1 = _init_position.Y - content_bottom;
                    _line.X2 = _line.X1;
                    _line.Y2 = _line.Y1;
                    _line.Visibility = Visibility.Visible;
                }
                else
                {
                    var end_pos = e.GetPosition(StackPanelCameraButtons);
                    _line.X2 = end_pos.X;
                    _line.Y2 = end_pos.Y - content_bottom;

                    // Work out which camera button we are over - and set the colour to reflect this.
                    _button_rectangles = _GetButtonRectangles();
                    // Same conversion back to panel coordinates as on release, so the shading and
                    // the final hit test agree.
                    System.Drawing.Point end_point = new System.Drawing.Point(Convert.ToInt32(_line.X2), Convert.ToInt32(_line.Y2 + _GetContentBottom(e)));
                    ValriRen.Utilities.UI.Drawing.RectangleGeometry rg = new ValriRen.Utilities.UI.Drawing.RectangleGeometry();
                    for (int i = 0; i < _button_rectangles.Count; i++)
                    {
                        if (_button_rectangles[i].Contains(end_point))
                        {
                            // Shading changes only when the hovered button changes; when the end
                            // point is over no button, nothing is altered and the last shaded
                            // button stays dark grey.
                            if (_last_button_entered != i)
                            {
                                // restore the colour to what it was
                                if (_last_button_entered > -1) _camera_buttons[_last_button_entered].Background = _button_original_colour;
                                _camera_buttons[i].Background = Brushes.DarkGray;
                                _last_button_entered = i;
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the Y of the last button's bottom edge in panel coordinates, its top plus its
        /// Height; the result depends only on that button's layout.
        /// </summary>
        private double _GetContentBottom(MouseEventArgs e)
        {
            // work out where the bottom of the content is
            Point p = e.GetPosition(StackPanelCameraButtons);
            var point = _camera_buttons[_camera_buttons.Length - 1].TransformToAncestor(StackPanelCameraButtons).Transform(new Point(0, 0));
            double BottomofContent = point.Y + _camera_buttons[_camera_buttons.Length - 1].Height;
            return BottomofContent;
        }
    }

}
