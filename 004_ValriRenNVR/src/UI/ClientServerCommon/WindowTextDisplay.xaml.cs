/*
 * Shows DisplayText in a text box once the window loads, so it must be set before showing, because
 * later changes are not copied. OK only closes the window, without setting DialogResult.
 */
using System;
using System.Windows;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for WindowTextDisplay.xaml
    /// </summary>
    public partial class WindowTextDisplay : Window
    {
        #region PROPERTIE
        public String DisplayText { set; get; }
        #endregion

        public WindowTextDisplay()
        {
            InitializeComponent();
            this.Loaded+=WindowTextDisplay_Loaded;
        }

        private void WindowTextDisplay_Loaded(object sender, RoutedEventArgs e)
        {
            TextBoxDisplay.Text=DisplayText;
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
