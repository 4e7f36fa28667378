/*
 * Binding converter that shows an element only when the bound value's text parses to 0 and
 * collapses it for other integers; ConvertBack throws.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace WelteTra.CustomControls.CusListBox
{
    public class IntToVisibiltyConverter:IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be non-null and its text an integer, or this throws.
            int tag = int.Parse(value.ToString());
            var result = tag == 0 ? Visibility.Visible : Visibility.Collapsed;
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
