/*
 * Ends a process through the Win32 TerminateProcess call, always with exit code 0.
 */
using System;
using System.Runtime.InteropServices;

namespace WelteTra.AppStart
{
    public static class ProccessUtil
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool TerminateProcess(IntPtr hProcess, uint uExitCode);

        /// <summary>
        /// Ends the process whose handle is given.
        /// </summary>
        public static bool KillProccess(int processHandle)
        {
            // The int is wrapped as a process handle, not a process id, so the caller must pass an
            // open handle; a false result leaves the reason in the last Win32 error.
            return TerminateProcess(new IntPtr(processHandle), 0);
        }
    }
}
