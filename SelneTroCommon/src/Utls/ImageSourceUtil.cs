/*
 * Loads image files into WPF image sources and writes thumbnail or converted images to the cache
 * folders defined by PathUtils. File bytes are read into memory first, so decoding never holds the
 * source file open. Decoding is tried with BitmapImage, and if that throws, the same bytes are
 * decoded through GDI+ and turned into a BitmapSource. The thumbnail helpers cache their output on
 * disk under names built from the source file name or from an MD5 of the source path.
 * GetThumbImageOfMaterialView and DeleteThumImagePathFile must build the cache name the same way,
 * or deletes will miss the cached file.
 */
using SelneTro.DependencyInjection;
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SelneTro.Common.Utls
{
    public static class ImageSourceUtil
    {
        /// <summary>
        /// Fixed thumbnail size used by GetTimeLineThumbImage, which applies both values without
        /// keeping the aspect ratio.
        /// </summary>
        public const int THUM_IMAGE_WIDTH = 90;
        public const int THUM_IMAGE_HEIGHT = 90;

        /// <summary>
        /// Frees a GDI object handle; GetBitmapSource needs it because the HBITMAP returned by
        /// Bitmap.GetHbitmap is not freed when the Bitmap is disposed.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Reads the whole file. On any failure it waits 50 ms and tries once more, so a file
        /// briefly locked by another writer can still be read. If the second read also fails it
        /// returns null, and callers then get a null image.
        /// </summary>
        private static byte[] GetImageBytes(string filePath)
        {
            var logger = Application.Current.GetService<Base.ILog>();
            try
            {
                return System.IO.File.ReadAllBytes(filePath);
            }
            catch
            {
                try
                {
                    Task.Delay(50).Wait();
                    return System.IO.File.ReadAllBytes(filePath);
                }
                catch
                {

                }
            }
            return null;

        }

        /// <summary>
        /// Never throws: a missing path is logged and leads to a null image, because GetBitmapImage
        /// returns null for null bytes. Any decode failure is logged and also returns null.
        /// </summary>
        public static ImageSource GetImageSource(string imgPath)
        {
            var logger = Application.Current.GetService<Base.ILog>();
            try
            {
                string filePath = imgPath;
                byte[] imageBytes = null;
                if (!string.IsNullOrEmpty(filePath) && System.IO.File.Exists(filePath))
                {
                    imageBytes = GetImageBytes(filePath);
                }
                else if (logger != null)
                    logger.Log(Log4Net.LogType.Error, "GetImageSource Fail.[" + imgPath + "] not exists", null);

                BitmapSource bitmapImage = null;
                try
                {
                    // Null width and height decode the image at its own pixel size.
                    bitmapImage = GetBitmapImage(imageBytes, null, null);
                }
                catch (Exception) //gif图像读取bitmap 会报错，使用bitmapsource 来读取
                {
                    bitmapImage = GetBitmapSource(imageBytes, null, null);
                }


                imageBytes = null;
                return bitmapImage;
            }
            catch (Exception ex)
            {
                if (logger != null)
                    logger.Log(Log4Net.LogType.Error, "GetImageSource Fail.[" + imgPath + "]", ex);
                return null;
            }
        }

        /// <summary>
        /// Unlike the one-argument overload, this has no logging or outer catch, so an exception
        /// from the GDI+ fallback reaches the caller. A missing file still returns null.
        /// </summary>
        public static ImageSource GetImageSource(string imgPath, int width, int height)
        {
            string filePath = imgPath;
            byte[] imageBytes = null;
            if (!string.IsNullOrEmpty(filePath) && System.IO.File.Exists(filePath))
            {
                imageBytes = GetImageBytes(filePath);
            }
            BitmapSource bitmapImage = null;
            try
            {
                bitmapImage = GetBitmapImage(imageBytes, width, height);
            }
            catch (Exception) //gif图像读取bitmap 会报错，使用bitmapsource 来读取
            {
                bitmapImage = GetBitmapSource(imageBytes, width, height);
            }
            imageBytes = null;
            return bitmapImage;
        }

        /// <summary>
        /// Makes a 150-pixel-high thumbnail in MediaCachePath and returns its path. If the source
        /// does not exist it returns an empty string.
        /// </summary>
        public static string GetThumbImage(string imgPath)
        {
            if (!System.IO.File.Exists(imgPath))
                return string.Empty;

            var filename = System.IO.Path.GetFileName(imgPath);
            var imgCachePath = PathUtils.MediaCachePath;
            if (!System.IO.Directory.Exists(imgCachePath))
                System.IO.Directory.CreateDirectory(imgCachePath);
            // The saved name is a new GUID followed by the source file name, so every call writes
            // a new file.
            var imgSavePath = System.IO.Path.Combine(imgCachePath, Guid.NewGuid().ToString() + filename);
            if (System.IO.File.Exists(imgSavePath))
                return imgSavePath;

            using (var bitmap = (Bitmap)Bitmap.FromFile(imgPath))
            {
                double oriWidth = bitmap.Width;
                double oriHeight = bitmap.Height;
                var oriRate = oriWidth / oriHeight;
                int thumHeight = 150;
                // Width follows the source aspect ratio and is truncated. For example, a 1920x1080
                // source gives a rate of 1.777…, and 150 × 1.777… = 266.67 becomes 266.
                int thumWidth = (int)(thumHeight * oriRate);

                var imgThumbnail = bitmap.GetThumbnailImage(thumWidth, thumHeight, null, IntPtr.Zero);

                imgThumbnail.Save(imgSavePath);

            }

            return imgSavePath;
        }


        /// <summary>
        /// Returns a cached 150-pixel-high thumbnail in ThumbCachePath\MaterialThumb, and creates
        /// it only when no file with that name exists yet.
        /// </summary>
        public static string GetThumbImageOfMaterialView(string imgPath, string materialId)
        {
            if (!System.IO.File.Exists(imgPath))
                return string.Empty;

            var fileName = System.IO.Path.GetFileName(imgPath); //7b3fe0a4-23a7-40cb-a624-e4b20e3e768f-myjpg.jpg
            var extend = System.IO.Path.GetExtension(imgPath);
            var imgCachePath = System.IO.Path.Combine(PathUtils.ThumbCachePath, "MaterialThumb");
            if (!System.IO.Directory.Exists(imgCachePath))
                System.IO.Directory.CreateDirectory(imgCachePath);


            // The incoming materialId is overwritten, so the cache name depends only on the source
            // path string.
            materialId = MD5Utl.GetMD5String(imgPath);  //imgPath 是图片原始路径 后续修改时间戳等不会变
            // The name is the MD5 hex of the path, then "_150", then the original extension.
            // DeleteThumImagePathFile rebuilds exactly this name.
            var middleImgPath = System.IO.Path.Combine(imgCachePath, materialId + "_150" + extend);
            if (System.IO.File.Exists(middleImgPath))
                return middleImgPath;

            using (var bitmap = (Bitmap)Bitmap.FromFile(imgPath))
            {
                double oriWidth = bitmap.Width;
                double oriHeight = bitmap.Height;
                var oriRate = oriWidth / oriHeight;
                int thumHeight = 150;
                int thumWidth = (int)(thumHeight * oriRate);

                var imgThumbnail = bitmap.GetThumbnailImage(thumWidth, thumHeight, null, IntPtr.Zero);

                imgThumbnail.Save(middleImgPath);

            }

            return middleImgPath;
        }

        /// <summary>
        /// Removes the thumbnail that GetThumbImageOfMaterialView made for the same path. If the
        /// file does not exist it does nothing, and a failed delete is ignored.
        /// </summary>
        public static void DeleteThumImagePathFile(string imgPath)
        {
            var extend = System.IO.Path.GetExtension(imgPath);
            var imgCachePath = System.IO.Path.Combine(PathUtils.ThumbCachePath, "MaterialThumb");


            var materialId = MD5Utl.GetMD5String(imgPath);  //imgPath 是图片原始路径 后续修改时间戳等不会变
            var middleImgPath = System.IO.Path.Combine(imgCachePath, materialId + "_150" + extend);
            if (!System.IO.File.Exists(middleImgPath))
                return;
            try
            {
                System.IO.File.Delete(middleImgPath);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Timeline thumbnails are stored in MediaCachePath as MD5-of-path, then "_", then the file
        /// name. Once that file exists it is returned without being regenerated.
        /// </summary>
        public static string GetTimeLineThumbImage(string imgPath)
        {
            if (!System.IO.File.Exists(imgPath))
                return string.Empty;
            var filename = System.IO.Path.GetFileName(imgPath);
            var imgCachePath = PathUtils.MediaCachePath;
            if (!System.IO.Directory.Exists(imgCachePath))
                System.IO.Directory.CreateDirectory(imgCachePath);
            var imgSavePath = System.IO.Path.Combine(imgCachePath, MD5Utl.GetMD5String(imgPath) + "_" + filename);
            if (System.IO.File.Exists(imgSavePath))
                return imgSavePath;

            using (var bitmap = (Bitmap)Bitmap.FromFile(imgPath))
            {
                // Both sides are fixed at 90, so a 1920x1080 source is squeezed into 90x90.
                int thumHeight = THUM_IMAGE_HEIGHT;
                int thumWidth = THUM_IMAGE_WIDTH;

                var imgThumbnail = bitmap.GetThumbnailImage(thumWidth, thumHeight, null, IntPtr.Zero);

                imgThumbnail.Save(imgSavePath);

            }
            return imgSavePath;
        }

        /// <summary>
        /// Returns null for null or empty input. Otherwise it decodes with BitmapImage and rethrows
        /// any failure, which lets GetImageSource fall back to GetBitmapSource.
        /// </summary>
        public static BitmapSource GetBitmapImage(byte[] imgBuffer, int? width, int? height)
        {
            if (imgBuffer == null || imgBuffer.Length == 0)
                return null;
            BitmapImage bitmapImage = new BitmapImage();
            try
            {
                bitmapImage.BeginInit();

                using (System.IO.MemoryStream stream = new System.IO.MemoryStream(imgBuffer))
                {
                    // OnLoad reads the whole stream during EndInit, so the image stays usable
                    // after the using block disposes the MemoryStream.
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.StreamSource = stream;
                    // Setting only one decode dimension keeps the aspect ratio. When both are set,
                    // the image is decoded to exactly that size.
                    if (width != null)
                        bitmapImage.DecodePixelWidth = (int)width;
                    if (height != null)
                        bitmapImage.DecodePixelHeight = (int)height;
                    bitmapImage.EndInit();
                    bitmapImage.Freeze();//冻结对象，使得这个BitmapImage对象在其它多个线程中不能被修改，从而使得可以用于跨线程共享这个BitmapImage
                }
                return bitmapImage;
            }
            catch (Exception ex)
            {
                bitmapImage.EndInit();
                throw ex;
            }
        }


        /// <summary>
        /// Re-encodes a GDI+ bitmap as PNG in memory and loads it as a BitmapImage. The result is
        /// not frozen, so it belongs to the calling thread.
        /// </summary>
        public static BitmapImage BitmapToImageSource(Bitmap bitmap)
        {
            using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
            {
                bitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
                memoryStream.Position = 0;
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;//设置缓存模式
                bitmapImage.UriSource = null;//StreamSource与UriSource不能一起设置，若设置后者属性则覆盖前者
                bitmapImage.StreamSource = memoryStream;
                // EndInit must run inside the using block; with OnLoad, the stream is fully read
                // there before it is disposed.
                bitmapImage.EndInit();
                return bitmapImage;
            }
        }


        /// <summary>
        /// Fallback decoder that goes through GDI+ and an HBITMAP. It returns null for null or
        /// empty input.
        /// </summary>
        private static BitmapSource GetBitmapSource(byte[] buffer, int? width, int? height)
        {
            BitmapSource source = null;
            if (buffer == null || buffer.Length == 0)
                return source;
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream(buffer))
            {
                using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(stream))
                {
                    BitmapSizeOptions bso = BitmapSizeOptions.FromEmptyOptions();
                    // A size is applied only when both width and height are given; otherwise the
                    // image keeps its own pixel size.
                    if (width != null && height != null)
                    {
                        bso = BitmapSizeOptions.FromWidthAndHeight((int)width, (int)height);
                    }
                    // GetHbitmap allocates a GDI handle. The finally block frees it even if the
                    // conversion throws.
                    IntPtr hBitmap = bitmap.GetHbitmap();
                    try
                    {
                        source = Imaging.CreateBitmapSourceFromHBitmap(
                            hBitmap,
                            IntPtr.Zero,
                            Int32Rect.Empty,
                            bso
                        );
                    }
                    finally
                    {
                        DeleteObject(hBitmap);
                    }
                }
            }

            return source;
        }

        /// <summary>
        /// Renders a laid-out element to a PNG file at the requested pixel size. The file is
        /// created or truncated before rendering starts.
        /// </summary>
        public static void SaveImageFromFrameworkElment(FrameworkElement element, int imgWidth, int imgHeight, string filePath)
        {
            double xDPI;
            double yDPI;
            ScreenUtil.GetSystemDPI(out xDPI, out yDPI);


            using (System.IO.FileStream fileStream = new System.IO.FileStream(filePath, System.IO.FileMode.Create))
            {
                // The system DPI is scaled by the ratio of target size to layout size so the
                // element fills the bitmap. For example, 400 DIPs wide at 96 DPI with imgWidth 800
                // gives 192 DPI, which renders 800 pixels. A zero ActualWidth or ActualHeight
                // breaks this ratio.
                var wRate = imgWidth / element.ActualWidth;
                var hRate = imgHeight / element.ActualHeight;
                RenderTargetBitmap renderBitmap = new RenderTargetBitmap(imgWidth, imgHeight,
                   xDPI * wRate, yDPI * hRate, PixelFormats.Pbgra32);//width和height为新生成图片的宽和高
                renderBitmap.Render(element);
                PngBitmapEncoder pngEncoder = new PngBitmapEncoder();//将保存格式改为png格式
                pngEncoder.Frames.Add(BitmapFrame.Create(renderBitmap));
                pngEncoder.Save(fileStream);
            }
        }

        /// <summary>
        /// Returns 0 when the file does not exist; a file that is not a valid GIF throws from the
        /// decoder.
        /// </summary>
        public static int GetFramesOfGif(string gifPath)
        {
            if (System.IO.File.Exists(gifPath))
            {
                using (System.IO.FileStream fStream = new System.IO.FileStream(gifPath, System.IO.FileMode.Open))
                {
                    GifBitmapDecoder gDecoder = new GifBitmapDecoder(fStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                    return gDecoder.Frames.Count;
                }
            }

            return 0;
        }

        /// <summary>
        /// Writes only the first GIF frame as a JPEG, and overwrites jpgPath if it exists.
        /// </summary>
        public static void ConvertGifToJpg(string gifPath, string jpgPath)
        {
            if (System.IO.File.Exists(gifPath))
            {
                using (System.IO.FileStream fStream = new System.IO.FileStream(gifPath, System.IO.FileMode.Open))
                {
                    GifBitmapDecoder gDecoder = new GifBitmapDecoder(fStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                    JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                    // With BitmapCacheOption.Default, the frame may still read from the GIF
                    // stream. The encoder therefore saves before that stream is closed.
                    encoder.Frames.Add(gDecoder.Frames[0]);
                    using (System.IO.FileStream stream = new System.IO.FileStream(jpgPath, System.IO.FileMode.Create))
                    {
                        encoder.Save(stream);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the file into memory first so the returned Bitmap does not lock the file. It
        /// returns null if the file does not exist.
        /// </summary>
        public static Bitmap ToBitmapFromFile(string imageFile)
        {
            if (System.IO.File.Exists(imageFile))
            {

                byte[] bytes = System.IO.File.ReadAllBytes(imageFile);
                // The MemoryStream stays undisposed, because a GDI+ Bitmap built from a stream
                // needs that stream for as long as the Bitmap is used.
                System.IO.MemoryStream ms = new System.IO.MemoryStream(bytes);
                {
                    ms.Seek(0, System.IO.SeekOrigin.Begin); // 重设定位置到开头

                    return new Bitmap(ms);
                }
            }

            return null;
        }
    }
}
