/*
 * Modal dialog asking what to do about an existing file. Each button stores its choice in
 * SelectedOption and closes the window through DialogResult: true for the three actions and false
 * for Cancel.
 */
using System.Windows;
using System.Windows.Controls;

namespace CysaDex
{
	public partial class WindowFileExists : Window
	{
        public enum FileExistsOption
        {
            Overwrite,
            CreateNew,
            DownloadExisting,
            Cancel,
        }

        public FileExistsOption SelectedOption { get; set; }

		public WindowFileExists()
		{
			this.InitializeComponent();

            // Closing the window without pressing a button leaves this default, so callers then
            // read Cancel.
            SelectedOption = FileExistsOption.Cancel;
		}

        private void ButtonOverwrite_Click( object sender, RoutedEventArgs e )
        {
            SelectedOption = FileExistsOption.Overwrite;

            this.DialogResult = true;
        }

        private void ButtonCreateNew_Click( object sender, RoutedEventArgs e )
        {
            SelectedOption = FileExistsOption.CreateNew;

            this.DialogResult = true;
        }

        private void ButtonDownload_Click( object sender, RoutedEventArgs e )
        {
            SelectedOption = FileExistsOption.DownloadExisting;

            this.DialogResult = true;
        }

        private void ButtonCancel_Click( object sender, RoutedEventArgs e )
        {
            SelectedOption = FileExistsOption.Cancel;

            this.DialogResult = false;
        }
	}
}
