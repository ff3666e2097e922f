/*
 * Builds a horizontal row of numbered, clickable blocks inside a Panel that is placed in a
 * container the caller supplies. The blocks can be Buttons, Labels or PictureBoxes, and the bar
 * tracks at most one selected block. Draw must run before Show, Hide, ReDraw or any selection
 * call, because it creates the blocks, names each one after its index and wires up their Click and
 * MouseHover handlers. Later lookups find blocks by that name string. When the container is
 * resized, a precomputed table of widths picks a new block width and the bar is laid out again.
 * Hiding the selected block through UpdateBlocks can move the selection to a visible neighbour.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ValriRen.Utilities.UI.Drawing;
using System.Drawing;

namespace ValriRen.Utilities.UI
{
    public class BlockBar
    {
        /// <summary>
        /// One tooltip is shared by every block; the text for each block comes from _tool_tips by
        /// block index.
        /// </summary>
        private ToolTip _t = new ToolTip();

        /// <summary>
        /// Index of the selected block, or -1 when none is selected; IsABlockSelected compares
        /// against -1.
        /// </summary>
        private int _selected = -1;

        /// <summary>
        /// Holds the container passed to Draw and stays null until then, so Show and Hide need Draw
        /// to have run first.
        /// </summary>
        private Control _parent = null;

        private Panel _panel = new Panel();

        /// <summary>
        /// Tooltip text per block index, rebuilt with Count entries by each Draw.
        /// </summary>
        private string[] _tool_tips = new string[0];

        /// <summary>
        /// Table of candidate block widths, used to fit the bar when the container is resized.
        /// </summary>
        private PossibleWidthsGenerator _pwidths_generator = new PossibleWidthsGenerator();

        public Panel BackPanel { get { return _panel; } }

        public Size BlockSize { get; set; }
        /// <summary>
        /// Layout reads only Left (the gap between blocks), Top (the block offset) and Bottom
        /// (taken off the block height).
        /// </summary>
        public Sides Padding { get; set; }
        /// <summary>
        /// Draw creates this many blocks. ReDraw and the nearest-block searches also loop up to it,
        /// so they assume it matches the number of blocks the last Draw created.
        /// </summary>
        public int Count { get; set; }
        public Color BlockColour { get; set; }
        public Color SelectedColour { get; set; }
        public Color ForeColour { get; set; }
        /// <summary>
        /// Draw compares only the type's Name with Button, Label and PictureBox, so any other type
        /// creates no blocks.
        /// </summary>
        public Type BlockType { get; set; }
        public int MaximumBlockWidth { get; set; }
        public int MinimumBlockWidth { get; set; }
        /// <summary>
        /// Chooses which block becomes selected when UpdateBlocks hides the selected one.
        /// </summary>
        public AutoSelectionType AutoSelection { get; set; }

        public string Name { get { return _panel.Name; } set { _panel.Name = value; } }
        /// <summary>
        /// Stored in the panel's Tag and copied into BlockBarIndex of the Click event args.
        /// </summary>
        public int Index { get { return (int)_panel.Tag; } set { _panel.Tag = value; } }

        /// <summary>
        /// Passed as raise_event when UpdateBlocks moves the selection, so that move fires Click
        /// only when this is true.
        /// </summary>
        public bool AutoSelectionRaiseEvent { get; set; }

        public enum AutoSelectionType
        {
            GreaterThan,
            LessThan,
            None
        }

        /// <summary>
        /// For MouseOver, PreviousSelectedBlockIndex is always -1, and BlockBarName and
        /// BlockBarIndex are left at their defaults.
        /// </summary>
        public class BlockBarEventArgs : EventArgs
        {
            public int PreviousSelectedBlockIndex { get; set; }
            public int SelectedBlockIndex { get; set; }
            public string BlockBarName { get; set; }
            public int BlockBarIndex { get; set; }
            public BlockBarEventArgs() : base() { }
        }

        public delegate void BlockBarEventDelegate(object sender, BlockBarEventArgs e);

        /// <summary>
        /// Raised when the user clicks a block, and also when SelectBlock runs with raise_event
        /// true.
        /// </summary>
        public event BlockBarEventDelegate Click;
        /// <summary>
        /// Raised when the pointer hovers over a block, after that block's tooltip text has been
        /// assigned.
        /// </summary>
        public event BlockBarEventDelegate MouseOver;

        public BlockBar()
        {
            _BlockBar();
        }

        #region Constructor
        private void _BlockBar()
        {
            // Delays of one millisecond make the tooltip appear almost at once on hover.
            _t.InitialDelay = 1;
            _t.ReshowDelay = 1;

            // Index and _DoBlockClickedEvent unbox Tag as an int, so it needs an int value from
            // the start.
            _panel.Tag = -1;
            BlockSize = new Size(24, 24);
            Padding = new Sides(2, 2, 2, 2);
            Count = 24;
            BlockColour = Color.DarkGreen;
            SelectedColour = Color.Red;
            // By default the text colour equals the block's back colour until ForeColour is
            // changed.
            ForeColour = BlockColour;
            BlockType = typeof(Button);
            MaximumBlockWidth = 50;
            MinimumBlockWidth = 5;
            AutoSelection = AutoSelectionType.GreaterThan;
            AutoSelectionRaiseEvent = true;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Can be called again with another container: the panel is detached from the old one and
        /// its blocks are disposed before new ones are built.
        /// </summary>
        public void Draw(Control container)
        {
            _InitializeBar(container);
        }

        public void Show()
        {
            _parent.Visible = true;
        }

        public void Hide()
        {
            _parent.Visible = false;
        }

        public void ReDraw()
        {
            // Lays out the existing blocks again with the current sizes and colours, without
            // recreating them, and does not raise Click.
            _DrawBar(false);
        }

        #endregion

        #region Initialize
        private void _InitializeBar(Control parent)
        {
            // Detaches the panel from the previous container when Draw is called again.
            if (_parent != null)
            {
                if (_parent.Controls.Contains(_panel)) _parent.Controls.Remove(_panel);
            }

            // Loops backwards so that removing a control does not shift the indices still to be
            // visited; each old block loses its handlers and is disposed.
            for (int i = _panel.Controls.Count - 1; i >= 0; i--)
            {
                Control control = _panel.Controls[i];
                _panel.Controls.Remove(control);
                control.MouseHover -= new EventHandler(_b_MouseHover);
                control.Click -= new EventHandler(_b_Click);
                control.Dispose();
            }

            _parent = parent;
            _parent.Controls.Add(_panel);
            // The panel starts at the container's top-left corner and fills its client area until
            // _DrawBar sets its exact bar width.
            _panel.Location = new Point(0, 0);
            _panel.Size = _parent.ClientSize;
            
            _tool_tips = new string[Count];

            // Each block is named with its index string; GetBlock, _DrawBar and the selection
            // methods find blocks by that name.
            for (int i = 0; i < Count; i++)
            {
                if (BlockType.Name == typeof(Button).Name)
                {
                    Button block = new Button();
                    _panel.Controls.Add(block);
                    block.Name = i.ToString();
                }
                if (BlockType.Name == typeof(Label).Name)
                {
                    Label block = new Label();
                    _panel.Controls.Add(block);
                    block.Name = i.ToString();
                }
                if (BlockType.Name == typeof(PictureBox).Name)
                {
                    PictureBox block = new PictureBox();
                    _panel.Controls.Add(block);
                    block.Name = i.ToString();
                }
            }

            
            // The second pass stores the int index in Tag, which the click and hover handlers
            // unbox. It also hides each block until UpdateBlocks or SetAllBlocksVisible shows it,
            // and seeds the tooltip text with the index.
            for (int i = 0; i < Count; i++)
            {
                Control block = GetBlock(i);

                block.Name = i.ToString();
                block.Tag = i;
                block.Visible = false;

                block.MouseHover += new EventHandler(_b_MouseHover);
                block.Click += new EventHandler(_b_Click);

                _tool_tips[i] = i.ToString();
            }

            // Widths are generated once per Draw from the current settings, so later changes to
            // the width limits or padding take effect only at the next Draw.
            _pwidths_generator.BlockCount = Count;
            _pwidths_generator.MinimumBlockWidth = MinimumBlockWidth;
            _pwidths_generator.MaximumBlockWidth = MaximumBlockWidth;
            _pwidths_generator.PaddingBetweenBlocks = Padding.Left;
            _pwidths_generator.Generate();

            _panel.Visible = true;
            _DrawBar(false);

            _parent.Resize += new EventHandler(_parent_Resize);

            // Sets the container's height to the bar height plus 5 pixels and keeps its width;
            // because the Resize handler is already attached, a change in height refits the
            // widths.
            _parent.Size = new Size(_parent.Size.Width, _panel.Size.Height + 5);
        }

        private void _parent_Resize(object sender, EventArgs e)
        {
            int block_width, container_width;

            // The new width is applied only when FindClosest reports that all the generator's
            // settings are assigned.
            if (_pwidths_generator.FindClosest(_parent.ClientSize.Width, out block_width, out container_width))
            {
                BlockSize = new Size(block_width, BlockSize.Height);
                _DrawBar(false);
            }
        }
        #endregion

        public int GetSelectedBlock()
        {
            return _selected;
        }

        #region DrawBar
        /// <summary>
        /// Block i sits at (BlockSize.Width + Padding.Left) * i, so with 24-pixel blocks and a
        /// 2-pixel gap, block 3 starts at 78. The panel's width is that stride times Count minus
        /// one trailing gap, 26 * 24 - 2 = 622. Every block is first painted unselected, then the
        /// selection is repainted without raising Click.
        /// </summary>
        private void _DrawBar(bool raise_click_event)
        {
            _panel.ClientSize = new Size((BlockSize.Width + Padding.Left) * Count - Padding.Left, BlockSize.Height);

            for (int i = 0; i < Count; i++)
            {

                // Looks blocks up by name, so it expects blocks named 0 to Count-1 from the last
                // Draw.
                Control control = _panel.Controls[i.ToString()];

                _SetColours(control, false);
                control.Top = Padding.Top;
                control.Width = BlockSize.Width;
                control.Height = BlockSize.Height - Padding.Bottom;
                control.Left = (BlockSize.Width + Padding.Left) * i;
            }

            if (IsABlockSelected()) SelectBlock(_selected, false);
        }

        private void _SetColours(Control b, bool selected)
        {
            // ForeColour applies in both states; only the back colour changes with selection.
            b.ForeColor = ForeColour;
            Color back = BlockColour;
            if (selected) back = SelectedColour;
            b.BackColor = back;
        }
        #endregion

        #region Events
        private void _b_Click(object sender, EventArgs e)
        {
            _DoBlockClicked(sender);
        }

        /// <summary>
        /// PreviousSelectedBlockIndex is read before ClearSelected runs, so it reports the prior
        /// selection.
        /// </summary>
        private void _DoBlockClicked(object sender)
        {
            BlockBarEventArgs args = new BlockBarEventArgs();
            args.PreviousSelectedBlockIndex = _selected;

            ClearSelected();

            // sender is either the clicked block or, from SelectBlock, the block found by name;
            // either way its Tag holds the index set in Draw.
            Control b = (Control)sender;
            _selected = (int)b.Tag;

            args.SelectedBlockIndex = _selected;

            // Only this block is recoloured, because ClearSelected has already reset the previous
            // one.
            _SetColours(b, true);

            // SelectBlock with raise_event leaves setting the selection to this method, so Click
            // fires once.
            _DoBlockClickedEvent(sender, args);
        }

        private void _DoBlockClickedEvent(object sender, BlockBarEventArgs e)
        {
            // The bar's name and index are filled in only when a Click handler is attached.
            if (Click != null)
            {
                e.BlockBarName = _panel.Name;
                e.BlockBarIndex = (int)_panel.Tag;
                Click(sender, e);
            }
        }

        private void _b_MouseHover(object sender, EventArgs e)
        {
            _DisplayToolTip(sender);
        }

        private void _DisplayToolTip(object sender)
        {
            Control b = (Control)sender;
            int index = (int)b.Tag;
            // The text is set on every hover, so changes made through UpdateToolTips show the next
            // time the pointer rests on a block.
            _t.SetToolTip(b, _tool_tips[index]);

            BlockBarEventArgs args = new BlockBarEventArgs();
            args.PreviousSelectedBlockIndex = -1;
            args.SelectedBlockIndex = _selected;

            _DoMouseOver(sender, args);
        }

        private void _DoMouseOver(object sender, BlockBarEventArgs e)
        {
            if (MouseOver != null) MouseOver(sender, e);
        }

        #endregion

        /// <summary>
        /// Shows all Count blocks through UpdateBlocks, which also rechecks the selection.
        /// </summary>
        public void SetAllBlocksVisible()
        {
            bool[] vis = new bool[Count];
            for (int i = 0; i < vis.Length; i++)
            {
                vis[i] = true;
            }
            UpdateBlocks(vis);
        }

        #region Updates

        /// <summary>
        /// Entry i controls block i. Blocks past the array's length keep their visibility, and
        /// entries with no matching block are ignored. If the selected block ends up hidden, the
        /// selection is cleared and then moved according to AutoSelection, searching from the old
        /// index.
        /// </summary>
        public void UpdateBlocks(bool[] visible_blocks)
        {
            for (int i = 0; i < visible_blocks.Length; i++)
            {
                if (_panel.Controls.ContainsKey(i.ToString()))
                {
                    Control control = _panel.Controls[i.ToString()];
                    control.Visible = visible_blocks[i];
                }
            }

            if (IsABlockSelected())
            {
                Control selected_ctrl = GetBlock(_selected);

                if (!selected_ctrl.Visible)
                {
                    // The old index is saved first because ClearSelected resets _selected to -1.
                    int reference_block = _selected;
                    ClearSelected();

                    switch (AutoSelection)
                    {
                        case AutoSelectionType.GreaterThan:
                            SelectNearestBlockGreaterThan(reference_block, AutoSelectionRaiseEvent);
                            break;
                        case AutoSelectionType.LessThan:
                            SelectNearestBlockLessThan(reference_block, AutoSelectionRaiseEvent);
                            break;
                        case AutoSelectionType.None:
                            break;
                    }
                }
            }
        }

        public void UpdateToolTips(string[] text)
        {
            // Copies only when the array fits: shorter text replaces the first entries and leaves
            // the rest, and a longer array is ignored entirely.
            if (_tool_tips.Length >= text.Length) text.CopyTo(_tool_tips, 0);
        }

        #endregion

        #region Retrieval/Selection
        /// <summary>
        /// Returns null when no block has that name, for example before Draw or for an index
        /// outside 0 to Count-1.
        /// </summary>
        public Control GetBlock(int index)
        {
            Control block = null;

            if (_panel.Controls.ContainsKey(index.ToString()))
            {
                block = _panel.Controls[index.ToString()];

            }

            return block;
        }

        public void SelectBlock(int index)
        {
            SelectBlock(index, true);
        }

        public bool IsABlockSelected()
        {
            return _selected != -1;
        }

        /// <summary>
        /// An index with no matching block leaves the selection unchanged. With raise_event, the
        /// click path records the previous index and fires Click; otherwise the selection changes
        /// silently.
        /// </summary>
        public void SelectBlock (int index, bool raise_event)
        {
            if (_panel.Controls.ContainsKey(index.ToString()))
            {
                Control b = _panel.Controls[index.ToString()];

                if (raise_event)
                {
                    _DoBlockClicked(b);
                }
                else
                {
                    ClearSelected();

                    _selected = index;

                    _SetColours(b, true);
                }
            }
        }

        /// <summary>
        /// Returns false when index names no block or no visible block exists at or above it. For
        /// example, with block 3 hidden and block 4 visible, index 3 selects block 4.
        /// </summary>
        public bool SelectNearestBlockGreaterThan(int index, bool raise_event)
        {
            bool block_found = false;

            if (_panel.Controls.ContainsKey(index.ToString()))
            {
                Control control = _panel.Controls[index.ToString()];

                if (control.Visible)
                {
                    SelectBlock(index, raise_event);
                    block_found = true;
                }
                else
                {
                    for (int i = index + 1; i < Count; i++)
                    {
                        control = _panel.Controls[i.ToString()];
                        if (control.Visible)
                        {
                            SelectBlock(i, raise_event);
                            block_found = true;
                            break;
                        }
                    }
                }
            }

            return block_found;
        }

        /// <summary>
        /// Mirrors the upward search and scans down to block 0. For example, with block 3 hidden
        /// and block 2 visible, index 3 selects block 2.
        /// </summary>
        public bool SelectNearestBlockLessThan(int index, bool raise_event)
        {
            bool block_found = false;

            if (_panel.Controls.ContainsKey(index.ToString()))
            {
                Control control = _panel.Controls[index.ToString()];

                if (control.Visible)
                {
                    SelectBlock(index, raise_event);
                    block_found = true;
                }
                else
                {
                    for (int i = index - 1; i >= 0; i--)
                    {
                        control = _panel.Controls[i.ToString()];
                        if (control.Visible)
                        {
                            SelectBlock(i, raise_event);
                            block_found = true;
                            break;
                        }
                    }
                }
            }

            return block_found;
        }

        /// <summary>
        /// Restores the unselected colour of the current block and sets the index back to -1; it
        /// does nothing when no block is selected.
        /// </summary>
        public void ClearSelected()
        {
            if (IsABlockSelected())
            {
                Control b = _panel.Controls[_selected.ToString()];
                _SetColours(b, false);
                _selected = -1;
            }
        }

        #endregion

        #region Possible Widths Generator
        /// <summary>
        /// Precomputes pairs of a block width and the total bar width it produces, so a resize can
        /// look up a width instead of computing one.
        /// </summary>
        private class PossibleWidthsGenerator
        {
            public int PaddingBetweenBlocks { get; set; }
            public int BlockCount { get; set; }
            public int MinimumBlockWidth { get; set; }
            public int MaximumBlockWidth { get; set; }

            private int[] _all_possible_block_widths = new int[0];
            private int[] _all_possible_container_widths = new int[0];

            public PossibleWidthsGenerator()
            {
                // -1 marks a setting as not yet assigned, and _ValidatePrequsites refuses to
                // proceed while any of the four is -1.
                PaddingBetweenBlocks = -1;
                BlockCount = -1;
                MinimumBlockWidth = -1;
                MaximumBlockWidth = -1;
            }

            private bool _ValidatePrequsites()
            {
                bool validated = true;

                if (PaddingBetweenBlocks == -1 ||
                    BlockCount == -1 ||
                    MinimumBlockWidth == -1 ||
                    MaximumBlockWidth == -1)
                {
                    validated = false;
                }

                return validated;
            }

            /// <summary>
            /// Builds the table only when all four settings have been assigned.
            /// </summary>
            public bool Generate()
            {
                bool validated = false;

                if (_ValidatePrequsites())
                {
                    _Generate();
                }

                return validated;
            }

            /// <summary>
            /// Because block_width is incremented before use, entries start at MinimumBlockWidth +
            /// 1 and end at MaximumBlockWidth; each bar width is (width + padding) * count -
            /// padding. With the defaults 5, 50, 2 and 24, indices 0 to 44 hold widths 6 (bar 190)
            /// to 50 (bar 1246), and the rest stay 0.
            /// </summary>
            private void _Generate()
            {
                int padding = PaddingBetweenBlocks;
                int count = BlockCount;
                int min = MinimumBlockWidth;
                int max = MaximumBlockWidth;

                _all_possible_container_widths = new int[3000];
                _all_possible_block_widths = new int[_all_possible_container_widths.Length];
                
                int block_width = min;

                for (int i = 0; i < _all_possible_container_widths.Length; i++)
                {
                    block_width++;
                    if (block_width > max) break;

                    _all_possible_container_widths[i] = (block_width + padding) * count - padding;
                    _all_possible_block_widths[i] = block_width;
                }
            }

            /// <summary>
            /// Scans in order of increasing width and keeps the widest entry whose bar is narrower
            /// than the request. With the defaults, a request of 200 gives width 6 (bar 190), since
            /// width 7 needs 214. If even the first entry is too wide, it is used anyway, so a
            /// request of 100 also gives 6. For positive requests, zero-filled trailing entries
            /// never win, since their difference is never smaller.
            /// </summary>
            public bool FindClosest(int requested_container_width, out int block_width, out int container_width)
            {
                block_width = -1;
                container_width = -1;

                bool validated = _ValidatePrequsites();

                if (validated)
                {
                    int min_diff = int.MaxValue;
                    int chosen_container_width = -1;

                    for (int i = 0; i < _all_possible_container_widths.Length; i++)
                    {
                        int diff = requested_container_width - _all_possible_container_widths[i];

                        if (diff > 0)
                        {
                            if (diff < min_diff)
                            {
                                min_diff = diff;
                                chosen_container_width = _all_possible_container_widths[i];
                                block_width = _all_possible_block_widths[i];
                            }
                        }
                        else
                        {
                            // When the first or last entry is the one that fails to fit, it is
                            // taken; in between, the narrower entry found earlier stays chosen.
                            if (i == 0 || i == _all_possible_container_widths.Length - 1)
                            {
                                chosen_container_width = _all_possible_container_widths[i];
                                block_width = _all_possible_block_widths[i];
                            }
                            break;
                        }
                    }

                    container_width = chosen_container_width;
                }

                return validated;
            }
        }

        #endregion
    }
}
