/*
 * Shows an image in a zoomable view and reports back to its owner through events. The caller
 * supplies the picture through the write-only DisplaySource property. The constructor wires a zoom
 * handler to the slider, scroll viewer, scale transform and grid. Once the window has loaded it
 * raises ImageSourceLoaded, passing the image control as sender. When the save button is clicked
 * and an image is shown, it raises ZoomableImageSaveRequested with the source plus the slider and
 * scroll viewer, so a listener can read the current zoom state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for windowlivezoom.xaml
    /// </summary>
    public partial class WindowLiveZoom : Window
    {
        /// <summary>
        /// Created after InitializeComponent, because the named controls it receives are still null
        /// before that call.
        /// </summary>
        ImageZoomHandler _zoom_handler;

        /// <summary>
        /// Write-only and forwards straight to the image control, so the owner can set or replace
        /// the picture at any time after construction.
        /// </summary>
        public ImageSource DisplaySource
        {
            set
            {
                this.imageDisplay.Source = value;
            }
        }

        public event EventHandler<ZoomableImageSaveRequestedEventArgs> ZoomableImageSaveRequested;
        public event EventHandler<EventArgs> ImageSourceLoaded;

        public WindowLiveZoom()
        {
            InitializeComponent();

            // Attach the handlers...
            _zoom_handler = new ImageZoomHandler(this.slider, this.scrollViewer, this.scaleTransform, this.grid3);

            this.Loaded += this.WindowLiveZoom_Loaded;
        }

        void WindowLiveZoom_Loaded(object sender, RoutedEventArgs e)
        {
            // The delegate is copied to a local so that a handler removed between the null check
            // and the call cannot cause a null reference.
            var e2 = ImageSourceLoaded;
            if (e2 != null)
                e2(this.imageDisplay, new EventArgs());
        }

        /// <summary>
        /// Close the window
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        

        /// <summary>
        /// Request that the displayed image be saved
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            var e2 = ZoomableImageSaveRequested;
            // With no image shown or no subscriber, the click does nothing and no request is
            // raised.
            if ((this.imageDisplay.Source != null) && (e2 != null))
            {
                e2(this, new ZoomableImageSaveRequestedEventArgs(this.imageDisplay.Source, this.slider, this.scrollViewer));
            }
        }

        /// <summary>
        /// Carries references to the live controls rather than snapshots, so a handler sees the
        /// zoom and scroll position as they are when it runs.
        /// </summary>
        public class ZoomableImageSaveRequestedEventArgs : EventArgs
        {
            public System.Windows.Media.ImageSource ZoomedImage { get; set; }
            public System.Windows.Controls.Slider ZoomingSlider { get; set; }
            public System.Windows.Controls.ScrollViewer ZoomingScrollViewer { get; set; }
            public ZoomableImageSaveRequestedEventArgs(System.Windows.Media.ImageSource zoomed_image, System.Windows.Controls.Slider zooming_slider, System.Windows.Controls.ScrollViewer zooming_scrollviewer)
            {
                this.ZoomedImage = zoomed_image;
                this.ZoomingSlider = zooming_slider;
                this.ZoomingScrollViewer = zooming_scrollviewer;
            }
        }
    }
}
