/*
 * Writes a minidump of the running process with dbghelp's MiniDumpWriteDump to
 * PathUtils.DmpFullPath. It creates the folder first and replaces any earlier dump there. The
 * native call's result is returned, and no exception information, user streams or callback are
 * passed.
 */
using SelneTro.Common.Utls;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace SelneTro.Bll.Services
{
    /// <summary>
    /// Writes a mini dump of this process to PathUtils.DmpFullPath (dbghelp, Windows only).
    /// </summary>
    public static class DumpUtil
    {
        private const int MiniDumpWithDataSegs = 0x1;

        [DllImport("dbghelp.dll", SetLastError = true)]
        private static extern bool MiniDumpWriteDump(IntPtr hProcess, int processId, IntPtr hFile, int dumpType, IntPtr exceptionParam, IntPtr userStreamParam, IntPtr callbackParam);

        public static bool RecordDump()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(PathUtils.DmpFullPath));
            using (var process = Process.GetCurrentProcess())
            using (var fs = new FileStream(PathUtils.DmpFullPath, FileMode.Create, FileAccess.ReadWrite, FileShare.Write))
            {
                // The using blocks keep the file and process handles open until the native call
                // has returned.
                return MiniDumpWriteDump(process.Handle, process.Id, fs.SafeFileHandle.DangerousGetHandle(), MiniDumpWithDataSegs, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            }
        }
    }
}
