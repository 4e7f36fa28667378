/*
 * Records user actions as timestamped, tab-separated lines in a shared in-memory buffer and
 * appends them to the usage log. Each record method builds one entry and passes it to Add. Add
 * buffers the entry and writes to disk only when isWrite is true: GeneralOperate writes on request
 * and UpdateEndTime always writes. Flush appends the whole buffer under the same lock as Add and
 * clears it only when the write succeeds. UpFile and UploadCrashFile flush first so the uploaded
 * log holds every buffered entry, then send each existing file under a timestamped name.
 */
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Common.Utls;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Models;
using SelneTro.Models.Model;
using System;
using System.Collections.Generic;
using System.IO;

namespace SelneTro.Bll.Services
{
    /// <summary>
    /// Usage log: entries are buffered and written to UserOperate.log in the log folder; UpFile
    /// and UploadCrashFile send the files through FTPHelper.
    /// </summary>
    public class UserOperateDataService : SingletonBase<UserOperateDataService>, IUserOperateData
    {
        /// <summary>
        /// Guards m_commands. Add, Flush and ClearCommandList all take it, so entries from
        /// different threads are neither lost nor written twice.
        /// </summary>
        private readonly object m_lock = new object();
        private readonly List<string> m_commands = new List<string>();

        private UserOperateDataService() { }

        private static string DataFile
        {
            get { return Path.Combine(PathUtils.LogPath, "UserOperate.log"); }
        }

        public bool MeterialOperate(UserOperateLogType logType, string sourceMaterialName, OperateCommand operateCommand, string remarks)
        {
            // The fields are joined with tabs after the leading tag, and Add prepends the
            // timestamp, so a line reads as timestamp, "Meterial", type, name, command, remarks.
            return Add(string.Join("\t", "Meterial", logType, sourceMaterialName, operateCommand, remarks), false);
        }

        public bool SourceMateriaOperate(OperateCommand operateCommand, string name, string format, string size, string resolvingPower, int totalTime, string remarks, MaterialModel model)
        {
            return Add(string.Join("\t", "Source", operateCommand, name, format, size, resolvingPower, totalTime, remarks), false);
        }

        public bool GeneralOperate(string Info, string remark, bool isWrite = false)
        {
            return Add(string.Join("\t", "General", Info, remark), isWrite);
        }

        public bool UpdateEndTime()
        {
            // Always flushes, so the end marker and everything buffered before it reach the file
            // at once.
            return Add("End", true);
        }

        public void UpFile()
        {
            Flush();
            Upload(new FTPHelper(), DataFile);
        }

        public void UploadCrashFile()
        {
            Flush();
            var helper = new FTPHelper();
            // Sends the report, the dump and then the usage log. Upload skips any file that does
            // not exist.
            foreach (var file in new[] { PathUtils.RptFullPath, PathUtils.DmpFullPath, DataFile })
                Upload(helper, file);
        }

        private static void Upload(FTPHelper helper, string file)
        {
            try
            {
                // The remote name is a 14-digit local timestamp, an underscore and the file name.
                // Two uploads of the same file get different names unless they fall in the same
                // second.
                if (File.Exists(file))
                    helper.UpFile(file, DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + Path.GetFileName(file));
            }
            catch (Exception ex)
            {
                // A failed upload is logged and swallowed, so the remaining files in
                // UploadCrashFile are still tried.
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Warn, "upload " + file + " fail", ex);
            }
        }

        public void ClearCommandList()
        {
            lock (m_lock)
            {
                // Drops buffered entries without writing them.
                m_commands.Clear();
            }
        }

        private bool Add(string entry, bool isWrite)
        {
            lock (m_lock)
            {
                m_commands.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + entry);
            }
            // Returns true when no write is asked for. Otherwise it returns the result of Flush.
            return !isWrite || Flush();
        }

        private bool Flush()
        {
            lock (m_lock)
            {
                try
                {
                    // Creates the log folder if it is missing, so the first append does not fail
                    // on a fresh install.
                    Directory.CreateDirectory(PathUtils.LogPath);
                    File.AppendAllLines(DataFile, m_commands);
                    // The buffer is cleared only after a successful append. If the append throws,
                    // the entries stay and are retried on the next flush.
                    m_commands.Clear();
                    return true;
                }
                catch (Exception ex)
                {
                    SingletonBase<SolreVioLoger>.Instance.Log(LogType.Warn, "write user operate data fail", ex);
                    return false;
                }
            }
        }
    }
}
