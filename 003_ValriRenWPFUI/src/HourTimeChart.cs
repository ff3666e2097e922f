/*
 * Builds an hour chart inside a Grid that the caller supplies, with a one-row bar of hour labels
 * in the grid's first row and the camera rows of hour blocks in a ScrollViewer in the second row.
 * Both parts are BlockBarGrid instances that the constructor styles and draws once. Clicks from
 * either part are raised again through one event, with this chart as the sender. A SizeChanged
 * handler keeps the label bar as wide as the hour grid. The public methods pass row and hour on to
 * the hour BlockBarGrid, with the hour as the column argument.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace ValriRen.WPF.UI
{
    public class HourTimeChart
    {
        /// <summary>
        /// Raised for clicks on both the hour blocks and the label bar; the event args are passed
        /// through unchanged.
        /// </summary>
        public event BlockBarGrid.TimeGridClickedDelegate HourChartrClicked;

        /// <summary>
        /// The hour blocks, one row per camera; every public method after the constructor works on
        /// this instance.
        /// </summary>
        BlockBarGrid _tg;
        /// <summary>
        /// The single-row text bar that shows the hour numbers above the blocks.
        /// </summary>
        BlockBarGrid _tglabel;
        Grid        _label_grid;
        Grid        _hour_grid;
        /// <summary>
        /// Lets the hour rows scroll when there are more cameras than fit, while the label bar in
        /// row 0 stays fixed.
        /// </summary>
        ScrollViewer _scroll_viewer;
        /// <summary>
        /// Kept so the size handler can resize row 0 of the container after construction.
        /// </summary>
        Grid _main_grid;
        public HourTimeChart(Grid grid, int maximum_rows)
        {
            _main_grid = grid;
            _scroll_viewer= new ScrollViewer()  ;
            _label_grid= new Grid();
            _hour_grid = new Grid();

            var label_row = new RowDefinition();
            // The two rows are appended, so the grid should start with no row definitions: SetRow
            // below and the size handler both assume that these rows are at indices 0 and 1.
            grid.RowDefinitions.Add(label_row);

            var input_row = new RowDefinition();
            grid.RowDefinitions.Add(input_row);
            grid.Children.Add(_label_grid);
            grid.Children.Add(_scroll_viewer);
            Grid.SetRow(_label_grid, 0);
            Grid.SetRow(_scroll_viewer, 1);
            _scroll_viewer.Content = _hour_grid;
            _label_grid.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            _tg = new BlockBarGrid(_hour_grid);
            _tglabel = new BlockBarGrid(_label_grid);
            _tg.Name ="Hours";
            _tglabel.Name = "HoursLabels";
            _tglabel.GridLinesStyle.Visible = false;
            _tg.GridLinesStyle.Visible = true;
            _tg.GridLinesStyle.BackColour = System.Windows.Media.Brushes.DarkGray;
            _tg.GridLinesStyle.Margin = new Thickness(1, 2, 1, 2);
            _tg.GridLinesStyle.HighLightSelectedRow = true;
            _tg.GridLinesStyle.HighLightSelectedRowColour = System.Windows.SystemColors.HighlightBrush;

            // A negative maximum_rows throws OverflowException here, and zero gives an empty label
            // array.
            string[] array_camera_rows = new string[maximum_rows];
            for (int count = 0; count < maximum_rows; count++)
            {
                // Labels are 1-based while rows are 0-based: with maximum_rows 3, rows 0 to 2 read
                // "Camera 1" to "Camera 3".
                array_camera_rows[count] = "Camera " + (count + 1);
            }
            _tg.RowLabelStyle.Content = array_camera_rows;

            _tg.RowLabelStyle.ColumnSpan = 4;
            _tg.RowLabelStyle.BackColour = System.Windows.Media.Brushes.DarkGray;
            _tg.RowLabelStyle.Margin = new Thickness(1, 2, 1, 3);
            _tg.RowLabelStyle.ForeColour = System.Windows.Media.Brushes.DarkBlue;
            
            _tg.TriggerClickEvent = true;
            // Replaces the DarkGray background set above, so the grid lines and row labels are
            // drawn on WhiteSmoke.
            _tg.GridLinesStyle.BackColour = System.Windows.Media.Brushes.WhiteSmoke;
            _tg.RowLabelStyle.BackColour = System.Windows.Media.Brushes.WhiteSmoke;
            _tg.BlockBarStyle.BackColour = System.Windows.Media.Brushes.White;
            // All styles must be set before this call; the 24 here matches the 24 hour labels
            // drawn in the label bar.
            _tg.Draw(24, maximum_rows);

            string[] array_label_rows = new string[1];

            array_label_rows[0] = "Hour";

            _tglabel.TextbarStyle.ContentInterval = 1;
            string[] hour_array = new string[24];
            // With an interval of 1, every index from 0 to 23 gets its own label.
            for (int count = 0; count < 24; count += _tglabel.TextbarStyle.ContentInterval)
            {
                hour_array[count] = count.ToString();
            }
            hour_array[23] = "23";
            _tglabel.TextbarStyle.Content = hour_array;
            _tglabel.BarType = BlockBarGrid.ElementType.TextBar;
            _tglabel.RowLabelStyle.Visible = true;
            _tglabel.RowLabelStyle.BackColour = System.Windows.Media.Brushes.SlateGray;
            _tglabel.TextbarStyle.ContentBackColour = System.Windows.Media.Brushes.SlateGray;
            _tglabel.RowLabelStyle.Content = array_label_rows;
            _tglabel.RowLabelStyle.ColumnSpan = 4;
            // Drawn with the same 24 columns and row-label span of 4 as the hour grid, so each
            // label falls over its hour column.
            _tglabel.Draw(24, 1);
            _label_grid.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;

            // Hooked to the container rather than the inner grids, so any resize of the whole
            // chart realigns the label bar.
            grid.SizeChanged += new SizeChangedEventHandler(grid_SizeChanged);

            _tg.TimeGridClicked += new BlockBarGrid.TimeGridClickedDelegate(_tg_TimeGridClicked);
            // Both sources go to one handler, so subscribers can't tell a label-bar click from a
            // block click by sender alone.
            _tglabel.TimeGridClicked += new BlockBarGrid.TimeGridClickedDelegate(_tg_TimeGridClicked);
        }

        /// <summary>
        /// Hides a row
        /// </summary>
        /// <param name="row"></param>
        public void HideRow(int row)
        {
            _tg.HideRow(row);
        }


        /// <summary>
        /// Shows a row
        /// </summary>
        /// <param name="row"></param>
        public void ShowRow(int row)
        {
            _tg.ShowRow(row);
        }

        void _tg_TimeGridClicked(object sender, BlockBarGrid.TimeGridEventArgs e)
        {
            // Replaces the inner BlockBarGrid sender with this chart before raising the event.
            if (HourChartrClicked != null) HourChartrClicked(this, e);
          
        }

        void grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Matches the label width to the hour grid's laid-out width, which excludes the
            // ScrollViewer chrome around it.
            _label_grid.Width = _hour_grid.ActualWidth;
            // Pins the label row to the label bar's measured height, leaving the rest of the
            // container to the scrolling hour rows.
            _main_grid.RowDefinitions[0].Height = new System.Windows.GridLength(_label_grid.ActualHeight);
        }
        public string GetRowTitle(int row)
        {
            return _tg.GetRowTitle(row);
        }

        public void SetRowTitle(int row, string title)
        {
            _tg.SetRowTitle(row,title);
        }
       
        public void SetRowTitleToolTip(int row,object wpf_content)
        {
            _tg.SetRowTitleToolTip(row, wpf_content);
        }

        /// <summary>
        /// Set the tootip object for the hour block on a specified row
        /// </summary>
        /// <param name="row"></param>
        /// <param name="wpf_content"></param>
        public void SetHourToolTip(int row, int hour, object wpf_content)
         {
            // BlockBarGrid takes the column first, so the argument order is the reverse of this
            // method's.
            _tg.SetBlockToolTip(hour, row, wpf_content);
         }

        /// <summary>
        /// return the time-chart element's width
        /// </summary>
        /// <returns></returns>
        public double GetInteralGridWidth()
        {
            return _hour_grid.ActualWidth;
        }

        public void EnableHour(int row, int hour, bool enable, object state)
        {
            if (state != null)
            {
                // A non-null state must be a boxed DateTime, or the cast throws
                // InvalidCastException.
                DateTime time = (DateTime)state;
                // Keeps the date and sets the time to the start of the hour: a state at 14:37:12
                // with hour 9 becomes 09:00:00 on the same day. An hour outside 0 to 23 throws
                // ArgumentOutOfRangeException.
                time = new DateTime(time.Year, time.Month, time.Day, hour, 0, 0);
                state = time;
            }
            _tg.EnableBlock(hour, row, enable, state);
        }


        /// <summary>
        /// Select an Hour block for a particular row
        /// </summary>
        /// <param name="column"></param>
        /// <param name="row"></param>
        /// <param name="select_next_visible">if this block is disabled,select the next possible time block</param>
        public void SelectHour(int column, int row,bool select_next_visible)
        {
            // Unlike the other hour methods, the column is passed here directly rather than named
            // as an hour.
            _tg.SelectBlock(column, row, select_next_visible);
        }

        public void ClearSelectedBlock()
        {
            _tg.ClearSelectedBlock();
        }
        /// <summary>
        /// return time-bar's object at selected state
        /// </summary>
        /// <returns></returns>
        public BlockBarGrid.BarContentProperties GetSelectedBlock()
        {
            return _tg.GetSelectedBlock();
        }
    }//end of class
}//end of namespace
