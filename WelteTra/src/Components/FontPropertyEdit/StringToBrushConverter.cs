/*
 * Turns a bound value into a WPF Brush by passing its ToString text to BrushConverter, and returns
 * null for a null value. Converting back is not supported and always throws.
 */
namespace WelteTra.Components.FontPropertyEdit
{
    using System;
    using System.Windows.Data;
    using System.Windows.Media;

    public class StringToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if(value!=null)
            {
                BrushConverter brushConverter = new BrushConverter();
                return (System.Windows.Media.Brush)brushConverter.ConvertFromString(value.ToString());
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
