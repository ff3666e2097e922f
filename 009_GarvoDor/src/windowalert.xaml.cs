/*
 * Shows an alert whose header and note text the caller sets before the window loads. OK closes it
 * with a true dialog result.
 */
using System.Windows;

namespace GarvoDor
{
    public partial class WindowAlert : Window
    {
        public string Header { get; set; }
        public string Notes { get; set; }

        public WindowAlert()
        {
            InitializeComponent();

            this.Loaded += WindowAlert_Loaded;
        }

        void WindowAlert_Loaded(object sender, RoutedEventArgs e)
        {
            // An empty or null Header keeps the header text defined in the markup.
            if (!string.IsNullOrEmpty(Header))
            {
                textblockHeader.Text = Header;
            }

            textBlockNote.Text = Notes;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
