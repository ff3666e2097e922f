/*
 * Dialog for editing a bookmark's notes. The caller sets Notes before showing it, and Loaded
 * copies them into the text box. Only OK writes the edited text back, so after Cancel, Notes still
 * holds the value the caller passed in.
 */
using System.Windows;
using System.Windows.Controls;
using ValriRen.NVR.VideoDatabase;

namespace ValriRen.NVR.Bookmarks
{
    /// <summary>
    /// Interaction logic for WindowEditNotes.xaml
    /// </summary>
    public partial class WindowEditNotes : Window
    {
        public string Notes { get; set; }

        public WindowEditNotes()
        {
            InitializeComponent();

            Loaded += WindowEditNotes_Loaded;
        }

        #region Events
        void WindowEditNotes_Loaded(object sender, RoutedEventArgs e)
        {
            TextBoxNotes.Text = Notes;
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            this.Notes = TextBoxNotes.Text;
            DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        #endregion Events
    }
}
