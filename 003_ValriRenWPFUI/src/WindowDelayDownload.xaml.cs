/*
 * Asks whether video frames should be processed now or after a delay of 1 to 48 hours. The hour
 * list stays disabled until "later" is chosen. OK returns true with DelayHours set only for
 * "later". "Now" gives false, and DelayHours stays 1.
 */
using System.Windows;

namespace ValriRen.WPF.UI
{
    /// <summary>
    /// This window displays a popup where user can decide to process send the video frames to the display
    /// immediately or after a few hours.
    /// </summary>
    public partial class WindowDelayDownload : Window
    {
        public int DelayHours { get; set; }

        public WindowDelayDownload()
        {
            InitializeComponent();
            radioProcessNow.IsChecked = true;
            cmbDelay.IsEnabled = false;

            DelayHours = 1;
            // Index 0 holds 1 and index 47 holds 48, so SelectedIndex 0 stands for one hour.
            for (int index = 0; index < 48; index++)
            {
                cmbDelay.Items.Add(index + 1);
            }

            cmbDelay.SelectedIndex = 0;
        }

        private void radioProcessNow_Click(object sender, RoutedEventArgs e)
        {
            if(radioProcessNow.IsChecked == true)
            {
                cmbDelay.IsEnabled = false;
            }
        }
        
        private void radioProcessLater_Click(object sender, RoutedEventArgs e)
        {
            if (radioProcessLater.IsChecked == true)
            {
                cmbDelay.IsEnabled = true;
            }
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            if(radioProcessLater.IsChecked == true)
            {
                // The items were added as int values, so the selected item casts straight back to
                // the hour count.
                DelayHours = (int)cmbDelay.SelectedItem;
                DialogResult = true;
            }
            else
            {
                DialogResult = false;
            }
        }

    }
}
