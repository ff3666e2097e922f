/*
 * Builds a board of clickable cells inside a caller-supplied WPF Grid, then lets callers hide,
 * select, retitle and add tooltips to those cells by row and column. Draw must run first: it adds
 * column and row definitions, optional row background rectangles, one Rectangle (block mode) or
 * Label (text mode) per cell, and finally a row label column block to the right of the cells. Each
 * created element is registered in the grid's name scope under a name built from Name, a mode
 * letter and the row or column numbers, and later methods find elements again only by rebuilding
 * those names. Cells and labels carry a BarContentProperties in their Tag, which the click handler
 * passes out through TimeGridClicked. Three fields remember the last highlighted block, row label
 * and row background, so each new selection can repaint the previous one.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ValriRen.WPF.UI
{
    public class BlockBarGrid
    {
        /// <summary>
        /// Carries the BarContentProperties taken from the clicked element's Tag; for a block this
        /// is the same object EnableBlock writes State into, so handlers see the caller's state.
        /// </summary>
        public class TimeGridEventArgs : EventArgs
        {
            BarContentProperties _bar_content;
            public BarContentProperties BarContent
            {
                get { return _bar_content; }
                set { _bar_content = value; }
            }
        }
        public delegate void TimeGridClickedDelegate(object sender, TimeGridEventArgs e);
        /// <summary>
        /// Raised only when TriggerClickEvent was true when the elements were created and is still
        /// true at the moment of the click.
        /// </summary>
        public event TimeGridClickedDelegate TimeGridClicked;
        
        /// <summary>
        /// The caller's grid; Draw adds definitions, children and registered names to it and never
        /// removes existing ones.
        /// </summary>
        private Grid _grid;
        // Parameters
        private double _height;
        /// <summary>
        /// Read only during Draw; values below 1 make _InitGrid fall back to 25 units per row.
        /// </summary>
        public double Height
        {
            get { return _height; }
            set { _height = value; }
        }
        private double _width;
        /// <summary>
        /// Applied to the grid only when positive; otherwise the grid keeps whatever width it
        /// already has.
        /// </summary>
        public double Width
        {
            get { return _width; }
            set { _width = value; }
        }
        private BlockBarStyleParameters _blockbar_style;
        public BlockBarStyleParameters BlockBarStyle
        {
            get { return _blockbar_style; }
            set { _blockbar_style = value; }
        }
        private TextBarStyleParamaters _textbar_style;
        public TextBarStyleParamaters TextbarStyle
        {
            get { return _textbar_style; }
            set { _textbar_style = value; }
        }
        private RowLabelStyleParameters _row_label_style;
        public RowLabelStyleParameters RowLabelStyle
        {
            get { return _row_label_style; }
            set { _row_label_style = value; }
        }
        private GridLinesStyleParameters _grid_lines_style;
        public GridLinesStyleParameters GridLinesStyle
        {
            get { return _grid_lines_style; }
            set { _grid_lines_style = value; }
        }
        private ElementType _bar_type;
        /// <summary>
        /// Chooses Rectangle or Label cells and the name prefix letter. It must not change after
        /// Draw, because lookups rebuild names from it and the click handler casts the sender
        /// according to it.
        /// </summary>
        public ElementType BarType
        {
            get { return _bar_type; }
            set { _bar_type = value; }
        }
        private bool _trigger_click_event;
        /// <summary>
        /// Read when each element is created to decide whether it gets a left-click handler, and
        /// read again at click time before the event is raised.
        /// </summary>
        public bool TriggerClickEvent
        {
            get { return _trigger_click_event; }
            set { _trigger_click_event = value; }
        }
        private string _name;
        /// <summary>
        /// First part of every registered element name, so two instances sharing one grid's name
        /// scope need different Name or BarType values.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        // End Parameters


        // Private vars
        private Rectangle _last_selected_r = null;
        /// <summary>
        /// Row label and row background rectangle last painted with the highlight colour by
        /// ShowRowSelected; they get their normal colours back on the next highlight.
        /// </summary>
        private Label _last_selected_row_label = null;
        private Rectangle _last_selected_row_r = null;

        // End private vars

        public BlockBarGrid(Grid grid)
        {
            // Defaults are block mode, no click events and no fixed size, plus fresh style objects
            // that callers may replace or edit before Draw.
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
        /// Cells are added before row labels. The labels occupy the grid columns from index columns
        /// onward, which is why _AddColumnsRows reserves RowLabelStyle.ColumnSpan extra columns
        /// when labels are visible. A second Draw with the same Name and BarType on the same grid
        /// reaches WPF's RegisterName, which rejects a name already registered in that scope.
        /// </summary>
        public void Draw(int columns, int rows)
        {
            _AddColumnsRows(columns, rows);
            _AddRowNames(columns, rows);
        }
        private void _InitGrid(int columns, int rows)
        {
            // Example: rows = 8 and Height = 0 gives 8 * 25 = 200.
            if (Height < 1)
                _grid.Height = rows * 25;
            else
                _grid.Height = Height;
            if (Width > 0)
            {
                _grid.Width = Width;
            }
            _grid.Background = Brushes.White;
            // Setting Height to NaN last leaves WPF to size the grid from its rows, whichever
            // branch above ran.
            _grid.Height = double.NaN;
        }
        private void _AddColumnsRows(int columns, int rows)
        {
            _InitGrid(columns, rows);
            // Label columns are appended after the cell columns. With 10 columns and the default
            // ColumnSpan of 3, the grid gets 13 column definitions, and indices 10 to 12 hold the
            // labels.
            if(RowLabelStyle.Visible)
                _DrawColumns(columns + RowLabelStyle.ColumnSpan);
            else
                _DrawColumns(columns);
            // Row definitions and background rectangles are added before any cell, so the
            // rectangles come earlier in Children and render beneath the cells.
            _DrawRows(columns, rows);
            int count = 0;
            for (int row = 0; row < rows; row++)
            {
                // column_count starts equal to ContentInterval, so column 0 of each row always
                // gets an element. After each drawn element it resets to 1 and rises by one per
                // skipped column, so with ContentInterval 3 labels land in columns 0, 3, 6 and so
                // on. An interval below 1 is never reached again, which leaves only column 0.
                int column_count = TextbarStyle.ContentInterval;
                for (int column = 0; column < columns; column++)
                {
                    bool draw_text_bar = false;
                    if (BarType == ElementType.TextBar)
                    {
                        if (column_count == TextbarStyle.ContentInterval)
                        {
                            draw_text_bar = true;
                        }
                        else
                            column_count++;
                    }
                    else
                        draw_text_bar = true;
                    if (draw_text_bar)
                    {
                        column_count = 1;
                        // The column index is passed so that text mode can pick
                        // TextbarStyle.Content[column].
                        UIElement el = _GetNewElement(BarType, column);
                        BarContentProperties bprops = new BarContentProperties();
                        bprops.Column = column;
                        bprops.Row = row;
                        // Example: Name "BlockBar" in block mode at column 4, row 2 gives
                        // "BlockBarRa4a2". The "a" between the numbers keeps column 1 row 12
                        // ("a1a12") apart from column 11 row 2 ("a11a2").
                        string element_name = (_GetNamePrefix() + "a" + column.ToString() + "a" + row.ToString());
                        bprops.ElementName = element_name;
                        // Add element properties
                        el.SetValue(Grid.NameProperty, element_name);
                        el.SetValue(Grid.TagProperty, bprops);
                        // Registering the name is what lets EnableBlock, SelectBlock and
                        // SetBlockToolTip find this element later through FindName.
                        _grid.RegisterName(element_name, el);

                        _grid.Children.Add(el);
                        Grid.SetColumn(el, column);
                        Grid.SetRow(el, row);
                        if (BarType == ElementType.BlockBar)
                        {
                            Grid.SetColumnSpan(el, 1);
                        }
                        else
                        {
                            // Text labels span ContentColumnSpan columns, 2 by default, starting
                            // at the column they are placed in.
                            Grid.SetColumnSpan(el, TextbarStyle.ContentColumnSpan);
                        }
                        Grid.SetRowSpan(el, 1);
                        count++;
                    }
                }
            }
        }
        /// <summary>
        /// The mode letter R or L after Name keeps block and text element names apart, and every
        /// lookup rebuilds this same prefix.
        /// </summary>
        private string _GetNamePrefix()
        {
            string name = Name;
            switch (BarType)
            {
                case ElementType.BlockBar:
                    name += "R";
                    break;
                case ElementType.TextBar:
                    name += "L";
                    break;
            }
            return name;
        }
        /// <summary>
        /// count is the cell's column index. Both switch cases replace the initial UIElement. In
        /// text mode, a column past the end of Content, or a null or empty entry, leaves the label
        /// without content. The click handler is attached only if TriggerClickEvent is already true
        /// at this point, so setting it after Draw adds no handlers.
        /// </summary>
        private UIElement _GetNewElement(ElementType etype,int count)
        {
            UIElement el = new UIElement();
            switch (etype)
            {
                case ElementType.BlockBar:
                    Rectangle r = new Rectangle();
                    r.Stroke = BlockBarStyle.BlockOutline;
                    r.Fill = BlockBarStyle.BlockBackColour;
                    r.Margin = BlockBarStyle.Margin;
                    el = r;
                    break;
                case ElementType.TextBar:
                    Label l = new Label();
                    l.Margin = TextbarStyle.Margin;
                    l.Background = TextbarStyle.ContentBackColour;
                    if (count < TextbarStyle.Content.Length)
                    {
                        if(!string.IsNullOrEmpty(TextbarStyle.Content[count]))
                            l.Content = TextbarStyle.Content[count];
                    }
                    el = l;
                    break;
            }
            if (TriggerClickEvent)
                el.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(element_MouseLeftButtonDown);

            return el;
        }

        /// <summary>
        /// A block click moves the single selection: the clicked rectangle gets
        /// BlockSelectedColour, the previously selected one returns to BlockBackColour, and its row
        /// is highlighted. A text click only reads the Tag. Both casts assume BarType still matches
        /// the element kind Draw created.
        /// </summary>
        void element_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            TimeGridEventArgs args = new TimeGridEventArgs();
            switch (BarType)
            {
                case ElementType.BlockBar:
                    Rectangle r = (Rectangle)sender;
                    r.Fill = BlockBarStyle.BlockSelectedColour;
                    if (_last_selected_r != r)
                    {
                        if (_last_selected_r != null)
                            _last_selected_r.Fill = BlockBarStyle.BlockBackColour;
                        _last_selected_r = r;
                    }
                    // The Tag stays the same object for the block's lifetime, so State set by
                    // EnableBlock is visible to handlers here.
                    args.BarContent = (BarContentProperties)r.Tag; 
                    ShowRowSelected(args.BarContent.Row);
                    break;
                case ElementType.TextBar:
                    Label l = (Label)sender;
                    args.BarContent = (BarContentProperties)l.Tag;
                    break;
            }
            if (TriggerClickEvent)
            {
                if (TimeGridClicked != null)
                {
                    TimeGridClicked(this, args);
                }
            }
        }
        /// <summary>
        /// Only restores the block's fill; the row highlight from ShowRowSelected stays.
        /// </summary>
        public void ClearSelectedBlock()
        {   
            if (_last_selected_r != null)
                _last_selected_r.Fill = BlockBarStyle.BlockBackColour;
            _last_selected_r = null;
        }
        /// <summary>
        /// Returns the Tag of the last selected block, or null when nothing is selected, including
        /// after ClearSelectedBlock.
        /// </summary>
        public BarContentProperties GetSelectedBlock()
        {
            BarContentProperties props = null;
            if (_last_selected_r != null)
                props = (BarContentProperties)_last_selected_r.Tag;
            return props;
        }
        /// <summary>
        /// Visibility.Hidden keeps the block's grid space, so the layout does not shift. The state
        /// object is stored on the block's Tag and comes back through GetSelectedBlock and
        /// TimeGridClicked. Nothing happens in text mode or when no block exists at that position.
        /// </summary>
        public void EnableBlock(int column, int row, bool enable,object state)
        {
            if (BarType == ElementType.BlockBar)
            {
                Rectangle r = (Rectangle)_grid.FindName(_GetNamePrefix() + "a" + column.ToString() + "a" + row.ToString());
                if (r != null)
                {
                    r.Visibility = enable ? Visibility.Visible : Visibility.Hidden;
                    ((BarContentProperties)r.Tag).State = state;
                }
            }
        }
        /// <summary>
        /// When the requested block is hidden and select_nearest_visible is true, the loop moves
        /// right one column at a time. It stops at a visible block, or when the name lookup fails
        /// past the last column, in which case r is null and nothing is selected. Example: if
        /// columns 3 and 4 are hidden, a request for column 3 selects column 5. In block mode the
        /// row is highlighted even when no block was selected.
        /// </summary>
        public void SelectBlock(int column, int row, bool select_nearest_visible)
        {
            if (BarType == ElementType.BlockBar)
            {
                Rectangle r = (Rectangle)_grid.FindName(_GetNamePrefix() + "a" + column.ToString() + "a" + row.ToString());
                if (r != null)
                {
                    if (r.Visibility != Visibility.Visible && select_nearest_visible)
                    {
                        while (r != null)
                        {
                            column++;
                            r = (Rectangle)_grid.FindName(_GetNamePrefix() + "a" + column.ToString() + "a" + row.ToString());
                            if (r != null)
                            {
                                if (r.Visibility == Visibility.Visible)
                                    break;
                            }
                        }
                    }
                    if (r != null)
                    {
                        if (r.Visibility == Visibility.Visible)
                        {
                            r.Fill = BlockBarStyle.BlockSelectedColour;
                            // BringIntoView asks an enclosing ScrollViewer to scroll the selected
                            // block into sight.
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
        /// Returns an empty string when no label is found, which includes text mode and grids drawn
        /// with RowLabelStyle.Visible false.
        /// </summary>
        public string GetRowTitle(int row)
        {
            string retstring = string.Empty;
            Label row_l;
            if (_GetRowLabel(row, out row_l))
            {
                retstring = (string)row_l.Content;
            }
            return retstring;
        }
        /// <summary>
        /// The label's Tag keeps the RowLabelContent set at draw time; only the displayed text and
        /// the tooltip change.
        /// </summary>
        public void SetRowTitle(int row, string title)
        {
            Label row_l;
            if (_GetRowLabel(row, out row_l))
            {
                row_l.Content = title;
                // The label may have no ToolTip. _AddRowNames removes the ToolTip
                // when the configured title is an empty string.
                ToolTip tt = (ToolTip)row_l.ToolTip;
                if (tt != null)
                    tt.Content = title;
            }
        }
        /// <summary>
        /// Creates a tooltip for labels whose tooltip was removed at draw time. The 10 ms initial
        /// delay is set only for non-null content; passing null leaves an empty tooltip object in
        /// place.
        /// </summary>
        public void SetRowTitleToolTip(int row, object wpf_content)
        {
            Label row_l;
            if (_GetRowLabel(row, out row_l))
            {
                ToolTip tt = (ToolTip)row_l.ToolTip;
                if (tt == null)
                {
                    tt = new ToolTip();
                    row_l.ToolTip = tt;
                }
                tt.Content = wpf_content;
                if(wpf_content != null)
                    ToolTipService.SetInitialShowDelay(row_l, 10);
            }
        }
        /// <summary>
        /// The content itself becomes the block's ToolTip, and passing null removes it.
        /// </summary>
        public void SetBlockToolTip(int column, int row, object wpf_content)
        {
            if (BarType == ElementType.BlockBar)
            {
                Rectangle r = (Rectangle)_grid.FindName(_GetNamePrefix() + "a" + column.ToString() + "a" + row.ToString());
                if (r != null)
                {
                    r.ToolTip = wpf_content;
                    if(wpf_content != null)
                        ToolTipService.SetInitialShowDelay(r, 10);
                }
            }
        }
        /// <summary>
        /// Only block mode looks labels up. In text mode this always reports false, so the row
        /// title, tooltip and highlight methods do nothing there.
        /// </summary>
        private bool _GetRowLabel(int row, out Label label)
        {
            bool retval = false;
            label = null;
            if (BarType == ElementType.BlockBar)
            {
                label = (Label)_grid.FindName(_GetNamePrefix() + "LBL" + row.ToString());
                if (label != null)
                    retval = true;
            }
            return retval;
        }
        /// <summary>
        /// Labels go in column index columns, the first of the extra columns reserved by
        /// _AddColumnsRows, and span RowLabelStyle.ColumnSpan. Rows past the end of the Content
        /// array get a generated title "Camera N" with N = row + 1, so row 0 reads "Camera 1". A
        /// null or empty configured title keeps the label but removes its tooltip, which
        /// SetRowTitle later checks for.
        /// </summary>
        private void _AddRowNames(int columns, int rows)
        {
            if(RowLabelStyle.Visible)
            {
                string[] content = RowLabelStyle.Content;
                for (int row = 0; row < rows; row++)
                {
                    ToolTip tt = new ToolTip();
                    Label l = new Label();
                    l.ToolTip = tt;
                    l.Background = RowLabelStyle.BackColour;
                    l.Margin = RowLabelStyle.Margin;
                    l.Foreground = RowLabelStyle.ForeColour;
                    l.VerticalContentAlignment = VerticalAlignment.Center;

                    if (row < content.Length)
                    {
                        l.Content = content[row];
                        if (string.IsNullOrEmpty(content[row]))
                            l.ToolTip = null;
                    }
                    else
                        l.Content = "Camera " + (row + 1).ToString();
                    tt.Content = l.Content;
                    _grid.Children.Add(l);
                    Grid.SetColumn(l, columns);
                    Grid.SetRow(l, row);
                    Grid.SetColumnSpan(l, RowLabelStyle.ColumnSpan);
                    Grid.SetRowSpan(l, 1);
                    string element_name = (_GetNamePrefix() + "LBL" + row.ToString());
                    l.SetValue(Grid.NameProperty, element_name);
                    _grid.RegisterName(element_name, l);
                    l.Padding = new Thickness(0, 0, 0, 0);
                    // MouseDown fires for any mouse button, unlike the left-button handler on
                    // cells.
                    l.MouseDown += new System.Windows.Input.MouseButtonEventHandler(label_MouseDown);
                    // The Tag records columns, the first label column, and the title as drawn.
                    BarContentProperties props = new BarContentProperties();
                    props.Column = columns;
                    props.Row = row;
                    props.RowLabelContent = (string)l.Content;
                    l.Tag = props;
                }
            }
        }

        void label_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Label l = (Label)sender;
            if(l.Tag != null)
                ShowRowSelected(((BarContentProperties)l.Tag).Row);
        }
        /// <summary>
        /// Does nothing unless HighLightSelectedRow is set and the row's label exists, so
        /// highlighting needs visible row labels and block mode. The previous label and background
        /// are painted back first, then the new pair gets HighLightSelectedRowColour. The
        /// background rectangle exists only if GridLinesStyle.Visible was true at draw time;
        /// without it, the label is scrolled into view instead.
        /// </summary>
        public void ShowRowSelected(int row)
        {
            Label row_label;

            if (GridLinesStyle.HighLightSelectedRow)
            {
                if (_GetRowLabel(row, out row_label))
                {
                    BarContentProperties props = (BarContentProperties)row_label.Tag;
                    // Set last one back
                    if (_last_selected_row_label != null)
                        _last_selected_row_label.Background = RowLabelStyle.BackColour;
                    if (_last_selected_row_r != null)
                        _last_selected_row_r.Fill = GridLinesStyle.BackColour;
                    row_label.Background = GridLinesStyle.HighLightSelectedRowColour;
                    Rectangle r = (Rectangle)_grid.FindName(_GetNamePrefix() + "BKR" + props.Row.ToString());
                    if (r != null)
                        r.Fill = GridLinesStyle.HighLightSelectedRowColour;
                    _last_selected_row_label = row_label;
                    _last_selected_row_r = r;
                    if (r != null)
                        r.BringIntoView();
                    else
                        row_label.BringIntoView();
                }
            }
        }
        /// <summary>
        /// A new ColumnDefinition has a one-star width, so all columns, label columns included,
        /// share the width equally.
        /// </summary>
        private void _DrawColumns(int columns)
        {
            for (int c = 0; c < columns; c++)
            {
                ColumnDefinition col_def = new ColumnDefinition();
                _grid.ColumnDefinitions.Add(col_def);
            }
        }
        /// <summary>
        /// Shrinks the row to 1 unit instead of removing its definition, so every element keeps its
        /// row index and lookup names still match. Only the upper bound is checked, so row must not
        /// be negative.
        /// </summary>
        public void HideRow(int row)
        {
            if (row < _grid.RowDefinitions.Count)
            {
                _grid.RowDefinitions[row].Height = new GridLength(1);
                _grid.RowDefinitions[row].MaxHeight = 1;
            }
        }
        /// <summary>
        /// Undoes HideRow, with the same upper-bound-only check on row.
        /// </summary>
        public void ShowRow(int row)
        {
            if (row < _grid.RowDefinitions.Count)
            {
                // Returns the row to automatic sizing and clears the height limit set by HideRow.
                _grid.RowDefinitions[row].Height = new GridLength(1, GridUnitType.Auto);
                _grid.RowDefinitions[row].MaxHeight = double.PositiveInfinity;
            }
        }
        /// <summary>
        /// columns here is the cell column count. Rows are auto-height, so each row takes the
        /// height of its tallest content.
        /// </summary>
        private void _DrawRows(int columns, int rows)
        {
            for (int row_count = 0; row_count < rows; row_count++)
            {
                RowDefinition row_def = new RowDefinition();
                _grid.RowDefinitions.Add(row_def);
                _grid.RowDefinitions[row_count].Height = new GridLength(1, GridUnitType.Auto);
            }
            if (GridLinesStyle.Visible)
            {
                for (int row = 0; row < rows; row++)
                {
                    // One background rectangle per row, named with BKR and the row number, which
                    // ShowRowSelected recolours. Its Tag is the boxed row int that r_MouseDown
                    // unboxes.
                    Rectangle r = new Rectangle();
                    r.Fill = GridLinesStyle.BackColour;
                    r.Margin = GridLinesStyle.Margin;
                    _grid.Children.Add(r);
                    Grid.SetRow(r, row);
                    Grid.SetColumn(r, 0);
                    // Spanning the label columns too lets a highlighted row run underneath its
                    // label.
                    if (GridLinesStyle.IncludeRowLabels)
                        Grid.SetColumnSpan(r, columns + RowLabelStyle.ColumnSpan);
                    else
                        Grid.SetColumnSpan(r, columns);
                    Grid.SetRowSpan(r, 1);
                    string element_name = (_GetNamePrefix() + "BKR" + row.ToString());
                    r.SetValue(Grid.NameProperty, element_name);
                    _grid.RegisterName(element_name, r);
                    r.Tag = row;
                    r.MouseDown += new System.Windows.Input.MouseButtonEventHandler(r_MouseDown);
                }
            }
        }

        void r_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Rectangle r = (Rectangle)sender;
            if (r.Tag != null)
                ShowRowSelected((int)r.Tag);
        }
        /// <summary>
        /// Removes only column and row definitions; children and registered names stay in the grid.
        /// </summary>
        private void _ClearGrid()
        {
            _grid.ColumnDefinitions.Clear();
            _grid.RowDefinitions.Clear();
        }
        /// <summary>
        /// BlockBar makes Rectangle cells that support selection; TextBar makes Label cells with no
        /// selection and no row lookups.
        /// </summary>
        public enum ElementType
        {
            BlockBar,
            TextBar
        };

        /// <summary>
        /// Attached as the Tag of each cell and row label. For cells, ElementName matches the
        /// registered name; row label Tags leave it empty.
        /// </summary>
        public class BarContentProperties
        {
            private int _row;
            public int Row
            {
                get { return _row; }
                set { _row = value; }
            }
            private int _column;
            public int Column
            {
                get { return _column; }
                set { _column = value; }
            }
            private string _row_label_content;
            public string RowLabelContent
            {
                get { return _row_label_content; }
                set { _row_label_content = value; }
            }
            private string _element_name;
            public string ElementName
            {
                get { return _element_name; }
                set { _element_name = value; }
            }
            private object _state;
            public object State
            {
                get { return _state; }
                set { _state = value; }
            }
            public BarContentProperties()
            {
                Row = 0;
                Column = 0;
                RowLabelContent = string.Empty;
                ElementName = string.Empty;
                State = null;
            }
        }
        #region Style Classes
        /// <summary>
        /// Defaults are three visible label columns and no titles, so every row gets a generated
        /// title.
        /// </summary>
        public class RowLabelStyleParameters
        {
            private int _columnspan;
            public int ColumnSpan
            {
                get { return _columnspan; }
                set { _columnspan = value; }
            }
            private bool _visible;
            public bool Visible
            {
                get { return _visible; }
                set { _visible = value; }
            }
            private string[] _content;
            public string[] Content
            {
                get { return _content; }
                set { _content = value; }
            }
            private SolidColorBrush _back_colour;
            public SolidColorBrush BackColour
            {
                get { return _back_colour; }
                set { _back_colour = value; }
            }
            private SolidColorBrush _fore_colour;
            public SolidColorBrush ForeColour
            {
                get { return _fore_colour; }
                set { _fore_colour = value; }
            }
            private Thickness _margin;
            public Thickness Margin
            {
                get { return _margin; }
                set { _margin = value; }
            }
            public RowLabelStyleParameters()
            {
                ColumnSpan = 3;
                Visible = true;
                Content = new string[0];
                BackColour = Brushes.Transparent;
                Margin = new Thickness(1);
                ForeColour = Brushes.Black;
            }
        }
        /// <summary>
        /// In this code, GridLinesStyle uses BackColour and Margin for row backgrounds, while the
        /// text and block styles use only Margin from here.
        /// </summary>
        public class BarStyleParamaters
        {
            SolidColorBrush _back_colour;
            public SolidColorBrush BackColour
            {
                get { return _back_colour; }
                set { _back_colour = value; }
            }
            Thickness _margin;
            public Thickness Margin
            {
                get { return _margin; }
                set { _margin = value; }
            }
            public BarStyleParamaters()
            {
                BackColour = Brushes.Gray;
                Margin = new Thickness(1);
            }
        }
        /// <summary>
        /// Content is indexed by column, not by drawn label: with ContentInterval 3, the label at
        /// column 3 shows Content[3].
        /// </summary>
        public class TextBarStyleParamaters : BarStyleParamaters
        {
            private string[] _content;
            public string[] Content
            {
                get { return _content; }
                set { _content = value; }
            }
            private int _content_column_span;
            public int ContentColumnSpan
            {
                get { return _content_column_span; }
                set { _content_column_span = value; }
            }
            private SolidColorBrush _content_back_colour;
            public SolidColorBrush ContentBackColour
            {
                get { return _content_back_colour; }
                set { _content_back_colour = value; }
            }
            private SolidColorBrush _content_fore_colour;
            public SolidColorBrush ContentForeColour
            {
                get { return _content_fore_colour; }
                set { _content_fore_colour = value; }
            }
            private int _content_interval;
            public int ContentInterval
            {
                get { return _content_interval; }
                set { _content_interval = value; }
            }
            public TextBarStyleParamaters() : base()
            {
                Content = new string[0];
                ContentColumnSpan = 2;
                ContentBackColour = Brushes.White;
                ContentForeColour = Brushes.Black;
                ContentInterval = 1;
            }
        }
        /// <summary>
        /// BlockBackColour is the normal fill that deselection restores; BlockSelectedColour marks
        /// the one selected block.
        /// </summary>
        public class BlockBarStyleParameters : BarStyleParamaters
        {
            private SolidColorBrush _block_back_colour;
            public SolidColorBrush BlockBackColour
            {
                get { return _block_back_colour; }
                set { _block_back_colour = value; }
            }
            private SolidColorBrush _block_outline;
            public SolidColorBrush BlockOutline
            {
                get { return _block_outline; }
                set { _block_outline = value; }
            }
            private SolidColorBrush _block_selected_colour;
            public SolidColorBrush BlockSelectedColour
            {
                get { return _block_selected_colour; }
                set { _block_selected_colour = value; }
            }

            public BlockBarStyleParameters() : base()
            {
                BlockBackColour = Brushes.Green;
                BlockOutline = Brushes.White;
                BlockSelectedColour = Brushes.Red;
            }
        }
        /// <summary>
        /// Visible decides whether row background rectangles exist at all; highlighting the row
        /// background and clicks on a row outside its label depend on them.
        /// </summary>
        public class GridLinesStyleParameters : BarStyleParamaters
        {
            private bool _visible;
            public bool Visible
            {
                get { return _visible; }
                set { _visible = value; }
            }
            private bool _include_row_labels;
            public bool IncludeRowLabels
            {
                get { return _include_row_labels; }
                set { _include_row_labels = value; }
            }
            private bool _high_light_selected_row;
            public bool HighLightSelectedRow
            {
                get { return _high_light_selected_row; }
                set { _high_light_selected_row = value; }
            }
            private SolidColorBrush _high_light_selected_row_colour;
            public SolidColorBrush HighLightSelectedRowColour
            {
                get { return _high_light_selected_row_colour; }
                set { _high_light_selected_row_colour = value; }
            }
            public GridLinesStyleParameters()
                : base()
            {
                Visible = false;
                IncludeRowLabels = true;
                HighLightSelectedRow = false;
                HighLightSelectedRowColour = Brushes.DarkGray;
            }
        }
        #endregion
    }
}
