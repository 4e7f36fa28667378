using System;
using System.Runtime.InteropServices;

namespace SelneTro.Bll.Services
{
    /// <summary>
    /// Ends a process from its handle (kernel32, Windows only).
    /// </summary>
    public static class ProccessUtil
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool TerminateProcess(IntPtr hProcess, uint exitCode);

        public static bool KillProccess(int processHandle)
        {
            return TerminateProcess(new IntPtr(processHandle), 0);
        }
    }
}
