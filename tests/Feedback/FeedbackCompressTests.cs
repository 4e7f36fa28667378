/*
 * Checks the packing of feedback data. FeedbackCompress.Compress gets an archive path and three
 * folders, one of which does not exist, and the test expects one archive whose unpacked root holds
 * the contents of both real folders. The crash-report test writes a log into a logger subfolder
 * under PathUtils.LogPath and has DMPService pack that path. It then expects the file back at the
 * root of the report at PathUtils.RptFullPath. Each test instance works under its own temp root,
 * which Dispose removes.
 */
using System;
using System.IO;
using SelneTro.Bll.Services;
using SelneTro.Common.Utls;
using SelneTro.Feedback;
using Xunit;

namespace WelteTra.Tests.Feedback
{
    public class FeedbackCompressTests : IDisposable
    {
        /// <summary>
        /// xUnit builds one instance per test, so each test gets a fresh folder.
        /// </summary>
        private readonly string m_root = Path.Combine(Path.GetTempPath(), "feedback_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(m_root))
                Directory.Delete(m_root, true);
        }

        [Fact]
        public void LogAndBackupFoldersArePackedIntoOneArchive()
        {
            string logs = Path.Combine(m_root, "Logs");
            string backup = Path.Combine(m_root, "Backup");
            Directory.CreateDirectory(Path.Combine(logs, "ErrorLog"));
            Directory.CreateDirectory(backup);
            File.WriteAllText(Path.Combine(logs, "ErrorLog", "ErrorLog_2026-01-01.log"), "[Error] failed");
            File.WriteAllText(Path.Combine(backup, "project.bak"), "backup");
            string zip = Path.Combine(m_root, "gzipcompress", "id-[20260101000000000]-[mmfd].gz");

            // The missing third folder must not stop the other two from being packed.
            new FeedbackCompress().Compress(zip, logs, backup, Path.Combine(m_root, "NoSuchFolder"));

            Assert.True(File.Exists(zip));
            // No folder named like the archive without its .gz extension may remain beside it.
            Assert.False(Directory.Exists(Path.Combine(m_root, "gzipcompress", "id-[20260101000000000]-[mmfd]")));
            string unpacked = Path.Combine(m_root, "unpacked");
            CompressUtl.DeCompressDirectory(zip, unpacked);
            Assert.Equal("[Error] failed", File.ReadAllText(Path.Combine(unpacked, "ErrorLog", "ErrorLog_2026-01-01.log")));
            Assert.Equal("backup", File.ReadAllText(Path.Combine(unpacked, "project.bak")));
        }

        [Fact]
        public void CrashReportHoldsTheLogFilesOfTheLoggerSubFolders()
        {
            string log = Path.Combine(PathUtils.LogPath, "InfoLog", "InfoLog_" + Guid.NewGuid().ToString("N") + ".log");
            Directory.CreateDirectory(Path.GetDirectoryName(log));
            File.WriteAllText(log, "[Info] start");

            new DMPService().Compress(PathUtils.LogPath);
            // The source log is deleted before unpacking, so the text read back can only come from
            // the report.
            File.Delete(log);

            Exception ex;
            Assert.True(CompressUtl.DeCompressMulti(PathUtils.RptFullPath, m_root, out ex));
            // InfoLog is not part of the unpacked path, so the report is expected to hold the log
            // files flat.
            Assert.Equal("[Info] start", File.ReadAllText(Path.Combine(m_root, Path.GetFileName(log))));
        }
    }
}
