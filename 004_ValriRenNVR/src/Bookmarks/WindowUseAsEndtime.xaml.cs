/*
 * Yes/no dialog: Yes closes it with DialogResult true and No closes it with false. It holds no
 * other state for the caller to read.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValriRen.NVR.Bookmarks
{
    /// <summary>
    /// Interaction logic for WindowUseAsEndtime.xaml
    /// </summary>
    public partial class WindowUseAsEndtime : Window
    {
        public WindowUseAsEndtime()
        {
            InitializeComponent();
        }

        #region Events
        private void buttonYes_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void buttonNo_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        #endregion Events
    }
}
