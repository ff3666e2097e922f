/*
 * Shows a read-only grid of system information in a Windows Forms window. The constructor builds
 * five unlabeled columns, then hooks Shown so rows are filled only once the form is displayed;
 * SystemInformation must therefore be assigned between construction and showing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ValriRen.WPF.UI
{
    public partial class FormSystemInfoSub : Form
    {
        /// <summary>
        /// Each entry becomes one grid row, and its CRLF-separated parts fill the columns from left
        /// to right.
        /// </summary>
        public List<string> SystemInformation { get; set; }

        public FormSystemInfoSub()
        {
            InitializeComponent();

            CreateDataGrid();

            this.Shown += new EventHandler(FormSystemInfoSub_Shown);
        }

        private void FormSystemInfoSub_Shown(object sender, EventArgs e)
        {
            for (int i = 0; i < this.SystemInformation.Count; i++)
            {
                string info_item = SystemInformation[i];
                // Empty parts are dropped, so "A\r\n\r\nB" yields cells A and B in the first two
                // columns rather than A, a blank, then B.
                string[] fields = info_item.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                dataGridView1.Rows.Add(fields);
            }
        }

        /// <summary>
        /// Headers are hidden so the grid reads as a plain table; all five columns are read-only
        /// and 130 pixels wide.
        /// </summary>
        private void CreateDataGrid()
        {
            this.dataGridView1.ColumnHeadersVisible = false;
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.SelectionMode = DataGridViewSelectionMode.FullRowSelect;

            DataGridViewTextBoxColumn textColumn = new DataGridViewTextBoxColumn();
            textColumn.ReadOnly = true;
            textColumn.Width = 130;
            this.dataGridView1.Columns.Add(textColumn);
            textColumn = new DataGridViewTextBoxColumn();
            textColumn.ReadOnly = true;
            textColumn.Width = 130;
            this.dataGridView1.Columns.Add(textColumn);
            textColumn = new DataGridViewTextBoxColumn();
            textColumn.ReadOnly = true;
            textColumn.Width = 130;
            this.dataGridView1.Columns.Add(textColumn);
            textColumn = new DataGridViewTextBoxColumn();
            textColumn.ReadOnly = true;
            textColumn.Width = 130;
            this.dataGridView1.Columns.Add(textColumn);
            textColumn = new DataGridViewTextBoxColumn();
            textColumn.ReadOnly = true;
            textColumn.Width = 130;
            this.dataGridView1.Columns.Add(textColumn);
        }
    }
}
