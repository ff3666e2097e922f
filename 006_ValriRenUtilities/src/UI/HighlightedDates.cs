using System;
using System.Windows.Forms;
using System.Drawing;

namespace ValriRen.Utilities.UI
{
    /// <summary>
    /// Describes one date to highlight and how; Color.Empty in a colour field turns that effect
    /// off.
    /// </summary>
    public class HighlightedDates
    {
        /// <summary>
        /// The date to highlight
        /// </summary>
        public DateTime Date;
        public Color DateColor;
        public Color BoxColor;
        public Color BackgroundColor;
        public bool Bold;
        /// <summary>
        /// X holds the grid row and Y the column; both are set by the calendar for dates that are
        /// in view.
        /// </summary>
        public Point Position = new Point(0, 0);
        /// <summary>
        /// Overwritten whenever the calendar lays out the dates, according to whether the date
        /// falls in the displayed range.
        /// </summary>
        public bool IsVisible = true;

        #region Constructors

        #region Default

        /// <summary>
        /// An empty constructor allowing the developer to set the properties directly
        /// </summary>
        /// <remarks>This constructor allows the developer to set the properties directly</remarks>
        public HighlightedDates()
        {
        }

        #endregion

        #region Overloaded

        /// <summary>
        /// Overloaded constructor where the only parameter is the <see cref="DateTime">DateTime</see> to highlight
        /// </summary>
        /// <param name="date"><see cref="DateTime">DateTime</see> to highlight</param>
        /// <remarks>This constructor applys a default style</remarks>
        public HighlightedDates(DateTime date)
        {
            Date = date;
            BoxColor = BackgroundColor = DateColor = Color.Empty;
            // Only bold text is applied, since every colour is left empty.
            Bold = true;
        }

        /// <summary>
        /// Overloaded constructor which allows the ability to set the color of the text highlight and to bold
        /// </summary>
        /// <param name="date"><see cref="DateTime">DateTime</see> to highlight</param>
        /// <param name="dateColor">A <see cref="Color">Color</see> object that provides the ability to highlight a date's text</param>
        /// <param name="bold">A <see cref="Boolean">Boolean</see> value indicating if the highlighted date's text should be bolded</param>
        /// <remarks>This constructor ignores the BoxColor and BackgroundColor properties</remarks>
        public HighlightedDates(DateTime date, Color dateColor, bool bold)
        {
            Date = date;
            DateColor = dateColor;
            BoxColor = BackgroundColor = Color.Empty;
            Bold = bold;
        }

        /// <summary>
        /// Overloaded construct, which allows the ability to highlight the date's text, add a border around the date, and/or provide a background
        /// </summary>
        /// <param name="date"><see cref="DateTime">DateTime</see> to highlight</param>
        /// <param name="dateColor">A <see cref="Color">Color</see> object that provides the ability to highlight a date's text</param>
        /// <param name="boxColor">A <see cref="Color">Color</see> object that provides the ability to draw a box around a date</param>
        /// <param name="backgroundColor">A <see cref="Color">Color</see> object that provides the ability to set the background of the date</param>
        /// <param name="bold">A <see cref="Boolean">Boolean</see> value indicating if the highlighted date's text should be bolded</param>
        /// <remarks>This constructor requires you to set all relevent properties</remarks>
        public HighlightedDates(DateTime date, Color dateColor, Color boxColor, Color backgroundColor, bool bold)
        {
            Date = date;
            DateColor = dateColor;
            BoxColor = boxColor;
            BackgroundColor = backgroundColor;
            Bold = bold;
        }

        #endregion

        #endregion

    }
}
