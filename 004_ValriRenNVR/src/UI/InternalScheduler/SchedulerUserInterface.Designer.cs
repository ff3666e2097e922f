namespace ValriRen.NVR.UI.InternalScheduler
{
    partial class SchedulerUserInterface
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label2 = new System.Windows.Forms.Label();
            this.groupBoxRecurring = new System.Windows.Forms.GroupBox();
            this.buttonRecurAllDay = new System.Windows.Forms.Button();
            this.dateTimeRecurTimeEnd = new System.Windows.Forms.DateTimePicker();
            this.label4 = new System.Windows.Forms.Label();
            this.dateTimePickerRecurTimeStart = new System.Windows.Forms.DateTimePicker();
            this.label3 = new System.Windows.Forms.Label();
            this.checkBoxSunday = new System.Windows.Forms.CheckBox();
            this.checkBoxSaturday = new System.Windows.Forms.CheckBox();
            this.checkBoxFriday = new System.Windows.Forms.CheckBox();
            this.checkBoxThursday = new System.Windows.Forms.CheckBox();
            this.checkBoxWednesday = new System.Windows.Forms.CheckBox();
            this.checkBoxTuesday = new System.Windows.Forms.CheckBox();
            this.checkBoxMonday = new System.Windows.Forms.CheckBox();
            this.dateTimePickerEndDate = new System.Windows.Forms.DateTimePicker();
            this.checkBoxEndTime = new System.Windows.Forms.CheckBox();
            this.groupBoxEndDate = new System.Windows.Forms.GroupBox();
            this.dateTimePickerEndTime = new System.Windows.Forms.DateTimePicker();
            this.checkBoxEndDate = new System.Windows.Forms.CheckBox();
            this.checkBoxRecurring = new System.Windows.Forms.CheckBox();
            this.buttonOk = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.labelSchedule = new System.Windows.Forms.Label();
            this.groupBoxInterval = new System.Windows.Forms.GroupBox();
            this.comboBoxInterval = new System.Windows.Forms.ComboBox();
            this.textBoxIntervalValue = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.checkBoxInterval = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.dateTimePickerStartDelay = new System.Windows.Forms.DateTimePicker();
            this.radioButtonStartDelay = new System.Windows.Forms.RadioButton();
            this.label7 = new System.Windows.Forms.Label();
            this.radioButtonStartdate = new System.Windows.Forms.RadioButton();
            this.groupBoxStartDate = new System.Windows.Forms.GroupBox();
            this.dateTimePickerStartDate = new System.Windows.Forms.DateTimePicker();
            this.label1 = new System.Windows.Forms.Label();
            this.dateTimePickerStartTime = new System.Windows.Forms.DateTimePicker();
            this.buttonAllDay = new System.Windows.Forms.Button();
            this.groupBoxRecurring.SuspendLayout();
            this.groupBoxEndDate.SuspendLayout();
            this.groupBoxInterval.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBoxStartDate.SuspendLayout();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(58, 49);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(52, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "End Time";
            // 
            // groupBoxRecurring
            // 
            this.groupBoxRecurring.Controls.Add(this.buttonRecurAllDay);
            this.groupBoxRecurring.Controls.Add(this.dateTimeRecurTimeEnd);
            this.groupBoxRecurring.Controls.Add(this.label4);
            this.groupBoxRecurring.Controls.Add(this.dateTimePickerRecurTimeStart);
            this.groupBoxRecurring.Controls.Add(this.label3);
            this.groupBoxRecurring.Controls.Add(this.checkBoxSunday);
            this.groupBoxRecurring.Controls.Add(this.checkBoxSaturday);
            this.groupBoxRecurring.Controls.Add(this.checkBoxFriday);
            this.groupBoxRecurring.Controls.Add(this.checkBoxThursday);
            this.groupBoxRecurring.Controls.Add(this.checkBoxWednesday);
            this.groupBoxRecurring.Controls.Add(this.checkBoxTuesday);
            this.groupBoxRecurring.Controls.Add(this.checkBoxMonday);
            this.groupBoxRecurring.Location = new System.Drawing.Point(39, 302);
            this.groupBoxRecurring.Name = "groupBoxRecurring";
            this.groupBoxRecurring.Size = new System.Drawing.Size(318, 162);
            this.groupBoxRecurring.TabIndex = 3;
            this.groupBoxRecurring.TabStop = false;
            // 
            // buttonRecurAllDay
            // 
            this.buttonRecurAllDay.Location = new System.Drawing.Point(215, 89);
            this.buttonRecurAllDay.Name = "buttonRecurAllDay";
            this.buttonRecurAllDay.Size = new System.Drawing.Size(56, 26);
            this.buttonRecurAllDay.TabIndex = 18;
            this.buttonRecurAllDay.Text = "All Day";
            this.buttonRecurAllDay.UseVisualStyleBackColor = true;
            this.buttonRecurAllDay.Click += new System.EventHandler(this.buttonRecurAllDay_Click);
            // 
            // dateTimeRecurTimeEnd
            // 
            this.dateTimeRecurTimeEnd.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.dateTimeRecurTimeEnd.Location = new System.Drawing.Point(79, 120);
            this.dateTimeRecurTimeEnd.Name = "dateTimeRecurTimeEnd";
            this.dateTimeRecurTimeEnd.ShowUpDown = true;
            this.dateTimeRecurTimeEnd.Size = new System.Drawing.Size(118, 20);
            this.dateTimeRecurTimeEnd.TabIndex = 17;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(15, 124);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(52, 13);
            this.label4.TabIndex = 16;
            this.label4.Text = "End Time";
            // 
            // dateTimePickerRecurTimeStart
            // 
            this.dateTimePickerRecurTimeStart.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.dateTimePickerRecurTimeStart.Location = new System.Drawing.Point(79, 89);
            this.dateTimePickerRecurTimeStart.Name = "dateTimePickerRecurTimeStart";
            this.dateTimePickerRecurTimeStart.ShowUpDown = true;
            this.dateTimePickerRecurTimeStart.Size = new System.Drawing.Size(118, 20);
            this.dateTimePickerRecurTimeStart.TabIndex = 15;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(15, 93);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(55, 13);
            this.label3.TabIndex = 14;
            this.label3.Text = "Start Time";
            // 
            // checkBoxSunday
            // 
            this.checkBoxSunday.AutoSize = true;
            this.checkBoxSunday.Location = new System.Drawing.Point(18, 65);
            this.checkBoxSunday.Name = "checkBoxSunday";
            this.checkBoxSunday.Size = new System.Drawing.Size(62, 17);
            this.checkBoxSunday.TabIndex = 13;
            this.checkBoxSunday.Text = "Sunday";
            this.checkBoxSunday.UseVisualStyleBackColor = true;
            // 
            // checkBoxSaturday
            // 
            this.checkBoxSaturday.AutoSize = true;
            this.checkBoxSaturday.Location = new System.Drawing.Point(188, 42);
            this.checkBoxSaturday.Name = "checkBoxSaturday";
            this.checkBoxSaturday.Size = new System.Drawing.Size(68, 17);
            this.checkBoxSaturday.TabIndex = 12;
            this.checkBoxSaturday.Text = "Saturday";
            this.checkBoxSaturday.UseVisualStyleBackColor = true;
            // 
            // checkBoxFriday
            // 
            this.checkBoxFriday.AutoSize = true;
            this.checkBoxFriday.Location = new System.Drawing.Point(100, 42);
            this.checkBoxFriday.Name = "checkBoxFriday";
            this.checkBoxFriday.Size = new System.Drawing.Size(54, 17);
            this.checkBoxFriday.TabIndex = 11;
            this.checkBoxFriday.Text = "Friday";
            this.checkBoxFriday.UseVisualStyleBackColor = true;
            // 
            // checkBoxThursday
            // 
            this.checkBoxThursday.AutoSize = true;
            this.checkBoxThursday.Location = new System.Drawing.Point(18, 42);
            this.checkBoxThursday.Name = "checkBoxThursday";
            this.checkBoxThursday.Size = new System.Drawing.Size(70, 17);
            this.checkBoxThursday.TabIndex = 10;
            this.checkBoxThursday.Text = "Thursday";
            this.checkBoxThursday.UseVisualStyleBackColor = true;
            // 
            // checkBoxWednesday
            // 
            this.checkBoxWednesday.AutoSize = true;
            this.checkBoxWednesday.Location = new System.Drawing.Point(188, 19);
            this.checkBoxWednesday.Name = "checkBoxWednesday";
            this.checkBoxWednesday.Size = new System.Drawing.Size(83, 17);
            this.checkBoxWednesday.TabIndex = 9;
            this.checkBoxWednesday.Text = "Wednesday";
            this.checkBoxWednesday.UseVisualStyleBackColor = true;
            // 
            // checkBoxTuesday
            // 
            this.checkBoxTuesday.AutoSize = true;
            this.checkBoxTuesday.Location = new System.Drawing.Point(100, 19);
            this.checkBoxTuesday.Name = "checkBoxTuesday";
            this.checkBoxTuesday.Size = new System.Drawing.Size(67, 17);
            this.checkBoxTuesday.TabIndex = 8;
            this.checkBoxTuesday.Text = "Tuesday";
            this.checkBoxTuesday.UseVisualStyleBackColor = true;
            // 
            // checkBoxMonday
            // 
            this.checkBoxMonday.AutoSize = true;
            this.checkBoxMonday.Location = new System.Drawing.Point(18, 19);
            this.checkBoxMonday.Name = "checkBoxMonday";
            this.checkBoxMonday.Size = new System.Drawing.Size(64, 17);
            this.checkBoxMonday.TabIndex = 7;
            this.checkBoxMonday.Text = "Monday";
            this.checkBoxMonday.UseVisualStyleBackColor = true;
            // 
            // dateTimePickerEndDate
            // 
            this.dateTimePickerEndDate.Location = new System.Drawing.Point(16, 19);
            this.dateTimePickerEndDate.Name = "dateTimePickerEndDate";
            this.dateTimePickerEndDate.Size = new System.Drawing.Size(218, 20);
            this.dateTimePickerEndDate.TabIndex = 3;
            // 
            // checkBoxEndTime
            // 
            this.checkBoxEndTime.AutoSize = true;
            this.checkBoxEndTime.Location = new System.Drawing.Point(37, 49);
            this.checkBoxEndTime.Name = "checkBoxEndTime";
            this.checkBoxEndTime.Size = new System.Drawing.Size(15, 14);
            this.checkBoxEndTime.TabIndex = 4;
            this.checkBoxEndTime.UseVisualStyleBackColor = true;
            this.checkBoxEndTime.CheckedChanged += new System.EventHandler(this.checkBoxEndTime_CheckedChanged);
            // 
            // groupBoxEndDate
            // 
            this.groupBoxEndDate.Controls.Add(this.dateTimePickerEndTime);
            this.groupBoxEndDate.Controls.Add(this.checkBoxEndTime);
            this.groupBoxEndDate.Controls.Add(this.dateTimePickerEndDate);
            this.groupBoxEndDate.Controls.Add(this.label2);
            this.groupBoxEndDate.Location = new System.Drawing.Point(105, 202);
            this.groupBoxEndDate.Name = "groupBoxEndDate";
            this.groupBoxEndDate.Size = new System.Drawing.Size(252, 81);
            this.groupBoxEndDate.TabIndex = 5;
            this.groupBoxEndDate.TabStop = false;
            this.groupBoxEndDate.Text = "End Date";
            // 
            // dateTimePickerEndTime
            // 
            this.dateTimePickerEndTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.dateTimePickerEndTime.Location = new System.Drawing.Point(116, 45);
            this.dateTimePickerEndTime.Name = "dateTimePickerEndTime";
            this.dateTimePickerEndTime.ShowUpDown = true;
            this.dateTimePickerEndTime.Size = new System.Drawing.Size(118, 20);
            this.dateTimePickerEndTime.TabIndex = 4;
            // 
            // checkBoxEndDate
            // 
            this.checkBoxEndDate.AutoSize = true;
            this.checkBoxEndDate.Location = new System.Drawing.Point(75, 212);
            this.checkBoxEndDate.Name = "checkBoxEndDate";
            this.checkBoxEndDate.Size = new System.Drawing.Size(15, 14);
            this.checkBoxEndDate.TabIndex = 6;
            this.checkBoxEndDate.UseVisualStyleBackColor = true;
            this.checkBoxEndDate.CheckedChanged += new System.EventHandler(this.checkBoxEndDate_CheckedChanged);
            // 
            // checkBoxRecurring
            // 
            this.checkBoxRecurring.AutoSize = true;
            this.checkBoxRecurring.Checked = true;
            this.checkBoxRecurring.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxRecurring.Location = new System.Drawing.Point(39, 289);
            this.checkBoxRecurring.Name = "checkBoxRecurring";
            this.checkBoxRecurring.Size = new System.Drawing.Size(72, 17);
            this.checkBoxRecurring.TabIndex = 4;
            this.checkBoxRecurring.Text = "Recurring";
            this.checkBoxRecurring.UseVisualStyleBackColor = true;
            this.checkBoxRecurring.CheckedChanged += new System.EventHandler(this.checkBoxRecurring_CheckedChanged);
            // 
            // buttonOk
            // 
            this.buttonOk.Location = new System.Drawing.Point(282, 547);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(75, 35);
            this.buttonOk.TabIndex = 8;
            this.buttonOk.Text = "Ok";
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(190, 547);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 35);
            this.buttonCancel.TabIndex = 9;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(12, 9);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(58, 13);
            this.label5.TabIndex = 10;
            this.label5.Text = "Schedule :";
            // 
            // labelSchedule
            // 
            this.labelSchedule.Location = new System.Drawing.Point(76, 9);
            this.labelSchedule.Name = "labelSchedule";
            this.labelSchedule.Size = new System.Drawing.Size(281, 61);
            this.labelSchedule.TabIndex = 11;
            // 
            // groupBoxInterval
            // 
            this.groupBoxInterval.Controls.Add(this.comboBoxInterval);
            this.groupBoxInterval.Controls.Add(this.textBoxIntervalValue);
            this.groupBoxInterval.Controls.Add(this.label6);
            this.groupBoxInterval.Location = new System.Drawing.Point(39, 490);
            this.groupBoxInterval.Name = "groupBoxInterval";
            this.groupBoxInterval.Size = new System.Drawing.Size(318, 51);
            this.groupBoxInterval.TabIndex = 13;
            this.groupBoxInterval.TabStop = false;
            // 
            // comboBoxInterval
            // 
            this.comboBoxInterval.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxInterval.FormattingEnabled = true;
            this.comboBoxInterval.Items.AddRange(new object[] {
            "Milliseconds",
            "Seconds",
            "Minutes",
            "Hours"});
            this.comboBoxInterval.Location = new System.Drawing.Point(105, 17);
            this.comboBoxInterval.Name = "comboBoxInterval";
            this.comboBoxInterval.Size = new System.Drawing.Size(121, 21);
            this.comboBoxInterval.TabIndex = 2;
            // 
            // textBoxIntervalValue
            // 
            this.textBoxIntervalValue.Location = new System.Drawing.Point(47, 17);
            this.textBoxIntervalValue.Name = "textBoxIntervalValue";
            this.textBoxIntervalValue.Size = new System.Drawing.Size(52, 20);
            this.textBoxIntervalValue.TabIndex = 1;
            this.textBoxIntervalValue.Text = "1";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(7, 20);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(34, 13);
            this.label6.TabIndex = 0;
            this.label6.Text = "Every";
            // 
            // checkBoxInterval
            // 
            this.checkBoxInterval.AutoSize = true;
            this.checkBoxInterval.Checked = true;
            this.checkBoxInterval.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxInterval.Location = new System.Drawing.Point(39, 470);
            this.checkBoxInterval.Name = "checkBoxInterval";
            this.checkBoxInterval.Size = new System.Drawing.Size(61, 17);
            this.checkBoxInterval.TabIndex = 14;
            this.checkBoxInterval.Text = "Interval";
            this.checkBoxInterval.UseVisualStyleBackColor = true;
            this.checkBoxInterval.CheckedChanged += new System.EventHandler(this.checkBoxInterval_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.dateTimePickerStartDelay);
            this.groupBox1.Controls.Add(this.radioButtonStartDelay);
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.Controls.Add(this.radioButtonStartdate);
            this.groupBox1.Controls.Add(this.groupBoxStartDate);
            this.groupBox1.Location = new System.Drawing.Point(15, 53);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(344, 143);
            this.groupBox1.TabIndex = 15;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Start";
            // 
            // dateTimePickerStartDelay
            // 
            this.dateTimePickerStartDelay.CustomFormat = "HH:mm:ss";
            this.dateTimePickerStartDelay.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePickerStartDelay.Location = new System.Drawing.Point(101, 23);
            this.dateTimePickerStartDelay.Name = "dateTimePickerStartDelay";
            this.dateTimePickerStartDelay.ShowUpDown = true;
            this.dateTimePickerStartDelay.Size = new System.Drawing.Size(118, 20);
            this.dateTimePickerStartDelay.TabIndex = 24;
            // 
            // radioButtonStartDelay
            // 
            this.radioButtonStartDelay.AutoSize = true;
            this.radioButtonStartDelay.Location = new System.Drawing.Point(3, 27);
            this.radioButtonStartDelay.Name = "radioButtonStartDelay";
            this.radioButtonStartDelay.Size = new System.Drawing.Size(14, 13);
            this.radioButtonStartDelay.TabIndex = 23;
            this.radioButtonStartDelay.TabStop = true;
            this.radioButtonStartDelay.UseVisualStyleBackColor = true;
            this.radioButtonStartDelay.CheckedChanged += new System.EventHandler(this.radioButtonStartDelay_CheckedChanged);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(35, 27);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(59, 13);
            this.label7.TabIndex = 22;
            this.label7.Text = "Start Delay";
            // 
            // radioButtonStartdate
            // 
            this.radioButtonStartdate.AutoSize = true;
            this.radioButtonStartdate.Location = new System.Drawing.Point(3, 58);
            this.radioButtonStartdate.Name = "radioButtonStartdate";
            this.radioButtonStartdate.Size = new System.Drawing.Size(14, 13);
            this.radioButtonStartdate.TabIndex = 21;
            this.radioButtonStartdate.TabStop = true;
            this.radioButtonStartdate.UseVisualStyleBackColor = true;
            this.radioButtonStartdate.CheckedChanged += new System.EventHandler(this.radioButtonStartdate_CheckedChanged_1);
            // 
            // groupBoxStartDate
            // 
            this.groupBoxStartDate.Controls.Add(this.dateTimePickerStartDate);
            this.groupBoxStartDate.Controls.Add(this.label1);
            this.groupBoxStartDate.Controls.Add(this.dateTimePickerStartTime);
            this.groupBoxStartDate.Controls.Add(this.buttonAllDay);
            this.groupBoxStartDate.Location = new System.Drawing.Point(23, 49);
            this.groupBoxStartDate.Name = "groupBoxStartDate";
            this.groupBoxStartDate.Size = new System.Drawing.Size(318, 80);
            this.groupBoxStartDate.TabIndex = 20;
            this.groupBoxStartDate.TabStop = false;
            // 
            // dateTimePickerStartDate
            // 
            this.dateTimePickerStartDate.Location = new System.Drawing.Point(83, 19);
            this.dateTimePickerStartDate.Name = "dateTimePickerStartDate";
            this.dateTimePickerStartDate.Size = new System.Drawing.Size(218, 20);
            this.dateTimePickerStartDate.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 26);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(55, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Start Date";
            // 
            // dateTimePickerStartTime
            // 
            this.dateTimePickerStartTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.dateTimePickerStartTime.Location = new System.Drawing.Point(183, 45);
            this.dateTimePickerStartTime.Name = "dateTimePickerStartTime";
            this.dateTimePickerStartTime.ShowUpDown = true;
            this.dateTimePickerStartTime.Size = new System.Drawing.Size(118, 20);
            this.dateTimePickerStartTime.TabIndex = 7;
            // 
            // buttonAllDay
            // 
            this.buttonAllDay.Location = new System.Drawing.Point(53, 44);
            this.buttonAllDay.Name = "buttonAllDay";
            this.buttonAllDay.Size = new System.Drawing.Size(56, 26);
            this.buttonAllDay.TabIndex = 12;
            this.buttonAllDay.Text = "All Day";
            this.buttonAllDay.UseVisualStyleBackColor = true;
            this.buttonAllDay.Click += new System.EventHandler(this.buttonAllDay_Click_1);
            // 
            // SchedulerUserInterface
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(381, 594);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.checkBoxInterval);
            this.Controls.Add(this.groupBoxInterval);
            this.Controls.Add(this.labelSchedule);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.checkBoxRecurring);
            this.Controls.Add(this.groupBoxRecurring);
            this.Controls.Add(this.groupBoxEndDate);
            this.Controls.Add(this.checkBoxEndDate);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SchedulerUserInterface";
            this.Text = "Form1";
            this.groupBoxRecurring.ResumeLayout(false);
            this.groupBoxRecurring.PerformLayout();
            this.groupBoxEndDate.ResumeLayout(false);
            this.groupBoxEndDate.PerformLayout();
            this.groupBoxInterval.ResumeLayout(false);
            this.groupBoxInterval.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBoxStartDate.ResumeLayout(false);
            this.groupBoxStartDate.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.GroupBox groupBoxRecurring;
        private System.Windows.Forms.GroupBox groupBoxEndDate;
        private System.Windows.Forms.DateTimePicker dateTimePickerEndTime;
        private System.Windows.Forms.DateTimePicker dateTimePickerEndDate;
        private System.Windows.Forms.CheckBox checkBoxEndTime;
        private System.Windows.Forms.CheckBox checkBoxEndDate;
        private System.Windows.Forms.DateTimePicker dateTimeRecurTimeEnd;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.DateTimePicker dateTimePickerRecurTimeStart;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckBox checkBoxSunday;
        private System.Windows.Forms.CheckBox checkBoxSaturday;
        private System.Windows.Forms.CheckBox checkBoxFriday;
        private System.Windows.Forms.CheckBox checkBoxThursday;
        private System.Windows.Forms.CheckBox checkBoxWednesday;
        private System.Windows.Forms.CheckBox checkBoxTuesday;
        private System.Windows.Forms.CheckBox checkBoxMonday;
        private System.Windows.Forms.CheckBox checkBoxRecurring;
        private System.Windows.Forms.Button buttonOk;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label labelSchedule;
        private System.Windows.Forms.Button buttonRecurAllDay;
        private System.Windows.Forms.GroupBox groupBoxInterval;
        private System.Windows.Forms.ComboBox comboBoxInterval;
        private System.Windows.Forms.TextBox textBoxIntervalValue;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.CheckBox checkBoxInterval;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.DateTimePicker dateTimePickerStartDelay;
        private System.Windows.Forms.RadioButton radioButtonStartDelay;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.RadioButton radioButtonStartdate;
        private System.Windows.Forms.GroupBox groupBoxStartDate;
        private System.Windows.Forms.DateTimePicker dateTimePickerStartDate;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.DateTimePicker dateTimePickerStartTime;
        private System.Windows.Forms.Button buttonAllDay;
    }
}
