/*
 * Appends one line per application start to RunRecord.log in PathUtils.LogPath: "start" followed
 * by the local time. Failure to create the folder or write the file is logged as a warning and
 * never reaches the caller.
 */
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Common.Utls;
using System;
using System.IO;

namespace SelneTro.Bll.Services
{
    /// <summary>
    /// Appends the start time of each run to RunRecord.log in the log folder.
    /// </summary>
    public sealed class RunRecordService : SingletonBase<RunRecordService>
    {
        private RunRecordService() { }

        public void RecordRunStart()
        {
            try
            {
                Directory.CreateDirectory(PathUtils.LogPath);
                File.AppendAllText(Path.Combine(PathUtils.LogPath, "RunRecord.log"), "start " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + Environment.NewLine);
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Warn, "record run start fail", ex);
            }
        }
    }
}
