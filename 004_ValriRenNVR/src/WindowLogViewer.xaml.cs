/*
 * Shows parsed log entries in a WPF window. On load it collects log folders from an
 * ILogFolderStructureReader and builds a sorted tree of folders and files. Each tree selection
 * asks the reader to parse the chosen file or, when AllowSubFolderQuery is set, every file under
 * the chosen folder. Parsed activities are kept twice: untouched in _activity_original, and in the
 * bound _activity, which each filter narrows. Filters come from the selected grid cell, the
 * context menu or the search box; they are stored in _filters in the order applied and replayed on
 * each new selection until cleared. New results are sorted newest first by ActivityTime.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

using System.ComponentModel;

using static ValriRen.NVR.LoggingBase;

using System.Windows.Input;
using System.Windows.Media;

using ValriRen.NVR.LogReader;

using ValriRen.Utilities;

namespace ValriRen.NVR
{
    /// <summary>
    /// Interaction logic for WindowLogViewer.xaml
    /// </summary>
    public partial class WindowLogViewer : Window
    {
        #region "Properties"
        /// <summary>
        /// Folders shown as roots of the tree; the load handler appends the reader's folders to
        /// whatever the caller put here, so both sets appear.
        /// </summary>
        public List<FolderInfo> LogFolders { get; set; } 

        /// <summary>
        /// Maps a grid column index to replacement header text; indexes at or past the grid's
        /// column count are skipped on load.
        /// </summary>
        public Dictionary<int, string> ColumnHeaders { get; set; }

        /// <summary>
        /// Grid column indexes to hide on load; indexes past the column count are ignored.
        /// </summary>
        public List<int> HiddenColumns { get; set; }

        /// <summary>
        /// When true, the load handler adds the reader's debug log folders; the constructor leaves
        /// it false.
        /// </summary>
        public bool GetDebugLogFolders { get; set; }

        /// <summary>
        /// When true, the load handler adds the reader's application log folders; the constructor
        /// sets it true.
        /// </summary>
        public bool GetApplicationLogFolders { get; set; }

        /// <summary>
        /// Determines if a search is done for .log files in subfolders of a specific folder
        /// </summary>
        public bool AllowSubFolderQuery { get; set; }

        /// <summary>
        /// Supplies folder lists on load and parses files on every tree selection, so it must be
        /// assigned before the window loads.
        /// </summary>
        public ILogFolderStructureReader LogFolderStructureReaderUIHelper { get; set; }

        /// <summary>
        /// Collection bound to the grid: the parsed activities after every stored filter has been
        /// applied. It is replaced with a new instance rather than edited on each filter or clear.
        /// </summary>
        ObservableCollection<LogActivity> _activity = new ObservableCollection<LogActivity>();

        /// <summary>
        /// Every activity parsed for the current tree selection, unfiltered; _DoClearFilters
        /// rebuilds _activity from it.
        /// </summary>
        ObservableCollection<LogActivity> _activity_original = new ObservableCollection<LogActivity>();

        /// <summary>
        /// Carries the files to parse and the activities read from them; both constructors copy the
        /// given files into a new list and start with an empty activity list.
        /// </summary>
        public class LogFileContentsActivityRequestedArgs : EventArgs
        {
            public List<FileItem> FileItems { get; set; }

            public List<LogActivity> Activities { get; set; }

            public LogFileContentsActivityRequestedArgs(FileItem file_item)
            {
                FileItems = new List<FileItem>();

                FileItems.Add(file_item);

                Activities = new List<LogActivity>();
            }

            public LogFileContentsActivityRequestedArgs(List<FileItem> file_item)
            {
                FileItems = new List<FileItem>();

                FileItems.AddRange(file_item);

                Activities = new List<LogActivity>();
            }
        }

        /// <summary>
        /// Filters applied since the last clear, in order; each new tree selection reapplies them
        /// one after another to the freshly parsed data.
        /// </summary>
        private List<FilterItem> _filters = new List<FilterItem>();

        /// <summary>
        /// Specific variants match against the field set in the filter's probe activity; Any
        /// variants match the filter text against the key, message, type, class and time fields.
        /// Exclude keeps non-matching rows, Include keeps matching rows.
        /// </summary>
        private enum FilterType { ExcludeAllInSpecific, IncludeAllInSpecific, ExcludeAllInAny, IncludeAllInAny};

        /// <summary>
        /// One filter choice: the text shown to the user, how to match, and a probe LogActivity
        /// holding the value to look for.
        /// </summary>
        private class FilterItem
        {
            public string DisplayText { get; set; }

            public FilterType TypeOfFiltering { get; set; }

            public LogActivity Activity { get; set; }

            public FilterItem()
            {
                
            }

            public FilterItem(string display_text, FilterType typeof_filtering, LogActivity activity)
            {
                DisplayText = display_text;
                
                TypeOfFiltering = typeof_filtering;

                Activity = activity;
            }

            /// <summary>
            /// Returning DisplayText lets the combo box and the context-menu headers, which hold
            /// FilterItem objects directly, show readable text.
            /// </summary>
            public override string ToString()
            {
                return DisplayText;
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Sets defaults for the caller-settable properties; the folder tree and grid setup wait
        /// for the Loaded event, so properties set after construction still take effect.
        /// </summary>
        public WindowLogViewer()
        {
            InitializeComponent();

            ColumnHeaders = new Dictionary<int, string>();

            HiddenColumns = new List<int>();

            LogFolders = new List<FolderInfo>();

            AllowSubFolderQuery = false;

            GetDebugLogFolders = false;

            GetApplicationLogFolders = true;

            Loaded += MainWindow_Loaded;
        }
        #endregion

        #region Events
        /// <summary>
        /// Runs once the window is loaded. It gathers folders, applies header text and hidden
        /// columns, binds the empty activity collection, builds the tree and only then attaches the
        /// selection handlers, so building the tree fires no parse.
        /// </summary>
        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            //Get one or both types of logging
            if (GetDebugLogFolders)
            {
                LogFolders.AddRange(LogFolderStructureReaderUIHelper.GetDebugLogFolderInfo());
            }
            if (GetApplicationLogFolders)
            {
                LogFolders.AddRange(LogFolderStructureReaderUIHelper.GetApplicationLogFolderInfo());
            }
            foreach (int index in ColumnHeaders.Keys)
            {
                if (index < DataGridLogTable.Columns.Count)
                    DataGridLogTable.Columns[index].Header = ColumnHeaders[index];
            }
            foreach (Int32 hidden_column in HiddenColumns)
            {
                if (hidden_column < DataGridLogTable.Columns.Count)
                    DataGridLogTable.Columns[hidden_column].Visibility = System.Windows.Visibility.Hidden;
            }

            // Binds the grid before any file is chosen; later steps rebind it whenever _activity
            // is replaced.
            DataGridLogTable.DataContext = _activity;

            treeView1.Items.Clear();
            _BuildFolderTree(treeView1, LogFolders);
            treeView1.SelectedItemChanged += treeView1_SelectedItemChanged;

            DataGridLogTable.SelectedCellsChanged += DataGridLogTable_SelectedCellsChanged;

            // The count is normally zero here, since filters are only added after a file is
            // loaded.
            LabelTotalFiltersApplied.Text = "Filters Applied : " + _filters.Count.ToString();
        }

        /// <summary>
        /// Rebuilds the filter choices each time the current cell changes. The cell's value becomes
        /// the match text in four FilterItems, and the same items also become context-menu entries
        /// alongside Show All and Copy Selection.
        /// </summary>
        void DataGridLogTable_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            LogActivity activity = null;

            int column_index = -1;

            string column_name = string.Empty;

            if (this.DataGridLogTable.SelectedCells.Count > 0)
            {
                activity = (LogActivity)this.DataGridLogTable.CurrentCell.Item;

                // DisplayIndex is the on-screen column position; _GetSelectedProperty and
                // _SetSelectedProperty map positions 0 to 4 onto activity fields, so other
                // positions give empty text.
                column_index = DataGridLogTable.CurrentCell.Column.DisplayIndex;

                column_name = (string)DataGridLogTable.CurrentCell.Column.Header;
            }

            if (activity != null)
            {
                string selected_property = _GetSelectedProperty(column_index, activity);

                ComboFilterOptions.Items.Clear();

                // Each entry gets its own probe from _SetSelectedProperty, because _ContainsInAny
                // writes into the probe it is given; with a shared probe, one filter's use would
                // change the others.
                ComboFilterOptions.Items.Add(new FilterItem("Hide all rows with " + selected_property + " in the " + column_name + " column", FilterType.ExcludeAllInSpecific, _SetSelectedProperty(column_index, selected_property)));
                ComboFilterOptions.Items.Add(new FilterItem("Hide all rows with " + selected_property + " in any column", FilterType.ExcludeAllInAny, _SetSelectedProperty(column_index, selected_property)));
                ComboFilterOptions.Items.Add(new FilterItem("Show only rows with " + selected_property + " in the " + column_name + " column", FilterType.IncludeAllInSpecific, _SetSelectedProperty(column_index, selected_property)));
                ComboFilterOptions.Items.Add(new FilterItem("Show only rows with " + selected_property + " in any column", FilterType.IncludeAllInAny, _SetSelectedProperty(column_index, selected_property)));

                // The menu is cleared first so entries from the previous cell do not pile up.
                DataGridContextMenu.Items.Clear();

                foreach (FilterItem filter_item in ComboFilterOptions.Items)
                {
                    MenuItem menu_item = new MenuItem();

                    menu_item.Header = filter_item;

                    DataGridContextMenu.Items.Add(menu_item);

                    menu_item.Click += menu_item_Click;
                }

                MenuItem clear_menu_item = new MenuItem();

                clear_menu_item.Header = "Show All";

                DataGridContextMenu.Items.Add(clear_menu_item);

                clear_menu_item.Click += clear_menu_item_Click;

                MenuItem copy_menu_item = new MenuItem();

                copy_menu_item.Header = "Copy Selection";

                DataGridContextMenu.Items.Add(copy_menu_item);

                copy_menu_item.Click += copy_menu_item_Click;
            }
        }

        /// <summary>
        /// Copies the selected cells as text. Cells are gathered under a (row index, display
        /// column) key, then written in grid order, with cells on one row joined by "|" and rows
        /// ending in a newline. For example, selecting the type and message cells of row 2 gives
        /// "type|message" plus a newline.
        /// </summary>
        private void copy_menu_item_Click(object sender, RoutedEventArgs e)
        {
            if (DataGridLogTable.SelectedCells.Count > 0)
            {
                Dictionary<KeyValuePair<int, int>, string> contents = new Dictionary<KeyValuePair<int, int>, string>();

                for (int i = 0; i < DataGridLogTable.SelectedCells.Count; i++)
                {
                    // Only cells whose row item is a LogActivity are copied.
                    if (DataGridLogTable.SelectedCells[i].Item is LogActivity)
                    {
                        int row_index = DataGridLogTable.Items.IndexOf(DataGridLogTable.SelectedCells[i].Item);

                        KeyValuePair<int, int> key = new KeyValuePair<int, int>(row_index, DataGridLogTable.SelectedCells[i].Column.DisplayIndex);

                        contents[key] = _GetSelectedProperty(DataGridLogTable.SelectedCells[i].Column.DisplayIndex, (LogActivity)DataGridLogTable.SelectedCells[i].Item);
                    }
                }

                if (contents.Count > 0)
                {
                    string contents_text = string.Empty;

                    // Walking every row and column in order, rather than the selection order,
                    // keeps the output in grid order however the cells were picked.
                    for (int row_index = 0; row_index < DataGridLogTable.Items.Count; row_index++)
                    {
                        bool append_return = false;

                        bool any_cells_copied = false;

                        for (int column_index = 0; column_index < DataGridLogTable.Columns.Count; column_index++)
                        {
                            KeyValuePair<int, int> key = new KeyValuePair<int, int>(row_index, column_index);

                            if (contents.ContainsKey(key))
                            {
                                // The separator goes only between copied cells of the same row, so
                                // a row's unselected columns leave no empty fields.
                                if (append_return)
                                    contents_text += "|";

                                contents_text += contents[key];

                                append_return = true;

                                any_cells_copied = true;
                            }
                        }

                        if (any_cells_copied)
                            contents_text += Environment.NewLine;
                    }

                    // The clipboard is left unchanged when nothing but whitespace was gathered.
                    if (!string.IsNullOrWhiteSpace(contents_text))
                        Clipboard.SetDataObject(contents_text);
                }
            }
        }

        /// <summary>
        /// Gets a cell's row position by reading the non-public RowDataItem property through
        /// reflection and looking up that item in the grid's Items; IndexOf yields -1 when the item
        /// is not present.
        /// </summary>
        private int GetRowIndex(DataGridCell dataGridCell)
        {
            PropertyInfo dataGridCellProperty = dataGridCell.GetType().GetProperty("RowDataItem", BindingFlags.Instance
            | BindingFlags.NonPublic);

            var item = dataGridCellProperty.GetValue(dataGridCell, null);

            return DataGridLogTable.Items.IndexOf(item);
        }

        /// <summary>
        /// Climbs the visual tree from the given element until a parent is a DataGrid. It throws
        /// NullReferenceException if it reaches an element with no parent first.
        /// </summary>
        public static DataGrid GetDataGridFromChild(DependencyObject dataGridPart)
        {
            if (VisualTreeHelper.GetParent(dataGridPart) == null)
            {
                throw new NullReferenceException("Control is null.");
            }
            else if (VisualTreeHelper.GetParent(dataGridPart) is DataGrid)
            {
                return ((DataGrid)VisualTreeHelper.GetParent(dataGridPart));
            }
            return GetDataGridFromChild(VisualTreeHelper.GetParent(dataGridPart));
        }

        void clear_menu_item_Click(object sender, RoutedEventArgs e)
        {
            _DoClearFilters();
        }

        /// <summary>
        /// The menu item's Header holds the FilterItem itself, set when the context menu was built,
        /// so it can be cast back here.
        /// </summary>
        void menu_item_Click(object sender, RoutedEventArgs e)
        {
            FilterItem filter = (FilterItem)((MenuItem)sender).Header;

            _DoFiltering(filter);
        }

        /// <summary>
        /// Reads the field shown at a display column: 0 type, 1 time as text, 2 class, 3 key, 4
        /// message. Any other index returns an empty string.
        /// </summary>
        private string _GetSelectedProperty(int column_index, LogActivity activity)
        {
            string selected_property = string.Empty;

            if (column_index == 0)
                selected_property = activity.ActivityType;

            if (column_index == 1)
                selected_property = activity.ActivityTime.ToString();

            if (column_index == 2)
                selected_property = activity.ClassName;

            if (column_index == 3)
                selected_property = activity.ActivityKey;

            if (column_index == 4)
                selected_property = activity.ActivityMessage;

            return selected_property;
        }

        /// <summary>
        /// Builds a probe activity for filtering, with empty strings and DateTime.MinValue
        /// everywhere except the field for the given column. MinValue marks the time as unset for
        /// the match methods.
        /// </summary>
        private LogActivity _SetSelectedProperty(int column_index, string data)
        {
            LogActivity activity = new LogActivity(string.Empty, DateTime.MinValue, string.Empty, string.Empty, string.Empty);

            if (column_index == 0)
                activity.ActivityType = data;

            if (column_index == 1)
            {
                DateTime result;

                // When the text does not parse as a date, the time stays at MinValue, so a
                // time-column probe then matches nothing in the specific case.
                if (DateTime.TryParse(data, out result))
                    activity.ActivityTime = result;
            }

            if (column_index == 2)
                activity.ClassName = data;

            if (column_index == 3)
                activity.ActivityKey = data;

            if (column_index == 4)
                activity.ActivityMessage = data;

            return activity;
        }


        /// <summary>
        /// Returns a new collection holding the input rows that pass one filter, in their original
        /// order; the input collection is not changed.
        /// </summary>
        private ObservableCollection<LogActivity> _ApplyFilter(ObservableCollection<LogActivity> activity, LogActivity filter, FilterType filtertype)
        {
            ObservableCollection<LogActivity> returning_collection = new ObservableCollection<LogActivity>();

            foreach (LogActivity activity_filter in activity)
            {
                switch (filtertype)
                {
                    case FilterType.ExcludeAllInSpecific:
                        if(!_ContainsInSpecific(activity_filter, filter))
                            returning_collection.Add(activity_filter);
                        break;
                    case FilterType.IncludeAllInSpecific:
                        if (_ContainsInSpecific(activity_filter, filter))
                            returning_collection.Add(activity_filter);
                        break;
                    case FilterType.ExcludeAllInAny:
                        if (!_ContainsInAny(activity_filter, filter))
                            returning_collection.Add(activity_filter);
                        break;
                    case FilterType.IncludeAllInAny:
                        if (_ContainsInAny(activity_filter, filter))
                            returning_collection.Add(activity_filter);
                        break;
                }
            }

            return returning_collection;
        }

        /// <summary>
        /// Case-insensitive substring test that checks the probe's fields in the order key,
        /// message, type, class, time. Only fields the probe has set take part, and the first match
        /// stops the test. For example, a probe key "cam" matches an activity key "Camera1". If no
        /// field is set, the result is false.
        /// </summary>
        private bool _ContainsInSpecific(LogActivity activity, LogActivity filter)
        {
            bool pass = false;

            if (!string.IsNullOrWhiteSpace(filter.ActivityKey))
                pass = activity.ActivityKey.ToLower().Contains(filter.ActivityKey.ToLower());

            if (!pass)
            {
                if (!string.IsNullOrWhiteSpace(filter.ActivityMessage))
                    pass = activity.ActivityMessage.ToLower().Contains(filter.ActivityMessage.ToLower());
            }

            if (!pass)
            {
                if (!string.IsNullOrWhiteSpace(filter.ActivityType))
                    pass = activity.ActivityType.ToLower().Contains(filter.ActivityType.ToLower());
            }

            if (!pass)
            {
                if (!string.IsNullOrWhiteSpace(filter.ClassName))
                    pass = activity.ClassName.ToLower().Contains(filter.ClassName.ToLower());
            }

            if (!pass)
            {
                // Times are compared as their ToString text, so a probe time matches when its text
                // appears inside the activity's time text.
                if (filter.ActivityTime.ToString() != DateTime.MinValue.ToString())
                {
                    pass = activity.ActivityTime.ToString().Contains(filter.ActivityTime.ToString());
                }
            }

            return pass;
        }

        /// <summary>
        /// Picks the probe's first set field (key, then message, type, class, time) as the search
        /// text. It copies that text into every string field of the probe, and into the time when
        /// it parses as a date, then reuses _ContainsInSpecific, which now succeeds if any column
        /// contains the text.
        /// </summary>
        private bool _ContainsInAny(LogActivity activity, LogActivity filter)
        {
            bool pass = false;

            string any_string = string.Empty;

            if (!string.IsNullOrWhiteSpace(filter.ActivityKey))
                any_string = filter.ActivityKey;

            if (String.IsNullOrEmpty(any_string))
            {
                if (!string.IsNullOrWhiteSpace(filter.ActivityMessage))
                    any_string = filter.ActivityMessage;
            }

            if (String.IsNullOrEmpty(any_string))
            {
                if (!string.IsNullOrWhiteSpace(filter.ActivityType))
                    any_string = filter.ActivityType;
            }

            if (String.IsNullOrEmpty(any_string))
            {
                if (!string.IsNullOrWhiteSpace(filter.ClassName))
                    any_string = filter.ClassName;
            }

            if (String.IsNullOrEmpty(any_string))
            {
                if (filter.ActivityTime.ToString() != DateTime.MinValue.ToString())
                {
                    any_string = filter.ActivityTime.ToString();
                }
            }

            // With no field set there is no search text, so the result is false: IncludeAllInAny
            // then keeps no rows and ExcludeAllInAny keeps all.
            if (!String.IsNullOrEmpty(any_string))
            {
                // This writes into the FilterItem's stored probe, so the same filter keeps this
                // widened form when it is replayed later.
                filter.ActivityKey = any_string;

                filter.ActivityMessage = any_string;

                filter.ActivityType = any_string;

                filter.ClassName = any_string;

                DateTime result;
                result = DateTime.MinValue;
                if (DateTime.TryParse(any_string, out result))
                    filter.ActivityTime = result;

                pass = _ContainsInSpecific(activity, filter);
            }

            return pass;
        }

        /// <summary>
        /// Loads activities for the new tree selection. A FileItem reads one file; a folder item
        /// reads every file beneath it, but only when AllowSubFolderQuery is true. Any other
        /// selection sends an empty file list to the reader.
        /// </summary>
        void treeView1_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            //Parse log files
            LogFileContentsActivityRequestedArgs args = new LogFileContentsActivityRequestedArgs(new List<FileItem>());
           
            if (treeView1.SelectedItem is FileItem)
            {
                // Only the single-file case clears the bound rows in place, so the grid empties at
                // once even if the file yields no activities.
                _activity.Clear();

                args = new LogFileContentsActivityRequestedArgs((FileItem)treeView1.SelectedItem);
            }
            else if (treeView1.SelectedItem is TreeViewItem && AllowSubFolderQuery)
            {
                FolderInfo folder_info = ((TreeViewItem)treeView1.SelectedItem).Tag as FolderInfo;

                List<FileItem> file_items = GetAll(folder_info);

                args = new LogFileContentsActivityRequestedArgs(file_items);
            }

            // The reader is called on every selection, even with an empty file list.
            args.Activities.AddRange(LogFolderStructureReaderUIHelper.ReadParseLogFile(args.FileItems));

            //Parse contents of log
            if (args.Activities.Count > 0)
            {
                // Unbinding first lets the grid be rebound to the new collection instances below.
                DataGridLogTable.DataContext = null;

                _activity = new ObservableCollection<LogActivity>();
                _activity_original = new ObservableCollection<LogActivity>();

                LogActivity last = null;

                for(int index = 0; index < args.Activities.Count; index++)
                {
                    // Holds the first parsed activity; its time feeds the Selected Time text for a
                    // file selection.
                    if(last == null)
                        last = args.Activities[index];

                    lock (_activity)
                    {
                        _activity.Add(args.Activities[index]);
                        _activity_original.Add(args.Activities[index]);
                    }
                }

                // Replays every stored filter in order, so a new selection shows the same narrowed
                // view the user built up; _activity_original stays unfiltered.
                foreach (FilterItem filter in _filters)
                {
                    _activity = _ApplyFilter(_activity, filter.Activity, filter.TypeOfFiltering);
                }

                if (last != null)
                {

                    if (treeView1.SelectedItem is FileItem)
                    {
                        int number_to_use = ((FileItem)treeView1.SelectedItem).DateTimeNumber;

                        // A DateTimeNumber of -1 is replaced with 0 before being passed on.
                        if (number_to_use == -1)
                            number_to_use = 0;

                        TextBlockSelectedTime.Text = "Selected Time : " + DateAndTime.DateTimeTime(last.ActivityTime, last.ActivityTime.Hour, number_to_use).ToString();
                    }

                    // Folder selections show a time built from the folder path; a result equal to
                    // MinValue means no folder carried a usable date part, so the text reads All.
                    if (treeView1.SelectedItem is TreeViewItem)
                    {
                        DateTime new_time = _GenerateDateFromBranch((TreeViewItem)treeView1.SelectedItem);

                        if (new_time.ToString() != DateTime.MinValue.ToString())
                            TextBlockSelectedTime.Text = "Selected Time : " + new_time.ToString();
                        else
                            TextBlockSelectedTime.Text = "Selected Time : All";
                    }

                    // The count is taken after filtering, so it reflects the rows actually shown.
                    TextBlockSelectedTime.Text = TextBlockSelectedTime.Text + ", Activity Count : " + _activity.Count.ToString();
                }
                else
                {
                    TextBlockSelectedTime.Text = "Selected Time : All";
                }

                DataGridLogTable.DataContext = _activity;

                // New data is shown newest first.
                _SortDataGrid(DataGridLogTable, "ActivityTime", ListSortDirection.Descending);
            }
        }

        //Generates a DateTime date/time by recursively having each branch DatePart / DateNumber applied to a DateTime minvalue 
        private DateTime _GenerateDateFromBranch(TreeViewItem treeviewitem)
        {
            DateTime date_to_use; 

            date_to_use = DateTime.MinValue;

            // Only items tagged with FolderInfo contribute; any other item returns MinValue. The
            // parent is resolved first, so parts are applied from the root down. For example, a
            // Year folder numbered N holding a Month folder numbered 3 gives year N, month 3, with
            // the remaining parts left at MinValue's values.
            if (treeviewitem.Tag is FolderInfo)
            {
                //Get the parent
                ItemsControl parent_element = ItemsControl.ItemsControlFromItemContainer(treeviewitem);

                if (parent_element != null && parent_element is TreeViewItem)
                    date_to_use = _GenerateDateFromBranch((TreeViewItem)parent_element);

                DatePart date_part = ((FolderInfo)treeviewitem.Tag).DateTimePart;

                int date_number = ((FolderInfo)treeviewitem.Tag).DateTimeNumber;

                date_to_use = _BuildDate(date_to_use, date_part, date_number);
            }

            return date_to_use;
        }

        /// <summary>
        /// Returns the date with one part replaced by date_number. Milliseconds and Unknown leave
        /// it unchanged. The DateTime constructor throws ArgumentOutOfRangeException when the
        /// number is outside that part's range for the rest of the date.
        /// </summary>
        private DateTime _BuildDate(DateTime date, DatePart date_part, int date_number)
        {
            switch (date_part)
            {
                case DatePart.Year:
                    date = new DateTime(date_number, date.Month, date.Day, date.Hour, date.Minute, date.Second, date.Millisecond);
                    break;
                case DatePart.Month:
                    date = new DateTime(date.Year, date_number, date.Day, date.Hour, date.Minute, date.Second, date.Millisecond);
                    break;
                case DatePart.Day:
                    date = new DateTime(date.Year, date.Month, date_number, date.Hour, date.Minute, date.Second, date.Millisecond);
                    break;
                case DatePart.Hour:
                    date = new DateTime(date.Year, date.Month, date.Day, date_number, date.Minute, date.Second, date.Millisecond);
                    break;
                case DatePart.Minute:
                    date = new DateTime(date.Year, date.Month, date.Day, date.Hour, date_number, date.Second, date.Millisecond);
                    break;
                case DatePart.Seconds:
                    date = new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date_number, date.Millisecond);
                    break;
                case DatePart.Milliseconds:
                    break;
                case DatePart.Unknown:
                    break;
            }

            return date;
        }

        /// <summary>
        /// Collects a folder's files and then, depth first, the files of each subfolder, so
        /// parents' files come before their children's.
        /// </summary>
        private List<FileItem> GetAll(FolderInfo folder_info)
        {
            List<FileItem> files_to_return = new List<FileItem>();

            //Add all the files
            files_to_return.AddRange(folder_info.GetFiles());

            //Get all the files in subfolders
            List<FolderInfo> sub_folders = folder_info.GetFolders();

            foreach (FolderInfo sub_folder in sub_folders)
            {
                //Recursively build a list
                files_to_return.AddRange(GetAll(sub_folder));
            }

            return files_to_return;
        }


        /// <summary>
        /// Adds one tree item per root folder and sorts the roots by header text ascending; only
        /// the root level gets this sort description.
        /// </summary>
        private void _BuildFolderTree(TreeView treeView, List<FolderInfo> folder_nodes)
        {
            foreach (FolderInfo folder_node in folder_nodes)
            {
                TreeViewItem item = CreateTreeViewFromFolderInfo(folder_node);

                treeView.Items.Add(item);
            }

            treeView.Items.SortDescriptions.Clear();
            treeView.Items.SortDescriptions.Add(new SortDescription("Header", ListSortDirection.Ascending));
        }


        /// <summary>
        /// Builds the subtree for one folder recursively: subfolders become TreeViewItems tagged
        /// with their FolderInfo, while files are added as plain FileItem objects. This is why the
        /// selection handler tests SelectedItem against both types.
        /// </summary>
        private static TreeViewItem CreateTreeViewFromFolderInfo(FolderInfo directoryInfo)
        {
            // The header comes from the folder's ToString, which is also the text the root-level
            // sort uses.
            TreeViewItem item = new TreeViewItem { Header = directoryInfo.ToString() };

            item.Tag = directoryInfo;

            // add the folders
            foreach (FolderInfo folder in directoryInfo.GetFolders())
            {
                item.Items.Add(CreateTreeViewFromFolderInfo(folder));
            }

            // then the files
            foreach (FileItem filterFile in directoryInfo.GetFiles())
            {
                item.Items.Add(filterFile);
            }

            return item;
        }

        private void ButtonApplyFilter_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens until an option has been chosen in the combo box.
            if (ComboFilterOptions.SelectedItem != null)
            {
                FilterItem filter = (FilterItem) ComboFilterOptions.SelectedItem;

                _DoFiltering(filter);
            }
        }

        /// <summary>
        /// Records the filter and narrows the currently shown rows further, so filters stack: each
        /// one works on what the previous ones left.
        /// </summary>
        private void _DoFiltering(FilterItem filter)
        {
            _filters.Add(filter);

            // The grid is unbound first and then bound to the new collection that _ApplyFilter
            // returns.
            DataGridLogTable.DataContext = null;

            _activity = _ApplyFilter(_activity, filter.Activity, filter.TypeOfFiltering);

            DataGridLogTable.DataContext = _activity;

            LabelTotalFiltersApplied.Text = "Filters Applied : " + _filters.Count.ToString();
        }

        private void ButtonClearFilter_Click(object sender, RoutedEventArgs e)
        {
            _DoClearFilters();
        }

        /// <summary>
        /// Drops every stored filter and shows all rows from the last parse again.
        /// </summary>
        private void _DoClearFilters()
        {
            _filters.Clear();

            // Copying into a new collection keeps the bound _activity a separate instance from
            // _activity_original, so the unfiltered copy stays as loaded.
            LogActivity[] original = new LogActivity[_activity_original.Count];

            _activity_original.CopyTo(original, 0);

            _activity = new ObservableCollection<LogActivity>(original);

            DataGridLogTable.DataContext = null;

            DataGridLogTable.DataContext = _activity;

            LabelTotalFiltersApplied.Text = "Filters Applied : " + _filters.Count.ToString();
        }

        #region "Had to add code to make sure their doesn't change"
        /// <summary>
        /// Restores the arrow cursor when leaving a splitter, unless the window shows the wait
        /// cursor.
        /// </summary>
        private void GridSplitter_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Chooses the resize cursor by the splitter's element name: up-down for
        /// HorizontalSplitter, left-right for VerticalSplitter. Other names leave the cursor alone.
        /// </summary>
        private void GridSplitter_MouseEnter(object sender, MouseEventArgs e)
        {
            if (((FrameworkElement)sender).Name == "HorizontalSplitter")
            {
                if (this.Cursor != Cursors.Wait)
                    Mouse.OverrideCursor = Cursors.SizeNS;
            }
            if (((FrameworkElement)sender).Name == "VerticalSplitter")
            {
                if (this.Cursor != Cursors.Wait)
                    Mouse.OverrideCursor = Cursors.SizeWE;
            }
        }
        #endregion

        /// <summary>
        /// Adds an include filter for the search box text. The probe puts the text in the type
        /// field, and _ContainsInAny then spreads it to every column. Blank text adds nothing.
        /// </summary>
        private void ButtonSearch_Click(object sender, RoutedEventArgs e)
        {
            if(!string.IsNullOrWhiteSpace(this.TextBoxSearch.Text))
            {
                FilterItem filter = new FilterItem("Show only rows with " + TextBoxSearch.Text + " in any column", FilterType.IncludeAllInAny, _SetSelectedProperty(0, TextBoxSearch.Text));

                _DoFiltering(filter);
            }
        }

        /// <summary>
        /// Same as the search button, but rows containing the text anywhere are hidden rather than
        /// kept.
        /// </summary>
        private void ButtonSearchExclude_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(this.TextBoxSearch.Text))
            {
                FilterItem filter = new FilterItem("Hide only rows with " + TextBoxSearch.Text + " in any column", FilterType.ExcludeAllInAny, _SetSelectedProperty(0, TextBoxSearch.Text));

                _DoFiltering(filter);
            }
        }

        private void ButtonExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Sorts the grid by a bound property and marks the matching column's sort arrow. The
        /// property-to-column mapping uses the same 0 to 4 order as _GetSelectedProperty.
        /// </summary>
        private void _SortDataGrid(DataGrid datagrid, string bound_property_name, ListSortDirection sort_direction)
        {
            datagrid.Items.SortDescriptions.Clear();
            datagrid.Items.SortDescriptions.Add(new SortDescription(bound_property_name, sort_direction));

            //Have to do it again?  I'm not sure why but it only sorts the arrow properly when done 1 more time
            int column_id = -1;

            if (bound_property_name == "ActivityType")
                column_id = 0;

            if (bound_property_name == "ActivityTime")
                column_id = 1;

            if (bound_property_name == "ClassName")
                column_id = 2;

            if (bound_property_name == "ActivityKey")
                column_id = 3;

            if (bound_property_name == "ActivityMessage")
                column_id = 4;

            // An unrecognised property name still sets the sort description but marks no column
            // and skips the refresh.
            if (column_id > -1)
            {
                _ApplySortDirection(datagrid, datagrid.Columns[column_id], sort_direction);

                datagrid.Items.Refresh();
            }
        }

        /// <summary>
        /// Clears the sort arrow on every column first so that only the given column shows one.
        /// </summary>
        private void _ApplySortDirection(DataGrid datagrid, DataGridColumn column, ListSortDirection sort_direction)
        {
            foreach (DataGridColumn dg_column in datagrid.Columns)
            {
                dg_column.SortDirection = null;
            }

            column.SortDirection = sort_direction;
        }
        #endregion
    }
}
