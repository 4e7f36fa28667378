/*
 * Formats a bound value for display with exactly one decimal place, one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace WelteTra.Modules.PropertyEffectModule
{
    public class DoubleConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value's text is parsed as a float and formatted as "F1", both in the current
            // culture, so 3.14159 becomes "3.1" and 2 becomes "2.0".
            string val = string.Format("{0:F1}", float.Parse(value.ToString()));
            return val;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
