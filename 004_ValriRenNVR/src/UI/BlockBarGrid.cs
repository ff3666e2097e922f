/*
 * Builds a matrix of clickable cells on a supplied WPF Grid, one cell per column and row, with
 * optional row labels placed after the data columns and optional background bars behind each row.
 * Draw must be called once, after the style properties are set. It adds column and row
 * definitions, the background bars, the cell elements and then the labels, and registers each one
 * under a name built from Name, a bar-type letter and its indices. Later calls such as
 * EnableBlock, SelectBlock, SetBlockToolTip and the row-title methods rebuild those names to find
 * elements again through FindName. The selected cell and the highlighted row are kept in fields so
 * the previous ones can be restored when another is chosen.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ValriRen.NVR.UI
{
    // Block Bar Grid to display activity for 24/7 in time blocks
    // For matrix of Cameras x Hours


    // Designed to automattically size with the parent control
    // Row to draw row labels and background rows and columns are predifed manually


    public partial class BlockBarGrid
    {
        /// <summary>
        /// The WPF grid this instance fills; every element created here is added to its children
        /// and registered through its RegisterName.
        /// </summary>
        private Grid _grid;

        /// <summary>
        /// Raised from element clicks only when TriggerClickEvent was true at Draw time, because
        /// the click handlers are attached while the elements are created.
        /// </summary>
        public event TimeGridClickedDelegate TimeGridClicked;
        /// <summary>
        /// The currently selected block rectangle; its fill goes back to BlockBackColour when
        /// another block is selected or ClearSelectedBlock runs.
        /// </summary>
        private Rectangle _last_selected_r = null;
        /// <summary>
        /// The row label and row background bar highlighted by ShowRowSelected, kept so their
        /// colours can be restored on the next highlight; the bar is null when grid lines are not
        /// drawn.
        /// </summary>
        private Label _last_selected_row_label = null;
        private Rectangle _last_selected_row_r = null;

        public double Height { get; set; }

        /// <summary>
        /// Applied to the grid only when greater than zero; otherwise the grid keeps the width it
        /// already had.
        /// </summary>
        public double Width { get; set; }

        public BlockBarStyleParameters BlockBarStyle { get; set; }

        public TextBarStyleParamaters TextbarStyle { get; set; }

        public RowLabelStyleParameters RowLabelStyle { get; set; }

        public GridLinesStyleParameters GridLinesStyle { get; set; }

        /// <summary>
        /// Chooses whether Draw creates Rectangles (BlockBar) or Labels (TextBar); the selection,
        /// visibility, tooltip and row-title methods act only on BlockBar grids.
        /// </summary>
        public ElementType BarType { get; set; }

        /// <summary>
        /// Must be set before Draw, since it decides whether click handlers are attached to the
        /// created elements; it also gates raising TimeGridClicked.
        /// </summary>
        public bool TriggerClickEvent { get; set; }

        /// <summary>
        /// Prefix of every registered element name, so grids that register names in the same name
        /// scope need different values.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Defaults to a block-bar type, no click events, the name "BlockBar" and default styles;
        /// nothing is drawn until Draw.
        /// </summary>
        public BlockBarGrid(Grid grid)
        {
            _grid = grid;
            Height = 0;
            Width = 0;
            BarType = ElementType.BlockBar;
            TriggerClickEvent = false;
            Name = "BlockBar";
            BlockBarStyle = new BlockBarStyleParameters();
            TextbarStyle = new TextBarStyleParamaters();
            RowLabelStyle = new RowLabelStyleParameters();
            GridLinesStyle = new GridLinesStyleParameters();
        }

        /// <summary>
        /// Cells and background bars are added before the row labels, so each label, as a later
        /// child, draws above any bar it overlaps.
        /// </summary>
        public void Draw(int columns, int rows)
        {
            _AddColumnsRows(columns, rows);
            _AddRowNames(columns, rows);
        }

        private void _InitGrid(int columns, int rows)
        {
            // Set primary grid settings

            if (Height < 1)
                _grid.Height = rows * 25;
            else
                _grid.Height = Height;

            if (Width > 0)
            {
                _grid.Width = Width;
            }

            _grid.Background = Brushes.White;

            // NaN makes the grid height automatic, so it follows the auto-height rows added in
            // _DrawRows.
            _grid.Height = double.NaN;
        }


        private void _AddColumnsRows(int columns, int rows)
        {
            // Draw Columns
            _InitGrid(columns, rows);

            // The extra columns hold the row labels; with 24 data columns and a span of 4 the grid
            // gets 28 equal star-sized columns.
            if (RowLabelStyle.Visible)
                _DrawColumns(columns + RowLabelStyle.ColumnSpan);
            else
                _DrawColumns(columns);

            // Row definitions and background bars are added before the cells, so the bars sit
            // beneath the cells in drawing order.
            _DrawRows(columns, rows);


            // Main Column and row drawing
            int ucount = 0;

            for (int row = 0; row < rows; row++)
            {
                // n counts the columns since the last drawn text label; starting it at
                // ContentInterval makes column 0 always draw.
                int n = TextbarStyle.ContentInterval;

                for (int column = 0; column < columns; column++)
                {
                    bool draw_content = false;

                    // With ContentInterval 3 the counter runs 3, 1, 2, 3 over columns 0 to 3, so
                    // labels appear in columns 0, 3, 6 and so on; block bars draw in every column.
                    if (BarType == ElementType.TextBar)
                    {
                        if (n == TextbarStyle.ContentInterval) draw_content = true;
                        else n++;
                    }
                    else draw_content = true;

                    if (draw_content)
                    {
                        n = 1;

                        UIElement u = _GetNewElement(BarType, column);

                        // Tag contains the properties of the item for its definition
                        BarContentProperties bcp = new BarContentProperties();
                        bcp.Column = column;
                        bcp.Row = row;
                        // Example: Name "Hours" on a block bar gives "HoursRa5a2" for column 5,
                        // row 2; the lookup methods rebuild this exact string.
                        string element_name = _GetNamePrefix() + "a" + column.ToString() + "a" + row.ToString();
                        bcp.ElementName = element_name;

                        u.SetValue(Grid.NameProperty, element_name);
                        // The tag carries the column and row, so click handlers and
                        // GetSelectedBlock can report the position without parsing the name.
                        u.SetValue(Grid.TagProperty, bcp);

                        // Overlay into grid
                        _grid.RegisterName(element_name, u);

                        _grid.Children.Add(u);

                        Grid.SetColumn(u, column);
                        Grid.SetRow(u, row);


                        if (BarType == ElementType.BlockBar)
                        {

                            Grid.SetColumnSpan(u, 1);
                        }
                        else
                        {

                            // Text labels span ContentColumnSpan columns from their own column,
                            // which gives their text more room than a single cell.
                            Grid.SetColumnSpan(u, TextbarStyle.ContentColumnSpan);
                        }

                        Grid.SetRowSpan(u, 1);

                        ucount++;
                    }
                }
            }
        }


        /// <summary>
        /// Appends "R" for block bars and "L" for text bars, so a block grid and a text grid with
        /// the same Name produce different element names.
        /// </summary>
        private string _GetNamePrefix()
        {
            // Switch name based on the contens of the bar
            // to avoid confictions

            string ret = Name;

            switch (BarType)
            {
                case ElementType.BlockBar:
                    {
                        ret += "R";
                        break;
                    }
                case ElementType.TextBar:
                    {
                        ret += "L";
                        break;
                    }
            }

            return ret;
        }

        /// <summary>
        /// Builds a Rectangle or a Label styled from the matching style object; count is the column
        /// index and picks the label text. The UIElement created first is replaced in both switch
        /// cases.
        /// </summary>
        private UIElement _GetNewElement(ElementType etype, int count)
        {
            UIElement u = new UIElement();

            switch (etype)
            {
                case ElementType.BlockBar:
                    {
                        Rectangle r = new Rectangle();
                        r.Stroke = BlockBarStyle.BlockOutline;
                        r.Fill = BlockBarStyle.BlockBackColour;
                        r.Margin = BlockBarStyle.Margin;
                        u = r;
                        break;
                    }
                case ElementType.TextBar:
                    {
                        Label lb = new Label();
                        lb.Margin = TextbarStyle.Margin;
                        lb.Background = TextbarStyle.ContentBackColour;

                        // Missing or empty entries leave the label without content, so a Content
                        // array shorter than the column count is allowed.
                        if (count < TextbarStyle.Content.Length)
                        {
                            if (!string.IsNullOrEmpty(TextbarStyle.Content[count]))
                                lb.Content = TextbarStyle.Content[count];
                        }

                        u = lb;
                        break;
                    }
            }

            // Handlers are attached only here, at creation, so changing TriggerClickEvent after
            // Draw neither adds nor removes them.
            if (TriggerClickEvent)
                u.MouseLeftButtonDown += new MouseButtonEventHandler(element_MouseLeftButtonDown);

            return u;
        }

        /// <summary>
        /// On a block click, moves the selection colour from the previous block to this one and
        /// highlights its row. For both bar types it raises TimeGridClicked with the cell's tag.
        /// </summary>
        private void element_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Selection Reselection System
            TimeGridEventArgs tga = new TimeGridEventArgs();

            switch (BarType)
            {
                case ElementType.BlockBar:
                    {
                        Rectangle r = (Rectangle)sender;
                        r.Fill = BlockBarStyle.BlockSelectedColour;

                        // Clicking the block that is already selected keeps it selected; only a
                        // different block resets the old one's fill.
                        if (_last_selected_r != r)
                        {
                            if (_last_selected_r != null)
                                _last_selected_r.Fill = BlockBarStyle.BlockBackColour;

                            _last_selected_r = r;
                        }

                        tga.BarContent = (BarContentProperties)r.Tag;
                        ShowRowSelected(tga.BarContent.Row);
                        break;
                    }
                case ElementType.TextBar:
                    {
                        Label lae = (Label)sender;
                        tga.BarContent = (BarContentProperties)lae.Tag;
                        break;
                    }
            }

            if (TriggerClickEvent)
            {
                if (TimeGridClicked != null)
                {
                    TimeGridClicked(this, tga);
                }
            }
        }

        /// <summary>
        /// Restores the selected block's normal fill and forgets it, so GetSelectedBlock returns
        /// null afterwards.
        /// </summary>
        public void ClearSelectedBlock()
        {
            if (_last_selected_r != null)
                _last_selected_r.Fill = BlockBarStyle.BlockBackColour;

            _last_selected_r = null;
        }

        /// <summary>
        /// Returns the tag of the block last selected by a click or by SelectBlock, or null when
        /// nothing is selected.
        /// </summary>
        public BarContentProperties GetSelectedBlock()
        {
            // Return selected Block Bar grid block properties
            BarContentProperties bcp = null;

            if (_last_selected_r != null)
            {
                bcp = (BarContentProperties)_last_selected_r.Tag;
            }

            return bcp;
        }

        /// <summary>
        /// Hidden keeps the block's layout space, so the row's columns stay aligned, and hidden
        /// blocks no longer receive clicks; missing blocks and text-bar grids are ignored.
        /// </summary>
        public void EnableBlock(int column, int row, bool enable)
        {
            if (BarType == ElementType.BlockBar)
            {
                Rectangle r = (Rectangle)_grid.FindName(_GetNamePrefix() + "a" + column.ToString() + "a" + row.ToString());

                if (r != null)
                {
                    r.Visibility = enable ? Visibility.Visible : Visibility.Hidden;
                }
            }
        }
        /// <summary>
        /// When the requested block is hidden and select_nearest_visible is true, steps right one
        /// column at a time to the first visible block. Example: with columns 5 and 6 hidden and 7
        /// visible, asking for 5 selects 7. If nothing gets selected, the previous selection stays,
        /// but the row is still highlighted.
        /// </summary>
        public void SelectBlock(int column, int row, bool select_nearest_visible)
        {
            if (BarType == ElementType.BlockBar)
            {
                Rectangle r = (Rectangle)_grid.FindName(_GetNamePrefix() + "a" + column.ToString() + "a" + row.ToString());


                if (r != null)
                {
                    if ((r.Visibility != Visibility.Visible) && select_nearest_visible)
                    {
                        // The loop ends when FindName returns null past the last column, which
                        // leaves r null so nothing is selected.
                        while (r != null)
                        {
                            column++;
                            r = (Rectangle)_grid.FindName(_GetNamePrefix() + "a" + column.ToString() + "a" + row.ToString());

                            if ((r != null) && (r.Visibility == Visibility.Visible))
                            {
                                break;
                            }
                        }
                    }

                    if (r != null)
                    {
                        if (r.Visibility == Visibility.Visible)
                        {
                            r.Fill = BlockBarStyle.BlockSelectedColour;
                            // BringIntoView scrolls an enclosing ScrollViewer so that the selected
                            // block is shown.
                            r.BringIntoView();

                            if (_last_selected_r != r)
                            {
                                if (_last_selected_r != null)
                                    _last_selected_r.Fill = BlockBarStyle.BlockBackColour;

                                _last_selected_r = r;
                            }
                        }
                    }
                }

                ShowRowSelected(row);
            }
        }

        /// <summary>
        /// Scans columns from 0 upward until a name lookup fails and returns the first visible
        /// column; with columns 0 to 2 hidden and 3 visible it returns 3. Returns null when no
        /// block in the row is visible, when the row does not exist, or on a text-bar grid.
        /// </summary>
        public int? IsAnyBlockVisible(int row)
        {
            int? res = null;
            bool data_present = false;

            if (BarType == ElementType.BlockBar)
            {
                res = 0;
                Rectangle r = null;

                do
                {
                    r = (Rectangle)_grid.FindName(_GetNamePrefix() + "a" + res.ToString() + "a" + row.ToString());
                    if (r != null)
                    {
                        if (r.Visibility == Visibility.Visible)
                        {
                            data_present = true;
                            break;
                        }
                    }
                    res++;

                } while (r != null);
            }

            if (!data_present) res = null;

            return res;
        }

        /// <summary>
        /// Returns the row label's text, or an empty string when the row has no label or the grid
        /// is a text bar.
        /// </summary>
        public string GetRowTitle(int row)
        {
            string res = string.Empty;
            Label lae;
            if (_GetRowLabel(row, out lae))
            {
                res = (string)(lae.Content);
            }

            return res;
        }

        public void SetRowTitle(int row, string title)
        {
            Label lae;
            if (_GetRowLabel(row, out lae))
            {
                lae.Content = title;
                // The tooltip is checked for null after the cast. For a label whose configured
                // content was null or empty, the tooltip was removed when it was drawn, so this
                // cast gives null.
                ToolTip tt = (ToolTip)lae.ToolTip;
                if (tt != null) tt.Content = title;
            }
        }

        /// <summary>
        /// Creates a tooltip when the label has none, as happens for rows drawn with empty content,
        /// then sets its content; the 10 ms initial delay is set only for non-null content.
        /// </summary>
        public void SetRowTitleToolTip(int row, object wpf_content)
        {
            Label lae;
            if (_GetRowLabel(row, out lae))
            {
                ToolTip tt = (ToolTip)lae.ToolTip;
                if (tt == null) lae.ToolTip = tt = new ToolTip();
                tt.Content = wpf_content;
                if (wpf_content != null) ToolTipService.SetInitialShowDelay(lae, 10);
            }
        }

        /// <summary>
        /// Places the content directly on the rectangle's ToolTip property; passing null removes
        /// the tooltip.
        /// </summary>
        public void SetBlockToolTip(int column, int row, object wpf_content)
        {
            if (BarType == ElementType.BlockBar)
            {
                Rectangle r = (Rectangle)_grid.FindName(_GetNamePrefix() + "a" + column.ToString() + "a" + row.ToString());

                if (r != null)
                {
                    r.ToolTip = wpf_content;
                    if(wpf_content !=null) ToolTipService.SetInitialShowDelay(r, 10);
                }
            }
        }

        /// <summary>
        /// Row labels are looked up only on block-bar grids; a text-bar grid reports false even
        /// when labels were drawn.
        /// </summary>
        private bool _GetRowLabel(int row, out Label label)
        {
            label = null;
            bool ret = false;

            if (BarType == ElementType.BlockBar)
            {
                label = (Label)_grid.FindName(_GetNamePrefix() + "LBL" + row.ToString());


                if (label != null) ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Creates one label per row in the columns after the data columns, starting at index
        /// columns and spanning RowLabelStyle.ColumnSpan; each is registered as the prefix plus
        /// "LBL" plus the row number.
        /// </summary>
        private void _AddRowNames(int columns, int rows)
        {
            // Draws the Row names on the left hand side.

            if (RowLabelStyle.Visible)
            {
                string[] rowlabels = RowLabelStyle.Content;
               

                for (int row = 0; row < rows; row++)
                {
                    ToolTip tt = new ToolTip();
                    Label l = new Label();
                    l.ToolTip = tt;
                   //Label Content



                    l.Background = RowLabelStyle.BackColour;
                    l.Margin = RowLabelStyle.Margin;
                    l.Foreground = RowLabelStyle.ForeColour;
                    l.VerticalContentAlignment = VerticalAlignment.Center;

         

                    // Manage label count and allow repetition
                    if (row < rowlabels.Length)
                    {
                        l.Content = rowlabels[row];

                        if (string.IsNullOrEmpty(rowlabels[row])) l.ToolTip = null;
                    }
                    else
                        l.Content = "Camera " + (row + 1).ToString();

                    tt.Content = l.Content;
                    _grid.Children.Add(l);

                    Grid.SetColumn(l, columns);
                    Grid.SetRow(l, row);
                    Grid.SetColumnSpan(l, RowLabelStyle.ColumnSpan);
                    Grid.SetRowSpan(l, 1);

                    string element_name = _GetNamePrefix() + "LBL" + row.ToString();

                    l.SetValue(Grid.NameProperty, element_name);

                    _grid.RegisterName(element_name, l);

                    // Overrider with padding block to increase clickable
                    
                    l.Padding = new Thickness(0, 0, 0, 0);
                    // Clicking a label only highlights its row; it never changes the block
                    // selection or raises TimeGridClicked.
                    l.MouseDown += new MouseButtonEventHandler(label_MouseDown);

                    BarContentProperties bcp = new BarContentProperties();
                    // For a label, the tag column is the first label column index, not a data
                    // column.
                    bcp.Column = columns;
                    bcp.Row = row;
                    bcp.RowLabelContent = (string)l.Content;
                    l.Tag = bcp;
                }
            }
        }

        private void label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Label l = (Label)sender;
            if (l.Tag != null) ShowRowSelected(((BarContentProperties)l.Tag).Row);
        }

        /// <summary>
        /// When HighLightSelectedRow is on, colours the row's label and background bar in
        /// HighLightSelectedRowColour and restores the previous ones. It does nothing when the row
        /// has no registered label, so a grid with hidden row labels shows no row highlight.
        /// </summary>
        public void ShowRowSelected(int row)
        {
            if (GridLinesStyle.HighLightSelectedRow)
            {
                Label lae;
                // Label
                if (_GetRowLabel(row, out lae))
                {
                    BarContentProperties bp = (BarContentProperties)(lae.Tag);

                    // The previous label and bar are reset before the new ones are coloured, so
                    // selecting the same row again leaves it highlighted.
                    if (_last_selected_row_label != null) _last_selected_row_label.Background = RowLabelStyle.BackColour;
                    if (_last_selected_row_r != null) _last_selected_row_r.Fill = GridLinesStyle.BackColour;

                    lae.Background = GridLinesStyle.HighLightSelectedRowColour;
                    lae.BringIntoView();

                    Rectangle r = (Rectangle)_grid.FindName(_GetNamePrefix() + "BKR" + bp.Row.ToString());
                    if (r != null) r.Fill = GridLinesStyle.HighLightSelectedRowColour;

                    _last_selected_row_label = lae;
                    _last_selected_row_r = r;
                }
            }
        }

        /// <summary>
        /// Walks the logical parent chain recursively and returns the first ancestor of type T, or
        /// null when the chain ends.
        /// </summary>
        private T FindParent<T>(FrameworkElement child) where T : DependencyObject
        {
            FrameworkElement parentObject = (FrameworkElement)child.Parent;

            //we've reached the end of the tree
            if (parentObject == null) return null;

            //check if the parent matches the type we're looking for
            T parent = parentObject as T;
            if (parent != null)
                return parent;
            else
                return (FindParent<T>(parentObject));
        }

        /// <summary>
        /// Default column definitions are star-sized, so all columns share the available width
        /// equally.
        /// </summary>
        private void _DrawColumns(int columns)
        {
            for (int c = 0; c < columns; c++)
            {
                ColumnDefinition column = new ColumnDefinition();
                _grid.ColumnDefinitions.Add(column);
            }
        }

        /// <summary>
        /// Shrinks the row to one pixel instead of removing it, so row indices and element names
        /// stay valid; ShowRow reverses this.
        /// </summary>
        public void HideRow(int row)
        {
            if (row < _grid.RowDefinitions.Count)
            {
                _grid.RowDefinitions[row].Height = new GridLength(1);
                _grid.RowDefinitions[row].MaxHeight = 1;
            }
        }

        public void ShowRow(int row)
        {
            if (row < _grid.RowDefinitions.Count)
            {
                // Restores automatic height, and the 1000 pixel cap replaces the 1 pixel cap set
                // by HideRow.
                _grid.RowDefinitions[row].Height = new GridLength(1, GridUnitType.Auto);
                _grid.RowDefinitions[row].MaxHeight = 1000;
            }
        }

        /// <summary>
        /// Adds auto-height rows. When grid lines are visible, it also adds one background bar per
        /// row, registered as the prefix plus "BKR" plus the row number; ShowRowSelected recolours
        /// these bars.
        /// </summary>
        private void _DrawRows(int columns, int rows)
        {
            // Add Rows

            for (int r = 0; r < rows; r++)
            {
                RowDefinition row = new RowDefinition();
                _grid.RowDefinitions.Add(row);
                _grid.RowDefinitions[r].Height = new GridLength(1, GridUnitType.Auto);
            }

            if (GridLinesStyle.Visible)
            {
                for (int r = 0; r < rows; r++)
                {
                    Rectangle rect = new Rectangle();
                    rect.Fill = GridLinesStyle.BackColour;
                    rect.Margin = GridLinesStyle.Margin;
                    _grid.Children.Add(rect);
                    Grid.SetRow(rect, r);
                    // Bars start at column 0 and span the data columns, plus the label columns
                    // when IncludeRowLabels is set, since the labels follow the data columns.
                    Grid.SetColumn(rect, 0);

                    if (GridLinesStyle.IncludeRowLabels)
                        Grid.SetColumnSpan(rect, columns + RowLabelStyle.ColumnSpan);
                    else
                        Grid.SetColumnSpan(rect, columns);

                    Grid.SetRowSpan(rect, 1);

                    string element_name = _GetNamePrefix() + "BKR" + r.ToString();

                    rect.SetValue(Grid.NameProperty, element_name);

                    _grid.RegisterName(element_name, rect);

                    // Overrider with padding block to increase clickable

                    rect.Tag = r;
                    // The bar's tag is the row number as an int, which r_MouseDown reads back.
                    rect.MouseDown += new MouseButtonEventHandler(r_MouseDown);
                }
            }
        }

        private void r_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle r = (Rectangle)sender;
            if (r.Tag != null) ShowRowSelected((int)r.Tag);
        }
        
        /// <summary>
        /// Clears only the column and row definitions; children and registered names are left in
        /// place.
        /// </summary>
        private void _ClearGrid()
        {
            _grid.ColumnDefinitions.Clear();
            _grid.RowDefinitions.Clear();
        }
    }
}
