using SelneTro.Common.Utls;
using SelneTro.Infrastructure.Interfaces;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace SelneTro.Bll.Services
{
    /// <summary>
    /// Picture thumbnails in ThumbCache (or a sub-folder of it), named after the MD5 of the source
    /// path, so a file already done is served from the cache.
    /// </summary>
    public class ThumbManager : IThumb
    {
        /// <summary>
        /// Longest side of a thumbnail, in pixels.
        /// </summary>
        private const int ThumbSize = 160;

        private readonly string m_cacheFolder;

        public ThumbManager() : this(null)
        {
        }

        public ThumbManager(string subFolder)
        {
            m_cacheFolder = string.IsNullOrEmpty(subFolder) ? PathUtils.ThumbCachePath : Path.Combine(PathUtils.ThumbCachePath, subFolder);
        }

        public void DeleteCache()
        {
            if (Directory.Exists(m_cacheFolder))
                Directory.Delete(m_cacheFolder, true);
        }

        /// <summary>
        /// A scaled-down copy of the picture; "" when the file is no picture.
        /// </summary>
        public string GetThumb(string file, ImageFormat imageFormat)
        {
            return Save(file, imageFormat, true);
        }

        /// <summary>
        /// A full-size copy of the picture in the given format; "" when the file is no picture.
        /// </summary>
        public string GetThumbTem(string file, ImageFormat imageFormat)
        {
            return Save(file, imageFormat, false);
        }

        private string Save(string file, ImageFormat imageFormat, bool scale)
        {
            try
            {
                if (!File.Exists(file))
                    return "";
                Directory.CreateDirectory(m_cacheFolder);
                string target = Path.Combine(m_cacheFolder, MD5Utl.GetMD5String(file + (scale ? "" : "_full")) + "." + imageFormat.ToString().ToLower());
                if (File.Exists(target))
                    return target;
                using (var source = Image.FromFile(file))
                {
                    double ratio = scale ? Math.Min(1d, (double)ThumbSize / Math.Max(source.Width, source.Height)) : 1d;
                    int width = Math.Max(1, (int)(source.Width * ratio));
                    int height = Math.Max(1, (int)(source.Height * ratio));
                    using (var bitmap = new Bitmap(source, width, height))
                    {
                        bitmap.Save(target, imageFormat);
                    }
                }
                return target;
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
