/*
 * Decodes a bound Stream into a small thumbnail BitmapImage for display. It returns null whenever
 * decoding fails.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace WelteTra.Modules.SplitTrim {
    public sealed class UriToBitmapConverter : IValueConverter {
        [DllImport("gdi32.dll", SetLastError = true)]
        private static extern bool DeleteObject(IntPtr hObject);

        public object Convert(object value,
            Type targetType,
            object parameter,
            CultureInfo culture) {
            try {


                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                // When both dimensions are set, the image is scaled to exactly 60×30 whatever its
                // aspect ratio.
                bitmap.DecodePixelWidth = 60;
                bitmap.DecodePixelHeight = 30;
                // OnLoad reads the whole stream during EndInit, so the bitmap does not depend on
                // the stream after this call.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                // A value that is not a Stream throws here and ends in the null result.
                bitmap.StreamSource = (Stream)value;
                bitmap.EndInit();

                return bitmap;
            } catch (Exception ex)
            {
                return null;
            }
        }

        public object ConvertBack(object value,
            Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }

}
