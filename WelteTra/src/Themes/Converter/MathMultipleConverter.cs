/*
 * Multiplies the first two values of a MultiBinding as doubles; it works one way only, as
 * ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace WelteTra.Themes.Converter
{
    public sealed class MathMultipleConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            // Missing or null inputs keep the target's value through DoNothing, while text that
            // does not parse gives 0; bound values 3 and 4 give 12.
            if (value == null || value.Length < 2 ||
                value[0] == null ||
                value[1] == null) return Binding.DoNothing;

            double d1, d2;
            if (!Double.TryParse(value[0].ToString(), out d1) ||
                !Double.TryParse(value[1].ToString(), out d2)) return 0;

            return d1 * d2;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
