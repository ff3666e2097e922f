/*
 * Edits a notes text and a popup-on-load flag. The values are copied into the controls on load,
 * written back to the properties on OK, and left unchanged on Cancel.
 */
using System.Windows;
using System.Windows.Controls;
using Nvr = ValriRen.NVR;

namespace GarvoDor
{
    public partial class WindowNotes : Window
    {
        public bool PopupNotes { get; set; }
        public string Notes { get; set; }

        public WindowNotes()
        {
            InitializeComponent();

            PopupNotes = false;

            this.Loaded += WindowNotes_Loaded;
        }

        void WindowNotes_Loaded(object sender, RoutedEventArgs e)
        {
            textBoxNotes.Text = Notes;

            checkPopupOnLoad.IsChecked = PopupNotes;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // The properties are updated only here, so the caller should read them only after a
            // true dialog result.
            Notes = textBoxNotes.Text;
            PopupNotes = checkPopupOnLoad.IsChecked.Value;
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
