/*
 * Arranges camera view elements in a WPF Grid according to a named split layout, such as uniform
 * grids, two irregular layouts and four-column filmstrips. SetSplit is the entry point. It clears
 * the grid's row and column definitions, builds new ones through the private drawing helpers, and
 * assigns each camera element its cell through Grid attached properties. It also makes the used
 * elements visible and records the previous and current layout names. The scroll flags are reset
 * on every call and only the filmstrip layouts set the vertical one, so callers should read them
 * after SetSplit returns.
 */
using System.Windows;
using System.Windows.Controls;


namespace ValriRen.NVR.UI.LiveView
{
    public class CameraGridSplitHandler
    {
        /// <summary>
        /// Both names start empty rather than null, so LastSplit and CurrentSplit can be read
        /// before the first SetSplit call.
        /// </summary>
        public CameraGridSplitHandler()
        {
            this.CurrentSplit = string.Empty;
            this.LastSplit = string.Empty;
        }

        /// <summary>
        /// Only the row and column definitions are removed. The child elements and their Row,
        /// Column and span values stay on the grid.
        /// </summary>
        public void Clear(Grid grid)
        {
            this._RemoveGridRowsCols(grid);
        }

        private void _RemoveGridRowsCols(Grid grid)
        {
            grid.ColumnDefinitions.Clear();
            grid.RowDefinitions.Clear();
        }

        

        /// <summary>
        /// Places elements in row-major order, so an element's index is row * columns + column. For
        /// example, with 3 columns and 3 rows, element 4 lands at row 1, column 1. The array must
        /// hold at least columns * rows elements or indexing throws. Spans are reset to 1 so that a
        /// 2x2 span left by the six or ten layout does not carry over.
        /// </summary>
        private void _AddColumnsRows(Grid grid, UIElement[] camera_container, int columns, int rows)
        {
            this._DrawColumns(grid, columns);
            this._DrawRows(grid, rows);

            int camera_index = 0;

            for (int row = 0; row < rows; row++)
            {
                for (int column = 0; column < columns; column++)
                {
                    Grid.SetColumn(camera_container[camera_index], column);
                    Grid.SetRow(camera_container[camera_index], row);
                    Grid.SetColumnSpan(camera_container[camera_index], 1);
                    Grid.SetRowSpan(camera_container[camera_index], 1);
                    camera_index++;
                }
            }
        }

        private bool _DisplayVerticalScroll = false;
        private bool _DisplayHorizontalScroll = false;

        public string CurrentSplit { get; set; }

        public string LastSplit { get; set; }

        public bool DisplayVerticalScroll
        {
            get
            {
                return this._DisplayVerticalScroll;
            }
            set
            {
                this._DisplayVerticalScroll = value;
            }
        }

        public bool DisplayHorizontalScroll
        {
            get
            {
                return this._DisplayHorizontalScroll;
            }
            set
            {
                this._DisplayHorizontalScroll = value;
            }
        }
        /// <summary>
        /// Layouts are matched by exact string. A name that matches none leaves split at 0, so the
        /// grid keeps no definitions and no visibility changes. The name is still recorded in
        /// CurrentSplit.
        /// </summary>
        public void SetSplit(string split_name, Grid grid, UIElement[] camera_container, int selected_index)
        {
            // Both flags are cleared first so that only a filmstrip layout below turns vertical
            // scrolling back on. Nothing here ever sets the horizontal flag.
            _DisplayHorizontalScroll = false;
            _DisplayVerticalScroll = false;
            this._RemoveGridRowsCols(grid);
            int split = 0;

            // The single view adds no definitions, so the grid has one implicit cell, and WPF
            // clamps any Row or Column value into it. Only the chosen element is made visible:
            // selected_index if it is 0 or more, otherwise element 0.
            if (split_name == "1")
            {
                split = 1;

                if (selected_index > -1)
                {
                    camera_container[selected_index].Visibility = Visibility.Visible;
                }
                else
                {
                    camera_container[0].Visibility = Visibility.Visible;
                }

            }

            if (split_name == "4")
            {
                split = 4;
                this._AddColumnsRows(grid, camera_container, 2, 2);
            }

            if (split_name == "6")
            {
                split = 6;
                this._DoSixSplit(grid, camera_container);
            }

            if (split_name == "9")
            {
                split = 9;
                this._AddColumnsRows(grid, camera_container, 3, 3);
            }

            if (split_name == "10")
            {
                split = 10;
                this._DoTenSplit(grid, camera_container);
            }

            if (split_name == "16")
            {
                split = 16;
                this._AddColumnsRows(grid, camera_container, 4, 4);
            }

            if (split_name == "36")
            {
                split = 36;
                this._AddColumnsRows(grid, camera_container, 6, 6);
            }

            if (split_name == "49")
            {
                split = 49;
                this._AddColumnsRows(grid, camera_container, 7, 7);
            }

            if (split_name == "64")
            {
                split = 64;
                this._AddColumnsRows(grid, camera_container, 8, 8);
            }

            // Filmstrips use 4 columns and a quarter as many rows, so 4 x 9 gives the 36 cells
            // this layout needs.
            if (split_name == "Filmstrip 36")
            {
                split = 36;
                this._AddColumnsRows(grid, camera_container, 4, 9); // 9 rows displayed, should have 36 in total
                _DisplayVerticalScroll = true;
            }

            if (split_name == "Filmstrip 64")
            {
                split = 64;
                this._AddColumnsRows(grid, camera_container, 4, 16); // 16 rows displayed, should have 64 in total
                _DisplayVerticalScroll = true;
            }

            if (split_name == "Filmstrip 128")
            {
                split = 128;
                this._AddColumnsRows(grid, camera_container, 4, 32); // 32 rows displayed, should have 128 in total
                _DisplayVerticalScroll = true;
            }

            if (split_name == "Filmstrip 256")
            {
                split = 256;
                this._AddColumnsRows(grid, camera_container, 4, 64); // 64 rows displayed, should have 256 in total
                _DisplayVerticalScroll = true;
            }

            // The first split elements are made visible, which matches the number of cells each
            // layout filled. For example, "Filmstrip 64" shows elements 0 through 63.
            if (split > 1)
            {
                for (int index = 0; index < split; index++)
                {
                    camera_container[index].Visibility = Visibility.Visible;
                }
            }


            // The previous name moves to LastSplit before the new one is stored. Calling twice
            // with the same name leaves both properties equal.
            this.LastSplit = this.CurrentSplit;
            this.CurrentSplit = split_name;
           
        }

        /// <summary>
        /// A new ColumnDefinition defaults to star width, so the columns share the grid width
        /// equally. The same holds for rows in _DrawRows.
        /// </summary>
        private void _DrawColumns(Grid grid, int columns)
        {
            for (int index = 0; index < columns; index++)
            {
                ColumnDefinition column = new ColumnDefinition();
                grid.ColumnDefinitions.Add(column);
            }
        }

        private void _DrawRows(Grid grid, int rows)
        {
            for (int index = 0; index < rows; index++)
            {
                RowDefinition row = new RowDefinition();
                grid.RowDefinitions.Add(row);
            }
        }

        /// <summary>
        /// Uses a 3x3 grid. Element 0 spans the top-left 2x2 block. Elements 1 and 2 fill the right
        /// column in rows 0 and 1, and elements 3 to 5 fill the bottom row.
        /// </summary>
        private void _DoSixSplit(Grid grid, UIElement[] camera_container)
        {
            this._DrawColumns(grid, 3);
            this._DrawRows(grid, 3);

            Grid.SetColumn(camera_container[0], 0);
            Grid.SetRow(camera_container[0], 0);
            Grid.SetColumnSpan(camera_container[0], 2);
            Grid.SetRowSpan(camera_container[0], 2);

            Grid.SetColumn(camera_container[1], 2);
            Grid.SetRow(camera_container[1], 0);
            Grid.SetColumnSpan(camera_container[1], 1);
            Grid.SetRowSpan(camera_container[1], 1);

            // Spans are not set here, so elements 2 to 5 keep whatever span they already had.
            Grid.SetColumn(camera_container[2], 2);
            Grid.SetRow(camera_container[2], 1);

            Grid.SetColumn(camera_container[3], 0);
            Grid.SetRow(camera_container[3], 2);

            Grid.SetColumn(camera_container[4], 1);
            Grid.SetRow(camera_container[4], 2);

            Grid.SetColumn(camera_container[5], 2);
            Grid.SetRow(camera_container[5], 2);
        }

        /// <summary>
        /// Uses a 4x4 grid. Elements 0 and 1 each span a 2x2 block across the top half. Elements 2
        /// to 9 fill rows 2 and 3 from left to right.
        /// </summary>
        private void _DoTenSplit(Grid grid, UIElement[] camera_container)
        {
            this._DrawColumns(grid, 4);
            this._DrawRows(grid, 4);

            Grid.SetColumn(camera_container[0], 0);
            Grid.SetRow(camera_container[0], 0);
            Grid.SetColumnSpan(camera_container[0], 2);
            Grid.SetRowSpan(camera_container[0], 2);

            Grid.SetColumn(camera_container[1], 2);
            Grid.SetRow(camera_container[1], 0);
            Grid.SetColumnSpan(camera_container[1], 2);
            Grid.SetRowSpan(camera_container[1], 2);

            // Elements 2 to 9 are placed without setting their spans, so they keep any span left
            // from an earlier layout.
            Grid.SetColumn(camera_container[2], 0);
            Grid.SetRow(camera_container[2], 2);

            Grid.SetColumn(camera_container[3], 1);
            Grid.SetRow(camera_container[3], 2);

            Grid.SetColumn(camera_container[4], 2);
            Grid.SetRow(camera_container[4], 2);

            Grid.SetColumn(camera_container[5], 3);
            Grid.SetRow(camera_container[5], 2);

            Grid.SetColumn(camera_container[6], 0);
            Grid.SetRow(camera_container[6], 3);

            Grid.SetColumn(camera_container[7], 1);
            Grid.SetRow(camera_container[7], 3);

            Grid.SetColumn(camera_container[8], 2);
            Grid.SetRow(camera_container[8], 3);

            Grid.SetColumn(camera_container[9], 3);
            Grid.SetRow(camera_container[9], 3);
        }
    }
}
