/*
 * Value converter that subtracts the binding parameter from the bound size, for one-way bindings
 * only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    public class HeightWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double val = System.Convert.ToDouble(value) - System.Convert.ToDouble(parameter);
            // Negative results become 50: 30 minus 40 gives 50, while 300 minus 40 gives 260.
            if (val < 0) val = 50;
            return val;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
