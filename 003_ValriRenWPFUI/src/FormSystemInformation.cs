/*
 * Shows the SystemInformation hashtable as a two-column key/value grid in a Windows Forms dialog.
 * The constructor builds the columns, but rows are filled only when the form is first shown, so
 * the table must be assigned before that. String values appear as text. Any other value gets a
 * button cell, and clicking it opens FormSystemInfoSub with that value, which must be a
 * List<string>.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

namespace ValriRen.WPF.UI
{
	public class FormSystemInformation : Form
	{
        public Hashtable SystemInformation { get; set; }

        private IContainer components = null;
		
		public FormSystemInformation()
		{
			InitializeComponent();
			CreateDataGrid();
            Shown += new EventHandler(FormSystemInformation_Shown);
		}

        private void FormSystemInformation_Shown(object sender, EventArgs e)
        {
            // Null values are gathered first and replaced in a second pass, because changing a
            // Hashtable while its Keys are enumerated invalidates the enumerator.
            List<string> unknown = new List<string>();

            foreach (string key in SystemInformation.Keys)
            {
                if (SystemInformation[key] == null)
                {
                    unknown.Add(key);
                }
            }

            foreach (string key in unknown)
            {
                SystemInformation[key] = "N/A";
            }

            foreach (string key in SystemInformation.Keys)
            {
                if (SystemInformation[key] == null)
                {
                    SystemInformation[key] = string.Empty;
                }
                // This is an exact type test, so every value that is not a string gets a button.
                if (SystemInformation[key].GetType() == typeof(string))
                {
                    dataGridView1.Rows.Add(key, (string)SystemInformation[key]);
                }
                else
                {
                    int r = dataGridView1.Rows.Add(key, string.Empty);
                    // The text cell is swapped for a button cell after the row is added, and its
                    // Tag keeps the original object for the click handler.
                    dataGridView1.Rows[r].Cells[1] = new DataGridViewButtonCell();
                    dataGridView1.Rows[r].Cells[1].Style.BackColor = System.Drawing.SystemColors.ButtonFace;
                    dataGridView1.Rows[r].Cells[1].Value = "Click To View";
                    dataGridView1.Rows[r].Cells[1].Tag = SystemInformation[key];
                }
            }
        }

        private void CreateDataGrid()
        {
            // Keys go in the first column (130 px) and values in the second (180 px); both are
            // read-only.
            dataGridView1.ColumnHeadersVisible = false;
            dataGridView1.RowHeadersVisible = false;
            dataGridView1.SelectionMode = DataGridViewSelectionMode.FullRowSelect;

            DataGridViewTextBoxColumn c1 = new DataGridViewTextBoxColumn();
            c1.ReadOnly = true;
            c1.Width = 130;
            dataGridView1.Columns.Add(c1);

            c1 = new DataGridViewTextBoxColumn();
            c1.ReadOnly = true;
            c1.Width = 180;
            dataGridView1.Columns.Add(c1);

            dataGridView1.CellClick += new DataGridViewCellEventHandler(dataGridView1_CellClick);
        }

        void dataGridView1_CellClick(object sender, DataGridViewCellEventArgs e)
        {            
            // Only button cells respond; clicks on text cells do nothing.
            if (dataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex].GetType() == typeof(DataGridViewButtonCell))
            {
                FormSystemInfoSub sub = new FormSystemInfoSub();
                sub.SystemInformation = (List<string>)dataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex].Tag;
                sub.StartPosition = FormStartPosition.CenterParent;
                sub.ShowDialog();
                // Disposed here because a form shown with ShowDialog isn't disposed when it
                // closes.
                sub.Dispose();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region Designer Generated Code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormSystemInformation));
			this.dataGridView1 = new System.Windows.Forms.DataGridView();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
			this.SuspendLayout();
			// 
			// dataGridView1
			// 
			this.dataGridView1.AllowUserToAddRows = false;
			this.dataGridView1.AllowUserToDeleteRows = false;
			this.dataGridView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridView1.Location = new System.Drawing.Point(5, 7);
			this.dataGridView1.Name = "dataGridView1";
			this.dataGridView1.ReadOnly = true;
			this.dataGridView1.Size = new System.Drawing.Size(334, 318);
			this.dataGridView1.TabIndex = 0;
			// 
			// FormSystemInformation
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(351, 337);
			this.Controls.Add(this.dataGridView1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormSystemInformation";
			this.Text = "DVR System Information";
			((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.DataGridView dataGridView1;
	}
}
