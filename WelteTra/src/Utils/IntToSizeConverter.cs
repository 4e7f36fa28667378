/*
 * Formats a byte count as text in steps of 1024, with two decimals and a B, K, M, G or T suffix;
 * null shows "0 M".
 */
using System;
using System.Windows.Data;

namespace WelteTra.Utils
{
    public class IntToSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return "0 M";
            // The value's text must parse as a long, or Parse throws.
            var length = long.Parse(value.ToString());
            return GetFileSize(length);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Picks the largest unit the size reaches: 1536 is below 1024² so it gives 1536/1024 =
        /// "1.50 K", while bytes keep no decimals, so 512 gives "512 B"; anything from 1024⁴ up
        /// stays in T.
        /// </summary>
        private string GetFileSize(long size)
        {
            double kb = 1024 * 1.0;
            if (size < kb)
            {
                return size.ToString()+" B";
            }
            else if (size < Math.Pow(kb, 2))
            {
                return (size/kb).ToString("f2")+" K";
            }
            else if (size < Math.Pow(kb, 3))
            {
                return (size / Math.Pow(kb,2)).ToString("f2")+" M";
            }
            else if (size < Math.Pow(kb, 4))
            {
                return (size / Math.Pow(kb, 3)).ToString("f2")+" G";
            }

            return (size / Math.Pow(kb, 4)).ToString("f2")+" T";
        }
    }
}
