using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace ValriRen.Utilities.UI
{
    /// <summary>
    /// RubberBandReversableFrame class
    /// This class uses the ControlPaint class to draw a rubber band/reversable
    /// frame in a container control on screen as you drag the rectangle while
    /// holding down the mouse. This has a visual feedback loop.
    /// </summary>
    public class RubberBandReversableFrame
    {
        #region member variables
        /// <summary>
        /// We will use the inset mouse down coordinates as orgin to our drawn
        /// rectangle
        /// </summary>
        private Point _original_point = new Point();

        /// <summary>
        /// the reversable rectangle last point.
        /// </summary>
        private Point _last_point = new Point();

        /// <summary>
        /// state check for the mouse
        /// </summary>
        private bool _have_mouse;

        /// <summary>
        /// container control we are monitoring.
        /// </summary>
        private Control _container; 
        #endregion member variables


        #region Constructors
        /// <summary>
        /// basic constructor save the control passed as our container control
        /// and set up the move and other events.
        /// </summary>
        /// <param name="container">the form or other container control in use</param>
        public RubberBandReversableFrame(Control container)
        {
            // The container is used both for hit testing in client coordinates and for converting
            // points to screen coordinates when the frame is drawn.
            _container = container;

            // Down sets the origin and clears the last point, move draws and redraws the frame,
            // and up erases it and reports it. Each handler relies on the state the previous one
            // left.
            _container.MouseDown += new MouseEventHandler(container_MouseDown);
            _container.MouseUp += new MouseEventHandler(container_MouseUp);
            _container.MouseMove += new MouseEventHandler(container_MouseMove);
        }
        #endregion Constructors


        #region internal events
        /// <summary>
        /// container mouse move event handler
        /// </summary>
        /// <param name="sender">container control</param>
        /// <param name="e">mouse event parameters</param>
        private void container_MouseMove(object sender, MouseEventArgs e)
        {
            // The event gives client coordinates of the container, the same space as
            // ClientRectangle below.
            Point currentPoint = new Point(e.X,e.Y);

            // are we drawing a new frame
            // and do we still have the mouse
            if (_have_mouse)
            {
                // is the mouse 
                // in the container client rectangle
                if (_container.ClientRectangle.Contains(currentPoint))
                {
                    // if we are not on our first drawn frame
                    if(_last_point.X != -1)
                    {
                        // erase the last one with the same rectangle
                        MyDrawReversibleRectangle(this._original_point, this._last_point);
                    }
                    
                    // save the last point
                    this._last_point = currentPoint;

                    // and redraw the frame
                    MyDrawReversibleRectangle(this._original_point, currentPoint);
                }
            }

             
        }
        /// <summary>
        /// container mouse up event handler
        /// </summary>
        /// <param name="sender">container control</param>
        /// <param name="e">mouse up event arguments</param>
        void container_MouseUp(object sender, MouseEventArgs e)
        {
            // turn off mouse state
            bool hadMouse = _have_mouse;
            _have_mouse = false;

            // X is -1 only when no frame was drawn since mouse down. Moves outside the client
            // rectangle are never stored, so a real stored X is never negative. A click without a
            // drag erases nothing and raises no event.
            if (hadMouse && this._last_point.X != -1)
            {
                Point lbUp = new Point(e.X, e.Y);
                // The size can be negative when dragging up or left. For example, origin (50,40)
                // and last point (20,10) give size (-30,-30), which is normalized below. The
                // rectangle ends at the last point drawn inside the client area, not at the mouse
                // up position.
                Size sz = new Size((this._last_point.X - this._original_point.X),
                                   (this._last_point.Y - this._original_point.Y));

                Rectangle rect = new Rectangle(this._original_point,sz);

                // Hide the last one that we had drawn
                // while dragging the mouse
                this.MyDrawReversibleRectangle(this._original_point, this._last_point);
                
                // Normalize the final rectangle 
                // that we will hand off to the caller
                rect = this.ReverseBackwardDrawnRectangle(rect);

                // if we have delegate then call it.
                if (RubberBandDrawCompleted != null)
                {
                    RubberBandEventArgs rb = new RubberBandEventArgs(rect); 
                    rb.BandRectangle = rect;
                    RubberBandDrawCompleted(this, rb);
                }
            }
        }
        /// <summary>
        /// container mouse down event handler
        /// </summary>
        /// <param name="sender">container control</param>
        /// <param name="e">mouse down event args</param>
        void container_MouseDown(object sender, MouseEventArgs e)
        {
            // Any mouse button starts a band, since the button is not checked.
            this._have_mouse = true;

            // set the rectangle inital point
            _original_point.X = e.X;
            _original_point.Y = e.Y;

            // mark the rectangle as not been
            // drawn as yet.
            _last_point.X = -1;
            // -1 is the "nothing drawn yet" marker read by the move and up handlers.
            _last_point.Y = -1;

        }
        #endregion internal events

        #region helpers
        /// <summary>
        /// function that takes 2 points and converts them into a visible
        /// rectangle on screen as we drag the mouse, reversing the last drawn for
        /// the effect of a drag feedback loop.
        /// </summary>
        /// <param name="point1">first point from mouse down</param>
        /// <param name="point2">second point of mouse drag</param>
        private void MyDrawReversibleRectangle(Point point1, Point point2)
        {
            // DrawReversibleFrame inverts screen pixels, so drawing the same rectangle a second
            // time restores them. That is why a move first redraws the previous frame before
            // drawing the new one.
            Rectangle rect = new Rectangle();

            // translate points from control to screen dimensions
            point1 = _container.PointToScreen(point1);
            // DrawReversibleFrame works in screen coordinates, so both points are converted from
            // container client coordinates.
            point2 = _container.PointToScreen(point2);

            // set up the rectangle points needed by DrawReversibleFrame
            if (point1.X < point2.X)
            {
                // Left/top and a non-negative width and height are taken whichever way the mouse
                // was dragged.
                rect.X = point1.X;
                rect.Width = point2.X - point1.X;
            }
            else
            {
                rect.X = point2.X;
                rect.Width = point1.X - point2.X;
            }
            if (point1.Y < point2.Y)
            {
                rect.Y = point1.Y;
                rect.Height = point2.Y - point1.Y;
            }
            else
            {
                rect.Y = point2.Y;
                rect.Height = point1.Y - point2.Y;
            }


            // Call ControlPaint to draw the rectangle
            ControlPaint.DrawReversibleFrame(rect,
                                   Color.Black,
                                   FrameStyle.Thick); 
        }


        /// <summary>
        /// function to reposition a backward drawn rectangle.  This can
        /// happen if the mouse was clicked down and the cursor was moved
        /// to a higher, left point on screen, the height and/or width will
        /// be negative, this function will reposition the rectangle
        /// relative to it's left,top point when mouse was pressed at 
        /// 0 height and 0 width, before it was logically "reversed".
        /// </summary>
        /// <param name="rect">rectangle to check</param>
        /// <returns>rectangle that has correct width, height, x & y values</returns>
        private Rectangle ReverseBackwardDrawnRectangle(Rectangle rect)
        {
            // For example, Y=40 with Height=-30 becomes Y=10 with Height=30. Positive sizes pass
            // through unchanged.
            if (rect.Height < 0 || rect.Width < 0)
            {
                if (rect.Height < 0)
                {
                    rect.Y = rect.Y + rect.Height;
                    rect.Height = (int)System.Math.Abs(rect.Height);
                }
                if (rect.Width < 0)
                {
                    rect.X = rect.X + rect.Width;
                    rect.Width = (int)System.Math.Abs(rect.Width);
                }
            }
            return rect;
        }

        #endregion 
 
        #region events
        /// <summary>
        /// our RubberBandDrawCompleted event delegate
        /// fired after we mouse up from the completed drag
        /// that caused the visible reversable frame to be
        /// drawn.
        /// </summary>
        /// <param name="sender">control</param>
        /// <param name="e">RubberBandEventArgs that contains the rectangle</param>
        public delegate void RubberBandDrawCompletedDelegate(object sender, RubberBandEventArgs e);

        /// <summary>
        /// Raised on mouse up only if a frame was drawn during the drag. The rectangle is in
        /// container client coordinates with non-negative width and height.
        /// </summary>
        public event RubberBandReversableFrame.RubberBandDrawCompletedDelegate RubberBandDrawCompleted;
        #endregion events
    }
}
