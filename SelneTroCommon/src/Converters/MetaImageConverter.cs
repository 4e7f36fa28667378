/*
 * One-way WPF converter that turns a bound file path into an ImageSource, preferring a thumbnail
 * file from ImageSourceUtil when one exists and deleting that file after loading. Any failure is
 * swallowed, and a null result becomes DependencyProperty.UnsetValue.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using SelneTro.Common.Utls;

namespace SelneTro.Common.Converters
{
    public class MetaImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ImageSource result = null;
            if (value != null && value != DependencyProperty.UnsetValue)
            {
                if (value.ToString() != "")
                {
                    string path = value.ToString();
                    try
                    {
                        string tempFilePath = ImageSourceUtil.GetThumbImage(path);
                        // The thumbnail replaces the original path only when its file exists;
                        // otherwise the original path is loaded.
                        if (File.Exists(tempFilePath))
                        {
                            path = tempFilePath;
                        }

                        result = ImageSourceUtil.GetImageSource(path);
                        //释放图片
                        File.Delete(tempFilePath);
                    }
                    catch (Exception)
                    { }
                }
            }

            // UnsetValue rather than null lets the binding fall back to its FallbackValue or the
            // property default.
            return result == null ? DependencyProperty.UnsetValue : result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding.DoNothing leaves the source untouched when the target changes.
            return Binding.DoNothing;
        }
    }
}
