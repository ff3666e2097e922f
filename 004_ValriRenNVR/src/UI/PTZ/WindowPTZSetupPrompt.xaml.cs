using System.Windows;
using System.Windows.Controls;
using ValriRen.Utilities;

namespace ValriRen.NVR.UI.PTZ
{
    /// <summary>
    /// Interaction logic for WindowPTZSetupPrompt.xaml
    /// </summary>
    public partial class WindowPTZSetupPrompt : Window
    {
        /// <summary>
        /// 0 means set a preset, 1 means manage saved presets. It is assigned only on the paths
        /// that return true from ShowDialog.
        /// </summary>
        public int Selection { get; set; }

        public WindowPTZSetupPrompt()
        {
            InitializeComponent();
        }//WindowPTZSetupPrompt()

        private void buttonSetPreset_Click(object sender, RoutedEventArgs e)
        {
            this.Selection = 0;
            // Setting DialogResult closes the dialog.
            this.DialogResult = true;
        }//...buttonSetPreset_Click(object sender, RoutedEventArgs e)

        private void buttonManagePresets_Click(object sender, RoutedEventArgs e)
        {
            this.Selection = 1;
            this.DialogResult = true;
        }//...buttonManagePresets_Click(object sender, RoutedEventArgs e)
    }//...public partial class WindowPTZSetupPrompt : Window
}//...namespace ValriRen.NVR.UI.PTZ
