/*
 * Lists in-file bookmarks in a data grid and lets the user jump to, rename, delete, edit inline or
 * copy them. The window does not act on the player itself. Instead it sets SelectedBookmark and
 * raises GotoBookmark or BookmarkModified, and listeners read SelectedBookmark to learn which
 * bookmark was involved. Bookmarks is the caller's collection, so deletions and inline edits
 * change it directly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GarvoDor
{
    public partial class WindowViewInFileBookmarks : Window
    {
        /// <summary>
        /// Bound as the grid's data context on load, so it must be set before the window is shown.
        /// </summary>
        public ObservableCollection<LocalSearchFilePlayer.InFileBookmark> Bookmarks { get; set; }
        /// <summary>
        /// Set just before either event is raised, and it names the bookmark the event concerns.
        /// </summary>
        public LocalSearchFilePlayer.InFileBookmark SelectedBookmark { get; set; }

        /// <summary>
        /// Raised when the user asks to jump to the selected bookmark.
        /// </summary>
        public event EventHandler<EventArgs> GotoBookmark;
        /// <summary>
        /// Raised after a rename, a deletion or a committed inline edit.
        /// </summary>
        public event EventHandler<EventArgs> BookmarkModified;

        public WindowViewInFileBookmarks()
        {
            InitializeComponent();

            this.Loaded += WindowViewInFileBookmarks_Loaded;
            this.Closed += WindowViewInFileBookmarks_Closed;
        }

        /// <summary>
        /// Pending grid edits are committed when the window closes, so an edit still in progress is
        /// not dropped.
        /// </summary>
        void WindowViewInFileBookmarks_Closed(object sender, EventArgs e)
        {
            listboxinFileBookmarks.CommitEdit();
            listboxinFileBookmarks.CommitEdit();
        }

        void WindowViewInFileBookmarks_Loaded(object sender, RoutedEventArgs e)
        {
            mainGrid.DataContext = Bookmarks;
            listboxinFileBookmarks.DataContext = Bookmarks;
        }

        /// <summary>
        /// Nothing happens without a selection. After raising the event, the window closes unless
        /// the keep-open box is checked.
        /// </summary>
        private void btnGoTo_Click(object sender, RoutedEventArgs e)
        {
            LocalSearchFilePlayer.InFileBookmark bookmark = _SelectedItem(listboxinFileBookmarks);

            if (bookmark != null)
            {
                SelectedBookmark = bookmark;

                if (GotoBookmark != null)
                {
                    GotoBookmark(this, new EventArgs());
                }

                if (!checkBoxKeepOpen.IsChecked.Value)
                {
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Takes the row item of the first selected cell, and returns null when no cell is
        /// selected.
        /// </summary>
        LocalSearchFilePlayer.InFileBookmark _SelectedItem(DataGrid datagrid)
        {
            LocalSearchFilePlayer.InFileBookmark bookmark = null;

            if (datagrid.SelectedCells.Count > 0)
            {
                bookmark = (LocalSearchFilePlayer.InFileBookmark)datagrid.SelectedCells[0].Item;
            }

            return bookmark;
        }

        private void btnRename_Click(object sender, RoutedEventArgs e)
        {
            LocalSearchFilePlayer.InFileBookmark bookmark = _SelectedItem(listboxinFileBookmarks);

            if (bookmark != null)
            {
                WindowRenameBookmark rename_window = new WindowRenameBookmark ();
                rename_window.Bookmark = bookmark;
                rename_window.Owner = this;
                rename_window.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                // BookmarkModified is raised only when the rename dialog is confirmed.
                if (rename_window.ShowDialog().Value)
                {
                    SelectedBookmark = bookmark;

                    if (BookmarkModified != null)
                    {
                        BookmarkModified(this, new EventArgs());
                    }
                }
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            LocalSearchFilePlayer.InFileBookmark bookmark = _SelectedItem(listboxinFileBookmarks);

            if (bookmark != null)
            {
                // The confirmation shows the bookmark's time and its name, cut to 120 characters
                // followed by "..." when longer.
                if (MessageBox.Show("Delete : \r\n" + bookmark.DisplayTime + "\r\n" + (bookmark.DisplayName.Length < 120 ?  bookmark.DisplayName : bookmark.DisplayName.Substring (0, 120) + "..."), "Title Text", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Bookmarks.Remove(bookmark);

                    // The removed bookmark is still reported, so listeners know which one was
                    // deleted.
                    SelectedBookmark = bookmark;

                    if (BookmarkModified != null)
                    {
                        BookmarkModified(this, new EventArgs());
                    }
                }
            }
        }

        private void listboxinFileBookmarks_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking reuses the Go To logic. The null arguments are unused by that
            // handler.
            btnGoTo_Click(null, null);
        }

        private void listboxinFileBookmarks_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            LocalSearchFilePlayer.InFileBookmark bookmark = _SelectedItem(listboxinFileBookmarks);

            if (bookmark != null && e.EditAction == DataGridEditAction.Commit)
            {
                // CellEditEnding fires before the new value is written into the item, so
                // notification is deferred until the commit has landed.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    SelectedBookmark = bookmark;

                    if (BookmarkModified != null)
                    {
                        BookmarkModified(this, new EventArgs());
                    }
                }));
            }
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            // Builds one line per bookmark. The clipboard is left untouched when the text is empty
            // or whitespace.
            string text = string.Empty;

            foreach (var bookmark in Bookmarks)
            {
                text += bookmark.ToDisplayString() + Environment.NewLine;
            }

            if (!string.IsNullOrWhiteSpace(text))
            {
                Clipboard.SetText(text);
            }
        }
    }
}
