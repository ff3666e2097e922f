/*
 * Shows a dialog that lets the user pick a remote-view resolution by sliding between a minimum
 * width of 160 and the native width. When the window loads, it parses the NativeResolution and
 * ViewResolution strings and sizes the slider range from them. Each slider change recomputes the
 * width, and derives the height from the native aspect ratio. OK writes the chosen size back into
 * ViewResolution.
 */
using System;
using System.Windows;
using ValriRen.NVR.Utilities;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for ResolutionWindow.xaml
    /// </summary>
    public partial class ResolutionWindow : Window
    {
        public string NativeResolution { get; set; }
        public string ViewResolution { get; set; }
        private Size _native_resolution = new Size();
        private Size _view_resolution = new Size();
        /// <summary>
        /// Only the width of this minimum is used; it is the width at slider value zero.
        /// </summary>
        private Size _min_resolution = new Size(160, 120);
        public ResolutionWindow()
        {
            InitializeComponent();
            NativeResolution = "1920x1080";
            ViewResolution = "320x240";
	    // The Loaded handler replaces these ranges once the native width is known.
	    SliderRes.Maximum = 100;
            SliderRes.Minimum = 1;
            SliderRes.SmallChange = 1;
            SliderRes.LargeChange = 10;
            SliderRes.Value = 100;
            Loaded += ResolutionWindow_Loaded;
        }

        private void ResolutionWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _native_resolution = General.ParseResolution(NativeResolution, "1x1");
            // A width of 1, which matches the "1x1" fallback passed in, is treated as unparsable
            // and the dialog closes.
            if (_native_resolution.Width == 1)
            {
                System.Windows.Forms.MessageBox.Show("Invalid native Resolution");
                Close();
                return;
            }

            _view_resolution = General.ParseResolution(ViewResolution, "320x240");
            LabelNativeRes.Content = "Native : " + NativeResolution;
            LabelViewRes.Content = "Remote View : " + ViewResolution;
            // For example, a native width of 1920 gives a range of 1760, a small step of 17.6 and
            // a large step of 176, and a view width of 320 starts the slider at 160.
            double resdiff = _native_resolution.Width - _min_resolution.Width;
            double stepvalue = resdiff / 100;
            SliderRes.Maximum = resdiff;
            SliderRes.Minimum = 0;
            SliderRes.SmallChange = stepvalue;
            SliderRes.LargeChange = stepvalue * 10;
            SliderRes.Value = _view_resolution.Width - _min_resolution.Width;
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // Callers read ViewResolution after DialogResult is true; Cancel leaves it unchanged.
            ViewResolution = _view_resolution.Width + "x" + _view_resolution.Height;
            DialogResult = true;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double aspect_ratio = _native_resolution.Width / _native_resolution.Height;
            _view_resolution.Width = _min_resolution.Width + Math.Round(e.NewValue);
            // Height follows the native aspect, not the height in ViewResolution, so 320 wide on a
            // 1920x1080 source gives 320/1.777…, rounded to 180.
            _view_resolution.Height = Math.Round((_min_resolution.Width + Math.Round(e.NewValue)) / aspect_ratio);
            LabelViewRes.Content = "Remote View : " + _view_resolution.Width + "x" + _view_resolution.Height;
        }
    }
}
