using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Diagnostics;
using System.Windows.Threading;
using System.Collections.Generic;

namespace ValriRen.WPF.Utilities
{
    /// <summary>
    /// Interaction logic for BasicCalendar.xaml
    /// </summary>
    public partial class BasicCalendar : UserControl
    {
        /// <summary>
        /// Delegate used to modify the UI from another thread
        /// </summary>
        /// <param name="date"></param>
        private delegate void _SetDisplayedDateDelegate(DateTime date);
        /// <summary>
        /// Delegate used to modify the UI from another thread
        /// </summary>
        /// <param name="date"></param>
        private delegate void _UpdateDatesDelegate(DateTime date, bool[] days, bool trigger_selected_event);



        /// <summary>
        /// This is a strucutre to hold information on the contents of each day, outside of visuals
        /// </summary>
        public class DayContents
        {
            /// <summary>
            /// Day of the month, 1 to 31, within the month shown when the tag was set; a hidden
            /// cell has a null tag instead.
            /// </summary>
            public int Day { get; set; }
            public object Data { get; set; }
        }
        /// <summary>
        /// Event arguments for a date changed event 
        /// </summary>
        public class DateSelectionChangedEventArgs : EventArgs
        {
            public DateTime Date { get; set; }

            /// <summary>
            /// Set by the raiser when the handler should move to the exact time of Date, not only to its day.
            /// </summary>
            public bool AttemptMoveToExactTime { get; set; }
        }
        /// <summary>
        /// This class holds appearance information for a day, 
        /// and can be set by any application
        /// </summary>
        public class DayAppearanceAttributes
        {
            public Brush Background { get; set; }
            public Brush Foreground { get; set; }
            public Brush Border { get; set; }
            public Thickness BorderThickness { get; set; }

            public DayAppearanceAttributes()
            {
                this.Background = Brushes.White;
                this.Foreground = Brushes.Black;
                this.Border = Brushes.Black;
                this.BorderThickness = new Thickness(1);
            }
        }
        /// <summary>
        /// a list of content controlls that represent the visual interface for the day contents
        /// </summary>
        private List<ContentControl> _days = new List<ContentControl>();
        private List<ContentControl> _headers = new List<ContentControl>();
        /// <summary>
        /// a list of currently highlighted days
        /// </summary>
        private List<DateTime> _highlighted_days = new List<DateTime>();
        /// <summary>
        /// The currently displayed calendar month
        /// </summary>
        private DateTime _displayed_date = DateTime.Now;
        /// <summary>
        /// The currently selected date
        /// </summary>
        private DateTime _selected_date = new DateTime(1900,1,1);
        /// <summary>
        /// Enable the interface
        /// </summary>
        private bool _interface_active = true;
        /// <summary>
        /// If this is true, an event will be triggered when a date is selected
        /// </summary>
        public bool TriggerDateSelectedEvent { get; set; }
        /// <summary>
        /// If this is true, an event will be fired when the month changes.
        /// </summary>
        public bool TriggerDateSelectedEventOnMonthChange { get; set; }
        /// <summary>
        /// If this is true, a user will be prevented from making any further inputs
        /// </summary>
        public bool DisableOnDateClicked { get; set; }


        /// <summary>
        /// Normally, this calendar only shows a selected date highlight if it is highlighted
        /// setting this to true, will cause the selected date to always appear.
        /// This is useful for date selection, where a selected date might not be highlighted
        /// which is the normal case
        /// </summary>
        public bool ShowAnySelect { get; set; }

        /// <summary>
        /// Display attributes for a higlighted day
        /// </summary>
        public DayAppearanceAttributes HighlightedDayAttributes { get; set; }
        /// <summary>
        /// Display attributes for a normal day
        /// </summary>
        public DayAppearanceAttributes NormalDayAttributes { get; set; }
        /// <summary>
        /// Display attributes for a selected day
        /// </summary>
        public DayAppearanceAttributes SelectedDayAttributes { get; set; }


        /// <summary>
        /// This event is fired when a date is selected 
        /// </summary>
        public event EventHandler<DateSelectionChangedEventArgs> DateSelected;

        /// <summary>
        /// This event is fired when the calendar month is changed via the widgets
        /// </summary>
        public event EventHandler<DateSelectionChangedEventArgs> MonthChanged;

        /// <summary>
        /// This event is fired when a day is selected that is not highlighted
        /// </summary>
        public event EventHandler<DateSelectionChangedEventArgs> DateWithNoDataSelected;

        /// <summary>
        /// Constructor
        /// </summary>
        public BasicCalendar() 
        {
            this.InitializeComponent();

            this.NormalDayAttributes = new DayAppearanceAttributes();
            this.HighlightedDayAttributes = new DayAppearanceAttributes(); 
            this.HighlightedDayAttributes.Background = Brushes.Red;
            this.HighlightedDayAttributes.Foreground = Brushes.White;
            this.HighlightedDayAttributes.BorderThickness = new Thickness(2);

            this.SelectedDayAttributes = new DayAppearanceAttributes();
            this.SelectedDayAttributes.Background = Brushes.MediumVioletRed;
            this.SelectedDayAttributes.Foreground = Brushes.White;
            this.SelectedDayAttributes.BorderThickness = new Thickness(2);

            this.ShowAnySelect = false;
            this.TriggerDateSelectedEvent = true;
            this.TriggerDateSelectedEventOnMonthChange = false;
            this.DisableOnDateClicked = false;

            this.InitCalendar();
        }

        /// <summary>
        /// clears any high lighted days
        /// </summary>
        private void _ClearHighlightedDays()
        {
            for (int i=0;i<this._highlighted_days.Count;++i)
                this._SetDayUIHighlight(this._highlighted_days[i],false);

            this._highlighted_days.Clear();
        }

        /// <summary>
        /// Highlights a day, adding it to the list of highlighted days
        /// </summary>
        /// <param name="date"></param>
        private void _HighlightDay(DateTime date)
        {
            if (!this._highlighted_days.Contains(date.Date))
                this._highlighted_days.Add(date.Date);

            this._SetDayUIHighlight(date,true);
        }
        /// <summary>
        /// highlights the days by changing the visual appearance
        /// </summary>
        private void _HighLightUIDays()
        {
            foreach (DateTime date in this._highlighted_days)
                this._SetDayUIHighlight(date,true);
        }
        /// <summary>
        /// checks if a day is highlighted 
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public bool IsHighLighted(DateTime date)
        {
            return this._highlighted_days.Contains(date.Date);
        }
        private bool _IsHighLighted(ContentControl element)
        {
            bool highlighted = false;

            if (element.Tag != null)
            {
                DayContents dc = (DayContents)element.Tag;

                // The cell's day number is checked against the length of the month now shown, so a
                // day taken from another month's layout, such as the 31st, can never become an
                // invalid DateTime.
                if (dc.Day <= DateTime.DaysInMonth(this._displayed_date.Year, this._displayed_date.Month))
                    highlighted = IsHighLighted(new DateTime(this._displayed_date.Year, this._displayed_date.Month, dc.Day));
            }

            return highlighted;
        }
        /// <summary>
        /// refreshes the highlight state of the day element for this specified date
        /// </summary>
        /// <param name="date"></param>
        /// <param name="highlight"></param>
        private void _SetDayUIHighlight(DateTime date,bool highlight)
        {
            // Only the day element for the given date is redrawn, and only if it is displayed.
            if (this.IsDisplayed(date))
            {
                ContentControl element = this._GetDayElement(date);

                if (element != null)
                {
                    this._ApplyHighightDecoration(element,highlight);
                }
            }

        }

        /// <summary>
        /// Gets the day element for the specified date
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        private ContentControl _GetDayElement(DateTime date)
        {
            ContentControl ret = null;

            for (int i=0;i<this._days.Count;++i)
            {
                // Hidden cells outside the month carry a null tag and are skipped. Only the day
                // number is matched, so the caller must first make sure the date is in the
                // displayed month.
                if ((DayContents)this._days[i].Tag != null)
                {
                    if (((DayContents)this._days[i].Tag).Day == date.Day)
                    {
                        ret = this._days[i];
                        break;
                    }
                }
            }

            return ret;
        }

        public void UpdateDates(DateTime date,bool[] days,bool trigger_selected_event)
        {
            // Called from another thread, the work is queued on the UI thread and this returns
            // before it runs.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new _UpdateDatesDelegate(this.UpdateDates),date,days,trigger_selected_event);
            }
            else
            {
                List<int> list = new List<int>();
                // Index i stands for day i + 1. For example, {false, true, true} highlights the
                // 2nd and 3rd. The array must not be longer than the month, or building the date
                // throws.
                for (int i = 0; i < days.Length; ++i)
                {
                    if (days[i]) list.Add(i + 1);
                }

                int[] temp_days = new int[list.Count];
                list.CopyTo(temp_days);
                // Clearing first means each call replaces the set of highlighted days rather than
                // adding to it.
                this._ClearHighlightedDays();
                this._AddHighlightedDates(date.Year, date.Month, temp_days, trigger_selected_event);
            }
        }

        /// <summary>
        /// Adds dates to the highlighted dates
        /// </summary>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <param name="days"></param>
        /// <param name="trigger_selected_event"></param>
        private void _AddHighlightedDates(int year,int month,int[] days,bool trigger_selected_event)
        {
            // The trigger_selected_event flag is passed in here but not read.
            for (int i = 0; i < days.Length; ++i)
                this._HighlightDay(new DateTime(year,month,days[i]));
        }

        /// <summary>
        /// Displays and selects the specified date
        /// </summary>
        /// <param name="date"></param>
        public void SetDisplayedDate(DateTime date)
        {
            if (!this.Dispatcher.CheckAccess())
            {   // This is not optimal, but it is a feasible.
                this.Dispatcher.BeginInvoke(new _SetDisplayedDateDelegate(this.SetDisplayedDate),date);
            }
            else this._SetDisplayedDate(date);
        }
        /// <summary>
        /// sets the displayed date
        /// </summary>
        /// <param name="date"></param>
        private void _SetDisplayedDate(DateTime date)
        {
            this.DisplayDate(date);
            this.SelectDate(date);
        }
        /// <summary>
        /// Configures the title on the calendar
        /// </summary>
        /// <param name="date"></param>
        private void _SetTitleDate(DateTime date)
        {
            this.TextBlockMonthYear.Text = date.ToString("MMMM, yyyy");
        }

        public void InitCalendar()
        {
            // Cells are collected row by row and then column by column, so _days[0..41] follow
            // reading order and the index maps straight to the grid position that _DisplayMonth
            // depends on. This only works because every child of GridDays is a ContentControl.
            for (int i = 0; i < 7; ++i )
            {
                for (int j = 0; j < 7; ++j)
                {
                    foreach (ContentControl cc in this.GridDays.Children)
                    {

                        if (Grid.GetRow(cc) == i && Grid.GetColumn(cc)==j)
                        {
                            // Row 0 holds the seven weekday labels; rows 1 to 6 hold the 42 day
                            // buttons.
                            if (i==0) this._headers.Add(cc);
                            else this._days.Add(cc);
                        }
                    }
                }

            }


            this.ContextMenuMonths.Items.Clear();
            for (int i = 0; i < 12; ++i)
            {
                MenuItem mi = new MenuItem();
                // Year 1900 only gives a valid date for formatting the month name, which comes
                // from the current culture.
                mi.Header = new DateTime(1900, i+1, 1).ToString("MMMM");
                mi.Tag = i + 1;
                mi.Click += new RoutedEventHandler(mi_Click);

                this.ContextMenuMonths.Items.Add(mi);
            }
        }

        void mi_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            // Moving to the 1st of the picked month avoids an invalid day, such as the 31st in a
            // 30-day month.
            this.DisplayDate(new DateTime(this._displayed_date.Year, (int)mi.Tag, 1));
            this._DoMonthChangedEvent();
        }

        /// <summary>
        /// Handles the headers on the calendar
        /// </summary>
        /// <param name="shorten"></param>
        private void _DoHeaders(bool shorten)
        {
            for (int i=0;i<this._headers.Count;++i)
            {
                this._headers[i].Content = this.GetDayName(i + 1,shorten);
                // disable focus on the headers so they cant be dragged to.
                this._headers[i].Focusable = false; //<- http://connect.microsoft.com/VisualStudio/feedback/ViewFeedback.aspx?FeedbackID=290722&wa=wsignin1.0
            }
        }

        /// <summary>
        /// Displays the specified date
        /// </summary>
        /// <param name="date"></param>
        public void DisplayDate(DateTime date)
        {
            this._displayed_date = date;
            this._DisplayMonth(date);
        }

        /// <summary>
        /// Selects the specifiec date
        /// </summary>
        /// <param name="date"></param>
        public void SelectDate(DateTime date)
        {
            this._SelectDate(date,true);
        }

        /// <summary>
        /// Selects the date, making no event triggers
        /// </summary>
        /// <param name="date"></param>
        public void SelectDateWithoutEventTrigger(DateTime date)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action<DateTime>(this.SelectDateWithoutEventTrigger), date);
            }
            else this._SelectDateWithoutEventTrigger(date);
        }
        private void _SelectDateWithoutEventTrigger(DateTime date)
        {
            // The flag is turned off around the call and its earlier value is restored afterwards.
            bool trigger = this.TriggerDateSelectedEvent;
            this.TriggerDateSelectedEvent = false;
            this._SelectDate(date,true);
            this.TriggerDateSelectedEvent = trigger;
        }
        /// <summary>
        /// Select the specifiec date 
        /// </summary>
        /// <param name="date"></param>
        /// <param name="select"></param>
        private void _SelectDate(DateTime date,bool select)
        {
            // A date outside the displayed month changes no decoration. With select false, it
            // still resets the stored selection at the end.
            if (this.IsDisplayed(date))
            {
                // Clean up the existing selection
                for (int i = 0; i < this._days.Count; ++i)
                {
                    this._ApplySelectionDecoration(this._days[i], false);
                }

                ContentControl element = this._GetDayElement(date);
                // If no cell matches the day, element is null and the decoration call throws.
                this._ApplySelectionDecoration(element, select);

                if (select)
                { 
                    // Events fire only when the selected day actually changes, so clicking the
                    // same day again raises nothing. DateSelected fires for highlighted days and
                    // DateWithNoDataSelected for all others.
                    if (this._selected_date.Date!=date.Date)
                    {

                        this._selected_date = date;

                        DateSelectionChangedEventArgs de = new DateSelectionChangedEventArgs();
                        de.Date = date;
                        
                        if (this.TriggerDateSelectedEvent)
                        {
                            if (IsHighLighted(date))
                            {
                                if (this.DateSelected!=null) this.DateSelected(this,de);
                            }
                            else
                            {
                                if (this.DateWithNoDataSelected!=null) this.DateWithNoDataSelected(this,de);
                            }
                        }
                    }
                }
            }

            // 1900-01-01 is the marker for "nothing selected", which GetSelectedDate returns as
            // is.
            if (!select) this._selected_date = new DateTime(1900,1,1);
        }


        /// <summary>
        /// Sets the enabled state of the interface
        /// </summary>
        /// <param name="enable"></param>
        private void _EnableInterface(bool enable)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action<bool>(this._EnableInterface), enable);
            }
            else
            {
                Debug.WriteLine("Set interace : " + enable.ToString());

                this._interface_active = enable;
                this.MainGrid.IsEnabled = enable;

                this.OverlayPleaseWait.Visibility = enable ? Visibility.Collapsed : Visibility.Visible;
                // This pumps the dispatcher so the overlay is drawn before any long work that
                // follows on the UI thread.
                this.AllowUIToUpdate();
            }
        }
        public void EnableInterface(bool enable)
        {
            this._EnableInterface(enable);
        }
        /// <summary>
        /// This allows the UI to update itself.
        /// Used becaues the component runs heavy calculations on the main UI thread.
        /// </summary>
        private void AllowUIToUpdate()
        {

            DispatcherFrame frame = new DispatcherFrame();

            // The Render-priority callback ends the nested frame, so PushFrame returns once the
            // pending render work has been processed.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Render,
            new DispatcherOperationCallback(delegate(object parameter)
            {
                frame.Continue = false;
                return null;
            }
                    ), null);

            Dispatcher.PushFrame(frame);

        }

        /// <summary>
        /// Applies selection decoration to the provided day element
        /// </summary>
        /// <param name="element"></param>
        /// <param name="select"></param>
        private void _ApplySelectionDecoration(ContentControl element, bool select)
        {
            bool highlighted = this._IsHighLighted(element);

            if (select)
            {
                if (highlighted || this.ShowAnySelect)
                {
                    element.Background = this.SelectedDayAttributes.Background;
                    element.Foreground = this.SelectedDayAttributes.Foreground;
                    element.BorderThickness = this.SelectedDayAttributes.BorderThickness;
                }
                else this._ApplyNormalDecoration(element);

                // Focus follows the selection, so the keyboard lands on the selected day.
                if (!element.IsFocused)
                    element.Focus();
            }
            else
            {
                if (!highlighted)
                {
                    this._ApplyNormalDecoration(element);
                }
                else
                {
                    this._ApplyHighightDecoration(element, true);
                }
            }
        }

        /// <summary>
        /// Applys normal decoration
        /// </summary>
        /// <param name="element"></param>
        private void _ApplyNormalDecoration(ContentControl element)
        {
            element.Background = this.NormalDayAttributes.Background;
            element.Foreground = this.NormalDayAttributes.Foreground;
            element.BorderThickness = this.NormalDayAttributes.BorderThickness;
        }
        /// <summary>
        /// Applys Highlight decoration
        /// </summary>
        /// <param name="element"></param>
        private void _ApplyHighightDecoration(ContentControl element,bool highlight)
        {
            if (highlight)
            {
                element.Background = this.HighlightedDayAttributes.Background;
                element.Foreground = this.HighlightedDayAttributes.Foreground;
                element.BorderThickness = this.HighlightedDayAttributes.BorderThickness;
            }
            else this._ApplyNormalDecoration(element);
        }

        /// <summary>
        /// Checks if the specified date is currently displayed on the calendar 
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        private bool IsDisplayed(DateTime date)
        {
            bool ret = false;
            // Only the year and month are compared, so any day of the shown month counts as
            // displayed.
            ret = ((this._displayed_date.Date.Year == date.Date.Year)&&(this._displayed_date.Date.Month == date.Date.Month));

            return ret;
        }


        /// <summary>
        /// Clears the currently selected day
        /// </summary>
        private void _ClearSelectedDay()
        { this._SelectDate(this._selected_date,false); }


        /// <summary>
        /// Displays the specified month on the calendar
        /// </summary>
        /// <param name="date"></param>
        private void _DisplayMonth(DateTime date)
        {
            this._DoHeaders(true);
            this._SetTitleDate(date);


            int max_days = DateTime.DaysInMonth(date.Year, date.Month);
            DateTime start_date = new DateTime(date.Year, date.Month, 1);
            DayOfWeek day_of_week = start_date.DayOfWeek;
            int start_index = this.GetStartIndex(day_of_week);

            for (int i = 0; i < this._days.Count; ++i)
            {
                // clean up old data
                this._ApplySelectionDecoration(this._days[i],false);
                this._ApplyHighightDecoration(this._days[i],false);

                // A cell is visible when start_index <= i < start_index + max_days. For example, a
                // month of 30 days starting on a Wednesday fills indexes 3 to 32.
                if (i < start_index || !(i < max_days + start_index))
                {

                    this._days[i].Visibility = System.Windows.Visibility.Hidden;
                    this._days[i].Tag = null;
                }
                else
                {
                    int day = i - start_index + 1;
                    this._days[i].Visibility = System.Windows.Visibility.Visible;
                    this._days[i].Content = day.ToString();

                    DayContents dc = new DayContents();
                    dc.Day = day;
                    this._days[i].Tag = dc;
                }
            }

            this._HighLightUIDays();
            // The earlier selection is applied again if it falls in this month. The stored date is
            // unchanged, so no event fires.
            this._SelectDate(this._selected_date,true);
            
        }

        /// <summary>
        /// A utility function to get the name of a day 
        /// </summary>
        /// <param name="count"></param>
        /// <param name="shorten"></param>
        /// <returns></returns>
        private string GetDayName(int count,bool shorten)
        {
            // Counts 1 to 7 map to Sun to Sat. Any other count gives its offset from 7 as text.
            string ret = (count-7).ToString();
            if (count == 1)
                ret = "Sun";
            if (count == 2)
                ret = "Mon";
            if (count == 3)
                ret = "Tue";
            if (count == 4)
                ret = "Wed";
            if (count == 5)
                ret = "Thu";
            if (count == 6)
                ret = "Fri";
            if (count == 7)
                ret = "Sat";


            if (shorten)
            {
                // With shorten set, three-letter names are cut to two, for example "Wed" becomes
                // "We".
                if (ret.Length == 3)
                    ret = ret.Substring(0, 2);
            }

            return ret;
        }

        /// <summary>
        /// A utility function to get the start index of a month
        /// </summary>
        /// <param name="day_of_week"></param>
        /// <returns></returns>
        private int GetStartIndex(DayOfWeek day_of_week)
        {
            // Sunday is column 0, which matches the header order from GetDayName.
            int ret = 0;
            switch(day_of_week)
            {
                case DayOfWeek.Sunday:
                    ret = 0;
                    break;
                case DayOfWeek.Monday:
                    ret = 1;
                    break;
                case DayOfWeek.Tuesday:
                    ret = 2;
                    break;
                case DayOfWeek.Wednesday:
                    ret = 3;
                    break;
                case DayOfWeek.Thursday:
                    ret = 4;
                    break;
                case DayOfWeek.Friday:
                    ret = 5;
                    break;
                case DayOfWeek.Saturday:
                    ret = 6;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// A function called when a day is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Day_Clicked(object sender, RoutedEventArgs e)
        {
            if (this._interface_active)
            {
                Debug.WriteLine("DAY : mouse click handeled : " + e.Handled.ToString());

                if (((ContentControl)sender).Tag != null)
                {
                    DayContents dc = (DayContents)((ContentControl)sender).Tag;
                    int day = dc.Day;
                    // The displayed date takes the clicked day, so the year and month stay the
                    // same and GetDisplayedDate reports the exact day.
                    this._displayed_date = new DateTime(this._displayed_date.Year, this._displayed_date.Month, day);
                    this._SelectDate(new DateTime(this._displayed_date.Year, this._displayed_date.Month, day), true);

                    Debug.WriteLine("Highlighted : " + this.IsHighLighted(this._displayed_date).ToString());
                }
            }
        }
        private void Month_Clicked(object sender, RoutedEventArgs e)
        {
            // The buttons are told apart by their XAML names, so renaming either button in XAML
            // stops that button from changing the month.
            if (((ContentControl)sender).Name == "ButtonIncrease")
            {
                this.DisplayDate(this._displayed_date.AddMonths(1));
            }
            if (((ContentControl)sender).Name == "ButtonDecrease")
            {
                this.DisplayDate(this._displayed_date.AddMonths(-1));
            }

            this._DoMonthChangedEvent();
        }
        private void _DoMonthChangedEvent()
        {
            if (this.MonthChanged != null)
            {
                    DateSelectionChangedEventArgs a = new DateSelectionChangedEventArgs();
                    a.Date = this._displayed_date;
                    this.MonthChanged(this,a);
            }
        }
        private void Day_DoubleCLicked(object sender, RoutedEventArgs e)
        {
            // Marking the double click handled stops it from bubbling to parent controls.
            e.Handled = true;
        }

        private void TextBlockMonthYear_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((TextBlock)sender).ContextMenu.IsEnabled = true;
            ((TextBlock)sender).ContextMenu.PlacementTarget = (UIElement)sender;
            ((TextBlock)sender).ContextMenu.Placement = PlacementMode.Bottom;
            ((TextBlock)sender).ContextMenu.IsOpen = true;
        }

        public DateTime GetSelectedDate()
        {
            return this._selected_date;
        }

        public DateTime GetDisplayedDate()
        {
            return this._displayed_date;
        }
        /// <summary>
        /// event invoked when the 'mask' is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Overlay_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {

            Debug.WriteLine("interface active : " + this._interface_active.ToString());
            if (!this._interface_active)
            {
                // While the interface is disabled, the event is handled in the preview stage, so
                // no mouse press reaches the controls underneath.
                e.Handled = true;

                Debug.WriteLine("OVERLAY : mouse click handeled : " + e.Handled.ToString());
            }
        }
    }
}
