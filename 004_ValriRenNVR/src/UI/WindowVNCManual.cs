/*
 * Modal dialog for entering a VNC port. The caller sets VNCPort before showing it, and Loaded puts
 * that value in the text box. OK writes the parsed number back to VNCPort and closes with true
 * only when it falls in the accepted range.
 */
#region

using System.Windows;
using System.Windows.Controls;
using ValriRen.NVR.Utilities;
#endregion

namespace ValriRen.NVR.UI
{
    /// <summary>
    /// Interaction logic for WindowVNCManual.xaml
    /// </summary>
    public partial class WindowVNCManual : Window
    {
        public int VNCPort{ get; set;}

        #region Constructors
        public WindowVNCManual()
        {
            InitializeComponent();
            this.Loaded += WindowVNCManual_Loaded;
        }
        #endregion

        private void WindowVNCManual_Loaded(object sender, RoutedEventArgs e)
        {
            TextBoxVNCPort.Text = VNCPort.ToString();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            int p = 0;
            // Text that is not a whole number, or is outside 2 to 65535, leaves the dialog open
            // with VNCPort unchanged. For example, "5900" is accepted, while "1" and "70000" are
            // not.
            if (int.TryParse(TextBoxVNCPort.Text, out p))
            {
                if (p > 1 && p < 65536)
                {
                    this.VNCPort = p;
                    this.DialogResult = true;
                }
            }
        }


    }
}
