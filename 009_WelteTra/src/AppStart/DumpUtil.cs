using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using SelneTro.Common.Utls;

namespace WelteTra.AppStart
{
    /// <summary>
    /// Writes a minidump of this process to PathUtils.DmpFullPath (dbghelp).
    /// </summary>
    public static class DumpUtil
    {
        private const int MiniDumpWithDataSegs = 0x1;
        private const int MiniDumpWithHandleData = 0x4;

        [DllImport("dbghelp.dll", SetLastError = true)]
        private static extern bool MiniDumpWriteDump(IntPtr hProcess, int processId, SafeHandle hFile, int dumpType,
            IntPtr exceptionParam, IntPtr userStreamParam, IntPtr callbackParam);

        public static void RecordDump()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(PathUtils.DmpFullPath));
            using (FileStream fs = new FileStream(PathUtils.DmpFullPath, FileMode.Create, FileAccess.ReadWrite, FileShare.Write))
            using (Process process = Process.GetCurrentProcess())
            {
                MiniDumpWriteDump(process.Handle, process.Id, fs.SafeFileHandle, MiniDumpWithDataSegs | MiniDumpWithHandleData,
                    IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            }
        }
    }
}
