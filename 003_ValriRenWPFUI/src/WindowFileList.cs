/*
 * Shows a modal list of files and reports which one the user chose and whether to download or
 * delete it. The caller sets Files before showing the window, and the Loaded handler copies them
 * into an observable collection bound to the list box. OK and a double-click on an item pick the
 * selected file for Download. Delete first asks for confirmation in a WindowMessageBox. Both set
 * SelectedFile and Action and then DialogResult true, while Cancel sets DialogResult false.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Collections.ObjectModel;

namespace ValriRen.WPF.UI
{
    /// <summary>
    /// Interaction logic for WindowFileList.xaml
    /// </summary>
    public partial class WindowFileList : Window
    {
        /// <summary>
        /// Read only once, in the Loaded handler, so this must be set before the window is shown,
        /// and later changes to the list are not displayed.
        /// </summary>
        public List<AsynchronousFileManagement.FileDateItem> Files
        {
            get;
            set;
        }
        public AsynchronousFileManagement.FileDateItem SelectedFile { get; set; }

        public enum FileManagementAction { Download, Delete }

        public FileManagementAction Action { get; set; }

        /// <summary>
        /// Becomes the DataContext of listBoxFiles, so the list box shows whatever this collection
        /// holds.
        /// </summary>
        ObservableCollection<AsynchronousFileManagement.FileDateItem> _odata = new ObservableCollection<AsynchronousFileManagement.FileDateItem>();
        public WindowFileList()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(WindowFileList_Loaded);
            
        }

        void WindowFileList_Loaded(object sender, RoutedEventArgs e)
        {
            // A null Files leaves the list empty rather than failing.
            if (Files != null)
            {
                foreach (var f in Files)
                    _odata.Add(f);
            }
            listBoxFiles.DataContext = _odata;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
           DoFileSelected();
        }

        /// <summary>
        /// Shared by the OK button and double-click; with nothing selected it does nothing and the
        /// dialog stays open.
        /// </summary>
        void DoFileSelected()
        {
            if (listBoxFiles.SelectedItem != null)
            {
                SelectedFile = (AsynchronousFileManagement.FileDateItem)listBoxFiles.SelectedItem;
                Action = FileManagementAction.Download;
                DialogResult = true;
            }
        }

        private void listBoxFiles_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Ignore double clicks in any UIElements other than the files themselves.
            // for example, you can trigger a double click event by clicking on the 
            // scrollbar to the side of the list of files, and previously, this would
            // result in the selection of a filename.
            if ((e.OriginalSource is ListBox || e.OriginalSource is Border || e.OriginalSource is TextBlock))
            {
                DoFileSelected();
            }
        }

        private void buttonDelete_Click(object sender, RoutedEventArgs e)
        {
            if (listBoxFiles.SelectedItem != null)
            {
                var wmbox = new WindowMessageBox();
                wmbox.InitDialog("Delete File ?" + Environment.NewLine + ((AsynchronousFileManagement.FileDateItem)listBoxFiles.SelectedItem).FileName, "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question);
                wmbox.Owner = this;
                wmbox.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                // The file is only marked for deletion when the confirmation closes with a true
                // dialog result and a Yes answer; otherwise this window stays open with Action and
                // SelectedFile unchanged.
                if ((bool)wmbox.ShowDialog())
                {
                    if (wmbox.Result == MessageBoxResult.Yes)
                    {
                        // Action and SelectedFile are set before DialogResult because setting
                        // DialogResult closes the window, and the caller reads them afterwards.
                        Action = FileManagementAction.Delete;
                        SelectedFile = (AsynchronousFileManagement.FileDateItem)listBoxFiles.SelectedItem;
                        DialogResult = true;
                    }
                }
            }
        }
    }
}
