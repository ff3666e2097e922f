/*
 * A modal prompt that asks whether an unidentified machine is a DVR or an NVR. The answer is
 * stored in MachineType, and DialogResult closes the dialog.
 */
using System.Windows;
using System.Windows.Controls;

namespace SiteManager
{
    /// <summary>
    /// Interaction logic for WindowUnknownMachineSelect.xaml
    /// </summary>
    public partial class WindowUnknownMachineSelect : Window
    {
        /// <summary>
        /// This stays NA when the user closes the dialog, so callers should check the ShowDialog
        /// result before using it.
        /// </summary>
        public RemoteMachineInformation.MachineCheckType MachineType { get; set; }

        public WindowUnknownMachineSelect()
        {
            InitializeComponent();
        }

        public void AddDataContext(object datacontext)
        {
            this.MainGrid.DataContext = datacontext;
        }

        private void btnDVR_Click(object sender, RoutedEventArgs e)
        {
            this.MachineType = RemoteMachineInformation.MachineCheckType.DVR;
            // Setting DialogResult closes the modal dialog and makes ShowDialog return true.
            this.DialogResult = true;
        }

        private void btnNVR_Click(object sender, RoutedEventArgs e)
        {
            this.MachineType = RemoteMachineInformation.MachineCheckType.NVR;
            this.DialogResult = true;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.MachineType = RemoteMachineInformation.MachineCheckType.NA;
            this.DialogResult = false;
        }
    }
}
