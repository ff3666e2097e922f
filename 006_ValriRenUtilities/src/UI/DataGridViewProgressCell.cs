using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ValriRen.Utilities.UI
{
    /// <summary>
    /// A cell that paints its int value, 0 to 100, as a progress bar with the percentage written on it.
    /// </summary>
    public class DataGridViewProgressCell : DataGridViewImageCell
    {
        public DataGridViewProgressCell()
        {
            this.ValueType = typeof(int);
        }

        /// <summary>
        /// The cell paints itself, so the image cell's formatted value is an empty bitmap.
        /// </summary>
        protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle, TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
        {
            return new Bitmap(1, 1);
        }

        protected override void Paint(System.Drawing.Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            // Null counts as 0. Clamping keeps the bar inside the cell: 150 paints as 100.
            int percentage = value == null ? 0 : System.Math.Max(0, System.Math.Min(100, Convert.ToInt32(value)));

            // The content foreground is left out, so base does not draw the blank image over the
            // bar.
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts & ~DataGridViewPaintParts.ContentForeground);

            // The bar is inset 2 pixels. A 104-wide cell at 50 gives a 50-pixel bar.
            Rectangle bar = new Rectangle(cellBounds.X + 2, cellBounds.Y + 2, (cellBounds.Width - 4) * percentage / 100, cellBounds.Height - 5);
            // At 0 percent the width is 0 and nothing is filled.
            if (bar.Width > 0)
            {
                using (Brush bar_brush = new SolidBrush(Color.LimeGreen))
                {
                    graphics.FillRectangle(bar_brush, bar);
                }
            }

            // The text spans the whole cell, so it stays centred whatever the bar's width.
            TextRenderer.DrawText(graphics, percentage.ToString() + "%", cellStyle.Font, cellBounds, cellStyle.ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }
}
