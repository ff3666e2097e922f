/*
 * Dialog that asks what to do when an output file already exists: overwrite, create new, download
 * the existing file or cancel. The caller sets the three Show flags before showing it, because
 * they are read only once when the window loads. The caller reads SelectedOption afterwards.
 */
using ValriRen.NVR.Utilities;
using ValriRen.Utilities.File;
using System.Windows;
using System.Windows.Controls;

namespace ValriRen.NVR.Bookmarks
{
    /// <summary>
    /// Interaction logic for WindowFileExists.xaml
    /// </summary>
    public partial class WindowFileExists : Window
    {
        public bool ShowOverwriteButton { get; set; }
        public bool ShowCreateNewButton { get; set; }
        public bool ShowDownloadExistingButton { get; set; }
        /// <summary>
        /// SelectedOption starts as Cancel, so closing the window without pressing a button reports
        /// Cancel.
        /// </summary>
        public FileExistsOption SelectedOption { get; set; }
        public enum FileExistsOption
        {
            Overwrite,
            CreateNew,
            DownloadExisting,
            Cancel
        }

        public WindowFileExists()
        {
            InitializeComponent();

            SelectedOption = FileExistsOption.Cancel;

            Loaded += WindowFileExists_Loaded;
        }

        #region Events
        /// <summary>
        /// A false flag collapses its button, so that option cannot be picked. The Cancel button is
        /// not touched here.
        /// </summary>
        void WindowFileExists_Loaded(object sender, RoutedEventArgs e)
        {
            ButtonOverwrite.Visibility = ShowOverwriteButton ? Visibility.Visible : Visibility.Collapsed  ;
            ButtonDownload.Visibility = ShowDownloadExistingButton? Visibility.Visible : Visibility.Collapsed;
            ButtonCreateNew.Visibility = ShowCreateNewButton ? Visibility.Visible : Visibility.Collapsed  ;
        }

        private void ButtonOverwrite_Click(object sender, RoutedEventArgs e)
        {
            SelectedOption=FileExistsOption.Overwrite;
            // Each of the three choices closes with true and only Cancel closes with false, so
            // callers can test either DialogResult or SelectedOption.
            this.DialogResult = true;
        }

        private void ButtonCreateNew_Click(object sender, RoutedEventArgs e)
        {
            SelectedOption = FileExistsOption.CreateNew;
            this.DialogResult = true;
        }

        private void ButtonDownload_Click(object sender, RoutedEventArgs e)
        {
            SelectedOption = FileExistsOption.DownloadExisting;
            this.DialogResult = true;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            SelectedOption = FileExistsOption.Cancel;
            this.DialogResult = false;
        }

        #endregion Events
    }
}
