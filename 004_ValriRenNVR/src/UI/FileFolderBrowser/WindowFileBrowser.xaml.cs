/*
 * A modal file and folder picker that shows items from an IFileBrowserUIHelper in a data grid and
 * lets the user navigate, create folders, rename and delete. Callers set the public properties,
 * the helper included, before showing it; the Loaded handler applies them and lists InitialPath.
 * Every later change of view goes through _RefreshView, which asks the helper again with the same
 * DisplayMode flags. On OK the chosen item is left in SelectedItem and, in save mode, the
 * confirmed name in SaveAs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Collections.ObjectModel;

namespace ValriRen.NVR.UI.FileFolderBrowser
{
    /// <summary>
    /// Interaction logic for WindowFileBrowser.xaml
    /// </summary>
    public partial class WindowFileBrowser : Window
    {
        /// <summary>
        /// Must be set before the window loads. The Loaded handler and every refresh call it, and
        /// no default is created.
        /// </summary>
        public IFileBrowserUIHelper FileBrowserUIHelper { get; set; }

        /// <summary>
        /// Flags passed to the helper's GetItems on every listing; the constructor sets All.
        /// </summary>
        public FileBrowserDisplayItemType DisplayMode { get; set; }

        public bool ShowCreateFolderButton { get; set; }
        public bool ShowRenameButton { get; set; }
        public bool ShowDeleteButton { get; set; }
        public string SelectButtonText { get; set; }
        public string UserButtonText { get; set; }
        public string InitialPath { get; set; }
        /// <summary>
        /// A non-empty value makes OK open a save-name prompt whose result is written back here;
        /// empty keeps plain selection.
        /// </summary>
        public string SaveAs { get; set; }
        /// <summary>
        /// Set only by the OK handler, so it stays null when the dialog is cancelled.
        /// </summary>
        public FileBrowserDataItem SelectedItem { get; set; }

        /// <summary>
        /// Bound once as the grid's DataContext, then cleared and refilled in place so the binding
        /// always shows this same collection.
        /// </summary>
        private ObservableCollection<FileBrowserDataItem> _items = new ObservableCollection<FileBrowserDataItem>();

        public WindowFileBrowser()
        {
            InitializeComponent();

            // Settings
            DisplayMode = FileBrowserDisplayItemType.All;
            ShowCreateFolderButton = true;
            ShowRenameButton = true;
            ShowDeleteButton = true;
            UserButtonText = string.Empty;
            SaveAs = string.Empty;
            InitialPath = string.Empty;

            // Events
            this.Loaded += new RoutedEventHandler(WindowFileBrowser_Loaded);
        }

        private void WindowFileBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            // Settings
            buttonCreateFolder.Visibility = ShowCreateFolderButton ? Visibility.Visible : Visibility.Collapsed;
            buttonRename.Visibility = ShowRenameButton ? Visibility.Visible : Visibility.Collapsed;
            buttonDelete.Visibility = ShowDeleteButton ? Visibility.Visible : Visibility.Collapsed;
            // Button text priority: UserButtonText, then SelectButtonText, then "Ok".
            buttonOK.Content = !String.IsNullOrEmpty(SelectButtonText) ? SelectButtonText : "Ok";
            // Customized buttons
            if (!String.IsNullOrEmpty(UserButtonText))
                buttonOK.Content = UserButtonText;

            // Data
            dataGridFiles.DataContext = _items;

            // Enumerate Files
            List<FileBrowserDataItem> items = FileBrowserUIHelper.GetItems((int)DisplayMode, InitialPath);
            // InitialPath may end in a wildcard name such as "*.avi". The helper then keeps that
            // pattern for later refreshes, and items report only the folder part as
            // CurrentDirectory.
            foreach (FileBrowserDataItem item in items)
            {
                _items.Add(item);
            }
        }
        
        /// <summary>
        /// Double-clicking a folder, drive or back item (IsFile false) opens it and records its
        /// path as the current selection, which Create Folder uses as the parent. Double-clicking a
        /// file acts like OK.
        /// </summary>
        private void dataGridFiles_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dataGridFiles.SelectedItem != null)
            {
                FileBrowserDataItem dataItem = (FileBrowserDataItem)dataGridFiles.SelectedItem;

                // Double Clicking On Folder
                if (!dataItem.IsFile)
                {
                    // Text
                    textBlockCurrentSelection.Text = dataItem.Path;

                    // Change View
                    _RefreshView(dataItem.Path);
                }

                // Otherwise Same As Clicking OK
                else
                {
                    buttonOK_Click(this.buttonOK,new RoutedEventArgs());
                }
            }
        }

        private void buttonCreateFolder_Click(object sender, RoutedEventArgs e)
        {
            // The parent is the folder last opened by double-click; while that text is blank the
            // button does nothing.
            if (!String.IsNullOrWhiteSpace(textBlockCurrentSelection.Text))
            {
                // Name Prompt Dialog
                WindowNamePrompt namePrompt = new WindowNamePrompt();
                namePrompt.Title = "Create New Folder";
                namePrompt.TextBoxContents = "New Folder";
                namePrompt.Owner = this;
                namePrompt.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // ShowDialog returns a nullable bool, and Value is true only when the prompt was
                // closed through its OK button.
                if (namePrompt.ShowDialog().Value && !String.IsNullOrWhiteSpace(namePrompt.TextBoxContents))
                {
                    // Create
                    string message = string.Empty;
                    if (FileBrowserUIHelper.CreateFolder(textBlockCurrentSelection.Text,namePrompt.TextBoxContents,out message))
                    {
                        // Change View
                        _RefreshView(textBlockCurrentSelection.Text);
                    }
                    else
                    {
                        MessageBox.Show("Failed To Create Folder : " + namePrompt.TextBoxContents + "\r\n" + "in " + textBlockCurrentSelection.Text + "\r\n" + message, "Error");
                    }
                }
            }
        }

        private void textBlockCurrentSelection_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        // Delete
        private void buttonDelete_Click(object sender, RoutedEventArgs e)
        {
            // Drive and back items have AllowEdit false, so Delete and Rename do nothing for them.
            if (dataGridFiles.SelectedItem != null)
            {
                // Item
                FileBrowserDataItem dataItem = (FileBrowserDataItem)dataGridFiles.SelectedItem;

                // Check Allow Edit
                if (dataItem.AllowEdit)
                {
                    // Confirm
                    if (MessageBox.Show("Delete : " + dataItem.DisplayName + "\r\n" + dataItem.Path, "Confirm", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        // Delete
                        string message = string.Empty;
                        // After success the list is rebuilt from the item's CurrentDirectory, the
                        // folder it was listed in.
                        if (FileBrowserUIHelper.Delete(dataItem.Path, out message))
                        {
                            // Change View
                            _RefreshView(dataItem.CurrentDirectory);
                        }
                        else
                        {
                            MessageBox.Show("Failed To Delete : " + dataItem.DisplayName + "\r\n" + dataItem.Path + "\r\n" + message, "Error");
                        }
                    }
                }
            }
        }

        // Refresh View
        private void _RefreshView(string path)
        {
            // Clear
            _items.Clear();

            // Enumerate Files
            List<FileBrowserDataItem> items = FileBrowserUIHelper.GetItems((int)DisplayMode, path);
            // Items are added one at a time because the grid is bound to _items itself; assigning
            // a new collection would leave the binding on the old one.
            foreach (FileBrowserDataItem item in items)
            {
                _items.Add(item);
            }
        }

        private void dataGridFiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        // Rename
        private void buttonRename_Click(object sender, RoutedEventArgs e)
        {
            if (dataGridFiles.SelectedItem != null)
            {
                // Item
                FileBrowserDataItem dataItem = (FileBrowserDataItem)dataGridFiles.SelectedItem;

                // Check Allow Edit
                if (dataItem.AllowEdit)
                {
                    // Name Prompt Dialog
                    WindowNamePrompt namePrompt = new WindowNamePrompt();
                    namePrompt.Title = "Rename";
                    // The prompt starts with DisplayName trimmed, which removes the leading space
                    // the helper adds to folder names.
                    namePrompt.TextBoxContents = dataItem.DisplayName.Trim();
                    namePrompt.Owner = this;
                    namePrompt.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    if (namePrompt.ShowDialog().Value && !String.IsNullOrWhiteSpace(namePrompt.TextBoxContents))
                    {
                        // Rename
                        string message = string.Empty;
                        // The helper joins the new name with the item's parent folder. A rooted
                        // name would replace that folder in Path.Combine and move the item there.
                        if (FileBrowserUIHelper.Rename(dataItem.Path, namePrompt.TextBoxContents, out message))
                        {
                            // Change View
                            _RefreshView(dataItem.CurrentDirectory);
                        }
                        else
                        {
                            MessageBox.Show("Failed To Rename : " + dataItem.DisplayName.Trim() + "\r\n" + dataItem.Path + "\r\n" + message, "Error");
                        }
                    }
                }
            }
        }

        // Cancel
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        // OK
        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // With no grid selection nothing closes and an alert asks for one; a double-click
            // reaches this handler only with a file selected.
            if (dataGridFiles.SelectedItem != null)
            {
                // Selected Item
                SelectedItem = (FileBrowserDataItem)dataGridFiles.SelectedItem;

                // Close
                bool skipExit = false;
                // Save mode: a selected file proposes its own name, while a selected folder keeps
                // the caller's SaveAs text as the proposal. Example: SaveAs "clip.avi" with file
                // "D:\Clips\a.avi" selected prompts with "a.avi".
                if (!String.IsNullOrEmpty(SaveAs))
                {
                    // SaveAs
                    if (SelectedItem.IsFile)
                    {
                        SaveAs = System.IO.Path.GetFileName(SelectedItem.Path);
                    }

                    // Name Prompt Dialog
                    WindowNamePrompt namePrompt = new WindowNamePrompt();
                    namePrompt.Title = "Save As";
                    namePrompt.TextBoxContents = SaveAs.Trim();
                    namePrompt.Owner = this;
                    namePrompt.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    // Cancelling the prompt or leaving it blank keeps this window open so the user
                    // can choose again.
                    if (namePrompt.ShowDialog().Value && !String.IsNullOrWhiteSpace(namePrompt.TextBoxContents))
                    {
                        // Name
                        SaveAs = namePrompt.TextBoxContents;
                    }
                    else
                        skipExit = true;
                }

                // Stop
                if (!skipExit)
                    this.DialogResult = true;
            }
            else
                MessageBox.Show("Please Select An Item.", "Alert");
        }

        private void buttonUserButton_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
