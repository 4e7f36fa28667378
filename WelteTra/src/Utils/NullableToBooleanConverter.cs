/*
 * Passes a bool through and turns every other value, null included, into false; ConvertBack
 * throws, so bindings must stay one-way.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace WelteTra.Utils
{
    public class NullableToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A nullable bool with no value boxes to null and so also yields false.
            var v = value as bool?;
            if (v == null)
                return false;
            return v.Value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
