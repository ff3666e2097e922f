/*
 * Shows a modal dialog where parse criteria are edited as grid rows of Enable, Action, Value1 and
 * Value2, with Apply and Cancel buttons. Show(criteria) writes the given criteria into the grid,
 * then shows the form. Apply reads the rows back into the Criteria array, mapping the Action
 * column's text to an action through DataParsing. Action texts come from DataParsing in both
 * directions, which keeps the combo items and the stored actions in step. The form is disposed
 * once it closes, so each instance serves one dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ValriRen.Utilities.UI;

namespace ValriRen.Utilities.StringManipulation.Parsing
{
	public class DataParsingUI
	{
		private const String COLUMN_ACTION = "Action";
		private const String COLUMN_ENABLED = "Enable";
		private const String COLUMN_VALUE1 = "Value1";
		private const String COLUMN_VALUE2 = "Value2";

		/// <summary>
		/// The grid and buttons are created with the instance, so the constructor can lay them out
		/// before anything is shown.
		/// </summary>
		private Form _form = new Form();
		private DataGridView _datagridview = new DataGridView();
		private Button _button_apply = new Button();
		private Button _button_cancel = new Button();
		private DataGridViewDragDropRows _draganddrop_rows;
		/// <summary>
		/// Pixel gap between the two buttons; twice this value is also kept free below the grid.
		/// </summary>
		private int _button_margin = 2;

		private DataParsingCriteria[] _Criteria;
		private FormStartPosition _StartPosition = FormStartPosition.CenterParent;
		private String _Title = "Select Criteria";
		/// <summary>
		/// Starts true so a plain Show() raises no error; only Show(criteria) can set it false.
		/// </summary>
		private bool _set_criteria_success = true;

		public String Title
		{
			get { return _Title; }
			set { _Title = value; }
		}

		public DataParsingCriteria[] Criteria
		{
			get { return _Criteria; }
		}

		public FormStartPosition StartPosition
		{
			get { return _StartPosition; }
			set { _StartPosition = value; }
		}

		public DataParsingUI()
		{
			_form.Width = 570;
			_form.Height = 170;

			// The caption is copied once here, so a later Title change reaches the message boxes
			// but not the caption.
			_form.Text = _Title;

			_form.Controls.Add(_datagridview);

			CustomizeDataGridView();
			AddButtons();
			
			// Order matters here. The grid is first sized to the whole client area, then the
			// buttons are placed at its bottom right corner. Only then is the grid shortened by
			// one button height plus two margins, so grid and buttons do not overlap.
			_datagridview.Size = new System.Drawing.Size(_datagridview.Size.Width,  _datagridview.ClientSize.Height - _button_apply.Size.Height - (_button_margin * 2));

			_draganddrop_rows = new DataGridViewDragDropRows(_datagridview);

			_datagridview.RowsAdded += new DataGridViewRowsAddedEventHandler(_datagridview_RowsAdded);

			_datagridview.Visible = true;

			_form.Shown += new EventHandler(_form_Shown);
			_form.FormClosing += new FormClosingEventHandler(_form_FormClosing);
		}

		void _form_FormClosing(object sender, FormClosingEventArgs e)
		{
		}

		void _form_Shown(object sender, EventArgs e)
		{
			if (_set_criteria_success == false)
				MessageBox.Show("There was an error loading criteria", _Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		/// <summary>
		/// A new row gets Enable checked when it arrives without a value, so the Boolean cast in
		/// GetCriteria finds a value for rows the user adds.
		/// </summary>
		void _datagridview_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
		{
			if (_datagridview.Rows[e.RowIndex].Cells[COLUMN_ENABLED].Value == null)
				_datagridview.Rows[e.RowIndex].Cells[COLUMN_ENABLED].Value = true;

		}
		/// <summary>
		/// Null or an empty array makes SetCriteria fail. The dialog then opens with only the
		/// default row and shows the error message once it is displayed.
		/// </summary>
		public DialogResult Show(DataParsingCriteria[] criteria)
		{
			_set_criteria_success = SetCriteria(_datagridview, criteria);

			return Show();
		}

		/// <summary>
		/// Blocks until Apply or Cancel sets the form's DialogResult or the window is closed. The
		/// form is then disposed, and its result is read back afterwards.
		/// </summary>
		public DialogResult Show()
		{
			_form.StartPosition = _StartPosition;
			_form.ShowDialog();
			_form.Dispose();

			return _form.DialogResult;
		}

		private void AddButtons()
		{
			_button_apply.Name = "_button_apply";
			_button_apply.Size = new System.Drawing.Size(73, 28);
			_button_apply.TabIndex = 6;
			_button_apply.Text = "Apply";
			_button_apply.UseVisualStyleBackColor = true;
         
			_button_cancel.Name = "_button_cancel";
			_button_cancel.Size = new System.Drawing.Size(73, 28);
			_button_cancel.TabIndex = 6;
			_button_cancel.Text = "Cancel";
			_button_cancel.UseVisualStyleBackColor = true;

			// Both buttons are placed from the client rectangle at construction and anchored
			// bottom right, so they follow that corner when the form is resized.
			_button_cancel.Location = new Point(_form.ClientRectangle.Right - _button_cancel.Width, _form.ClientRectangle.Bottom - _button_cancel.Height);
			_button_apply.Location = new Point(_button_cancel.Left - _button_apply.Width - _button_margin, _button_cancel.Top);

			_form.Controls.Add(_button_apply);
			_form.Controls.Add(_button_cancel);

			_button_apply.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			_button_cancel.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);

			_button_apply.Visible = true;
			_button_cancel.Visible = true;

			_button_cancel.Click += new EventHandler(_button_cancel_Click);
			_button_apply.Click += new EventHandler(_button_apply_Click);
		}

		/// <summary>
		/// Reads the rows, up to the last one with an action, into Criteria and sets DialogResult
		/// to OK, which closes the modal form.
		/// </summary>
		private void _button_apply_Click(object sender, EventArgs e)
		{
			DialogResult result = DialogResult.No;

			_Criteria = GetCriteria(_datagridview);

			if (_Criteria == null)
			{
				result = MessageBox.Show("No parameters have been defined.\n\rExit ?", _Title, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
				if (result == DialogResult.Yes)
				{
					_form.DialogResult = DialogResult.Cancel;
				}
			}
			else
			{
				_Criteria = GetCriteria(_datagridview);
				_form.DialogResult = DialogResult.OK;
			}

		}

		/// <summary>
		/// Setting DialogResult on a modal form closes it. Criteria stays null if Apply was never
		/// used.
		/// </summary>
		private void _button_cancel_Click(object sender, EventArgs e)
		{
			_form.DialogResult = DialogResult.Cancel;
		}

		private void CustomizeDataGridView()
		{
			_datagridview.AllowDrop = true;
			_datagridview.AllowUserToResizeRows = false;
			_datagridview.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells;
			DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
			dataGridViewCellStyle1.Alignment = DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle1.WrapMode = DataGridViewTriState.True;
			_datagridview.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
			_datagridview.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			 
			DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn1 = new DataGridViewCheckBoxColumn();
			DataGridViewComboBoxColumn dataGridViewComboBoxColumn1 = new DataGridViewComboBoxColumn();
			DataGridViewTextBoxColumn dataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
			DataGridViewTextBoxColumn dataGridViewTextBoxColumn2 = new DataGridViewTextBoxColumn();

			// Column order must match the value order in SetCriteria's Rows.Add: Enable, Action,
			// Value1, Value2. Elsewhere, cells are looked up by column name.
			_datagridview.Columns.AddRange(new DataGridViewColumn[] {
            dataGridViewCheckBoxColumn1,
            dataGridViewComboBoxColumn1,
            dataGridViewTextBoxColumn1,
            dataGridViewTextBoxColumn2});
			
			DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
			dataGridViewCellStyle2.Alignment = DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle2.BackColor = SystemColors.Window;
			dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle2.ForeColor = SystemColors.ControlText;
			dataGridViewCellStyle2.SelectionBackColor = SystemColors.Highlight;
			dataGridViewCellStyle2.SelectionForeColor = SystemColors.HighlightText;
			dataGridViewCellStyle2.WrapMode = DataGridViewTriState.False;
			_datagridview.DefaultCellStyle = dataGridViewCellStyle2;
			_datagridview.Location = new Point(0, 0);
			_datagridview.Size = _form.ClientSize;
			_datagridview.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			
			_datagridview.Name = "_datagridview";
			DataGridViewCellStyle dataGridViewCellStyle3 = new DataGridViewCellStyle();
			dataGridViewCellStyle3.Alignment = DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle3.BackColor = SystemColors.Control;
			dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle3.ForeColor = SystemColors.WindowText;
			dataGridViewCellStyle3.SelectionBackColor = SystemColors.Highlight;
			dataGridViewCellStyle3.SelectionForeColor = SystemColors.HighlightText;
			dataGridViewCellStyle3.WrapMode = DataGridViewTriState.True;
			_datagridview.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
			_datagridview.TabIndex = 1;
			//
			// dataGridViewCheckBoxColumn1
			//
			dataGridViewCheckBoxColumn1.HeaderText = COLUMN_ENABLED;
			dataGridViewCheckBoxColumn1.Name = COLUMN_ENABLED;
			dataGridViewCheckBoxColumn1.Width = 46;
			//
			// dataGridViewComboBoxColumn1
			//
			dataGridViewComboBoxColumn1.HeaderText = COLUMN_ACTION;
			dataGridViewComboBoxColumn1.Name = COLUMN_ACTION;
			dataGridViewComboBoxColumn1.Width = 150;
			//
			// dataGridViewTextBoxColumn1
			//
			dataGridViewTextBoxColumn1.HeaderText = COLUMN_VALUE1;
			dataGridViewTextBoxColumn1.Name = COLUMN_VALUE1;
			dataGridViewTextBoxColumn1.Resizable = DataGridViewTriState.True;
			dataGridViewTextBoxColumn1.SortMode = DataGridViewColumnSortMode.NotSortable;
			dataGridViewTextBoxColumn1.Width = 55;
			//
			// dataGridViewTextBoxColumn2
			//
			dataGridViewTextBoxColumn2.HeaderText = COLUMN_VALUE2;
			dataGridViewTextBoxColumn2.Name = COLUMN_VALUE2;
			dataGridViewTextBoxColumn2.Resizable = DataGridViewTriState.True;
			dataGridViewTextBoxColumn2.SortMode = DataGridViewColumnSortMode.NotSortable;
			dataGridViewTextBoxColumn2.Width = 55;

			// The Action combo lists the action texts from DataParsing, so a loaded action
			// displays only if its text is among these items.
			DataParsing dp = new DataParsing();
			DataGridViewComboBoxColumn dgvcbc = (DataGridViewComboBoxColumn)_datagridview.Columns[COLUMN_ACTION];
			DataGridViewComboBoxCell.ObjectCollection oc = dgvcbc.Items;
			Object[] colleciton = dp.GetParseActionTextList();
			oc.AddRange(colleciton);

			//Remove the undefined as it is used for error handling only. It allows users to add the 'select one' option
			dgvcbc.Items.Remove(dp.GetText(DataParseActions.Undefined));

			//default first row to enabled
			_datagridview.Rows[0].Cells[COLUMN_ENABLED].Value = true;
		}

		/// <summary>
		/// Builds one criterion per row, up to the last row whose Action is set (see
		/// GetValidRowCount). The Action text is mapped back with GetParseAction, and empty value
		/// cells become empty strings.
		/// </summary>
		private DataParsingCriteria[] GetCriteria(DataGridView data_grid)
		{
			DataParsing dp = new DataParsing();

			int row_count = GetValidRowCount(data_grid);

			DataParsingCriteria[] criteria = new DataParsingCriteria[row_count];

			for (int index = 0; index < row_count; index++)
			{
				criteria[index] = new DataParsingCriteria();
				// The cast expects each counted row to hold an Enable value, which RowsAdded and
				// SetCriteria supply.
				criteria[index].Enabled = (Boolean)data_grid.Rows[index].Cells[COLUMN_ENABLED].Value;
				criteria[index].ParseAction = dp.GetParseAction((String)data_grid.Rows[index].Cells[COLUMN_ACTION].Value);
				criteria[index].Value1 = (String)data_grid.Rows[index].Cells[COLUMN_VALUE1].Value;
				criteria[index].Value2 = (String)data_grid.Rows[index].Cells[COLUMN_VALUE2].Value;

				if (criteria[index].Value1 == null)
					criteria[index].Value1 = String.Empty;

				if (criteria[index].Value2 == null)
					criteria[index].Value2 = String.Empty;
			}

			return criteria;
		}

		/// <summary>
		/// Replaces all rows, the default one included, with one row per criterion. Each action is
		/// stored as its display text so the combo cell shows it. Null or empty input returns false
		/// and leaves the grid untouched. If adding a row throws, it also returns false, and the
		/// rows added so far remain.
		/// </summary>
		private bool SetCriteria(DataGridView data_grid, DataParsingCriteria[] criteria)
		{
			int criteria_count = (criteria != null) ? criteria.Length : 0;
			DataParsing dp = new DataParsing();
			bool success = false;

			if (criteria != null)
			{
				if (criteria.Length > 0)
				{
					try
					{
						data_grid.Rows.Clear();

						for (int index = 0; index < criteria_count; index++)
						{
							data_grid.Rows.Add(criteria[index].Enabled, dp.GetText(criteria[index].ParseAction), criteria[index].Value1, criteria[index].Value2);
						}
						success = true;
					}
					catch (Exception)
					{
						success = false;
					}
				}
			}

			return success;
		}

		/// <summary>
		/// Returns one past the index of the last row whose Action is set, not a count of set rows.
		/// For rows set, empty, set and the new-row line, the result is 3. It is zero when no row
		/// has an action.
		/// </summary>
		public int GetValidRowCount(DataGridView data_grid)
		{
			int last_valid_row = 0;

			for (int index = 0; index < data_grid.Rows.Count; index++)
			{
				if (!String.IsNullOrEmpty((String)data_grid.Rows[index].Cells[COLUMN_ACTION].Value))
				{
					last_valid_row = index + 1;
				}
			}

			return last_valid_row;
		}
	}
}
