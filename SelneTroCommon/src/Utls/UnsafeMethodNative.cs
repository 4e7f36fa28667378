using System;
using System.Runtime.InteropServices;

namespace SelneTro.Common.Utls
{
    public static class UnsafeMethodNative
    {
        /// <summary>
        /// Error of the last common dialog call; 0 when there was none.
        /// </summary>
        [DllImport("comdlg32.dll")]
        public static extern int CommDlgExtendedError();

        /// <summary>
        /// Natural order, as Explorer sorts file names.
        /// </summary>
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        public static extern int StrCmpLogicalW(string psz1, string psz2);

        [DllImport("user32.dll")]
        public static extern void SwitchToThisWindow(IntPtr hWnd, bool fAltTab);

        [DllImport("user32.dll")]
        public static extern bool EnableWindow(IntPtr hWnd, bool bEnable);
    }
}
