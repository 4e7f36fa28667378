/*
 * On the first call, builds a map from each *.cube file name in ConfigAppPath\LUT to its full
 * path. Every later call returns that same cached map.
 */
using SelneTro.Common.Utls;
using System.Collections.Generic;
using System.IO;

namespace SelneTro.Bll.Services
{
    /// <summary>
    /// The 3D LUT files (*.cube) under Configs\LUT: name (file name without extension) → path.
    /// </summary>
    public static class CubeLUTFilesService
    {
        private static Dictionary<string, string> m_cache;

        public static Dictionary<string, string> GetCache()
        {
            if (m_cache != null)
                return m_cache;
            var cache = new Dictionary<string, string>();
            string folder = Path.Combine(PathUtils.ConfigAppPath, "LUT");
            // A missing folder gives an empty map, which is cached as well. Files added later are
            // not seen by this process.
            if (Directory.Exists(folder))
            {
                foreach (var file in Directory.GetFiles(folder, "*.cube"))
                    cache[Path.GetFileNameWithoutExtension(file)] = file;
            }
            m_cache = cache;
            return m_cache;
        }
    }
}
