/*
 * Dialog for editing optional width, height and channel strings. The caller sets the properties
 * before showing it, then reads them back once it returns true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for windowmanualstreamadditional.xaml
    /// </summary>
    public partial class WindowManualStreamAdditional : Window
    {
        public string WIDTH { get; set; }
        public string HEIGHT { get; set; }
        public string CHANNEL { get; set; }

        public WindowManualStreamAdditional()
        {
            InitializeComponent();

            this.Loaded += WindowManualStreamAdditional_Loaded;
        }

        void WindowManualStreamAdditional_Loaded(object sender, RoutedEventArgs e)
        {
            // A box is enabled only when the caller supplied a non-empty value, so fields left
            // null or empty stay disabled.
            textBoxWidth.IsEnabled = !String.IsNullOrEmpty(WIDTH);
            textBoxHeight.IsEnabled = !String.IsNullOrEmpty(HEIGHT);
            textBoxChannel.IsEnabled = !String.IsNullOrEmpty(CHANNEL);
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // Blank or whitespace-only text keeps the earlier value rather than clearing it; for
            // example, a width of "640" with an emptied box stays "640".
            if (!String.IsNullOrWhiteSpace(this.textBoxWidth.Text)) this.WIDTH = this.textBoxWidth.Text;
            if (!String.IsNullOrWhiteSpace(this.textBoxHeight.Text)) this.HEIGHT = this.textBoxHeight.Text;
            if (!String.IsNullOrWhiteSpace(this.textBoxChannel.Text)) this.CHANNEL = this.textBoxChannel.Text;
            // Setting DialogResult closes the dialog and makes ShowDialog return true.
            DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
