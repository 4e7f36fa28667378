using System.Drawing.Imaging;

namespace SelneTro.Infrastructure.Interfaces
{
    /// <summary>
    /// Thumbnail generation with an on-disk cache.
    /// </summary>
    public interface IThumb
    {
        /// <summary>
        /// 清空缓存目录
        /// </summary>
        void DeleteCache();

        /// <summary>
        /// 获取素材缩略图
        /// </summary>
        /// <param name="file"></param>
        /// <param name="imageFormat"></param>
        /// <returns></returns>
        string GetThumb(string file, ImageFormat imageFormat);
    }
}
