/*
 * Dialog for the server's debug logs. On load it asks the server for its debug status and labels
 * or disables the toggle button from the answer. The Copy and Delete buttons each call one
 * AsynchronousFileManagement operation and show a message on success. The toggle button queries
 * the status again after a successful change. ConnectionInfo is used by every operation, so it
 * must be set before the window is shown.
 */
using System.Windows;
using System.Windows.Controls;
using ValriRen.Server.Divis;


namespace ValriRen.WPF.UI
{
    public partial class WindowDebugFile : Window
    {

        /// <summary>
        /// Passed to every server call; it needs to be assigned before the Loaded event fires.
        /// </summary>
        public DivisHighLevelAPI.ConnectionParameters ConnectionInfo { get; set; }

        public WindowDebugFile()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(WindowDebugFile_Loaded);
        }

        void WindowDebugFile_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on Loaded rather than in the constructor, so a ConnectionInfo assigned after
            // construction is already in place.
            _GetServerDebugStatus();
        }
        private void _GetServerDebugStatus()
        {
            var afm = new AsynchronousFileManagement();

            bool is_debugging_enabled = false;
            // When the query fails, the button is disabled and shows N/A, so the toggle can't be
            // clicked without a known status.
            if (afm.GetServerDebugStatus(this, ConnectionInfo, out is_debugging_enabled))
            {
                btnToggleServerDebugging.IsEnabled = true;
                // The button shows the action that a click would take, the opposite of the current
                // status.
                btnToggleServerDebugging.Content = is_debugging_enabled ? "Turn Off VCS Debugging" : "Turn On VCS Debugging";
            }
            else
            {
                btnToggleServerDebugging.Content = "N/A";
                btnToggleServerDebugging.IsEnabled = false;
            }

            
        }

        private void btnCopyLogs_Click(object sender, RoutedEventArgs e)
        {
            AsynchronousFileManagement afm = new AsynchronousFileManagement();
            if (afm.CopyDebugFiles(this, ConnectionInfo))
            {
                WindowMessageBox msgbox = new WindowMessageBox();
                msgbox.Owner = this;
                msgbox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                msgbox.InitDialog("Debug files have been copied to the DVR's My Documents folder successfully", "Debug", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                msgbox.ShowDialog();
            }
            // Set whether or not the copy succeeded; assigning DialogResult closes a window shown
            // with ShowDialog.
            this.DialogResult = true;
        }

        private void btnDeleteLogs_Click(object sender, RoutedEventArgs e)
        {
            AsynchronousFileManagement afm = new AsynchronousFileManagement();
            if (afm.DeleteDebugFiles(this, ConnectionInfo))
            {
                WindowMessageBox msgbox = new WindowMessageBox();
                msgbox.Owner = this;
                msgbox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                msgbox.InitDialog("All debug logs have been deleted successfully", "Debug", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                msgbox.ShowDialog();
            }
            // Closes the dialog with true even if the delete failed; only success shows a message.
            this.DialogResult = true;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog with false.
            this.DialogResult = false;
        }

        private void btnToggleServerDebugging_Click(object sender, RoutedEventArgs e)
        {
            
            var afm = new AsynchronousFileManagement();
            if (!afm.ToggleServerDebugStatus(this, ConnectionInfo))
            {

                WindowMessageBox msgbox = new WindowMessageBox();
                msgbox.Owner = this;
                msgbox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                msgbox.InitDialog("Failed to toggle debug status", "Debug", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                msgbox.ShowDialog();
            }
            else
            {
                // Queries the server again instead of flipping the button text locally, so the
                // label follows the server's reported state.
                _GetServerDebugStatus();
            }
        }
    }
}
