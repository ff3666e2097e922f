/*
 * Asks whether a backup or restore should cover one camera or all of them, and reports the answer
 * through Selection. The caller sets Restore before showing the window to change the button
 * captions to restore wording. Each button sets Selection and closes the dialog, and only Cancel
 * returns false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ValriRen.Utilities;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for WindowCameraBackupSelector.xaml
    /// </summary>
    public partial class WindowCameraBackupSelector : Window
    {
        /// <summary>
        /// None is set by Cancel; it is also the default value of a new instance.
        /// </summary>
        public enum BackupSelection
        {
            Single,
            All,
            None

        };

        public bool Restore { get; set; }

        public BackupSelection Selection { get; set; }


        /// <summary>
        /// Constructor
        /// </summary>
        public WindowCameraBackupSelector()
        {
            InitializeComponent();

            this.Restore = false;
            this.Selection = BackupSelection.None;

            this.Loaded += WindowCameraBackupSelector_Loaded;

        }

        private void WindowCameraBackupSelector_Loaded(object sender, RoutedEventArgs e)
        {
            // Restore is read only on load, so setting it after the window appears has no effect.
            if (this.Restore)
            {
                this.buttonBackupSingle.Content = "Restore Single Camera";
                this.buttonBackupAll.Content = "Restore Multiple Cameras";
            }
        }

        private void buttonBackupSingle_Click(object sender, RoutedEventArgs e)
        {
            // Both choice buttons close with true, so the caller reads Selection to tell them
            // apart.
            this.Selection = BackupSelection.Single;
            this.DialogResult = true;
        }

        private void buttonBackupAll_Click(object sender, RoutedEventArgs e)
        {
            this.Selection = BackupSelection.All;
            this.DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Selection = BackupSelection.None;
            this.DialogResult = false;
        }
    }
}
