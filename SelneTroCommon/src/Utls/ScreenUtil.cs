using System;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace SelneTro.Common.Utls
{
    public static class ScreenUtil
    {
        /// <summary>
        /// Dots per inch of the desktop.
        /// </summary>
        public static void GetSystemDPI(out double xDPI, out double yDPI)
        {
            using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                xDPI = graphics.DpiX;
                yDPI = graphics.DpiY;
            }
        }

        /// <summary>
        /// Size, in WPF units, of the screen the window is on (the primary screen before it has a
        /// handle); with includeTaskBar the whole screen, else its working area.
        /// </summary>
        public static System.Drawing.Size GetCurrentScreenSize(Window window, bool includeTaskBar)
        {
            IntPtr handle = window == null ? IntPtr.Zero : new WindowInteropHelper(window).Handle;
            Screen screen = handle == IntPtr.Zero ? Screen.PrimaryScreen : Screen.FromHandle(handle);
            Rectangle area = includeTaskBar ? screen.Bounds : screen.WorkingArea;
            double xDPI, yDPI;
            GetSystemDPI(out xDPI, out yDPI);
            return new System.Drawing.Size((int)(area.Width * 96 / xDPI), (int)(area.Height * 96 / yDPI));
        }
    }
}
