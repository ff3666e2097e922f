/*
 * Shows log records from an ILogSQLReader in a paged DataGrid. On load, the controls are filled
 * from a SearchCriteria set to today from 00:00:00 to 23:59:59, and a first Find runs. Find parses
 * the filter text into include and exclude terms. It copies the dates, times, column, sort order,
 * page size and AlwaysAppendSQLQuery into _search, then calls _GetData, which queries the reader
 * and refills the ObservableCollection bound to the grid. Previous and Next move _search.Page by
 * PageSize and query again with the stored criteria. Editing the dates, the start time or the
 * filter text disables paging until Find runs again.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Windows.Input;

namespace ValriRen.NVR.Logging
{
  /// <summary>
  /// Interaction logic for WindowSQLLogViewer.xaml
  /// </summary>
  public partial class WindowSQLLogViewer : Window
  {
    /// <summary>
    /// Must be set before the window loads, because the Loaded handler runs a Find that calls this
    /// reader.
    /// </summary>
    public ILogSQLReader LogSqlReader { get; set; }

    /// <summary>
    /// This query is appended to all queries done by view.  
    /// Use it for extra criteria on your custom table, this appends to DataModels schema...
    /// Ie: Activity=2 or Message=Some custom Message or ... 
    /// Do not include "WHERE", view will do this.
    /// This is a security way to restrict your end uers to customize (only) view of custom table log data.
    /// </summary>
    public string AlwaysAppendSQLQuery { get; set; }
    /// <summary>
    /// This (pre-set) flag determines sort order based on field set to within Column field being sorted.
    /// </summary>
    public bool InitialSortOrderAscending { get; set; }
    /// <summary>
    /// This (pre-set) value determines the number of records shown per page.
    /// </summary>
    public int InitialPageSize { get; set; }
    /// <summary>
    /// This is a list of column indexes to hide by default at the DataGrid.
    /// </summary>
    public List<int> HideColumns { get; set; }
    /// <summary>
    /// Bound as the grid's DataContext once, then cleared and refilled in place, so the grid never
    /// needs rebinding.
    /// </summary>
    private ObservableCollection<LoggingBase.LogDataModel> _activity = new ObservableCollection<LoggingBase.LogDataModel>();
    /// <summary>
    /// Holds the criteria of the last Find; Next and Previous reuse them, so edits in the controls
    /// take effect only after Find.
    /// </summary>
    private SearchCriteria _search = new SearchCriteria();
    private class SearchCriteria
    {
      public DateTime StartDate { get; set; }
      public DateTime EndDate { get; set; }
      public string SelectedColumn { get; set; }
      /// <summary>
      /// Key true holds the terms to include and key false the terms to exclude; a key exists only
      /// when at least one term of that kind was typed.
      /// </summary>
      public Dictionary<bool, List<string>> Filter { get; set; }
      /// <summary>
      /// A row offset, not a page number: it moves in steps of PageSize, so with PageSize 10 the
      /// third page has Page 20.
      /// </summary>
      public int Page{ get; set; }
      public int PageSize { get; set; }
      public string OrderDirection { get; set; }
      public string CustomQuery { get; set; }
      public SearchCriteria()
      {
        Page = 0;
        PageSize = 10;
        SelectedColumn = "All";
        // Start and end together cover the whole current day.
        StartDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
        EndDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
        Filter = new Dictionary<bool, List<string>>();
        OrderDirection = "ASC";
        CustomQuery = string.Empty;
      }
    }


    public WindowSQLLogViewer()
    {
      InitializeComponent();
      AlwaysAppendSQLQuery = string.Empty;
      HideColumns = new List<int>();
      this.Loaded += MainWindow_Loaded;
    }

    private void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
      //init dates
      StartDatePicker.DisplayDate = _search.StartDate;
      StartDatePicker.SelectedDate = _search.StartDate;
      SetdatePickerCaption(StartDatePicker, StartDatePicker.DisplayDate.ToShortDateString());

      // Both pickers show today's day here; the end of the range comes from EndTimePicker, which
      // is set to 23:59:59 below.
      EndDatePicker.DisplayDate = _search.StartDate;
      EndDatePicker.SelectedDate = _search.StartDate;
      SetdatePickerCaption(EndDatePicker, EndDatePicker.DisplayDate.ToShortDateString());

      List<string> _data_model_fields = (new LoggingBase.LogDataModel()).GetNonDateTimeFieldNames();
      ComboFilterOptions.Items.Add("All");
      foreach (string n in _data_model_fields) { ComboFilterOptions.Items.Add(n); }//set search field options
      ComboFilterOptions.SelectedIndex = 0;

      // _GetStartDate and _GetEndDate read back only the hour, minute and second of these values.
      StartTimePicker.Value = new DateTime(19, 1, 1, _search.StartDate.Hour, _search.StartDate.Minute, _search.StartDate.Second);
      EndTimePicker.Value = new DateTime(19, 1, 1, _search.EndDate.Hour, _search.EndDate.Minute, _search.EndDate.Second);
      DataGridLogTable.DataContext = _activity;
      DataGridLogTable.SelectedCellsChanged += DataGridLogTable_SelectedCellsChanged;

      _EnablePrevNextButtons(true);


      // Index 0 is taken as ascending; the Content of the selected item later becomes
      // OrderDirection.
      this.comboSort.SelectedIndex = InitialSortOrderAscending ? 0 : 1;
      // When the size is not among the items, a new ComboBoxItem with its text is added and
      // selected, so that ButtonFind_Click can parse it from Content.
      if (InitialPageSize > 0)
      {
        if (comboPage.Items.Contains(InitialPageSize))
          comboPage.SelectedItem = InitialPageSize;
        else
        {
          ComboBoxItem cbi = new ComboBoxItem();
          cbi.Content = InitialPageSize.ToString();
          comboPage.Items.Add(cbi);
          comboPage.SelectedItem = cbi;
        }
      }

      // Indexes refer to positions in the Columns collection; indexes beyond its count are
      // skipped.
      foreach (int n in HideColumns)
      {
        if (n < this.DataGridLogTable.Columns.Count)
          this.DataGridLogTable.Columns[n].Visibility = Visibility.Hidden;
      }

      
      // Passing null is fine because the handler reads neither argument.
      ButtonFind_Click(null, null);//do find for todays results
    }

    /// <summary>
    /// Finds the DatePickerTextBox inside the picker and sets the content of its PART_Watermark
    /// template part. It returns silently when the picker, the text box or the part is not found,
    /// for example before the template is applied.
    /// </summary>
    private void SetdatePickerCaption(DatePicker dp, string text)
    {
      if (dp == null)
        return;

      var dptb = GetChildOfType<DatePickerTextBox>(dp);
      if (dptb == null)
        return;

      var cc = dptb.Template.FindName("PART_Watermark", dptb) as ContentControl;
      if (cc == null)
        return;

      cc.Content = text;
    }

    private void DatePicker_Loaded(object sender, RoutedEventArgs e)
    {
      DatePicker dp = sender as DatePicker;
      // Pickers with any other name keep their caption.
      if (dp.Name == "StartDatePicker") SetdatePickerCaption(sender as DatePicker, "Select Start Date");
      if (dp.Name == "EndDatePicker") SetdatePickerCaption(sender as DatePicker, "Select End Date");
    }

    /// <summary>
    /// Searches depth first: each child is tested and then its whole subtree before the next
    /// sibling, so the first match in that order is returned, or null if there is none.
    /// </summary>
    public static T GetChildOfType<T>(DependencyObject depObj) where T : DependencyObject
    {
      if (depObj == null) return null;

      for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
      {
        var child = VisualTreeHelper.GetChild(depObj, i);

        var result = (child as T) ?? GetChildOfType<T>(child);
        if (result != null) return result;
      }
      return null;
    }

    private void ButtonPrevious_Click(object sender, RoutedEventArgs e)
    {
      // Clamped at zero: with PageSize 10, Page 20 goes to 10 and Page 5 goes to 0.
      _search.Page = _search.Page - _search.PageSize;
      if (_search.Page < 0) _search.Page = 0;
      _GetData();
    }

    private void ButtonNext_Click(object sender, RoutedEventArgs e)
    {
      // No upper bound here; when the next page is empty, _GetData moves Page back.
      _search.Page = _search.Page + _search.PageSize;
      _GetData();
    }

    /// <summary>
    /// Gets start date value combined with tiem spinner value...
    /// </summary>
    private DateTime _GetStartDate()
    {
      // Throws if no time is selected, because Value is read on a nullable value; a cleared date
      // falls back to the date of the last Find.
      DateTime start_date = StartDatePicker.SelectedDate ?? _search.StartDate;
      // The day comes from the picker and the hour, minute and second from the spinner.
      return new DateTime(start_date.Year, start_date.Month, start_date.Day, 
        StartTimePicker.Value.Value.Hour, StartTimePicker.Value.Value.Minute, StartTimePicker.Value.Value.Second);
    }

    /// <summary>
    /// Gets end date value combined with tiem spinner value...
    /// </summary>
    private DateTime _GetEndDate()
    {
      // A cleared picker falls back to the end date of the last Find; an empty time spinner makes
      // Value.Value throw.
      DateTime end_date = EndDatePicker.SelectedDate ?? _search.EndDate;
      return new DateTime(end_date.Year, end_date.Month, end_date.Day, 
        EndTimePicker.Value.Value.Hour, EndTimePicker.Value.Value.Minute, EndTimePicker.Value.Value.Second);
    }

    /// <summary>
    /// Queries the reader with the stored criteria and returns the number of rows shown. On an
    /// empty result past the first page, it steps Page back and leaves the previous rows in the
    /// grid. Example: at Page 30 with size 10, Next sets 40; nothing comes back, so Page returns to
    /// 30 and the status reads "No More Records Found".
    /// </summary>
    private int _GetData()
    {
      int result_count = 0;
      // A negative offset is not queried; it is reset to 0 and the status is still updated.
      if (_search.Page >= 0)
      {
        List<LoggingBase.LogDataModel> results = this.LogSqlReader.Find(_search.StartDate, _search.EndDate, _search.OrderDirection, 
          _search.SelectedColumn, _search.Filter, _search.CustomQuery, _search.Page, _search.PageSize);
        if (results.Count == 0)
        {
          //no items found, backout paging
          if (_search.Page > 0) _search.Page = _search.Page - _search.PageSize;
            else _activity.Clear();
        }
        else
        {
          _activity.Clear(); //else got some... 
          result_count = results.Count;
          foreach (var item in results) { _activity.Add(item); }
        }
      }
      else _search.Page = 0;//default...

      textBlockStatus.Text = result_count > 0 ? "Records Found" : (_search.Page == 0 ? "No Records Found" : "No More Records Found" );
      return result_count;
    }

    private void FindAsync()
    {

    }

    /// <summary>
    /// Rebuilds the context menu on every selection change. Copy is always offered. The include and
    /// exclude items appear only when exactly one cell is selected; they carry the cell's text in
    /// Tag and are told apart by Name.
    /// </summary>
    private void DataGridLogTable_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
    {
      LoggingBase.LogActivity activity = null;
      if (DataGridLogTable.SelectedCells.Count > 0)
      {
        activity = (LoggingBase.LogActivity)DataGridLogTable.CurrentCell.Item;
      }
      if (activity != null)
      {
        //create context menu
        DataGridContextMenu.Items.Clear();
        MenuItem clear_menu_item = new MenuItem();
        clear_menu_item.Header = "Copy Selection";
        DataGridContextMenu.Items.Add(clear_menu_item);
        clear_menu_item.Click += copy_menu_item_Click;
        if (DataGridLogTable.SelectedCells.Count == 1)
        {
          // Uses the on-screen column position, which _GetSelectedProperty maps to a property.
          int column = DataGridLogTable.CurrentCell.Column.DisplayIndex;
          string data = this._GetSelectedProperty(column, activity);
          MenuItem include_activity = new MenuItem();
          include_activity.Header = "Include All Occurances of " + data + " in any column";
          include_activity.Tag = data;
          include_activity.Name = "menuInclude";
          MenuItem negate_activity = new MenuItem();
          negate_activity.Header = "Exclude All Occurances " + data + " in any column";
          negate_activity.Tag = data;
          negate_activity.Name = "menuExclude";
          DataGridContextMenu.Items.Add(include_activity);
          DataGridContextMenu.Items.Add(negate_activity);
          // Both items share one handler, which picks "+" or "-" from the item's Name.
          negate_activity.Click += exclude_menu_item_Click;
          include_activity.Click += exclude_menu_item_Click;
        }
      }
    }

    /// <summary>
    /// Example: with "error" in the box, choosing Exclude on a cell reading cam1 makes the text
    /// error -"cam1".
    /// </summary>
    private void exclude_menu_item_Click(object sender, RoutedEventArgs e)
    {
      // Adds the value as a quoted +term or -term, with a space before it when text is already present;
      // the search changes only after Find is pressed.
      this.TextBoxFilter.Text += (string.IsNullOrEmpty(TextBoxFilter.Text) ? string.Empty : " ") + 
        ((((MenuItem)sender).Name == "menuInclude") ? "+" : "-") + "\"" + (string)((MenuItem)sender).Tag + "\"";
    }

    /// <summary>
    /// Display indexes 0 to 4 map to type, time, class, key and message; any other index gives an
    /// empty string.
    /// </summary>
    private string _GetSelectedProperty(int column_index, LoggingBase.LogActivity activity)
    {
      string result = string.Empty;
      if (column_index == 0) result = activity.ActivityType;
      if (column_index == 1) result = activity.ActivityTime.ToString();
      if (column_index == 2) result = activity.ClassName;
      if (column_index == 3) result = activity.ActivityKey;
      if (column_index == 4) result = activity.ActivityMessage;
      return result;
    }

    /// <summary>
    /// The reverse of _GetSelectedProperty. It fills one property of a blank LogActivity, and a
    /// time that does not parse leaves the default DateTime.
    /// </summary>
    private LoggingBase.LogActivity _SetSelectedProperty(int column_index, string data)
    {
      LoggingBase.LogActivity result = new LoggingBase.LogActivity(string.Empty, new DateTime(), string.Empty, string.Empty, string.Empty);
      if (column_index == 0) result.ActivityType = data;
      if (column_index == 1)
      {
        DateTime date_time;
        if (DateTime.TryParse(data, out date_time)) result.ActivityTime = date_time;
      }
      if (column_index == 2) result.ClassName = data;
      if (column_index == 3) result.ActivityKey = data;
      if (column_index == 4) result.ActivityMessage = data;
      return result;
    }

    private void _DoClearFilters()
    {
    }

    private void clear_menu_item_Click(object sender, RoutedEventArgs e)
    {
      _DoClearFilters();
    }

    /// <summary>
    /// Collects the selected values keyed by row and display column, then walks every row and
    /// column in grid order. Within a row the values are joined with "|", and each row that has a
    /// value ends with a newline, so the output follows the grid layout rather than the order of
    /// selection. Example: selecting columns 0 and 4 of one row and column 1 of a later row gives
    /// two lines, "type|message" and "time".
    /// </summary>
    private void copy_menu_item_Click(object sender, RoutedEventArgs e)
    {
      if (DataGridLogTable.SelectedCells.Count > 0)
      {
        Dictionary<KeyValuePair<int, int>, string> obtained_values = new Dictionary<KeyValuePair<int, int>, string>();
        for (int i = 0; i < DataGridLogTable.SelectedCells.Count; i++)//iterate through selected cells
        {
          // The row index is the item's position in the grid, so cells scrolled out of view are
          // copied too.
          if (DataGridLogTable.SelectedCells[i].Item is LoggingBase.LogActivity)
          {
            int row = DataGridLogTable.Items.IndexOf(DataGridLogTable.SelectedCells[i].Item);
            KeyValuePair<int, int> key = new KeyValuePair<int, int>(row, DataGridLogTable.SelectedCells[i].Column.DisplayIndex);
            obtained_values[key] = _GetSelectedProperty(DataGridLogTable.SelectedCells[i].Column.DisplayIndex, (LoggingBase.LogActivity)DataGridLogTable.SelectedCells[i].Item);
          }
        }
        if (obtained_values.Count > 0)
        {
          string data = string.Empty;
          for (int j = 0; j < DataGridLogTable.Items.Count; j++) //iterate through all rows
          {
            bool selected = false;
            for (int k = 0; k < DataGridLogTable.Columns.Count; k++)//iterate through all columns in each row
            {
              var key = new KeyValuePair<int, int>(j, k);//map items values idexers
              if (obtained_values.ContainsKey(key))
              {
                if (selected) data += "|";
                data += obtained_values[key];
                selected = true;
              }
            }
            if (selected) data += System.Environment.NewLine;//got selected row
          }
          // The clipboard is left unchanged when the gathered text is empty or only whitespace.
          if (!string.IsNullOrWhiteSpace(data))
            System.Windows.Clipboard.SetDataObject(data);
        }
      }
    }

    /// <summary>
    /// Reads the cell's non-public RowDataItem property through reflection and returns that item's
    /// position in the grid.
    /// </summary>
    private int GetRowIndex(DataGridCell dataGridCell)
    {
      var rowProperty = dataGridCell.GetType()
                                    .GetProperty("RowDataItem", System.Reflection.BindingFlags.NonPublic |
                                                                System.Reflection.BindingFlags.Instance);

      return DataGridLogTable.Items.IndexOf(rowProperty.GetValue(dataGridCell, null));
    }

    /// <summary>
    /// Find button click
    /// </summary>
    private void ButtonFind_Click(object sender, RoutedEventArgs e)
    {
      // Each quoted phrase is swapped for an alias such as [0], so that the spaces inside it
      // survive the split on spaces. Example: +"disk full" -debug cam becomes +[0] -debug cam;
      // this gives include terms [0] and cam and the exclude term debug, and [0] is then restored
      // as disk full.
      Regex rgx = new Regex("\"([^\"]*)\"");
      string str = this.TextBoxFilter.Text;
      var matches = rgx.Matches(str);
      List<string> positions = new List<string>();
      foreach (Match k in matches)
      {
        positions.Add(k.Value);
      }
      string aliased_filter = str;
      Dictionary<string, string> aliased_filter_sub = new Dictionary<string, string>();
      for (int i = 0; i < positions.Count; i++)
      {
        string alias = "[" + i.ToString() + "]";
        // Replace swaps every occurrence, so a repeated quoted phrase is aliased by the index of
        // its first occurrence.
        aliased_filter = aliased_filter.Replace(positions[i], alias);
        aliased_filter_sub[alias] = positions[i];
      }
      string[] split_filter = aliased_filter.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);

      _search.Filter = new Dictionary<bool, List<string>>();
      for (int i = 0; i < split_filter.Length; i++)
      {
        // A leading "-" marks an exclude term; a leading "+" or no sign marks an include term, and
        // the sign itself is removed.
        if (split_filter[i].StartsWith("-")) {
          if (!_search.Filter.ContainsKey(false))
            _search.Filter[false] = new List<string>();
          _search.Filter[false].Add(split_filter[i].Substring(1));
        }
        else
        {
          if (!_search.Filter.ContainsKey(true))
            _search.Filter[true] = new List<string>();
          if (split_filter[i].StartsWith("+"))
            _search.Filter[true].Add(split_filter[i].Substring(1));
          else
            _search.Filter[true].Add(split_filter[i]);
        }
      }

      // Runs exactly twice: once for the include list, then once for the exclude list, after which
      // the flag returns to true and the loop ends.
      bool toggle_switch = true;
      do 
      {
        if (_search.Filter.Keys.Contains(toggle_switch)) {
          for (int i = 0; i < _search.Filter[toggle_switch].Count; i++)
          {
            foreach (var alias in aliased_filter_sub.Keys)
            {
              if (_search.Filter[toggle_switch][i].Contains(alias))
              {
                _search.Filter[toggle_switch][i] = _search.Filter[toggle_switch][i].Replace(alias, aliased_filter_sub[alias]);
                // Strips the quotes carried by the stored phrase, leaving only its inner text as
                // the term.
                _search.Filter[toggle_switch][i] = _search.Filter[toggle_switch][i].Replace("\"", string.Empty);
              }
            }
          }
        }
        toggle_switch = !toggle_switch;
      } while (toggle_switch != true) ;

      _search.SelectedColumn = (string)ComboFilterOptions.SelectedItem;
      _search.StartDate = _GetStartDate();
      _search.EndDate = _GetEndDate();
      // A new Find always starts again at the first row.
      _search.Page = 0;
      _search.OrderDirection = (string)((ComboBoxItem)comboSort.SelectedItem).Content;
      // Assumes every page-size item is a ComboBoxItem whose text is a number; both the cast and
      // the conversion throw otherwise.
      _search.PageSize = System.Convert.ToInt32((string)((ComboBoxItem) comboPage.SelectedItem).Content);
      _search.CustomQuery = AlwaysAppendSQLQuery;
      int res = _GetData();

      // Paging is re-enabled because _search now matches what the controls show.
      _EnablePrevNextButtons(true);
    }


    private void _EnablePrevNextButtons(bool enable)
    {
      ButtonNext.IsEnabled = enable;
      ButtonPrevious.IsEnabled = enable;
    }

    private void StartDatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
    {
      // Next and Previous would still use the criteria in _search, so they are disabled until Find
      // stores the new ones.
      _EnablePrevNextButtons(false);
    }

    private void StartTimePicker_MouseDown(object sender, MouseButtonEventArgs e)
    {
      _EnablePrevNextButtons(false);        
    }

    private void TextBoxFilter_TextChanged(object sender, TextChangedEventArgs e)
    {
      _EnablePrevNextButtons(false);
    }

  }
}
