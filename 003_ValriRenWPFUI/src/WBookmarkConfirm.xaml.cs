/*
 * Confirmation dialog for a bookmark. Bookmark and EnableEndTimeButton must be set before the
 * window loads, which is when the snapshot and labels are filled in. Set End Time or Create New
 * copies the notes into the bookmark and closes with true, and CreateNewBookmark tells the caller
 * which one was chosen. Cancel closes with false. Without a bookmark, only Cancel stays enabled.
 */
using System.Windows;
using System.Windows.Controls;


using VideoClipBuilder.Common;

namespace ValriRen.WPF.UI
{
    /// <summary>
    /// Interaction logic for WBookmarkConfirm.xaml
    /// </summary>
    public partial class WBookmarkConfirm : Window
    {
        public bool EnableEndTimeButton { get; set; }
        public bool CreateNewBookmark { get; set; }

        private BookmarkDetails _bookmark = null;
        public BookmarkDetails Bookmark { get { return (_bookmark); } set { _bookmark = value; } }

        public WBookmarkConfirm()
        {
            InitializeComponent();

            EnableEndTimeButton = false;
            // Defaults to true; only the Set End Time button clears it.
            CreateNewBookmark = true;

            buttonCancel.Click += new RoutedEventHandler(buttonCancel_Click);
            buttonCreateNew.Click += new RoutedEventHandler(buttonCreateNew_Click);
            buttonSetEndTime.Click += new RoutedEventHandler(buttonSetEndTime_Click);

            this.Loaded += new RoutedEventHandler(WBookmarkConfirm_Loaded);
        }

        void WBookmarkConfirm_Loaded(object sender, RoutedEventArgs e)
        {
            if (Bookmark != null)
            {
                buttonSetEndTime.IsEnabled = EnableEndTimeButton;

                imageStill.Source = Bookmark.Snapshot;
                labelCameraName.Content = Bookmark.DisplayCameraname;
                labelCameraNumber.Content = Bookmark.DisplayCameraNumber;

                labelDate.Content = Bookmark.DisplayStartDate;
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
            // The button is disabled without a bookmark, so Bookmark is set here.
            Bookmark.Notes = textBoxNotes.Text;
           
            DialogResult = true;
        }

        private void buttonCreateNew_Click(object sender, RoutedEventArgs e)
        {
            // Create New is disabled when Bookmark is null, so the notes can be written here.
            Bookmark.Notes = textBoxNotes.Text;
            DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

    }
}
