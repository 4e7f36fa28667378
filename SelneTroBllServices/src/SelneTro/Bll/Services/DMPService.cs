using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Common.Utls;
using System;
using System.IO;
using System.Linq;

namespace SelneTro.Bll.Services
{
    /// <summary>
    /// Log folder housekeeping: start-up check, device record, pruning of old logs and the crash
    /// report archive (PathUtils.RptFullPath) that UserOperateDataService uploads.
    /// </summary>
    public class DMPService
    {
        /// <summary>
        /// Log files older than this many days are removed by ManageSystemLog.
        /// </summary>
        private const int KeepLogDays = 7;

        /// <summary>
        /// Makes sure the log folder exists and notes a crash report left by the last run.
        /// </summary>
        public void StartupCheckLog()
        {
            try
            {
                Directory.CreateDirectory(PathUtils.LogPath);
                if (File.Exists(PathUtils.RptFullPath) || File.Exists(PathUtils.DmpFullPath))
                    SingletonBase<SolreVioLoger>.Instance.Log(LogType.Warn, "the last run left a crash report in " + PathUtils.LogPath);
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Warn, "startup check log fail", ex);
            }
        }

        public void ManageSystemLog()
        {
            if (!Directory.Exists(PathUtils.LogPath))
                return;
            var limit = DateTime.Now.AddDays(-KeepLogDays);
            foreach (var file in Directory.GetFiles(PathUtils.LogPath, "*", SearchOption.AllDirectories).Where(f => File.GetLastWriteTime(f) < limit))
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    SingletonBase<SolreVioLoger>.Instance.Log(LogType.Warn, "delete log " + file + " fail", ex);
                }
            }
        }

        public void RecordDeviceInfoSyn()
        {
            SingletonBase<SolreVioLoger>.Instance.Log(LogType.Info, string.Format("device: os[{0}] 64bit[{1}] processors[{2}] clr[{3}] machine[{4}]",
                Environment.OSVersion, Environment.Is64BitOperatingSystem, Environment.ProcessorCount, Environment.Version, Environment.MachineName));
        }

        /// <summary>
        /// Packs the files of the folder and of its sub-folders into the crash report archive.
        /// </summary>
        public void Compress(string dir)
        {
            try
            {
                if (!Directory.Exists(dir))
                    return;
                var files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Where(f => !string.Equals(f, PathUtils.RptFullPath, StringComparison.OrdinalIgnoreCase)).ToArray();
                CompressUtl.CompressMulti(files, PathUtils.RptFullPath);
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, "compress " + dir + " fail", ex);
            }
        }
    }
}
