using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ValriRen.Utilities.UI
{
    /// <summary>
    /// A MonthCalendar that paints extra highlights (background, text colour or bold, border) over
    /// chosen dates in the visible range.
    /// </summary>
    public class MonthCalendarExtender : MonthCalendar
    {
        /// <summary>
        /// Defines a Windows message constant
        /// </summary>
        protected static int WM_PAINT = 0x0F;
        /// <summary>
        /// Defines rectangular dimensions for a box representing a day
        /// </summary>
        private Rectangle _dayBox;
        /// <summary>
        /// Holds information about the displayed date range
        /// </summary>
        private SelectionRange _range;
        /// <summary>
        /// Stores the top of the day display
        /// </summary>
        private int _dayTop = 0;
        /// <summary>
        /// List of <see cref="HighlightedDates"/>
        /// </summary>
        private List<HighlightedDates> _highlightedDates = new List<HighlightedDates>();
        /// <summary>
        /// Provides the ability to highlight the dates in various ways in a MonthCalendar control
        /// </summary>
        /// <param name="highlighteddates">list of <see cref="HighlightedDates">HighlightedDates</see> objects</param>
        /// <remarks>This extended control provides enhanced functionality not available in Microsoft's MonthCalendar control. The developer may create a list of dates to be highlighted in a variety of ways in day's square in the MonthCalendar.  Out of range dates are handled gracefully.</remarks>
        public MonthCalendarExtender(List<HighlightedDates> highlighteddates)
        {
            // The list passed in is kept by reference, so its items get their Position and
            // IsVisible written into them.
            _MonthCalendarExtender(highlighteddates);
        }
        /// <summary>
        /// Provides the ability to highlight the dates in a MonthCalendar in a variety of ways
        /// </summary>
        /// <param name="dates">An array of <see cref="DateTime">DateTime</see> objects to highlight</param>
        /// <param name="template">A <see cref="HighlightedDates">HighlightedDates</see> object used to load the appropriate styling</param>
        /// <remarks>This extended control provides enhanced functionality not available in Microsoft's MonthCalendar control. The developer may create a list of dates to be highlighted in a variety of ways in day's square in the MonthCalendar.  Out of range dates are handled gracefully.</remarks>
        public MonthCalendarExtender(DateTime[] dates, HighlightedDates template)
        {
            SetDates(dates, template);
        }
        /// <summary>
        /// Provides the ability to highlight the dates in various ways in a MonthCalendar control
        /// </summary>
        /// <param name="highlighteddates">list of <see cref="HighlightedDates">HighlightedDates</see> objects</param>
        /// <remarks>This extended control provides enhanced functionality not available in Microsoft's MonthCalendar control. The developer may create a list of dates to be highlighted in a variety of ways in day's square in the MonthCalendar.  Out of range dates are handled gracefully.</remarks>
        public void SetDates(List<HighlightedDates> highlighteddates)
        {
            _MonthCalendarExtender(highlighteddates);
        }
        /// <summary>
        /// Provides the ability to highlight the dates in a MonthCalendar in a variety of ways
        /// </summary>
        /// <param name="dates">An array of <see cref="DateTime">DateTime</see> objects to highlight</param>
        /// <param name="template">A <see cref="HighlightedDates">HighlightedDates</see> object used to load the appropriate styling</param>
        /// <remarks>This extended control provides enhanced functionality not available in Microsoft's MonthCalendar control. The developer may create a list of dates to be highlighted in a variety of ways in day's square in the MonthCalendar.  Out of range dates are handled gracefully.</remarks>
        public void SetDates(DateTime[] dates, HighlightedDates template)
        {
            //create our list of <see cref="HighlightedDates">HighlightedDates</see> objects to pass to the internal method
            List<HighlightedDates> hldates = new List<HighlightedDates>();

            //load the list of <see cref="HighlightedDates">HighlightedDates</see> objects with a <see cref="HighlightedDates">HighlightedDates</see> object created with a template
            for (int i = 0; i < dates.Length; i++)
            {
                // Each date gets its own object copying the template's colours and bold flag; the
                // template's own date is ignored.
                HighlightedDates hldate = new HighlightedDates(dates[i],
                    template.DateColor, template.BoxColor, template.BackgroundColor, template.Bold);
                hldates.Add(hldate);
            }
            _MonthCalendarExtender(hldates);
        }
        /// <summary>
        /// Shared constructor
        /// </summary>
        private void _MonthCalendarExtender(List<HighlightedDates> highlighteddates)
        {
            //make sure we're not showing today
            ShowTodayCircle = false;

            //store the highlighted dates
            _highlightedDates = highlighteddates;

            //get the range of displayed dates
            _range = GetDisplayRange(false);

            //define the dimensions of the day boxes
            SetDayBoxSize();

            //set the position of all reference date highlights
            SetPosition(_highlightedDates);
        }

        /// <summary>
        /// Set the position and visibility of the <see cref="HighlightedDates">HighlightedDates</see> objects in the display
        /// </summary>
        /// <param name="hlDates">list of <see cref="HighlightedDates">HighlightedDates</see> objects</param>
        /// <remarks>The position of the <see cref="HighlightedDates">HighlightedDates</see> object is used to position the date highlight in the proper day box in the display.</remarks>
        private void SetPosition(List<HighlightedDates> hlDates)
        {

            int row = 0;    //will store the row of our day
            int col = 0;    //will store the column

            //process all dates
            hlDates.ForEach(delegate(HighlightedDates date)
            {

                //date fall within the range?
                if (date.Date >= _range.Start && date.Date <= _range.End)
                {
                    //calculate our position
                    TimeSpan ts = date.Date.Subtract(_range.Start);     //the number of days since the first day
                    // Row is counted from 0, since the top offset already points at the first date
                    // row. For example, 10 days after the start gives row 1, column 3.
                    row = ts.Days / 7;                              //calculate the row (there are always 7 days per row)
                    col = ts.Days % 7;                              //the column is the remainder if we divide by 7

                    //set the position
                    date.Position = new Point(row, col);

                    //we can see the date
                    date.IsVisible = true;
                }
                //the date does not fall in the displayed range
                else
                    date.IsVisible = false;
            });
        }

        /// <summary>
        /// Receives Windows messages
        /// </summary>
        /// <param name="m"><see cref="Message">Message</see> object used to pass information between Windows and a control</param>
        protected override void WndProc(ref Message m)
        {
            // The base control paints first so the highlights are drawn on top of its output.
            base.WndProc(ref m); //be sure to call the inherited handler!!!

            // The control does not raise Paint normally, so after each paint message the drawing
            // is done by calling OnPaint with a graphics object for the whole window.
            if (m.Msg == WM_PAINT)
            {
                //gain access to the canvas for drawing
                System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(this.Handle);

                //create a paint event
                PaintEventArgs e = new PaintEventArgs(g, new Rectangle(0, 0, this.Width, this.Height));

                //fire the paint event to perform our custom drawing
                OnPaint(e);
                g.Dispose();
            }
        }

        /// <summary>
        /// Performs custom paint actions used to highlight dates
        /// </summary>
        /// <param name="e">parameters passed from the OnPaint event handler</param>
        /// <remarks>Use the <see cref="HighlightedDates">HighlightedDates</see> and supporting methods to highlight dates in the MonthCalendar in a verity of ways from background of the date graphic to border around the date graphic and/or the date text itself. This technique gracefully handles out of range dates, and may be updated at any time, by simply making a call to the <see cref="SetDates">SetDates</see> method, or closing and reopening your form.</remarks>
        protected override void OnPaint(PaintEventArgs e)
        {
            //call the inherited method
            base.OnPaint(e);

            //get access to the graphics control
            System.Drawing.Graphics g = e.Graphics;

            //get the range of displayed dates
            _range = GetDisplayRange(false);

            //define the dimensions of the day boxes
            SetDayBoxSize();

            //set the position of all reference date highlights
            SetPosition(_highlightedDates);

            //paint all reference dates in the displayed range
            _highlightedDates.ForEach(delegate(HighlightedDates date)
            {
                //paint the dates only if defined, or they fall inside the range
                if (date.IsVisible)
                {
                    //define a standard rectangle for each day
                    Rectangle backgroundRect = new Rectangle(date.Position.Y * _dayBox.Width + 1,
                        date.Position.X * _dayBox.Height + _dayTop,
                        _dayBox.Width, _dayBox.Height);

                    //apply backrgound colors
                    if (date.BackgroundColor != Color.Empty && !IsSelected(date.Date))
                    {
                        //using the Graphics object, fill a rectangle with a colored background
                        using (Brush brush = new SolidBrush(date.BackgroundColor))
                        {
                            // The background is skipped for selected dates so the control's
                            // selection colour stays visible.
                            g.FillRectangle(brush, backgroundRect);
                        }
                    }

                    //apply framework style date highlights if necessary (date color, bold text)
                    if (date.Bold || date.DateColor != Color.Empty)
                    {
                        //define the font color
                        Color tcolor = date.DateColor;
                        // Selected dates get white text so they stay readable on the selection
                        // background.
                        if (IsSelected(date.Date)) tcolor = Color.White;

                        //draw the highlight with a font object
                        using (Font tFont = new Font(this.Font, (date.Bold ? FontStyle.Bold : FontStyle.Regular)))
                        {
                            TextRenderer.DrawText(g, date.Date.Day.ToString(), tFont, backgroundRect, tcolor, TextFormatFlags.HorizontalCenter);
                        }
                    }

                    //apply border highlight
                    if (date.BoxColor != Color.Empty && !IsSelected(date.Date))
                    {
                        //draw a border rectangle
                        using (Pen pen = new Pen(date.BoxColor))
                        {
                            // The border uses the same cell rectangle as the background fill.
                            Rectangle boxRect = new Rectangle(date.Position.Y * _dayBox.Width + 1,
                                date.Position.X * _dayBox.Height + _dayTop,
                                _dayBox.Width, _dayBox.Height);

                            g.DrawRectangle(pen, boxRect);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Compares dates only, so the time of day does not affect whether a date counts as
        /// selected.
        /// </summary>
        private bool IsSelected(DateTime date)
        {
            bool blnIsSelected = false;
            if (date.Date >= SelectionStart && date.Date <= SelectionEnd) blnIsSelected = true;
            return blnIsSelected;
        }

        /// <summary>
        /// Get the dimensions of a day box
        /// </summary>
        private void SetDayBoxSize()
        {
            // Scans inward from both edges at x = 1 to find the top and bottom of the day grid,
            // then divides that height into six week rows.
            int intOffset = Height;  //used to find starting height of day graphic

            //iterate to the proper starting height of a day's cell
            while (HitTest(1, _dayTop).HitArea != MonthCalendar.HitArea.Date &&
                HitTest(1, _dayTop).HitArea != MonthCalendar.HitArea.PrevMonthDate &&
                HitTest(1, _dayTop).HitArea != MonthCalendar.HitArea.WeekNumbers &&
                HitTest(1, _dayTop).HitArea != MonthCalendar.HitArea.Nowhere) _dayTop += 1;

            //iterate to the proper ending height of a day's cell
            while (HitTest(1, intOffset).HitArea != MonthCalendar.HitArea.Date &&
                HitTest(1, intOffset).HitArea != MonthCalendar.HitArea.NextMonthDate &&
                HitTest(1, intOffset).HitArea != MonthCalendar.HitArea.WeekNumbers &&
                HitTest(1, intOffset).HitArea != MonthCalendar.HitArea.Nowhere) intOffset -= 1;

            //set the dimensions of a day box
            _dayBox.Size = new Size(Width / 7, (intOffset - _dayTop) / 6);
            // The computed cell size is written to the debug output.
            Debug.WriteLine(_dayBox.Size.ToString());
        }
    }
}
