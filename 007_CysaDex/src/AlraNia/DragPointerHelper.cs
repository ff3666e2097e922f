using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace AlraNia
{
    /// <summary>
    /// Helper class that allows a line to be dragged from one button in a stackpanel to another
    /// </summary>
    public class DragPointerHelper
    {
        /// <summary>
        /// event raised when the drag is completed normally and ends over a valid button
        /// </summary>
        public event EventHandler<DragEndEventArgs> DragEnd;
        /// <summary>
        /// Object encapsulating information about the end of a drag operation
        /// </summary>
        public class DragEndEventArgs : EventArgs
        {
            /// <summary>
            /// The start button in the drag operation
            /// </summary>
            public Button StartButton { get; set; }
            /// <summary>
            /// The end button in the drag operation
            /// </summary>
            public Button EndButton { get; set; }

            public DragEndEventArgs(Button start_button, Button end_button)
            {
                StartButton = start_button;
                EndButton = end_button;
            }
        }
        /// <summary>
        /// location to draw the drag graphics
        /// </summary>
        private StackPanel StackPanelCameraButtons;
        /// <summary>
        /// the graphic for the drag
        /// </summary>
        private Line _line = new Line();
        /// <summary>
        /// the buttoons that are the targets of the drag
        /// </summary>
        private Button[] _camera_buttons;
        /// <summary>
        /// track button up or down
        /// </summary>
        private bool _leftbtn_down;
        /// <summary>
        /// track mouse move
        /// </summary>
        private bool _mouse_move;
        /// <summary>
        /// track the start position of the drag
        /// </summary>
        private Point _init_position;
        /// <summary>
        /// the original colour of the button
        /// </summary>
        private Brush _button_original_colour;
        /// <summary>
        /// the start button of the drag
        /// </summary>
        private Button _start_button;
        /// <summary>
        /// the end button of the drag operation
        /// </summary>
        private Button _end_button;
        /// <summary>
        /// the last button to respond to a drag operation
        /// </summary>
        private int _last_button_entered = -1;
        /// <summary>
        /// list of the rectangle to respond to a drag operation
        /// </summary>
        private List<System.Drawing.Rectangle> _button_rectangles = new List<System.Drawing.Rectangle>();

        /// <summary>
        /// Constructor:
        /// Sets up event handling for each of the elements of the drag indicators
        /// </summary>
        /// <param name="button_stackpanel"></param>
        /// <param name="camera_buttons"></param>
        public DragPointerHelper(StackPanel button_stackpanel, Button[] camera_buttons)
        {
            // The line is added to the stack panel so it shares the panel's coordinate space;
            // later positions are measured against this panel.
            StackPanelCameraButtons = button_stackpanel;
            _camera_buttons = camera_buttons;
            // The line becomes the panel's last child, so in a vertical stack panel it sits below
            // the buttons; the Y offsets by the content bottom move it back up over them.
            StackPanelCameraButtons.Children.Add(_line);
            _line.Stroke = new SolidColorBrush(Colors.Green);
            _line.StrokeStartLineCap = PenLineCap.Round;
            _line.StrokeEndLineCap = PenLineCap.Triangle;
            _line.StrokeThickness = 35;
            _line.Opacity = 0.6;
            _line.Visibility = System.Windows.Visibility.Hidden;
            // Only the first button's background is stored, so any highlighted button is restored
            // to that colour, even if its own background differed.
            _button_original_colour = _camera_buttons[0].Background;
            // Preview events are used so the drag is tracked before the button handles the press
            // as a click.
            for (int i = 0; i < _camera_buttons.Length; i++)
            {
                _camera_buttons[i].PreviewMouseLeftButtonDown += new MouseButtonEventHandler(StackPanelCameraButtons_MouseLeftButtonDown);
                _camera_buttons[i].PreviewMouseMove += new MouseEventHandler(StackPanelCameraButtons_MouseMove);
                _camera_buttons[i].PreviewMouseLeftButtonUp += new MouseButtonEventHandler(StackPanelCameraButtons_MouseLeftButtonUp);
            }
            // Leaving the panel cancels the drag and clears any highlight, so no DragEnd is raised
            // for a release outside the panel.
            StackPanelCameraButtons.MouseLeave += new MouseEventHandler(StackPanelCameraButtons_MouseLeave);
        }
        /// <summary>
        /// mouse leave method
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StackPanelCameraButtons_MouseLeave(object sender, MouseEventArgs e)
        {
            _mouse_move = false;
            _leftbtn_down = false;
            _line.Visibility = System.Windows.Visibility.Hidden;
            // A value of -1 means no button is highlighted; only a valid index is restored.
            if (_last_button_entered > -1)
            {
                _camera_buttons[_last_button_entered].Background = _button_original_colour;
                _last_button_entered = -1;
            }
        }
        /// <summary>
        /// mouse down event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StackPanelCameraButtons_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // This only arms the drag; the line is not shown until the first move, so a plain
            // click never raises DragEnd.
            _leftbtn_down = true;
            _init_position = e.GetPosition(StackPanelCameraButtons);
            _start_button = sender as Button;
            // The end button is cleared for each press so a stale target from an earlier drag
            // cannot be reported.
            _end_button = null;
        }
        /// <summary>
        /// mouse up event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StackPanelCameraButtons_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_leftbtn_down)
            {
                _leftbtn_down = false;
                // A press and release with no move in between is treated as a click, not a drag.
                if (_mouse_move)
                {
                    _mouse_move = false;
                    // Rectangles are rebuilt on release because the layout may have changed since
                    // the last move.
                    _button_rectangles = _GetButtonRectangles();
                    // The line's Y is stored relative to the content bottom, so the offset is
                    // added back to test the hit in panel coordinates, for example a Y2 of -40
                    // with a content bottom of 200 tests Y 160.
                    System.Drawing.Point p = new System.Drawing.Point(Convert.ToInt32(_line.X2), Convert.ToInt32(_line.Y2 + _GetContentBottom(e)));
                    ValriRen.Utilities.UI.Drawing.RectangleGeometry r = new ValriRen.Utilities.UI.Drawing.RectangleGeometry();
                    for (int i = 0; i < _button_rectangles.Count; i++)
                    {
                        // The first rectangle containing the point wins; the index maps directly
                        // to the same position in the button array.
                        if (_button_rectangles[i].Contains(p))
                        {
                            _end_button = _camera_buttons[i];
                            break;
                        }
                    }
                    // If the release point is over no button, no event is raised and the drag ends
                    // silently.
                    if (_end_button != null)
                    {
                        // The handler is copied to a local so that an unsubscribe between the null
                        // check and the call cannot cause a null call.
                        EventHandler<DragEndEventArgs> eventHandler = DragEnd;
                        if (eventHandler != null)
                        {
                            var args = new DragEndEventArgs(_start_button, _end_button);
                            eventHandler(this, args);
                        }
                    }
                }
            }
            // The line is hidden and zeroed on every release, whether or not a drag happened, so
            // the next drag starts from a clean state.
            _line.Visibility = System.Windows.Visibility.Hidden;
            _line.X1 = 0;
            _line.X2 = 0;
            _line.Y1 = 0;
            _line.Y2 = 0;
        }
        /// <summary>
        /// get the camera button rectangles
        /// </summary>
        private List<System.Drawing.Rectangle> _GetButtonRectangles()
        {
            List<System.Drawing.Rectangle> rectangles = new List<System.Drawing.Rectangle>();
            for (int i = 0; i < _camera_buttons.Length; i++)
            {
                // Each rectangle is the button's top left point in panel coordinates plus its
                // Width and Height, rounded to whole pixels.
                Point bpp = _camera_buttons[i].TransformToAncestor(StackPanelCameraButtons).Transform(new Point(0, 0));
                bpp = _camera_buttons[i].TransformToAncestor(StackPanelCameraButtons).Transform(new Point(0, 0));
                // Width and Height must be set explicitly; an unset size is NaN and cannot be
                // converted to an integer.
                var s = new System.Drawing.Size(Convert.ToInt32(_camera_buttons[i].Width), Convert.ToInt32(_camera_buttons[i].Height));
                System.Drawing.Rectangle r = new System.Drawing.Rectangle(new System.Drawing.Point(Convert.ToInt32(bpp.X), Convert.ToInt32(bpp.Y)), s);
                rectangles.Add(r);
            }
            return rectangles;
        }
        /// <summary>
        /// mouse move event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StackPanelCameraButtons_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves are ignored unless a press on a button armed the drag.
            if (_leftbtn_down)
            {
                double content_bottom = _GetContentBottom(e);
                // The first move after a press only anchors both ends of the line at the press
                // point and shows it; the pointer position is used from the next move on.
                if (!_mouse_move)
                {
                    _mouse_move = true;
                    _line.X1 = _init_position.X;
                    // The press point is shifted up by the content bottom so the line is drawn
                    // over the buttons rather than below them.
                    _line.Y1 = _init_position.Y - content_bottom;
                    _line.X2 = _line.X1;
                    _line.Y2 = _line.Y1;
                    _line.Visibility = System.Windows.Visibility.Visible;
                    return;
                }
                Point pp = e.GetPosition(StackPanelCameraButtons);
                _line.X2 = pp.X;
                _line.Y2 = pp.Y - content_bottom;
                _button_rectangles = _GetButtonRectangles();
                System.Drawing.Point p = new System.Drawing.Point(Convert.ToInt32(_line.X2), Convert.ToInt32(_line.Y2 + _GetContentBottom(e)));
                ValriRen.Utilities.UI.Drawing.RectangleGeometry r = new ValriRen.Utilities.UI.Drawing.RectangleGeometry();
                for (int i = 0; i < _button_rectangles.Count; i++)
                {
                    if (_button_rectangles[i].Contains(p))
                    {
                        // If the pointer is still over the button already highlighted, nothing
                        // changes, which avoids resetting the background on every move.
                        if (_last_button_entered == i)
                        {
                            break;
                        }
                        // The previous highlight is restored before a new one is set, so at most
                        // one button is dark grey at a time.
                        if (_last_button_entered > -1)
                        {
                            _camera_buttons[_last_button_entered].Background = _button_original_colour;
                        }
                        _camera_buttons[i].Background = Brushes.DarkGray;
                        _last_button_entered = i;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// gets the bottom coordinate of the desired area for drag displays
        /// </summary>
        /// <param name="e"></param>
        private double _GetContentBottom(MouseEventArgs e)
        {
            e.GetPosition(StackPanelCameraButtons);
            // The last button is taken as the lowest one, so its top plus its Height gives the
            // bottom of the button area; this needs at least one button.
            Point pb = _camera_buttons[_camera_buttons.Length - 1].TransformToAncestor(StackPanelCameraButtons).Transform(new Point(0, 0));
            return pb.Y + _camera_buttons[_camera_buttons.Length - 1].Height;
        }
    }
}
