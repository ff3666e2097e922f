/*
 * Lets the user edit a ScheduleParameters value in a dialog. When the form is shown, it loads
 * Schedule into the controls with UIConvertFrom, creating a default if none was set. A one-second
 * timer then rebuilds a fresh ScheduleParameters from the controls with UIConvertTo and previews
 * it in labelSchedule, green when valid and red when not. Check boxes and radio buttons enable or
 * disable the group boxes they govern. Ok stores the built schedule in Schedule and closes with
 * DialogResult.OK only when validation passes, so callers should set Schedule before showing the
 * form and read it back after OK.
 */
using System;
using System.Windows.Forms;

namespace ValriRen.NVR.UI.InternalScheduler
{
    public partial class SchedulerUserInterface : Form
    {
        public SchedulerUserInterface()
        {
            InitializeComponent();

            this.FormClosing += new FormClosingEventHandler(Form1_FormClosing);

            // The designer leaves this box unchecked, so assigning false raises no CheckedChanged;
            // the group box therefore has to be disabled directly.
            this.checkBoxEndDate.Checked = false;
            this.groupBoxEndDate.Enabled = false;

            this.checkBoxRecurring.Checked = true;

            // The designer leaves this box unchecked, so this assignment raises
            // checkBoxEndTime_CheckedChanged, which enables the end-time picker.
            this.checkBoxEndTime.Checked = true;

            // Index 2 of the designer's list (Milliseconds, Seconds, Minutes, Hours) selects
            // Minutes.
            comboBoxInterval.SelectedIndex = 2;

            // Only the time of day is read back, so this default is a start delay of one minute;
            // the 1900-01-01 date is just a carrier.
            dateTimePickerStartDelay.Value = new DateTime(1900, 1, 1, 0, 1, 0);
            // Loading happens on Shown, not in the constructor, so a Schedule assigned after
            // construction but before showing is picked up.
            this.Shown += new EventHandler(SchedulerUserInterface_Shown);
            
        }
        /// <summary>
        /// A Windows Forms timer raises Tick on the UI thread, so _t_Tick can touch controls
        /// directly.
        /// </summary>
        private System.Windows.Forms.Timer _t = new System.Windows.Forms.Timer();

        void SchedulerUserInterface_Shown(object sender, EventArgs e)
        {
            if (this.Schedule == null)
                Schedule = new ScheduleParameters();

            UIConvertFrom(this.Schedule);

            _t.Tick += new EventHandler(_t_Tick);
            _t.Interval = 1000;
            _t.Start();
        }

        void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Stops the preview refresh so that no tick runs against a closing form.
            _t.Stop();
        }

        void _t_Tick(object sender, EventArgs e)
        {
            // The preview goes through the same conversion that Ok uses, so an interval text that
            // does not parse shows up as having no interval.
            var uiSchedule = UIConvertTo();
            this.labelSchedule.Text = uiSchedule.ToString();
            if (uiSchedule.IsValid())
                this.labelSchedule.ForeColor = System.Drawing.Color.Green;
            else
                this.labelSchedule.ForeColor = System.Drawing.Color.Red;
        }

        private void checkBoxRecurring_CheckedChanged(object sender, EventArgs e)
        {
            this.groupBoxRecurring.Enabled = this.checkBoxRecurring.Checked;
        }

        private void checkBoxEndDate_CheckedChanged(object sender, EventArgs e)
        {
            this.groupBoxEndDate.Enabled = this.checkBoxEndDate.Checked;
        }

        private void checkBoxEndTime_CheckedChanged(object sender, EventArgs e)
        {
            this.dateTimePickerEndTime.Enabled = this.checkBoxEndTime.Checked;
        }

        /// <summary>
        /// The schedule is stored even when invalid, but the form stays open and shows the
        /// validation message; only a valid schedule closes the dialog with OK.
        /// </summary>
        private void buttonOk_Click(object sender, EventArgs e)
        {
            this.Schedule = UIConvertTo();
            String message;
            if (!this.Schedule.IsValid(out message))
            {
                MessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                DialogResult = System.Windows.Forms.DialogResult.OK;
                Close();
            }
        }

        /// <summary>
        /// Copies a schedule into the controls. A non-null StartTimeSpan selects delay mode;
        /// otherwise the start-date branch reads sp.StartDate. Only the hours, minutes and seconds
        /// of the span fit in the time picker.
        /// </summary>
        private void UIConvertFrom(ScheduleParameters sp)
        {
            if (sp.StartTimeSpan != null)
            {
                this.radioButtonStartDelay.Checked = true;
                this.radioButtonStartdate.Checked = false;
                this.dateTimePickerStartDelay.Value = new DateTime(1900, 1, 1, sp.StartTimeSpan.Value.Hours, sp.StartTimeSpan.Value.Minutes, sp.StartTimeSpan.Value.Seconds);
            }
            else
            {
                this.radioButtonStartDelay.Checked = false;
                this.radioButtonStartdate.Checked = true;
                this.dateTimePickerStartDate.Value = sp.StartDate.DateAndTime;
                this.dateTimePickerStartTime.Value = sp.StartDate.DateAndTime;
            }

            // These are set directly because a radio button whose state does not change raises no
            // CheckedChanged event.
            dateTimePickerStartDelay.Enabled = radioButtonStartDelay.Checked;
            groupBoxStartDate.Enabled = radioButtonStartdate.Checked;

            // With no EndDate, the end controls keep their constructor defaults: box unchecked and
            // group disabled.
            if (sp.EndDate != null)
            {
                this.checkBoxEndDate.Checked = true;
                this.checkBoxEndTime.Checked = true;
                this.dateTimePickerEndDate.Value = sp.EndDate.DateAndTime;
                this.dateTimePickerEndTime.Value = sp.EndDate.DateAndTime;
            }

            // Clearing the box first makes a schedule without recurrence leave it unchecked; the
            // CheckedChanged handler then disables the group.
            checkBoxRecurring.Checked = false;
            if (sp.RecurringTime != null)
            {
                checkBoxRecurring.Checked = true;
                this.checkBoxFriday.Checked = sp.RecurringTime.DayOfTheWeek[System.DayOfWeek.Friday];
                this.checkBoxMonday.Checked = sp.RecurringTime.DayOfTheWeek[System.DayOfWeek.Monday];
                this.checkBoxSaturday.Checked = sp.RecurringTime.DayOfTheWeek[System.DayOfWeek.Saturday];
                this.checkBoxSunday.Checked = sp.RecurringTime.DayOfTheWeek[System.DayOfWeek.Sunday];
                this.checkBoxThursday.Checked = sp.RecurringTime.DayOfTheWeek[System.DayOfWeek.Thursday];
                this.checkBoxTuesday.Checked = sp.RecurringTime.DayOfTheWeek[System.DayOfWeek.Tuesday];
                this.checkBoxWednesday.Checked = sp.RecurringTime.DayOfTheWeek[System.DayOfWeek.Wednesday];

                this.dateTimePickerRecurTimeStart.Value = sp.RecurringTime.StartTime;
                this.dateTimeRecurTimeEnd.Value = sp.RecurringTime.EndTime;
            }

            checkBoxInterval.Checked = false;
            if (sp.Interval != null)
            {
                checkBoxInterval.Checked = true;
                // Item1 is compared as a unit name: lowering it and title-casing it turns, for
                // example, "MINUTES" into "Minutes" to match a combo entry. Item2 is the count.
                var interval = sp.Interval.GetInterval();

                this.textBoxIntervalValue.Text = interval.Item2.ToString();
                this.comboBoxInterval.SelectedItem = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(interval.Item1.ToLower());
            }
        }

        /// <summary>
        /// Builds a new ScheduleParameters from the controls. Each section is filled only when its
        /// radio button or check box is selected, so unselected parts stay at the constructor's
        /// defaults.
        /// </summary>
        private ScheduleParameters UIConvertTo()
        {
            var sp = new ScheduleParameters();

            if (radioButtonStartDelay.Checked)
            {
                // Reads the picker's time of day as a span: 00:01:30 becomes a delay of 1 minute
                // 30 seconds.
                sp.StartTimeSpan = new TimeSpan(this.dateTimePickerStartDelay.Value.Hour, this.dateTimePickerStartDelay.Value.Minute, this.dateTimePickerStartDelay.Value.Second);
            }

            if (radioButtonStartdate.Checked)
            {
                sp.StartDate = new StartDateTime();
                // Takes the date from one picker and the time of day from the other.
                sp.StartDate.DateAndTime = new DateTime(this.dateTimePickerStartDate.Value.Year, this.dateTimePickerStartDate.Value.Month, this.dateTimePickerStartDate.Value.Day, this.dateTimePickerStartTime.Value.Hour, this.dateTimePickerStartTime.Value.Minute, this.dateTimePickerStartTime.Value.Second);
            }

            if (this.checkBoxEndDate.Checked)
            {
                sp.EndDate = new EndDateTime();
                // When no end time is chosen, the end falls at 23:59:59, so the end date covers
                // the whole day.
                var endTime = new DateTime(2000, 1, 1, 23, 59, 59);
                if (this.checkBoxEndTime.Checked)
                {
                    endTime = new DateTime(2000, 1, 1, this.dateTimePickerEndTime.Value.Hour, this.dateTimePickerEndTime.Value.Minute, this.dateTimePickerEndTime.Value.Second);
                }

                sp.EndDate.DateAndTime = new DateTime(this.dateTimePickerEndDate.Value.Year, this.dateTimePickerEndDate.Value.Month, this.dateTimePickerEndDate.Value.Day, endTime.Hour, endTime.Minute, endTime.Second);
            }

            if (checkBoxRecurring.Checked)
            {
                sp.RecurringTime = new Recurring();

                sp.RecurringTime.DayOfTheWeek[System.DayOfWeek.Friday] = this.checkBoxFriday.Checked;
                sp.RecurringTime.DayOfTheWeek[System.DayOfWeek.Monday] = this.checkBoxMonday.Checked;
                sp.RecurringTime.DayOfTheWeek[System.DayOfWeek.Saturday] = this.checkBoxSaturday.Checked;
                sp.RecurringTime.DayOfTheWeek[System.DayOfWeek.Sunday] = this.checkBoxSunday.Checked;
                sp.RecurringTime.DayOfTheWeek[System.DayOfWeek.Thursday] = this.checkBoxThursday.Checked;
                sp.RecurringTime.DayOfTheWeek[System.DayOfWeek.Tuesday] = this.checkBoxTuesday.Checked;
                sp.RecurringTime.DayOfTheWeek[System.DayOfWeek.Wednesday] = this.checkBoxWednesday.Checked;

                // Recurring times are anchored to 2000-01-01; only their time of day carries
                // meaning.
                sp.RecurringTime.StartTime = new DateTime(2000, 1, 1, this.dateTimePickerRecurTimeStart.Value.Hour, this.dateTimePickerRecurTimeStart.Value.Minute, this.dateTimePickerRecurTimeStart.Value.Second);
                sp.RecurringTime.EndTime = new DateTime(2000, 1, 1, this.dateTimeRecurTimeEnd.Value.Hour, this.dateTimeRecurTimeEnd.Value.Minute, this.dateTimeRecurTimeEnd.Value.Second);
            }

            if (checkBoxInterval.Checked)
            {
                int value = 0;
                // Text that does not parse leaves Interval null instead of raising an error. For
                // example, "5" with Minutes gives a TimeSpan of 00:05:00.
                if (int.TryParse(textBoxIntervalValue.Text, out value))
                {
                    sp.Interval = new ScheduleInterval();

                    // The unit is matched by comparing the lower-cased combo text with each name
                    // in turn; one of the four branches assigns OccuranceInterval.
                    if (((string)this.comboBoxInterval.SelectedItem).ToLower() == "milliseconds")
                    {
                        sp.Interval.OccuranceInterval = new TimeSpan(0, 0, 0, 0, value);
                    }
                    if (((string)this.comboBoxInterval.SelectedItem).ToLower() == "seconds")
                    {
                        sp.Interval.OccuranceInterval = new TimeSpan(0, 0, 0, value, 0);
                    }
                    if (((string)this.comboBoxInterval.SelectedItem).ToLower() == "minutes")
                    {
                        sp.Interval.OccuranceInterval = new TimeSpan(0, 0, value, 0, 0);
                    }
                    if (((string)this.comboBoxInterval.SelectedItem).ToLower() == "hours")
                    {
                        sp.Interval.OccuranceInterval = new TimeSpan(0, value, 0, 0, 0);
                    }
                }
                else
                {
                    //interval value invalid.
                    sp.Interval = null;
                }
            }

            return sp;
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Turns the start day into a full-day window: it enables the end date and end time, copies
        /// the start date to the end date, and sets the times to 00:00:00 and 23:59:59. Checking
        /// the boxes raises their handlers, which enable the matching controls.
        /// </summary>
        private void buttonAllDay_Click(object sender, EventArgs e)
        {
            this.checkBoxEndDate.Checked = true;
            this.checkBoxEndTime.Checked = true;

            this.dateTimePickerEndDate.Value = this.dateTimePickerStartDate.Value;
            this.dateTimePickerStartTime.Value = new DateTime(2000, 1, 1, 0, 0, 0);
            this.dateTimePickerEndTime.Value = new DateTime(2000, 1, 1, 23, 59, 59);
        }

        /// <summary>
        /// Sets the recurring window to cover the whole day, 00:00:00 to 23:59:59; the days of the
        /// week are left unchanged.
        /// </summary>
        private void buttonRecurAllDay_Click(object sender, EventArgs e)
        {
            this.dateTimePickerRecurTimeStart.Value = new DateTime(2000, 1, 1, 0, 0, 0);
            this.dateTimeRecurTimeEnd.Value = new DateTime(2000, 1, 1, 23, 59, 59);
        }

        private void checkBoxInterval_CheckedChanged(object sender, EventArgs e)
        {
            this.groupBoxInterval.Enabled = checkBoxInterval.Checked;
        }

        private void radioButtonStartDelay_CheckedChanged(object sender, EventArgs e)
        {
            dateTimePickerStartDelay.Enabled = radioButtonStartDelay.Checked;
        }

        private void radioButtonStartdate_CheckedChanged_1(object sender, EventArgs e)
        {
            groupBoxStartDate.Enabled = radioButtonStartdate.Checked;

        }

        /// <summary>
        /// The designer wires the All Day button to this handler, which forwards to
        /// buttonAllDay_Click.
        /// </summary>
        private void buttonAllDay_Click_1(object sender, EventArgs e)
        {
            buttonAllDay_Click(sender, e);
        }

        /// <summary>
        /// Holds the input schedule before the form is shown and, after a successful Ok, the
        /// schedule built from the controls.
        /// </summary>
        public ScheduleParameters Schedule { get; set; }
    }
}
