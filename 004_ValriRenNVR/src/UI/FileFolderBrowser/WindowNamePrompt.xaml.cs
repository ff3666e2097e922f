/*
 * A small modal dialog that edits one name. The caller sets TextBoxContents, Loaded copies it into
 * the text box, and OK copies the edited text back and closes with true.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValriRen.NVR.UI.FileFolderBrowser
{
    /// <summary>
    /// Interaction logic for WindowNamePrompt.xaml
    /// </summary>
    public partial class WindowNamePrompt : Window
    {
        public string TextBoxContents { get; set; }

        public WindowNamePrompt()
        {
            InitializeComponent();

            // Events
            this.Loaded += new RoutedEventHandler(WindowNamePrompt_Loaded);
        }

        // Loaded
        private void WindowNamePrompt_Loaded(object sender, RoutedEventArgs e)
        {
            textboxName.Text = this.TextBoxContents;
        }

        // Cancel
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel closes with false and leaves TextBoxContents at the caller's initial value.
            this.DialogResult = false;
        }

        // Ok
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            this.TextBoxContents = textboxName.Text;
            this.DialogResult = true;
        }
    }
}
