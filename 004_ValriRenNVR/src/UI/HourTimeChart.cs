/*
 * Builds an hour-by-camera chart inside a supplied grid: a header BlockBarGrid of hour labels goes
 * in the first row, and a block grid with 24 hour columns per camera goes in a ScrollViewer in the
 * second row. Both grids get 24 data columns plus 4 row-label columns, so their columns line up
 * while the header is kept as wide as the hour grid, which the SizeChanged handler does. The
 * public methods forward to the block grid, some of them swapping arguments into its column-first
 * order, and block clicks are raised again as HourChartrClicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

// Displays time chart by hour

namespace ValriRen.NVR.UI
{
    public class HourTimeChart
    {

        private BlockBarGrid _tg;
        private BlockBarGrid _tglabel;
        private Grid _label_grid;
        private Grid _hour_grid;
        private ScrollViewer _scroll_viewer;
        private Grid _main_grid;

        private int _maximum_rows = 16;
        public int MaximumRows
        {
            get { return _maximum_rows; }
        }

        /// <summary>
        /// Adds two row definitions and relies on them being rows 0 and 1, so the grid should start
        /// with none. All rows are drawn here once, so maximum_rows fixes the chart's row count.
        /// </summary>
        public HourTimeChart(Grid grid, int maximum_rows)
        {
            _maximum_rows = maximum_rows;
            _main_grid = grid;

            _scroll_viewer = new ScrollViewer();
            _label_grid = new Grid();
            _hour_grid = new Grid();
            RowDefinition rd = new RowDefinition();
            grid.RowDefinitions.Add(rd);
            rd = new RowDefinition();
            grid.RowDefinitions.Add(rd);

            grid.Children.Add(_label_grid);
            grid.Children.Add(_scroll_viewer);

            Grid.SetRow(_label_grid, 0);
            Grid.SetRow(_scroll_viewer, 1);

            _scroll_viewer.Content = _hour_grid;
            _label_grid.HorizontalAlignment = HorizontalAlignment.Left;

            //BlockBarGrid
            _tg = new BlockBarGrid(_hour_grid);
            _tglabel = new BlockBarGrid(_label_grid);

            // Different names give the two grids different element-name prefixes.
            _tg.Name = "Hours";
            _tglabel.Name = "HoursLabels";

            _tglabel.GridLinesStyle.Visible = false;

            _tg.GridLinesStyle.Visible = true;
            _tg.GridLinesStyle.BackColour = Brushes.DarkGray;
            _tg.GridLinesStyle.Margin = new Thickness(1,2,1,2);
            _tg.GridLinesStyle.HighLightSelectedRow = true;
            _tg.GridLinesStyle.HighLightSelectedRowColour = SystemColors.HighlightBrush;

            // Add Camera names to row
            int rows = maximum_rows;
            string[] row_content = new string[rows];

            for (int r = 0; r < rows; r++)
            {
                row_content[r] = "Camera " + (r + 1).ToString();
            }

            _tg.RowLabelStyle.Content = row_content;
            _tg.RowLabelStyle.ColumnSpan = 4;
            _tg.RowLabelStyle.BackColour = Brushes.DarkGray;
            _tg.RowLabelStyle.Margin = new Thickness(1, 2, 1, 3);
            _tg.RowLabelStyle.ForeColour = Brushes.DarkBlue;




            // Set before Draw so that click handlers are attached to the hour blocks.
            _tg.TriggerClickEvent = true;

            _tg.GridLinesStyle.BackColour = Brushes.WhiteSmoke;
            _tg.RowLabelStyle.BackColour = Brushes.WhiteSmoke;
            _tg.BlockBarStyle.BackColour = Brushes.White;
            _tg.Draw(24, rows);


            row_content = new string[1];
            row_content[0] = "Hour";

          

            _tglabel.TextbarStyle.ContentInterval = 1;

            string[] hours = new string[24];

            // With an interval of 1, every hour from 0 to 23 gets its own label text.
            for (int a = 0; a < 24; a = a + _tglabel.TextbarStyle.ContentInterval)
            {

                hours[a] = a.ToString(); 

            }

            hours[23] = "23"; // Last
            _tglabel.TextbarStyle.Content = hours;

            // The header is a single text-bar row whose "Hour" label spans 4 columns, matching the
            // label columns of the hour grid.
            _tglabel.BarType = BlockBarGrid.ElementType.TextBar;
            _tglabel.RowLabelStyle.Visible = true;
            _tglabel.RowLabelStyle.BackColour = Brushes.SlateGray;
            _tglabel.TextbarStyle.ContentBackColour = Brushes.SlateGray;
            _tglabel.RowLabelStyle.Content = row_content;
            _tglabel.RowLabelStyle.ColumnSpan = 4;
            _tglabel.Draw(24, 1);
            _label_grid.HorizontalAlignment = HorizontalAlignment.Left;

             grid.SizeChanged += new SizeChangedEventHandler(grid_SizeChanged);
             _tg.TimeGridClicked += new BlockBarGrid.TimeGridClickedDelegate(_tg_TimeGridClicked);
             _tglabel.TimeGridClicked += new BlockBarGrid.TimeGridClickedDelegate(_tg_TimeGridClicked);
             

        }

        public event BlockBarGrid.TimeGridClickedDelegate HourChartrClicked;

        public void HideRow(int row)
        {
            _tg.HideRow(row);
        }

        public void ShowRow(int row)
        {
            _tg.ShowRow(row);
        }

        void _tg_TimeGridClicked(object sender, BlockBarGrid.TimeGridEventArgs e)
        {
            if (HourChartrClicked != null)
            {
                HourChartrClicked(this, e);
            }
        }

        /// <summary>
        /// Keeps the header as wide as the hour grid inside the ScrollViewer and sets the header
        /// row to the header's actual height, so the hour columns stay aligned on resize.
        /// </summary>
        private void grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _label_grid.Width = _hour_grid.ActualWidth;
           _main_grid.RowDefinitions[0].Height = new GridLength(_label_grid.ActualHeight);
        }

        public string GetRowTitle(int row)
        {
            return _tg.GetRowTitle(row);
        }

        public void SetRowTitle(int row, string title)
        {
            _tg.SetRowTitle(row, title);
        }
        public void SetRowTitleToolTip(int row, object wpf_content)
        {
            _tg.SetRowTitleToolTip(row, wpf_content);
        }
        /// <summary>
        /// The hour is passed as the column and the row as the row, matching BlockBarGrid's
        /// column-first order; EnableHour does the same.
        /// </summary>
        public void SetHourToolTip(int row, int hour, object wpf_content)
        {
            _tg.SetBlockToolTip(hour, row, wpf_content);

          
        }
        public double GetInteralGridWidth()
        {
            return _hour_grid.ActualWidth;
        }

        public void EnableHour(int row, int hour, bool enable)
        {
            _tg.EnableBlock(hour, row, enable);
        }

        /// <summary>
        /// Unlike the other forwarders, this method already takes the column first.
        /// </summary>
        public void SelectHour(int column, int row, bool select_next_visible)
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

        /// <summary>
        /// Returns the first hour with a visible block in the row, or null when no block in that
        /// row is visible.
        /// </summary>
        public int? HasHourInformation(int row)
        {
            return _tg.IsAnyBlockVisible(row);
        }

    }
}
