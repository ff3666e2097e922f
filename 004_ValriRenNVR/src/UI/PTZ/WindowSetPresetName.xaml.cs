using System;
using System.Windows;
using System.Windows.Controls;
using ValriRen.Utilities;

namespace ValriRen.NVR.UI.PTZ
{
    /// <summary>
    /// Interaction logic for WindowSetPresetName.xaml
    /// </summary>
    public partial class WindowSetPresetName : Window
    {
        /// <summary>
        /// Set only when OK accepts a non-blank name; otherwise it stays null.
        /// </summary>
        public string PresetName { get; set; }

        public WindowSetPresetName()
        {
            InitializeComponent();
        }//WindowSetPresetName()

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // A blank or whitespace-only name keeps the dialog open. An accepted name is stored
            // untrimmed.
            if (!String.IsNullOrWhiteSpace(this.textBoxPresetName.Text))
            {
                this.PresetName = this.textBoxPresetName.Text;
                this.DialogResult = true;
            }
        }//...buttonOk_Click(object sender, RoutedEventArgs e)
    }//...public partial class WindowSetPresetName : Window
}//...namespace ValriRen.NVR.UI.PTZ
