/*
 * Checks that an ERROR entry written through the shared logger ends up in a file under the
 * ErrorLog folder of the log path.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Common.Utls;
using Xunit;

namespace WelteTra.Tests.Common
{
    public class LoggerTests
    {
        [Fact]
        public void LogEntryReachesTheErrorLogFile()
        {
            string marker = Guid.NewGuid().ToString("N");
            SingletonBase<SolreVioLoger>.Instance.Log(LogType.ERROR, marker);
            string dir = Path.Combine(PathUtils.LogPath, "ErrorLog");
            bool found = false;
            // The file may be written after Log returns, so the check polls up to 50 times at 100
            // ms, about five seconds.
            for (int i = 0; i < 50 && !found; i++)
            {
                Thread.Sleep(100);
                found = Directory.Exists(dir) && Directory.GetFiles(dir).Any(f => ReadShared(f).Contains("[ERROR]") && ReadShared(f).Contains(marker));
            }
            Assert.True(found);
        }

        private static string ReadShared(string path)
        {
            // FileShare.ReadWrite lets the file be read while the logger still has it open for
            // writing.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }
    }
}
