/*
 * Turns a non-empty path string into an image source through ImageSourceUtil for one-way bindings.
 */
using System;
using System.Windows;
using System.Windows.Data;
using SelneTro.Common.Utls;

namespace WelteTra.Utils
{
    class ImagePathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && value != DependencyProperty.UnsetValue && !String.IsNullOrEmpty((string)value))
            {
                // Any failure while loading is swallowed, so a bad path shows as no image, just
                // like null, unset or empty input.
                try
                {
                    var target = ImageSourceUtil.GetImageSource((string)value);
                    return target;
                }
                catch
                {
                }
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
