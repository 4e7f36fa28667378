using System.Runtime.InteropServices;

namespace WelteTra.Modules.TemplateModule
{
    /// <summary>
    /// user32 cursor position, used while dragging a template slot.
    /// </summary>
    public static class Win32
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetCursorPos(ref POINT pt);
    }
}
