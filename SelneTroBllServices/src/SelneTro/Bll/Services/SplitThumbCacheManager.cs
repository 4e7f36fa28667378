/*
 * Process-wide map from picture key to file path for split-strip thumbnails. The map is a
 * ConcurrentDictionary, so threads can use it together.
 */
using SelneTro.Common.Utls;
using System.Collections.Concurrent;
using System.IO;

namespace SelneTro.Bll.Services
{
    /// <summary>
    /// Frame pictures of the split/trim strip, by key, in ThumbCache\SplitThumb.
    /// </summary>
    public static class SplitThumbCacheManager
    {
        private static readonly ConcurrentDictionary<string, string> m_cache = new ConcurrentDictionary<string, string>();

        public static string CacheFolder
        {
            // The folder is created on demand whenever it is read, so callers can write into it
            // directly.
            get
            {
                string folder = Path.Combine(PathUtils.ThumbCachePath, "SplitThumb");
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);
                return folder;
            }
        }

        public static string GetCache(string key)
        {
            string path;
            // An entry whose file was deleted reads as a miss, but it stays in the map until
            // Remove or a new Add replaces it.
            return m_cache.TryGetValue(key, out path) && File.Exists(path) ? path : null;
        }

        public static void Add(string key, string path)
        {
            m_cache[key] = path;
        }

        public static void Remove(string key)
        {
            string path;
            m_cache.TryRemove(key, out path);
        }
    }
}
