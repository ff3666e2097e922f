/*
 * Builds a single-row, 60-minute block chart inside a Grid that the caller supplies, with a bar of
 * minute labels in the first row and the minute blocks in the second. Both are BlockBarGrid
 * instances that the constructor styles and draws once. Clicks from either are raised again
 * through one event with this chart as the sender. A SizeChanged handler keeps the label bar as
 * wide as the minute grid and sizes both container rows from what was laid out. The public methods
 * pass the minute on to the minute BlockBarGrid as its column argument.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace ValriRen.WPF.UI
{
    public class MinuteTimeChart
    {
        /// <summary>
        /// Raised for clicks on both the minute blocks and the label bar, with the event args
        /// passed through unchanged.
        /// </summary>
        public event BlockBarGrid.TimeGridClickedDelegate MinuteChartClicked;
        /// <summary>
        /// The 60 minute blocks in one row; every public method after the constructor works on this
        /// instance.
        /// </summary>
        BlockBarGrid _tg;
        BlockBarGrid _tglabel;
        Grid _label_grid;
        Grid _minute_grid;
        /// <summary>
        /// Kept so the size handler can set the heights of the container's two rows.
        /// </summary>
        Grid _main_grid;

        /// <summary>
        /// Structs a minute-time chart
        /// </summary>
        /// <param name="grid">The container for the chart</param>
        public MinuteTimeChart(Grid grid)
            
        {
            _main_grid = grid;
            _label_grid = new Grid();
            _minute_grid = new Grid();

            var label_row = new RowDefinition();
            // The rows are appended, so the container should start with no row definitions; SetRow
            // and the size handler assume indices 0 and 1.
            grid.RowDefinitions.Add(label_row);

            var input_row = new RowDefinition();
            grid.RowDefinitions.Add(input_row);
            grid.Children.Add(_label_grid);
            grid.Children.Add(_minute_grid);
            Grid.SetRow(_label_grid, 0);
            Grid.SetRow(_minute_grid, 1);
           
            _label_grid.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            _tg = new BlockBarGrid(_minute_grid);
            _tglabel = new BlockBarGrid(_label_grid);
            _tg.Name = "Minutes";
            _tglabel.Name = "MinutesLabels";
            _tg.GridLinesStyle.Visible = false;
            _tglabel.GridLinesStyle.Visible = false;

            int maximum_rows = 1;
            string[] array_label_rows = new string[maximum_rows];
            for (int count = 0; count < maximum_rows; count++)
            {
                // The single block row has a blank label, but the label column keeps the span of 6
                // used by the label bar, so the columns line up.
                array_label_rows[count] = string.Empty;
            }
            _tg.RowLabelStyle.Content = array_label_rows;

            _tg.RowLabelStyle.ColumnSpan = 6;
            _tg.TriggerClickEvent = true;
            // Draws 60 minute columns in one row; all styles above must be set first.
            _tg.Draw(60, maximum_rows);

            array_label_rows = new string[1];
            array_label_rows[0] = "Minutes";

            _tglabel.TextbarStyle.ContentInterval = 5;
            string[] minute_array = new string[60];
            // With an interval of 5, only indices 0, 5, ... 55 get text, which is twelve labels;
            // the other entries stay null.
            for (int count = 0; count < 60; count += _tglabel.TextbarStyle.ContentInterval)
            {
                minute_array[count] = count.ToString();
            }
            _tglabel.TextbarStyle.Content = minute_array;
            _tglabel.BarType = BlockBarGrid.ElementType.TextBar;
            _tglabel.RowLabelStyle.Visible = true;
            _tglabel.RowLabelStyle.BackColour = System.Windows.Media.Brushes.SlateGray;
            _tglabel.TextbarStyle.ContentBackColour = System.Windows.Media.Brushes.SlateGray;
            // The span equals the interval of 5, so each label covers the five minute columns that
            // begin at its index.
            _tglabel.TextbarStyle.ContentColumnSpan = 5;
            _tglabel.RowLabelStyle.Content = array_label_rows;
            _tglabel.RowLabelStyle.ColumnSpan =  6;
            _tglabel.Draw(60, 1);
            _label_grid.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            _minute_grid.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            // Hooked to the container, so any resize of the whole chart realigns and resizes both
            // parts.
            grid.SizeChanged += new SizeChangedEventHandler(grid_SizeChanged);

            _tg.TimeGridClicked += new BlockBarGrid.TimeGridClickedDelegate(_tg_TimeGridClicked);
            _tglabel.TimeGridClicked += new BlockBarGrid.TimeGridClickedDelegate(_tg_TimeGridClicked);
        }

        void _tg_TimeGridClicked(object sender, BlockBarGrid.TimeGridEventArgs e)
        {
            // Replaces the inner BlockBarGrid sender with this chart before raising the event.
            if (MinuteChartClicked !=null)
                MinuteChartClicked(this, e);
            
        }

        /// <summary>
        /// Update both the minute grid and label grid's height
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _label_grid.Width = _minute_grid.ActualWidth;
            // Sets a fixed minute-row height on every resize; the row heights below read
            // ActualHeight, which WPF only updates on the next layout pass.
            _minute_grid.Height = 10;
            _main_grid.RowDefinitions[0].Height = new System.Windows.GridLength(_label_grid.ActualHeight);
            // Sizes each container row from its child's last laid-out height, so the chart takes
            // only the height of its content.
            _main_grid.RowDefinitions[1].Height = new System.Windows.GridLength(_minute_grid.ActualHeight);
        }

        /// <summary>
        /// return the actual height of the minute-grid
        /// </summary>
        /// <returns></returns>
        public double GetHeight()
        {
            // Both values come from the last layout pass, so this returns 0 until the chart has
            // been laid out.
            return _label_grid.ActualHeight + _minute_grid.ActualHeight;
        }

        /// <summary>
        /// Enable a particular minute
        /// </summary>
        /// <param name="row"></param>
        /// <param name="minute"></param>
        /// <param name="enable"></param>
        /// <param name="state">the time object associated with this time block</param>
        public void EnableMinute(int row, int minute, bool enable, object state)
        {
            if (state != null)
            {
                // A non-null state must be a boxed DateTime, or the cast throws
                // InvalidCastException.
                DateTime time = (DateTime)state;
                // Keeps the date and hour and sets the minute with zero seconds: a state at
                // 14:37:12 with minute 5 becomes 14:05:00. A minute outside 0 to 59 throws
                // ArgumentOutOfRangeException.
                time = new DateTime(time.Year, time.Month, time.Day, time.Hour, minute, 0);
                state = time;
            }
            // BlockBarGrid takes the column first, so the minute comes before the row.
            _tg.EnableBlock(minute , row, enable, state);
        }

        /// <summary>
        /// Select a particular minute
        /// </summary>
        /// <param name="column"></param>
        /// <param name="row"></param>
        public void SelectMinute(int column, int row, bool select_next_visible)
        {
            _tg.SelectBlock(column, row, select_next_visible);
        }

        /// <summary>
        /// Clear the selected time-block
        /// </summary>
        public void ClearSelectedBlock()
        {
            _tg.ClearSelectedBlock();
        }

        /// <summary>
        /// Return the selected time-block's properties
        /// </summary>
        /// <returns></returns>
        public BlockBarGrid.BarContentProperties GetSelectedBlock()
        {
            return _tg.GetSelectedBlock();
        }
    }//end of class
}//end of namespace
