/*
 * Lets the user build a video clip filename from an ordered list of attributes in a three-column
 * grid, and shows a live preview of the result. The constructor fills the grid from the
 * substitution handler's attribute list. When the form is shown, the caller's Selections, or the
 * handler's defaults if there are none, are checked and moved to the top in order. Each row
 * carries a RowDetails object whose Tag is the tag that row contributes; rows with choices keep a
 * key-to-tag map behind a dropdown. Checkbox, dropdown, move, add and delete actions rebuild the
 * preview by reading the checked rows from top to bottom, and Ok writes those rows back into
 * Selections.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using static ValriRen.Server.Divis.DivisHighLevelAPI;

namespace ValriRen.WPF.UI.ClipOutput
{
    /// <summary>
    /// Modal editor window. Selections can be set before the form is shown, and it is replaced with
    /// the checked rows when Ok succeeds.
    /// </summary>
    public class FormDisplay : Form
    {
        /// <summary>
        /// Supplies the attribute list, the default selections, the custom-text and space tags, and
        /// the substitution that turns tags into preview text.
        /// </summary>
        SubstitutionHandler _sh = new SubstitutionHandler();

        /// <summary>
        /// Column names used for every cell lookup; they must match the Name values given to the
        /// columns in CreateDataGrid.
        /// </summary>
        private const string COLUMN_NAME_CHECKBOX = "checkbox";
        private const string COLUMN_NAME_ATTRIBUTE = "attribute";
        private const string COLUMN_NAME_BUTTON = "button";

        /// <summary>
        /// Sample bookmark used only to render the preview label; its fixed camera, site and notes
        /// and a two-hour span starting now feed DoSubstitutions.
        /// </summary>
        VideoClipBuilder.Common.BookmarkDetails _bmtest = new VideoClipBuilder.Common.BookmarkDetails();

        private System.ComponentModel.IContainer components = null;

        private DataGridView dataGridView1;
        private Button buttonMoveUp;
        private Button buttonMoveDown;
        private Button buttonDelete;
        private Button buttonAddText;
        private Button buttonAddSpace;
        private Button button1;
        private Label label1;
        private Label label2;
        private Label labelFinal;
        private Button button2;
        private Button buttonRestoreDefault;

        /// <summary>
        /// Ordered pairs of tag and custom text; read in Shown to fill the grid and replaced by
        /// GetSelections on Ok.
        /// </summary>
        public List<string[]> Selections { get; set; }

        public FormDisplay()
        {
            // The designer controls must exist before CreateDataGrid adds columns and handlers to
            // dataGridView1, and the columns must exist before any row is added.
            InitializeComponent();
            CreateDataGrid(dataGridView1);
            AddStandardRowInformation();

            this.Shown += new EventHandler(FormDisplay_Shown);

            _bmtest.CameraName = "Office Cam";
            _bmtest.CameraNumber = 1;
            _bmtest.ConnectionInformation = new ConnectionParameters();
            _bmtest.ConnectionInformation.SiteName = "Main Building";
            _bmtest.ID = "3jf94hfe";
            _bmtest.Notes = "The incident of interest.";
            _bmtest.StartDate = DateTime.Now;
            _bmtest.EndDate = DateTime.Now.AddHours(2);
        }

        /// <summary>
        /// Adds one row per handler attribute, then gives every row that kept its dropdown a
        /// default choice. The first item is selected, and the row's Tag switches from the parent
        /// tag to the tag mapped to that item. Rows whose tag lacked "_expand" hold a text box cell
        /// instead and are skipped by the type check.
        /// </summary>
        void AddStandardRowInformation()
        {
            List<string[]> atts = _sh.GetAtrributes();

            foreach (string[] attribute in atts)
                AddRow(attribute);

            for (int i = 0; i < dataGridView1.Rows.Count; i++ )
            {
                if (dataGridView1[COLUMN_NAME_BUTTON, i].GetType() == typeof(System.Windows.Forms.DataGridViewComboBoxCell))
                {
                    if (((System.Windows.Forms.DataGridViewComboBoxCell)dataGridView1[COLUMN_NAME_BUTTON, i]).Value == null)
                    {
                        ((System.Windows.Forms.DataGridViewComboBoxCell)dataGridView1[COLUMN_NAME_BUTTON, i]).Value = ((System.Windows.Forms.DataGridViewComboBoxCell)dataGridView1[COLUMN_NAME_BUTTON, i]).Items[0];

                        RowDetails r = (RowDetails)dataGridView1.Rows[i].Tag;

                        r.Tag = r.ExpandedItems[(String)((System.Windows.Forms.DataGridViewComboBoxCell)dataGridView1[COLUMN_NAME_BUTTON, i]).Items[0]];
                    }
                }
            }

        }

        /// <summary>
        /// Runs on Shown rather than in the constructor so that Selections assigned after
        /// construction are used; a null or empty list falls back to the handler's defaults.
        /// </summary>
        void FormDisplay_Shown(object sender, EventArgs e)
        {
            if (this.Selections == null)
                this.Selections = new List<string[]>();

            if (this.Selections.Count == 0)
                Selections = _sh.GetDefaultSelections();

            DisplaySelectionsToGrid(Selections);
        }

        /// <summary>
        /// Arrays with fewer than two elements are ignored. Two elements give name and tag, as an
        /// unchecked row appended at the end. A third element is passed on as the selection flag,
        /// or as the mapped tag for a child item. A fourth is the insert index, which becomes -1
        /// (append) when missing or not an integer. Example: {"A","t","True","2"} inserts a checked
        /// row at index 2.
        /// </summary>
        void AddRow(string[] attribute)
        {
            if (attribute.Length >= 2)
            {
                if (attribute.Length < 3)
                    AddRow(attribute[0], attribute[1]);
                if (attribute.Length >= 3)
                {
                    int i = -1;
                    if (attribute.Length > 3)
                        if (!int.TryParse(attribute[3], out i))
                            i = -1;

                    AddRow(attribute[0], attribute[1], attribute[2], i);
                }
            }
        }

        private void AddRow(string name, string tag)
        {
            AddRow(name, tag, false.ToString(), -1);
        }

        /// <summary>
        /// If no row's current Tag equals name, creates a row and returns its index. Otherwise the
        /// entry becomes a child of that row: tag is added to its dropdown and mapped to s_selected
        /// in ExpandedItems, and the existing index is returned. A parent row must therefore be
        /// added before its children, whose name equals the parent's tag.
        /// </summary>
        private int AddRow(string name, string tag, string s_selected, int index)
        {
            int row = -1;
            if (!TagExists(dataGridView1, name, out row, false, 0))
            {
                bool selected = false;
                // A value other than "True" or "False" leaves selected false, because TryParse
                // writes false on failure.
                bool.TryParse(s_selected, out selected);

                // Index -1 or anything past Count appends; Count itself is allowed and also lands
                // at the end.
                if ((index < 0) || (index > dataGridView1.Rows.Count))                
                    row = dataGridView1.Rows.Add(selected, name);
                else
                {
                    dataGridView1.Rows.Insert(index, selected, name);
                    row = index;
                }

                dataGridView1.Rows[row].Cells[COLUMN_NAME_CHECKBOX].ReadOnly = false;
                // Only the custom-text row lets the user type in the attribute cell; that text
                // becomes its part of the filename.
                dataGridView1.Rows[row].Cells[COLUMN_NAME_ATTRIBUTE].ReadOnly = (tag == _sh.GetCustomTextTag()) ? false : true;

                RowDetails r = new RowDetails();

                // Rows tagged "_expand" keep the column's dropdown cell so children can be added
                // to it; every other row gets a read-only text cell, so no dropdown shows.
                if (tag.Contains("_expand")) { }
                else
                {
                    dataGridView1.Rows[row].Cells[COLUMN_NAME_BUTTON] = CreateComboboxCoverCell();
                    dataGridView1.Rows[row].Cells[COLUMN_NAME_BUTTON].ReadOnly = true;
                }

                r.Tag = tag;
                dataGridView1.Rows[row].Tag = r;
            }
            else
            {
                ((System.Windows.Forms.DataGridViewComboBoxCell)dataGridView1[COLUMN_NAME_BUTTON, row]).Items.Add(tag);

                ((RowDetails)dataGridView1.Rows[row].Tag).ExpandedItems.Add(tag, s_selected);
            }

            return row;
        }

        /// <summary>
        /// Plain text cell placed over the dropdown column for rows without choices.
        /// </summary>
        private DataGridViewTextBoxCell CreateComboboxCoverCell()
        {
            DataGridViewTextBoxCell c = new DataGridViewTextBoxCell();
            return c;
        }

        /// <summary>
        /// Returns one string per row, in grid order, of the form "$tag$". With get_expandedtags,
        /// each mapped child tag is appended as " $child$", so a search can match a parent row by
        /// any of its choices. Example: Tag "a" with children mapping to "b" and "c" gives "$a$ $b$
        /// $c$".
        /// </summary>
        private List<string> GetTags(DataGridView grid, bool get_expandedtags)
        {
            List<string> tags = new List<string>();

            for (int i = 0; i < grid.Rows.Count; i++)
            {
                string row_tag = "$" + ((RowDetails)dataGridView1.Rows[i].Tag).Tag + "$";

                if (get_expandedtags)
                    if (((RowDetails)dataGridView1.Rows[i].Tag).ExpandedItems.Count > 0)
                        foreach (string expanded_tag in ((RowDetails)dataGridView1.Rows[i].Tag).ExpandedItems.Values)
                            row_tag += " $" + expanded_tag + "$";

                tags.Add(row_tag);
            }

            return tags;
        }

        /// <summary>
        /// Finds the row whose tag string contains "$tag$", passing over the first skip matches;
        /// returns false with row -1 when there are too few matches. Example: with space rows at 3
        /// and 7, skip 1 returns row 7. The delimiters keep "a" from matching inside "$ab$".
        /// </summary>
        private bool TagExists(DataGridView grid, string tag, out int row, bool get_expandedtags, int skip)
        {
            int count = 0;

            List<string> tags = GetTags(grid, get_expandedtags);

            row = -1;
            bool exists = false;
            for (int i = 0; i < tags.Count; i++)
            {
                if (tags[i].Contains("$" + tag + "$"))
                {
                    if (count == skip)
                    {
                        exists = true;
                        row = i;

                        break;
                    }

                    count++;
                }
            }

            return exists;
        }

        /// <summary>
        /// Single selection means GetSelectedRow's first selected row is the only one, and full-row
        /// selection lets a dropdown change find its row through SelectedRows.
        /// </summary>
        private void CreateDataGrid(DataGridView grid)
        {
            grid.MultiSelect = false;
            grid.RowHeadersVisible = false;
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid.CurrentCellDirtyStateChanged += new EventHandler(grid_CurrentCellDirtyStateChanged);
            grid.CellValueChanged += new DataGridViewCellEventHandler(grid_CellValueChanged);
            grid.EditingControlShowing += new DataGridViewEditingControlShowingEventHandler(grid_EditingControlShowing);
            grid.CellValidating += new DataGridViewCellValidatingEventHandler(grid_CellValidating);

            DataGridViewCheckBoxColumn colCheck = new DataGridViewCheckBoxColumn();
            colCheck.HeaderText = "Include";
            colCheck.Name = COLUMN_NAME_CHECKBOX;
            colCheck.Width = 60;
            grid.Columns.Add(colCheck);
            
            DataGridViewTextBoxColumn colAtt = new DataGridViewTextBoxColumn();
            colAtt.HeaderText = "Attribute";
            colAtt.Name = COLUMN_NAME_ATTRIBUTE;
            colAtt.Width = 150;
            grid.Columns.Add(colAtt);

            DataGridViewComboBoxColumn colbtn = new DataGridViewComboBoxColumn();
            colbtn.HeaderText = string.Empty;
            colbtn.Name = COLUMN_NAME_BUTTON;
            colbtn.Width = 150;
            grid.Columns.Add(colbtn);
        }

        /// <summary>
        /// Rejects custom text that the parsing utility reports as containing restricted
        /// characters; cancelling keeps the user in the cell until the text is corrected. Other
        /// rows and columns pass unchecked.
        /// </summary>
        void grid_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            if (((RowDetails)dataGridView1.Rows[e.RowIndex].Tag).Tag == _sh.GetCustomTextTag())
            {
                if (dataGridView1.Columns[e.ColumnIndex].Name == COLUMN_NAME_ATTRIBUTE)
                {
                    e.Cancel = ValriRen.Utilities.StringManipulation.Parsing.DataParsing.HasRestrictedPathAndFilenameCharacters(e.FormattedValue.ToString());
                if (e.Cancel)
                    MessageBox.Show("Illegal character in custom text. Only Alphanumeric allowed.");
                }
            }
        }

        /// <summary>
        /// The editing control can be shown again for later edits, so removing the handler before
        /// adding it keeps a single subscription; removing one that was never added does nothing.
        /// </summary>
        void grid_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            if (e.Control != null)
                if (e.Control.GetType() == typeof(System.Windows.Forms.DataGridViewComboBoxEditingControl))
                {
                    ((System.Windows.Forms.DataGridViewComboBoxEditingControl)e.Control).SelectedIndexChanged -= new EventHandler(FormDisplay_SelectedIndexChanged);

                    ((System.Windows.Forms.DataGridViewComboBoxEditingControl)e.Control).SelectedIndexChanged += new EventHandler(FormDisplay_SelectedIndexChanged);
                }
        }

        /// <summary>
        /// Maps the chosen dropdown key through ExpandedItems to its tag, makes that the row's Tag,
        /// and refreshes the preview. Nothing happens if no row is selected or no item is chosen.
        /// </summary>
        void FormDisplay_SelectedIndexChanged(object sender, EventArgs e)
        {
            int r = GetSelectedRow(dataGridView1);

            if ((r < 0) || (((System.Windows.Forms.DataGridViewComboBoxEditingControl)sender).SelectedIndex < 0))
                return;

            RowDetails rd = ((RowDetails)dataGridView1.Rows[r].Tag);

            rd.Tag = rd.ExpandedItems[(String)((System.Windows.Forms.DataGridViewComboBoxEditingControl)sender).Items[((System.Windows.Forms.DataGridViewComboBoxEditingControl)sender).SelectedIndex]];

            DisplaySelections(GetSelections());
        }

        void grid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            DisplaySelections(GetSelections());
        }

        /// <summary>
        /// Commits checkbox and dropdown edits at once, so CellValueChanged fires and the preview
        /// updates without the user leaving the cell.
        /// </summary>
        void grid_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            if (dataGridView1.IsCurrentCellDirty)
                dataGridView1.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }

        private void grid_CellMouseUp(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.ColumnIndex == 0)
                DisplaySelections(GetSelections());
        }

        /// <summary>
        /// Builds pairs for the checked rows in grid order: the row's current Tag, plus the typed
        /// text for custom-text rows only, and an empty string for all others. The checkbox value
        /// is cast to bool, which AddRow supplies when it inserts the row.
        /// </summary>
        private List<string[]> GetSelections()
        {
            List<string[]> s = new List<string[]>();

            for (int i = 0; i < dataGridView1.Rows.Count; i++)
            {
                if ((bool)dataGridView1.Rows[i].Cells[COLUMN_NAME_CHECKBOX].Value)
                {
                    string[] array = new string[2];
                    array[1] = string.Empty;
                    array[0] = ((RowDetails)dataGridView1.Rows[i].Tag).Tag;
                    
                    if (array[0] == _sh.GetCustomTextTag())
                        array[1] = (string)dataGridView1.Rows[i].Cells[COLUMN_NAME_ATTRIBUTE].Value;

                    s.Add(array);
                }
            }

            return s;
        }

        /// <summary>
        /// Concatenates each pair's custom text, or its tag when the text is empty, then runs the
        /// handler's substitutions against the sample bookmark and appends the extension of its
        /// default video filename. A custom-text row left blank contributes its tag instead.
        /// </summary>
        private void DisplaySelections(List<string[]> selections)
        {
            labelFinal.Text = string.Empty;

            foreach (string[] s in selections)
                labelFinal.Text += (string.IsNullOrEmpty(s[1])) ? s[0] : s[1];

            labelFinal.Text = _sh.DoSubstitutions(labelFinal.Text, _bmtest) + System.IO.Path.GetExtension(_bmtest.GetDefaulVideoFileName());
        }

        /// <summary>
        /// Works in two passes. First, one extra custom-text row is added for each custom-text
        /// selection and one space row for each space selection, so every selection has a row of
        /// its own. Then each selection is checked, given its text or dropdown choice, and moved to
        /// index i, so the checked rows end up at the top in selection order.
        /// </summary>
        private void DisplaySelectionsToGrid(List<string[]> selections)
        {
            for (int z = 0; z < selections.Count; z++ )
            {
                if(selections[z][0] == _sh.GetCustomTextTag())
                    AddRow(_sh.GetCustomTextAttribute());

                if(selections[z][0] == _sh.GetSpaceTag())
                    AddRow(_sh.GetSpaceAttribute());
            }
                
            int spaceCount = 0;
            int customTextCount = 0;
            for (int i = 0; i < selections.Count; i++)
            {
                int row = -1;
                bool exists = false;

                // Repeated spaces and custom texts use running counts to pick the next unused row.
                // Rows already placed sit above index i, so the number of earlier matches equals
                // the number to skip. Example: the second space selection skips the space already
                // moved up and takes the next one.
                if (selections[i][0] == _sh.GetSpaceTag())
                    exists = TagExists(dataGridView1, selections[i][0], out row, true, spaceCount);
                else if (selections[i][0] == _sh.GetCustomTextTag())
                    exists = TagExists(dataGridView1, selections[i][0], out row, true, customTextCount);
                else
                    exists = TagExists(dataGridView1, selections[i][0], out row, true, 0);

                if (exists)
                {
                    if (selections[i][0] == _sh.GetSpaceTag())
                        spaceCount++;

                    dataGridView1.Rows[row].Cells[COLUMN_NAME_CHECKBOX].Value = true;

                    if (selections[i][0] == _sh.GetCustomTextTag())
                    {
                        customTextCount++;
                        dataGridView1.Rows[row].Cells[COLUMN_NAME_ATTRIBUTE].Value = selections[i][1];
                    }
                    else
                    {
                        RowDetails r = (RowDetails)dataGridView1.Rows[row].Tag;
                        // For rows with choices, the selection holds a child tag; the key mapped
                        // to it is shown in the dropdown, and the tag becomes the row's Tag.
                        foreach (string key in r.ExpandedItems.Keys)
                        {
                            if (selections[i][0] == r.ExpandedItems[key])
                            {
                                dataGridView1.Rows[row].Cells[COLUMN_NAME_BUTTON].Value = key;
                                r.Tag =selections[i][0];
                                break;
                            }
                        }
                    }

                    MoveRow(row, i, true);
                }
            }
        }

        private void buttonMoveUp_Click(object sender, EventArgs e)
        {
            int row = GetSelectedRow(dataGridView1);
            MoveRow(row, -1, false);
            DisplaySelections(GetSelections());
        }

        /// <summary>
        /// Moves a row by removing it and re-adding it at row + direction, then reattaches the
        /// original RowDetails and rebuilds its dropdown, because the new row starts without them.
        /// When abolute is true, direction is a target index turned into an offset: moving row 5 to
        /// index 1 gives direction -4. A row of -1, or a target outside the grid, does nothing.
        /// </summary>
        private void MoveRow(int row, int direction, bool abolute)
        {
            if (abolute)
            {
                direction -= row;                
            }

            // Bounds are checked against the count before removal. Inserting at row + direction
            // after the removal gives a swap: moving c down in a,b,c,d yields a,b,d,c.
            if (!((row < 0) || (row + direction <= -1) || (row + direction >= dataGridView1.Rows.Count)))
            {
                bool selection = (bool)dataGridView1.Rows[row].Cells[COLUMN_NAME_CHECKBOX].Value;
                string attribute = (string)dataGridView1.Rows[row].Cells[COLUMN_NAME_ATTRIBUTE].Value;
                RowDetails rd = (RowDetails)dataGridView1.Rows[row].Tag;

                dataGridView1.Rows.RemoveAt(row);
                // The attribute text is passed as the name so custom text survives the move; the
                // RowDetails that AddRow creates is replaced on the next line.
                int newrow = AddRow(attribute, rd.Tag, selection.ToString(), row + direction);

                dataGridView1.Rows[newrow].Tag = rd;


                string expand = string.Empty;

                // After the default choice is made, a row with choices no longer has an "_expand"
                // tag, so AddRow gave it a text cell. A new dropdown is built with all keys, and
                // the key whose tag is current is selected.
                if (rd.ExpandedItems.Count > 0)
                {
                    dataGridView1.Rows[newrow].Cells[COLUMN_NAME_BUTTON] = new DataGridViewComboBoxCell();
                    dataGridView1.Rows[newrow].Cells[COLUMN_NAME_BUTTON].ReadOnly = false;

                    foreach (string key in rd.ExpandedItems.Keys)
                    {
                        ((DataGridViewComboBoxCell)dataGridView1.Rows[newrow].Cells[COLUMN_NAME_BUTTON]).Items.Add(key);

                        if (rd.Tag == rd.ExpandedItems[key])
                            expand = key;
                    }

                    ((DataGridViewComboBoxCell)dataGridView1.Rows[newrow].Cells[COLUMN_NAME_BUTTON]).Value = expand;
                }
                else
                {
                    dataGridView1.Rows[newrow].Cells[COLUMN_NAME_BUTTON] = CreateComboboxCoverCell();
                    dataGridView1.Rows[newrow].Cells[COLUMN_NAME_BUTTON].ReadOnly = true;
                }

                // Keeps the moved row selected so that repeated Move Up or Move Down clicks act on
                // the same row.
                dataGridView1.Rows[newrow].Selected = true;
            }            
        }

        /// <summary>
        /// Returns -1 when no row is selected.
        /// </summary>
        private int GetSelectedRow(DataGridView grid)
        {
            int row = -1;
            if (grid.SelectedRows.Count > 0)
                row = grid.SelectedRows[0].Index;

            return row;
        }

        private void buttonMoveDown_Click(object sender, EventArgs e)
        {
            int row = GetSelectedRow(dataGridView1);
            MoveRow(row, 1, false);
            DisplaySelections(GetSelections());
        }

        private void buttonAddText_Click(object sender, EventArgs e)
        {
            AddRow(_sh.GetCustomTextAttribute());
        }

        /// <summary>
        /// Only custom-text and space rows can be removed; other rows stay and are left out of the
        /// filename by unchecking them.
        /// </summary>
        private void buttonDelete_Click(object sender, EventArgs e)
        {
            int row = GetSelectedRow(dataGridView1);
            if (row > -1)
            {
                bool selection = (bool)dataGridView1.Rows[row].Cells[COLUMN_NAME_CHECKBOX].Value;
                string attribute = (string)dataGridView1.Rows[row].Cells[COLUMN_NAME_ATTRIBUTE].Value;
                string tag = ((RowDetails)dataGridView1.Rows[row].Tag).Tag;

                if ((tag == _sh.GetCustomTextTag()) || (tag == _sh.GetSpaceTag()))
                {
                    dataGridView1.Rows.RemoveAt(row);
                    DisplaySelections(GetSelections());
                }
                else
                    MessageBox.Show("Can only delete custom text or space," + Environment.NewLine + "uncheck include if you do not want this row.");
            }
        }

        private void buttonAddSpace_Click(object sender, EventArgs e)
        {
            AddRow(_sh.GetSpaceAttribute());
        }

        /// <summary>
        /// With no rows checked, the user must confirm, and Selections becomes an empty list.
        /// Otherwise a preview longer than 200 characters, extension included, is refused. Setting
        /// DialogResult closes the form when it is shown with ShowDialog.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            List<string[]> s = GetSelections();
            if(s.Count==0)
            {
                if (MessageBox.Show("No options are selected." + Environment.NewLine + "The default filename will be used.", "Confirm", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.OK)
                {
                    this.Selections = GetSelections();
                    this.DialogResult = DialogResult.OK;
                }
            }
            else 
            {
                if (this.labelFinal.Text.Length > 200)
                {
                    MessageBox.Show("Filename is too long. Remove or shorten your options.");
                }
                else
                {
                    this.Selections = GetSelections();
                    this.DialogResult = DialogResult.OK;
                }
            }
        }

        private void button2_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Rebuilds every row from the handler and applies the default selections, discarding added
        /// rows and typed custom text.
        /// </summary>
        private void buttonRestoreDefault_Click(object sender, EventArgs e)
        {
            dataGridView1.Rows.Clear();          
            AddStandardRowInformation();
            DisplaySelectionsToGrid(_sh.GetDefaultSelections());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and places the controls and wires the button Click handlers; the grid's own
        /// events and columns are set up afterwards in CreateDataGrid.
        /// </summary>
        private void InitializeComponent()
        {
            DataGridViewCellStyle columnHeadersStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle defaultStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle rowHeadersStyle = new DataGridViewCellStyle();
            this.dataGridView1 = new DataGridView();
            this.buttonMoveUp = new Button();
            this.buttonMoveDown = new Button();
            this.buttonDelete = new Button();
            this.buttonAddText = new Button();
            this.buttonAddSpace = new Button();
            this.button1 = new Button();
            this.label1 = new Label();
            this.label2 = new Label();
            this.labelFinal = new Label();
            this.button2 = new Button();
            this.buttonRestoreDefault = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            columnHeadersStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            columnHeadersStyle.BackColor = SystemColors.Control;
            columnHeadersStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            columnHeadersStyle.ForeColor = SystemColors.WindowText;
            columnHeadersStyle.SelectionBackColor = SystemColors.Highlight;
            columnHeadersStyle.SelectionForeColor = SystemColors.HighlightText;
            columnHeadersStyle.WrapMode = DataGridViewTriState.True;
            this.dataGridView1.ColumnHeadersDefaultCellStyle = columnHeadersStyle;
            this.dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            defaultStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            defaultStyle.BackColor = SystemColors.Window;
            defaultStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            defaultStyle.ForeColor = SystemColors.ControlText;
            defaultStyle.SelectionBackColor = SystemColors.Highlight;
            defaultStyle.SelectionForeColor = SystemColors.HighlightText;
            defaultStyle.WrapMode = DataGridViewTriState.False;
            this.dataGridView1.DefaultCellStyle = defaultStyle;
            this.dataGridView1.Location = new Point(11, 24);
            this.dataGridView1.Name = "dataGridView1";
            rowHeadersStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            rowHeadersStyle.BackColor = SystemColors.Control;
            rowHeadersStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            rowHeadersStyle.ForeColor = SystemColors.WindowText;
            rowHeadersStyle.SelectionBackColor = SystemColors.Highlight;
            rowHeadersStyle.SelectionForeColor = SystemColors.HighlightText;
            rowHeadersStyle.WrapMode = DataGridViewTriState.True;
            this.dataGridView1.RowHeadersDefaultCellStyle = rowHeadersStyle;
            this.dataGridView1.Size = new Size(420, 347);
            this.dataGridView1.TabIndex = 0;
            // 
            // buttonMoveUp
            // 
            this.buttonMoveUp.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonMoveUp.Location = new Point(436, 25);
            this.buttonMoveUp.Name = "buttonMoveUp";
            this.buttonMoveUp.Size = new Size(79, 27);
            this.buttonMoveUp.TabIndex = 1;
            this.buttonMoveUp.Text = "Move Up";
            this.buttonMoveUp.UseVisualStyleBackColor = true;
            this.buttonMoveUp.Click += new EventHandler(this.buttonMoveUp_Click);
            // 
            // buttonMoveDown
            // 
            this.buttonMoveDown.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonMoveDown.Location = new Point(436, 58);
            this.buttonMoveDown.Name = "buttonMoveDown";
            this.buttonMoveDown.Size = new Size(79, 27);
            this.buttonMoveDown.TabIndex = 2;
            this.buttonMoveDown.Text = "Move Down";
            this.buttonMoveDown.UseVisualStyleBackColor = true;
            this.buttonMoveDown.Click += new EventHandler(this.buttonMoveDown_Click);
            // 
            // buttonDelete
            // 
            this.buttonDelete.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonDelete.Location = new Point(437, 156);
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.Size = new Size(79, 27);
            this.buttonDelete.TabIndex = 3;
            this.buttonDelete.Text = "Delete";
            this.buttonDelete.UseVisualStyleBackColor = true;
            this.buttonDelete.Click += new EventHandler(this.buttonDelete_Click);
            // 
            // buttonAddText
            // 
            this.buttonAddText.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonAddText.Location = new Point(436, 91);
            this.buttonAddText.Name = "buttonAddText";
            this.buttonAddText.Size = new Size(79, 27);
            this.buttonAddText.TabIndex = 5;
            this.buttonAddText.Text = "Add Text";
            this.buttonAddText.UseVisualStyleBackColor = true;
            this.buttonAddText.Click += new EventHandler(this.buttonAddText_Click);
            // 
            // buttonAddSpace
            // 
            this.buttonAddSpace.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonAddSpace.Location = new Point(436, 123);
            this.buttonAddSpace.Name = "buttonAddSpace";
            this.buttonAddSpace.Size = new Size(79, 27);
            this.buttonAddSpace.TabIndex = 6;
            this.buttonAddSpace.Text = "Add Space";
            this.buttonAddSpace.UseVisualStyleBackColor = true;
            this.buttonAddSpace.Click += new EventHandler(this.buttonAddSpace_Click);
            // 
            // button1
            // 
            this.button1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.button1.Location = new Point(438, 469);
            this.button1.Name = "button1";
            this.button1.Size = new Size(78, 26);
            this.button1.TabIndex = 7;
            this.button1.Text = "Ok";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(8, 8);
            this.label1.Name = "label1";
            this.label1.Size = new Size(265, 13);
            this.label1.TabIndex = 8;
            this.label1.Text = "Select or remove the options to include in the filename.";
            // 
            // label2
            // 
            this.label2.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.label2.AutoSize = true;
            this.label2.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new Point(8, 385);
            this.label2.Name = "label2";
            this.label2.Size = new Size(62, 13);
            this.label2.TabIndex = 9;
            this.label2.Text = "Example :";
            // 
            // labelFinal
            // 
            this.labelFinal.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.labelFinal.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labelFinal.Location = new Point(13, 410);
            this.labelFinal.Name = "labelFinal";
            this.labelFinal.Size = new Size(502, 47);
            this.labelFinal.TabIndex = 10;
            // 
            // button2
            // 
            this.button2.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.button2.Location = new Point(354, 469);
            this.button2.Name = "button2";
            this.button2.Size = new Size(78, 26);
            this.button2.TabIndex = 11;
            this.button2.Text = "Cancel";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new EventHandler(this.button2_Click);
            // 
            // buttonRestoreDefault
            // 
            this.buttonRestoreDefault.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonRestoreDefault.Location = new Point(437, 202);
            this.buttonRestoreDefault.Name = "buttonRestoreDefault";
            this.buttonRestoreDefault.Size = new Size(79, 36);
            this.buttonRestoreDefault.TabIndex = 12;
            this.buttonRestoreDefault.Text = "Restore Default";
            this.buttonRestoreDefault.UseVisualStyleBackColor = true;
            this.buttonRestoreDefault.Click += new EventHandler(this.buttonRestoreDefault_Click);
            // 
            // FormDisplay
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(523, 498);
            this.Controls.Add(this.buttonRestoreDefault);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.labelFinal);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.buttonAddSpace);
            this.Controls.Add(this.buttonAddText);
            this.Controls.Add(this.buttonDelete);
            this.Controls.Add(this.buttonMoveDown);
            this.Controls.Add(this.buttonMoveUp);
            this.Controls.Add(this.dataGridView1);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormDisplay";
            this.Text = "Video Clip Filename Editor";
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Per-row state stored in the row's Tag. Tag is the tag the row contributes to the
        /// filename. ExpandedItems maps each dropdown key to its tag and is empty for rows without
        /// choices; a repeated key throws from Dictionary.Add.
        /// </summary>
        private class RowDetails
        {
            public string Tag { get; set; }
            public Dictionary<string, string> ExpandedItems { get; set; }

            /// <summary>
            /// Starts with an empty map so that callers can read Count and call Add without null
            /// checks.
            /// </summary>
            public RowDetails()
            {
                ExpandedItems = new Dictionary<string, string>();
            }
        }
    }
}
