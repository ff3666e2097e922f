/*
 * Adds mouse-wheel zoom and drag panning to content scaled by a ScaleTransform inside a
 * ScrollViewer, with the Slider holding the zoom value. A wheel turn records the mouse position
 * over the grid and moves the slider. The slider change applies the scale and records the grid
 * point at the viewport centre. The resulting extent change raises ScrollChanged, which shifts the
 * scroll offsets so the recorded point stays where it was on screen. A press inside the viewport
 * captures the mouse, moves pan the offsets, and a release ends the drag. The file also holds data
 * classes for camera channel assignment and sample image lists, with their design-time
 * collections.
 */
using ValriRen.NVR.Utilities;
using ValriRen.WPF.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    public class ImageZoomHandler
    {
        #region private variables
        private ScrollViewer _scroll_viewer = null;
        private Slider _slider = null;
        private ScaleTransform _scale_transform = null;
        private Grid _viewbox_parent_grid = null;
        #endregion

        #region public
        /// <summary>
        /// Gate checked by every handler; while false, the slider no longer changes the scale and
        /// wheel events are left to the ScrollViewer.
        /// </summary>
        public bool HandleZoom { get; set; }
        #endregion

        #region constructor
        public ImageZoomHandler(Slider slider, ScrollViewer scroll_viewer, ScaleTransform scale_transform, Grid viewbox_parent_grid)
        {
            _slider = slider;
            _scroll_viewer = scroll_viewer;
            _scale_transform = scale_transform;
            _viewbox_parent_grid = viewbox_parent_grid;

            _scroll_viewer.ScrollChanged += new ScrollChangedEventHandler(OnScrollViewerScrollChanged);
            _scroll_viewer.MouseLeftButtonUp += new MouseButtonEventHandler(OnMouseLeftButtonUp);
            // The release handler is attached to both the preview and the bubbling event; running
            // it twice only repeats the same reset.
            _scroll_viewer.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(OnMouseLeftButtonUp);
            _scroll_viewer.PreviewMouseWheel += new MouseWheelEventHandler(OnPreviewMouseWheel);
            _scroll_viewer.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(OnMouseLeftButtonDown);
            _scroll_viewer.MouseMove += new MouseEventHandler(OnMouseMove);
            _slider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(OnSliderValueChanged);

            HandleZoom = true;


        }
        #endregion

        #region private members
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (HandleZoom)
            {
                // Panning only happens between a press inside the viewport and the release, while
                // lastDragPoint holds a value.
                if (lastDragPoint.HasValue)
                {
                    Point posNow = e.GetPosition(_scroll_viewer);

                    // Offsets move opposite to the mouse so the content follows the cursor: a move
                    // from (100,100) to (110,95) lowers the horizontal offset by 10 and raises the
                    // vertical offset by 5.
                    double dX = posNow.X - lastDragPoint.Value.X;
                    double dY = posNow.Y - lastDragPoint.Value.Y;

                    lastDragPoint = posNow;

                    _scroll_viewer.ScrollToHorizontalOffset(_scroll_viewer.HorizontalOffset - dX);
                    _scroll_viewer.ScrollToVerticalOffset(_scroll_viewer.VerticalOffset - dY);
                }
            }
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (HandleZoom)
            {
                Point p = e.GetPosition(_scroll_viewer);
                // Presses outside the viewport area, such as on the scroll bars, do not start a
                // pan.
                if (p.X <= _scroll_viewer.ViewportWidth && p.Y < _scroll_viewer.ViewportHeight)
                {
                    _scroll_viewer.Cursor = Cursors.SizeAll;
                    lastDragPoint = p;
                    // Capturing the mouse keeps move and release events coming to the viewer even
                    // when the pointer leaves it mid-drag.
                    Mouse.Capture(_scroll_viewer);
                }
            }
        }

        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (HandleZoom)
            {
                // Recorded before the slider moves, so ScrollChanged can keep this grid point
                // under the cursor after the zoom.
                lastMousePositionOnTarget = Mouse.GetPosition(_viewbox_parent_grid);

                // Each wheel event changes the zoom by 0.25 whatever the size of Delta; the Slider
                // keeps the value within its own Minimum and Maximum, and a Delta of 0 changes
                // nothing.
                if (e.Delta > 0)
                {
                    _slider.Value += 0.25;
                }
                if (e.Delta < 0)
                {
                    _slider.Value -= 0.25;
                }

                // Marking the event handled stops the ScrollViewer from also scrolling on the
                // wheel.
                e.Handled = true;
            }
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (HandleZoom)
            {
                _scroll_viewer.Cursor = Cursors.Arrow;
                _scroll_viewer.ReleaseMouseCapture();
                lastDragPoint = null;
            }
        }

        private void OnSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (HandleZoom)
            {
                // Both axes take the slider value, so zoom is uniform; a value of 2 doubles both
                // width and height.
                _scale_transform.ScaleX = e.NewValue;
                _scale_transform.ScaleY = e.NewValue;

                // The grid point at the viewport centre is stored so that a zoom driven from the
                // slider itself, with no wheel position recorded, stays centred.
                var centerOfViewport = new Point(_scroll_viewer.ViewportWidth / 2,
                                                 _scroll_viewer.ViewportHeight / 2);

                lastCenterPositionOnTarget =
                    _scroll_viewer.TranslatePoint(centerOfViewport, _viewbox_parent_grid);
            }
        }

        private void OnScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (HandleZoom)
            {
                // Only extent changes, which follow a scale change, are corrected; ordinary
                // scrolling and panning leave the extent unchanged and pass through.
                if (e.ExtentHeightChange != 0 ||
                    e.ExtentWidthChange != 0)
                {
                    Point? targetBefore = null;
                    Point? targetNow = null;

                    // A wheel position takes priority and is cleared once used; the centre
                    // position is kept and reused by later zooms that have no wheel position.
                    if (!lastMousePositionOnTarget.HasValue)
                    {
                        if (lastCenterPositionOnTarget.HasValue)
                        {
                            var centerOfViewport = new Point(_scroll_viewer.ViewportWidth / 2,
                                                             _scroll_viewer.ViewportHeight / 2);

                            Point centerOfTargetNow =
                                _scroll_viewer.TranslatePoint(centerOfViewport, (Grid)_viewbox_parent_grid);

                            targetBefore = lastCenterPositionOnTarget;
                            targetNow = centerOfTargetNow;
                        }
                    }
                    else
                    {
                        targetBefore = lastMousePositionOnTarget;
                        targetNow = Mouse.GetPosition(_viewbox_parent_grid);

                        lastMousePositionOnTarget = null;
                    }

                    if (targetBefore.HasValue)
                    {
                        double dXInTargetPixels = targetNow.Value.X - targetBefore.Value.X;
                        double dYInTargetPixels = targetNow.Value.Y - targetBefore.Value.Y;

                        // Converts grid-pixel movement into scroll-offset units: with an extent
                        // width of 2000 and a grid ActualWidth of 1000 the factor is 2, so an
                        // anchor that moved from X 300 to X 250 raises the horizontal offset by
                        // 100.
                        double multiplicatorX = e.ExtentWidth / _viewbox_parent_grid.ActualWidth;
                        double multiplicatorY = e.ExtentHeight / _viewbox_parent_grid.ActualHeight;

                        double newOffsetX = _scroll_viewer.HorizontalOffset -
                                            dXInTargetPixels * multiplicatorX;
                        double newOffsetY = _scroll_viewer.VerticalOffset -
                                            dYInTargetPixels * multiplicatorY;

                        // With a zero-sized grid the factor becomes infinite or NaN, and a NaN
                        // result skips the correction entirely.
                        if (double.IsNaN(newOffsetX) || double.IsNaN(newOffsetY))
                        {
                            return;
                        }

                        _scroll_viewer.ScrollToHorizontalOffset(newOffsetX);
                        _scroll_viewer.ScrollToVerticalOffset(newOffsetY);
                    }
                }
            }
        }
        #endregion

        #region private variables
        /// <summary>
        /// Grid point at the viewport centre after the last slider change.
        /// </summary>
        private Point? lastCenterPositionOnTarget;
        /// <summary>
        /// Grid point under the mouse at the last wheel turn, consumed by the next extent change.
        /// </summary>
        private Point? lastMousePositionOnTarget;
        /// <summary>
        /// Viewer-relative mouse position at the previous pan step; null when no pan is in
        /// progress.
        /// </summary>
        private Point? lastDragPoint;
        #endregion


    }

    #region SampleImageSource
    /// <summary>
    /// One row of a channel assignment list: a local NVR camera label plus the remote camera chosen
    /// for it from SampleImages. The constructor puts a black 320x240 placeholder named "Not
    /// Assigned", with ID -1, at the head of SampleImages.
    /// </summary>
    [Serializable()]
    public class RemoteNVRChannelAssigmentDataSource : INotifyPropertyChanged
    {
        private string NVR_CHANNEL_NOTASSIGNED = "Not Assigned";
        private string NVR_CAMERANUMBER_PREFIX = "Local NVR Camera ";

        public int ID { get; set; }
        public string NVRCameraNumber { get; set; }
        /// <summary>
        /// Holds the value RemoteNVRCamera had before its latest assignment, set by that property's
        /// setter.
        /// </summary>
        public SampleImageSource PreviousRemoteNVRCamera { get; set; }

        private SampleImageSource _RemoteNVRCamera;
        public SampleImageSource RemoteNVRCamera
        {
            get { return _RemoteNVRCamera; }
            // Each assignment, including null, moves the old value into PreviousRemoteNVRCamera
            // and raises PropertyChanged.
            set { PreviousRemoteNVRCamera = _RemoteNVRCamera; _RemoteNVRCamera = value; NotifyPropertyChanged("RemoteNVRCamera"); }
        }
        public List<SampleImageSource> SampleImages { get; set; }
        /// <summary>
        /// Separate list holding the same items as SampleImages; RemoveRemoteNVRCameraID shrinks
        /// only this list.
        /// </summary>
        public List<SampleImageSource> RemoteNVRCameras { get; set; }
        public RemoteNVRChannelAssigmentDataSource(List<SampleImageSource> sample_images, List<string> resolutions)
        {
            SampleImages = new List<SampleImageSource>();
            GraphicsHelper gh = new GraphicsHelper();
            // Placeholder for no assignment, inserted first so _GetNotAssignedSampleImageSource
            // finds it at index 0; its ID of -1 matches what GetSelectedRemoteNVRCameraID returns
            // when nothing is selected.
            SampleImageSource nvrnotassigned = new SampleImageSource(gh.CreateImageSource(new Size(320, 240), Brushes.Black));
            nvrnotassigned.Name = NVR_CHANNEL_NOTASSIGNED;
            nvrnotassigned.ID = -1;
            SampleImages.Add(nvrnotassigned);

            foreach (var si in sample_images)
            {
                SampleImages.Add(si);
            }

            RemoteNVRCameras = new List<SampleImageSource>();
            for (int i = 0; i < SampleImages.Count; i++)
            {
                RemoteNVRCameras.Add(SampleImages[i]);
            }
            // The field is set directly, so construction raises no PropertyChanged and leaves
            // PreviousRemoteNVRCamera null.
            _RemoteNVRCamera = _GetNotAssignedSampleImageSource();
        }

        private SampleImageSource _GetNotAssignedSampleImageSource()
        {
            SampleImageSource ret = null;
            // Returns the placeholder by position, or null if SampleImages is empty.
            if (SampleImages.Count > 0) ret = SampleImages[0];
            return ret;
        }

        public int GetSelectedRemoteNVRCameraID()
        {
            int ret = -1;
            if (_RemoteNVRCamera != null)
            {
                ret = _RemoteNVRCamera.ID;
            }
            return ret;
        }

        /// <summary>
        /// Matches against SampleImages; if several items share the ID the last one wins, and an
        /// unmatched ID selects the placeholder. Because the property is first set to null,
        /// PreviousRemoteNVRCamera ends up null after this call.
        /// </summary>
        public void SetSelectedRemoteNVRCameraID(int id)
        {
            RemoteNVRCamera = null;
            foreach (SampleImageSource si in SampleImages)
            {
                if (si.ID == id) RemoteNVRCamera = si;
            }
            if (RemoteNVRCamera == null) RemoteNVRCamera = _GetNotAssignedSampleImageSource();
        }

        /// <summary>
        /// Stores a label with a one-based number: camera 0 becomes "Local NVR Camera 1".
        /// </summary>
        public void SetNVRCameraNumber(int camera)
        {
            NVRCameraNumber = NVR_CAMERANUMBER_PREFIX + (camera + 1).ToString();
        }

        /// <summary>
        /// Reverses SetNVRCameraNumber by removing the prefix, parsing and subtracting 1. A blank
        /// or unparseable label leaves the parse result at 0 and returns -1; the design-time label
        /// "NVR Camera 1" lacks the prefix and so also gives -1.
        /// </summary>
        public int GetNVRCameraNumber()
        {
            int ret = 0;
            if (!string.IsNullOrWhiteSpace(NVRCameraNumber))
            {
                string str_cam = NVRCameraNumber.Replace(NVR_CAMERANUMBER_PREFIX, string.Empty);
                int.TryParse(str_cam, out ret);
            }
            return ret - 1;
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }


        /// <summary>
        /// For each ID other than the placeholder's, removes every matching entry from
        /// RemoteNVRCameras and resets the selection to the placeholder if it had that ID;
        /// SampleImages is left untouched.
        /// </summary>
        public void RemoveRemoteNVRCameraID(List<int> ids)
        {
            if (RemoteNVRCameras != null)
            {
                foreach (var id in ids)
                {
                    if (id != this._GetNotAssignedSampleImageSource().ID)
                    {
                        RemoteNVRCameras.RemoveAll(ec => ec.ID == id);
                        if (RemoteNVRCamera.ID == id) RemoteNVRCamera = _GetNotAssignedSampleImageSource();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Design-time source with one row offering eight red sample cameras, IDs 0 to 7, named Camera
    /// # 1 to Camera # 8.
    /// </summary>
    public class RemoteNVRChannelAssignmentDesignTimeData : ObservableCollection<RemoteNVRChannelAssigmentDataSource>
    {
        public RemoteNVRChannelAssignmentDesignTimeData()
        {
            GraphicsHelper gh = new GraphicsHelper();

            List<SampleImageSource> image_options = new List<SampleImageSource>();
            for (int i = 0; i < 8; i++)
            {
                var img = new SampleImageSource(gh.CreateImageSource(new Size(320, 240), Brushes.IndianRed));
                img.ID = i;
                img.CameraNumber = i;
                img.Name = "Camera # " + (i + 1).ToString();
                image_options.Add(img);
            }

            var row = new RemoteNVRChannelAssigmentDataSource(image_options, General.GetSupportedResolutions(false));
            row.NVRCameraNumber = "NVR Camera 1";
            this.Add(row);
        }
    }

    /// <summary>
    /// Item shown in the camera pickers: an ID, a camera number, a name and a preview image.
    /// </summary>
    public class SampleImageSource : INotifyPropertyChanged
    {
        public int ID { get; set; }
        public int CameraNumber { get; set; }
        public string Name { get; set; }
        public ImageSource SampleImage { get; set; }
        public SampleImageSource()
        {
        }
        public SampleImageSource(ImageSource sampleimage)
        {
            SampleImage = sampleimage;
        }
        /// <summary>
        /// Copies the scalar fields and clones the image, so SampleImage must not be null.
        /// </summary>
        public SampleImageSource Copy()
        {
            SampleImageSource ret = new SampleImageSource();
            ret.ID = ID;
            ret.CameraNumber = CameraNumber;
            ret.Name = Name;
            ret.SampleImage = SampleImage.Clone();
            return ret;
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Plain holder for one entry in a sample image list, with selection flags for the view.
    /// </summary>
    public class SampleImageDisplay
    {
        public int ID { get; set; }
        public System.Windows.Media.Imaging.BitmapSource SampleImage { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }
        public bool IsSelected { get; set; }
        public bool MultiSelect { get; set; }
        public SampleImageDisplay()
        {
        }
    }

    public class SampleImageDisplayDesignTimeData : ObservableCollection<SampleImageDisplay>
    {
        public SampleImageDisplayDesignTimeData()
        {
            GraphicsHelper gh = new GraphicsHelper();
            for (int i = 0; i < 10; i++)
            {
                SampleImageDisplay row = new SampleImageDisplay();
                BitmapSource img = gh.CreateImageSource(new Size(320, 240), Brushes.IndianRed);
                // Each bitmap gets its camera label drawn at (10,10) in white Arial at size 12;
                // freezing it makes it read-only and usable from other threads.
                img = gh.WriteOnBitmapSource(img, "Camera # " + (i + 1).ToString(), new Point(10, 10), new Typeface("Arial"), 12, Brushes.White);
                img.Freeze();
                row.SampleImage = img;
                row.Description = "Camera # " + (i + 1).ToString() + Environment.NewLine + "Sample Image";
                row.Name = "Camera Name";
                row.IsSelected = true;
                row.MultiSelect = true;
                this.Add(row);
            }
        }
    }
    #endregion
}
