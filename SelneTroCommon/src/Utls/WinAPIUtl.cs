/*
 * Static P/Invoke wrappers over user32 functions for finding windows, sending messages and reading
 * window text, plus a Shlwapi logical string comparison used by the sort comparers.
 * FindWindowByIndex builds on FindWindowEx to walk a parent's child windows in order.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text;

namespace SelneTro.Common.Utls
{
    //windows
    public static class WinAPIUtl
    {
        [DllImport("User32.dll", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, string lParam);
        [DllImport("user32")]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        /// <summary>
        /// Index 0 returns the parent itself. Index n returns the n-th child found, or IntPtr.Zero
        /// if there are fewer children. For example, index 2 calls FindWindowEx twice, and the
        /// second call starts after the first child it found.
        /// </summary>
        public static IntPtr FindWindowByIndex(IntPtr hwndParent, int index)
        {
            if (index == 0)
                return hwndParent;
            var ctrlcount = 0;
            IntPtr resulthWnd = IntPtr.Zero;
            do
            {
                // A null class and a null title match any child, and passing the previous handle
                // continues the search after it.
                resulthWnd = FindWindowEx(hwndParent, resulthWnd, null, null);
                if (resulthWnd != IntPtr.Zero)
                {
                    ctrlcount++;
                }
            } while (ctrlcount < index && resulthWnd != IntPtr.Zero);

            return resulthWnd;
        }
        #region Compare
        [DllImport("Shlwapi.dll", CharSet = CharSet.Unicode)]
        private static extern int StrCmpLogicalW(string param1, string param2);

        /// <summary>
        /// Returns a negative, zero or positive value. For example, "file2" sorts before "file10"
        /// because 2 and 10 are compared as numbers.
        /// </summary>
        public static int ComparerStrSort(string param1, string param2)
        {
            return StrCmpLogicalW(param1, param2);
        }
        #endregion
    }
}
