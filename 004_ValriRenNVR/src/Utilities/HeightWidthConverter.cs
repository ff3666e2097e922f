using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

// Used to subtract a given margin from the value returned by the grid cell: Add to margin to the numeric property of the grid cell value

namespace ValriRen.NVR.Utilities
{
    //Converter Class:
    public class HeightWidthConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Example: value 300 with parameter 20 gives 280. A negative result such as 10 − 20 is
            // replaced by 50, not clamped to 0.
            double param_val = System.Convert.ToDouble(value) - System.Convert.ToDouble(parameter);
            if (param_val < 0)
                param_val = 50;

            return param_val;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
