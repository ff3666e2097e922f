/*
 * A Grid that shows an image scaled to fit and lets the user zoom into a region by dragging with
 * the right mouse button. The image sits in a Viewbox inside an inner grid whose ScaleTransform
 * layout transform sets the zoom, all wrapped in a ScrollViewer. A translucent rectangle in the
 * same inner grid marks the dragged area. Right-button down records the start point and captures
 * the mouse, and mouse moves resize the rectangle. Right-button up hides the rectangle and, if it
 * was larger than 10 pixels each way, scales the inner grid and scrolls to that region. While
 * zoomed, the next right-button down zooms back out instead of starting a drag; start,
 * _in_zoom_state and _zoom_cancelled carry this state between the handlers.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Input;

namespace ValriRen.NVR.UI.LiveView
{
    public class ImageDisplayElement : Grid
    {
        #region Properties

        /// <summary>
        /// The Image that callers set a source on. Its parent must stay the Viewbox, because the
        /// zoom code casts Parent to Viewbox.
        /// </summary>
        public System.Windows.Controls.Image ImageDisplaySurface { get; set; }

        #endregion

        #region Private Properties

        /// <summary>
        /// Selection rectangle drawn over the image during a drag; its Margin gives the top-left
        /// corner and Width/Height the size.
        /// </summary>
        private System.Windows.Shapes.Rectangle _r = new System.Windows.Shapes.Rectangle();

        /// <summary>
        /// Holds the Viewbox and the rectangle. Its LayoutTransform carries the zoom scale, so
        /// layout grows with it and the ScrollViewer can scroll the enlarged content.
        /// </summary>
        private System.Windows.Controls.Grid _grid_within_scrollviewer = new Grid();

        private System.Windows.Controls.ScrollViewer _scrollviewer = new ScrollViewer();
        /// <summary>
        /// Drag start point, measured relative to this element (the ScrollViewer's parent); also
        /// used as the region's top-left when zooming.
        /// </summary>
        private Point _mouseLeftDownPoint;

        /// <summary>
        /// True after a completed zoom, until the next right-button down zooms back out.
        /// </summary>
        private bool _in_zoom_state = false;
        /// <summary>
        /// Set when the dragged rectangle was too small. _EndZoom reads it to skip entering the
        /// zoomed state, then clears it.
        /// </summary>
        private bool _zoom_cancelled = false;
        #endregion

        #region Contructor

        public ImageDisplayElement()
        {
            ImageDisplaySurface = new System.Windows.Controls.Image();

            System.Windows.Controls.Viewbox viewbox = new System.Windows.Controls.Viewbox();
            viewbox.Child = ImageDisplaySurface;

            this.Children.Add(_scrollviewer);
            _grid_within_scrollviewer.Children.Add(viewbox);

            #region Rectangle

            // Translucent highlight with a black border. It is not hit-testable, so mouse input
            // keeps reaching the image underneath.
            _r.Fill = SystemColors.HighlightBrush;
            _r.Stroke = System.Windows.Media.Brushes.Black;
            _r.StrokeThickness = 2;
            _r.Opacity = 0.4;
            _r.IsHitTestVisible = false;
            _r.Width = 0;
            _r.Height = 0;
            // Left/Top alignment makes Margin.Left/Top an absolute offset inside the inner grid,
            // which is how the drag positions the rectangle.
            _r.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            _r.VerticalAlignment = System.Windows.VerticalAlignment.Top;

            #endregion

            // Unzoomed, the scrollbars are disabled so the image fits the element; a zoom
            // enables them to pan the enlarged image.
            _SetScrolling(false);
            _scrollviewer.Content = _grid_within_scrollviewer;
            this.VerticalAlignment = VerticalAlignment.Stretch;
            this.HorizontalAlignment = HorizontalAlignment.Stretch;

            // The group starts with one identity ScaleTransform; RectangleZoomEx looks for the
            // first ScaleTransform in it.
            TransformGroup transformGroup = new TransformGroup();
            transformGroup.Children.Add(new ScaleTransform());

            // Added after the Viewbox, so the rectangle draws above the image.
            _grid_within_scrollviewer.Children.Add(_r);
            
            _grid_within_scrollviewer.LayoutTransform = transformGroup;
            
            ImageDisplaySurface.PreviewMouseRightButtonUp += new MouseButtonEventHandler(ImageSnapshot_PreviewMouseRightButtonUp);
            ImageDisplaySurface.PreviewMouseMove += new MouseEventHandler(ImageSnapshot_PreviewMouseMove);
            ImageDisplaySurface.PreviewMouseRightButtonDown += new MouseButtonEventHandler(ImageSnapshot_PreviewMouseRightButtonDown);

        }

        #endregion

        #region ImageSnapshot

        void ImageSnapshot_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only finishes a drag that began on right-button down; the button-up after a zoom-out
            // click finds start false and does nothing.
            if (start)
            {
                _EndZoom();
            }
        }

        #region Helper Methods

        /// <summary>
        /// Clears start and releases capture, then hides and shrinks the rectangle.
        /// RectangleZoomEx(true) reads the drag size through ActualWidth/ActualHeight, which keep
        /// their last layout values until the next layout pass, so the zero sizes set here do not
        /// reach it.
        /// </summary>
        private void _EndZoom()
        {
            start = false;
            ImageDisplaySurface.ReleaseMouseCapture();
            _r.Visibility = Visibility.Hidden;
            _r.Width = 0;
            _r.Height = 0;
            _r.Margin = new Thickness(0);
            
            RectangleZoomEx(true);

            // A cancelled zoom leaves the view and scrolling as they were; the flag is reset
            // either way for the next drag.
            if (!_zoom_cancelled)
            {
                _in_zoom_state = true;
                _SetScrolling(true);
            }
            _zoom_cancelled = false;

        }


        #endregion

        /// <summary>
        /// True from a right-button down that starts a drag until _EndZoom runs.
        /// </summary>
        bool start = false;
        private void ImageSnapshot_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            Debug.WriteLine("ImageSnapshot_PreviewMouseRightButtonDown");
            // Ignored while a drag is already in progress.
            if (!start)
            {
                if (!_in_zoom_state)
                {
                    start = true;
                    // Capture keeps move and button-up events coming to the image even when the
                    // pointer leaves it mid-drag.
                    ImageDisplaySurface.CaptureMouse();
                    _mouseLeftDownPoint = e.GetPosition((Grid)_scrollviewer.Parent);

                    _r.Margin = new Thickness(_mouseLeftDownPoint.X, _mouseLeftDownPoint.Y, 0, 0); //margin will be the left and top positions (starting position for the rectangle)
                    _r.Visibility = Visibility.Visible;
                }
                else
                {
                    // Zooming out rescales to a region the size of the viewport and turns
                    // scrolling off. Start stays false, so the following button-up does nothing.
                    RectangleZoomEx(false);
                    _in_zoom_state = false;
                    _SetScrolling(false);
                }
            }
        }

        /// <summary>
        /// Set up the rectangle to show where the zooming area will be
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageSnapshot_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (start)
            {
                Debug.WriteLine("image width before : " + _scrollviewer.ViewportWidth);
                // Size is the absolute distance from the start point while the Margin stays at the
                // start, so dragging up or left still grows the rectangle down and right. Example:
                // start (100, 50) and pointer (40, 80) give 60 by 30 drawn from (100, 50).
                Point mouse_point = e.GetPosition((Grid)_scrollviewer.Parent);

                double x = Math.Abs(_mouseLeftDownPoint.X - mouse_point.X);
                double y = Math.Abs(_mouseLeftDownPoint.Y - mouse_point.Y);

                _r.Width = x;
                _r.Height = y;
            }
        }


        #region Zoom Utilities

        /// <summary>
        /// With zoom true, zooms into the dragged rectangle if it is over 10 by 10 pixels,
        /// otherwise marks the zoom cancelled. With zoom false, zooms to the whole viewport. Does
        /// nothing if no ScaleTransform is found.
        /// </summary>
        private void RectangleZoomEx(bool zoom)
        {
            ScaleTransform _scale_transform = null;

            TransformGroup transform = _grid_within_scrollviewer.LayoutTransform as TransformGroup;

            if (transform != null)
            {
                for (int i = 0; i < transform.Children.Count; i++)
                {
                    _scale_transform = transform.Children[i] as ScaleTransform;
                    if (_scale_transform != null)
                    {
                        break;
                    }
                }
            }


            if (_scale_transform != null)
            {
                if (zoom)
                {
                    // These are the last laid-out sizes; a tiny drag such as a plain right-click
                    // comes out at or below 10 and cancels the zoom.
                    if (_r.ActualWidth > 10 && _r.ActualHeight > 10)
                        RectangleZoomMaintainAspect(_mouseLeftDownPoint.X,
                            _mouseLeftDownPoint.Y,
                            _r.ActualWidth,
                            _r.ActualHeight,
                            _scrollviewer,
                            _scale_transform);
                    else
                     _zoom_cancelled = true;
                }
                else
                {
                    // A region equal to the viewport gives zoom 1 on both axes, so the scale
                    // becomes just the Viewbox fill ratios and the offsets come only from the
                    // half-gaps.
                    RectangleZoomMaintainAspect(0,
                                0,
                                _scrollviewer.ViewportWidth,
                                _scrollviewer.ViewportHeight,
                                _scrollviewer,
                                _scale_transform);
                }
            }
        }

        /// <summary>
        /// Method for zooming that maintains the aspect ratio of the image.
        /// </summary>
        /// <param name="x">The x location of the region to zoom</param>
        /// <param name="y">The y location of the region to zoom</param>
        /// <param name="width">The width of the region to zoom</param>
        /// <param name="height">The height of the region to zoom</param>
        /// <param name="scrollviewer">Contains the image</param>
        /// <param name="_scale_transform">Scale. Ranges 0 - 1</param>
        private void RectangleZoomMaintainAspect(double x, double y, double width, double height, ScrollViewer scrollviewer, ScaleTransform _scale_transform)
        {
            //Calculate new height and possible width
            double zoomX = scrollviewer.ViewportWidth / width;
            // Viewport-to-region ratio per axis, keeping the smaller so the whole region fits.
            // Example: viewport 800 by 600 and region 200 by 100 give 4 and 6, so zoom is 4.
            double zoomY = scrollviewer.ViewportHeight / height;

            //Determine which of the two is the smalled zoom ration.
            double zoom = 1;
            if (zoomX < zoomY) zoom = zoomX;
            else zoom = zoomY;

            //gap between
            double horizontalEmptySpace = scrollviewer.ViewportWidth - ((Viewbox)ImageDisplaySurface.Parent).ActualWidth;
            // Viewport size minus the Viewbox's laid-out size; half of each gap is taken off the
            // scroll offsets below.
            double verticalEmptySpace = scrollviewer.ViewportHeight - ((Viewbox)ImageDisplaySurface.Parent).ActualHeight;
           
            //percentages
            double widthImageFilled = ((Viewbox)ImageDisplaySurface.Parent).ActualWidth / (double)ImageDisplaySurface.ActualWidth;
            // Viewbox size over the image's own laid-out size, which is the scale the Viewbox
            // applies. Example: a 1600-wide image fitted into an 800-wide Viewbox gives 0.5.
            // Before layout, 0/0 gives NaN.
            double heightImageFilled = ((Viewbox)ImageDisplaySurface.Parent).ActualHeight / (double)ImageDisplaySurface.ActualHeight;

            _scale_transform.ScaleX = zoom * widthImageFilled;
            // The layout scale is zoom times the fill ratio; with the numbers above, ScaleX is 4 ×
            // 0.5 = 2.
            _scale_transform.ScaleY = zoom * heightImageFilled;

            // Transforming (x, y) multiplies by the scales, and dividing by the fill ratio cancels
            // that factor, so each offset is zoom × (start coordinate − half the gap). Example: x
            // = 100, gap 0 and zoom 4 give a horizontal offset of 400. The NaN check skips
            // scrolling when the ratios could not be computed.
            Point pt = _scale_transform.Transform(new Point(x, y));
            if (!double.IsNaN(pt.X) && !double.IsNaN(pt.Y))
            {
                scrollviewer.ScrollToHorizontalOffset(pt.X / widthImageFilled - (horizontalEmptySpace/2) * zoom);
                scrollviewer.ScrollToVerticalOffset(pt.Y / heightImageFilled - (verticalEmptySpace / 2) * zoom);
            }
            Debug.WriteLine("image width after : " + scrollviewer.ViewportWidth);
        }


        /// <summary>
        /// Zooming method that scales each axis separately.
        /// </summary>
        /// <param name="x">x location from the left</param>
        /// <param name="y">y location from the top</param>
        /// <param name="width">width of the rectangle (Used to calculate the zoom)</param>
        /// <param name="height">height of the rectangle (Used to calculate the zoom)</param>
        /// <param name="_scrollviewer"></param>
        /// <param name="_scale_transform"></param>
        private void RectangleZoom(double x, double y, double width, double height, ScrollViewer _scrollviewer, ScaleTransform _scale_transform)
        {
            //Calculate new height and possible width
            double zoomX = _scrollviewer.ViewportWidth / width;
            double zoomY = _scrollviewer.ViewportHeight / height;
            
            
            double zoom = 1;

            if (zoomX < zoomY) zoom = zoomX;
            else zoom = zoomY;

            Debug.WriteLine("zoom : " + zoomX);
            double horizontalEmptySpace = _scrollviewer.ViewportWidth - ((Viewbox)ImageDisplaySurface.Parent).ActualWidth;
            double verticalEmptySpace = _scrollviewer.ViewportHeight - ((Viewbox)ImageDisplaySurface.Parent).ActualHeight;
            /*
             where the gap between the image and scrollviewer:

              [x?]
            [x?][x][x?]
              [x?]
             */

            double widthImageFilled = ((Viewbox)ImageDisplaySurface.Parent).ActualWidth / (double)ImageDisplaySurface.ActualWidth;
            double heightImageFilled = ((Viewbox)ImageDisplaySurface.Parent).ActualHeight / (double)ImageDisplaySurface.ActualHeight;

            // Unlike RectangleZoomMaintainAspect, each axis uses its own ratio, so the region
            // fills the viewport on both axes and the image's aspect ratio can change.
            _scale_transform.ScaleX = zoomX * widthImageFilled;
            _scale_transform.ScaleY = zoomY * heightImageFilled;

            double _x = x;
            double _y = y;

            Point pt = _scale_transform.Transform(new Point(_x, _y));
            if (!double.IsNaN(pt.X) && !double.IsNaN(pt.Y))
            {
                _scrollviewer.ScrollToHorizontalOffset(pt.X / widthImageFilled - (horizontalEmptySpace/2) * zoomX);
                _scrollviewer.ScrollToVerticalOffset(pt.Y / heightImageFilled - (verticalEmptySpace / 2) * zoomX);
            }

            Debug.WriteLine("image width after : " + _scrollviewer.ViewportWidth);
        }

        private void _SetScrolling(bool enabled)
        {
            // Disabled makes the ScrollViewer give its content only the viewport size, so the
            // unzoomed image fits. Auto lets the scaled content take its full size and shows bars
            // when it overflows; both axes share the setting.
            _scrollviewer.VerticalScrollBarVisibility = enabled ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled;
            _scrollviewer.HorizontalScrollBarVisibility = _scrollviewer.VerticalScrollBarVisibility;
        }

        #endregion

        #endregion

       
    }
}
