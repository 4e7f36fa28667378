using SelneTro.Common.Utls;
using System;
using System.IO;

namespace SelneTro.Bll.Services
{
    /// <summary>
    /// First-run detection for the help video: the marker file PathUtils.IsFirstRunCachePath is
    /// written at the first check, and the answer stays the same for the rest of the run.
    /// </summary>
    public static class HelpMediaService
    {
        private static readonly Lazy<bool> m_isFirstRun = new Lazy<bool>(() =>
        {
            if (File.Exists(PathUtils.IsFirstRunCachePath))
                return false;
            try
            {
                File.WriteAllText(PathUtils.IsFirstRunCachePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            catch (Exception)
            {
            }
            return true;
        });

        public static bool IsFirstRun()
        {
            return m_isFirstRun.Value;
        }
    }
}
