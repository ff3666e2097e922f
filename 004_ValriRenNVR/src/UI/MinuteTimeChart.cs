/*
 * Builds a minute picker for one hour inside a given Grid. Row 0 holds a text bar labelling
 * minutes 0 to 55 in steps of five, and row 1 holds a single-row bar of 60 clickable minute
 * blocks. Clicks on either bar are re-raised as MinuteChartClicked with the original arguments,
 * and the public methods forward to the minute bar. When the host grid resizes, the label bar
 * takes the minute bar's width and each host row takes the actual height of its bar.
 */
using System.Windows.Controls;

namespace ValriRen.NVR.UI
{
   public class MinuteTimeChart
    {
       BlockBarGrid _tg;
       BlockBarGrid _tglabel;
        Grid _label_grid;
        Grid _minute_grid;
        Grid _main_grid;
        
        /// <summary>
        /// Raised with this chart as the sender; the arguments come unchanged from whichever of the
        /// two BlockBarGrids was clicked.
        /// </summary>
        public event BlockBarGrid.TimeGridClickedDelegate MinuteChartClicked;

        public MinuteTimeChart(Grid grid)
        {
            _main_grid = grid;
         
            _label_grid = new Grid();
            _minute_grid = new Grid();

            RowDefinition rd = new RowDefinition();
            grid.RowDefinitions.Add(rd);
            rd = new RowDefinition();
            grid.RowDefinitions.Add(rd);
          
            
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

            // The minute bar has one row with an empty label, so callers address it as row 0.
            int rows = 1;
            string[] labels = new string[rows];
            for (int i = 0; i < rows; i++)
            {
                labels[i] = string.Empty;
            }

            _tg.RowLabelStyle.Content = labels;
            _tg.RowLabelStyle.ColumnSpan = 6;
            _tg.TriggerClickEvent = true;
            _tg.Draw(60, rows);

            labels = new string[1];
            labels[0] = "Minutes";

            _tglabel.TextbarStyle.ContentInterval = 5;
            // Only indices 0, 5, ..., 55 get text, and the other 48 entries stay null.
            string[] temp_markers = new string[60];

            for (int i = 0; i < 60; i += _tglabel.TextbarStyle.ContentInterval)
            {
                temp_markers[i] = i.ToString();
            }

            _tglabel.TextbarStyle.Content = temp_markers;
            _tglabel.BarType = BlockBarGrid.ElementType.TextBar;
            _tglabel.RowLabelStyle.Visible = true;
            _tglabel.RowLabelStyle.BackColour = System.Windows.Media.Brushes.SlateGray;
            _tglabel.TextbarStyle.ContentBackColour = System.Windows.Media.Brushes.SlateGray;
            // Each marker spans five columns, the same as the marker spacing, so 12 labels cover
            // the 60 minute columns.
            _tglabel.TextbarStyle.ContentColumnSpan = 5;
            _tglabel.RowLabelStyle.Content = labels;
            _tglabel.RowLabelStyle.ColumnSpan = 6;
            _tglabel.Draw(60, 1);

            _label_grid.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;

            _minute_grid.VerticalAlignment = System.Windows.VerticalAlignment.Top;

            grid.SizeChanged += new System.Windows.SizeChangedEventHandler(grid_SizeChanged);

            _tg.TimeGridClicked += new BlockBarGrid.TimeGridClickedDelegate(_tg_TimeGridClicked);
            _tglabel.TimeGridClicked += new BlockBarGrid.TimeGridClickedDelegate(_tg_TimeGridClicked);
         
        }

        void _tg_TimeGridClicked(object sender, BlockBarGrid.TimeGridEventArgs e)
        {
            if (MinuteChartClicked != null)
                MinuteChartClicked(this, e);
        }

        /// <summary>
        /// The minute bar's height is fixed at 10, and both row heights are copied from
        /// ActualHeight values, which reflect the last completed layout.
        /// </summary>
        void grid_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            _label_grid.Width = _minute_grid.ActualWidth;
            _minute_grid.Height = 10;
            _main_grid.RowDefinitions[0].Height = new System.Windows.GridLength( _label_grid.ActualHeight);
            _main_grid.RowDefinitions[1].Height = new System.Windows.GridLength(_minute_grid.ActualHeight);
        }

       /// <summary>
       /// TimeChart uses this sum as the height of its top row.
       /// </summary>
       public double GetHeight()
        {
            return _label_grid.ActualHeight + _minute_grid.ActualHeight;
        }

       /// <summary>
       /// Note the argument order: EnableBlock takes the minute, as column, first and the row
       /// second.
       /// </summary>
       public void EnableMinute(int row, int minute, bool enable)
       {
           _tg.EnableBlock(minute, row, enable);
       }

       public void SelectMinute(int column, int row, bool select_next_visible)
       {
           _tg.SelectBlock(column, row, select_next_visible);
       }

       public void ClearSelectedBlock()
       {
           _tg.ClearSelectedBlock();
       }

       public BlockBarGrid.BarContentProperties GetSelectedBlock()
       {
           return _tg.GetSelectedBlock();
       }
    }
}
