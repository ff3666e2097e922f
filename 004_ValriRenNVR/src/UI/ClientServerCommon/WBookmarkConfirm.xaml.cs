/*
 * Shows a modal dialog for confirming a video bookmark, with its snapshot, camera, start time and
 * creator, plus editable notes and a private flag. The caller sets Bookmark, and optionally
 * EnableEndTimeButton, before the window loads; the load handler then fills the controls. Set End
 * Time and Create New both copy the notes and private flag back into Bookmark and close with a
 * true result. Only Set End Time clears CreateNewBookmark, so the caller reads that flag to tell
 * the two apart, while Cancel closes with false.
 */
using ValriRen.NVR.VideoDatabase;
using System.Windows;
using System.Windows.Controls;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for WindowConfirmBookmark.xaml
    /// </summary>
    public partial class WindowConfirmBookmark : Window
    {
        public bool EnableEndTimeButton { get; set; }
        /// <summary>
        /// Starts true in the constructor and only Set End Time clears it.
        /// </summary>
        public bool CreateNewBookmark { get; set; }
        public VideoBookmark Bookmark { get; set; }

        public WindowConfirmBookmark()
        {
            InitializeComponent();
            EnableEndTimeButton = false;
            CreateNewBookmark = true;

            buttonCancel.Click += buttonCancel_Click;
            buttonCreateNew.Click += buttonCreateNew_Click;
            buttonSetEndTime.Click += buttonSetEndTime_Click;
            Loaded += WBookmarkConfirm_Loaded;
        }

        private void WBookmarkConfirm_Loaded(object sender, RoutedEventArgs e)
        {
            // Bookmark must be set before the window loads. Without one, Create New and Set End
            // Time are disabled, since their clicks write into Bookmark.
            if (Bookmark != null)
            {
                buttonSetEndTime.IsEnabled = EnableEndTimeButton;

                imageStill.Source = Bookmark.Snapshot;
                labelCameraName.Content = Bookmark.CameraName;
                // Displayed one higher than stored, so camera 0 shows as 1.
                labelCameraNumber.Content = Bookmark.CameraNumber + 1;
                // Joins a weekday-and-date part with a 24-hour time that includes milliseconds.
                labelDate.Content = Bookmark.StartDate.ToString("ddd, MMM dd, yyyy") + ", " + Bookmark.StartDate.ToString("HH:mm:ss.fff");
                labelCreatedBy.Content = Bookmark.CreatedbyUsername;
                CheckBoxPrivate.IsChecked = Bookmark.PrivateView;

            }
            else
            {
                buttonCreateNew.IsEnabled = false;
                buttonSetEndTime.IsEnabled = false;
            }
        }

        private void buttonSetEndTime_Click(object sender, RoutedEventArgs e)
        {
            CreateNewBookmark = false;
            Bookmark.Notes = textBoxNotes.Text;
            Bookmark.PrivateView = CheckBoxPrivate.IsChecked.Value;
            // Setting DialogResult closes the window, and ShowDialog returns this value.
            DialogResult = true;
        }

        private void buttonCreateNew_Click(object sender, RoutedEventArgs e)
        {
            Bookmark.Notes = textBoxNotes.Text;
            Bookmark.PrivateView = CheckBoxPrivate.IsChecked.Value;
            DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
