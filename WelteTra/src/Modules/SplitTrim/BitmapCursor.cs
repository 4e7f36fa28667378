/*
 * Wraps a bitmap's icon handle in a SafeHandle so WPF can use it as a cursor; CreateBmpCursor
 * hands the handle to CursorInteropHelper, and the runtime later calls ReleaseHandle, which
 * destroys the icon.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Interop;

namespace WelteTra.Modules.SplitTrim
{
    public class BitmapCursor : SafeHandle
    {
        [DllImport("user32")]
        static extern bool DestroyIcon(IntPtr hIcon);

        public override bool IsInvalid
        {
            // The handle starts as -1 from the base constructor and is set back to -1 after
            // release, so it counts as invalid before GetHicon runs and after DestroyIcon.
            get { return this.handle == new IntPtr(-1); }
        }

        public static Cursor CreateBmpCursor(System.Drawing.Bitmap cursorBitmap)
        {
            BitmapCursor safeHandle = new BitmapCursor(cursorBitmap);

            return CursorInteropHelper.Create(safeHandle);
        }

        protected BitmapCursor(System.Drawing.Bitmap cursorBitmap)
            : base(new IntPtr(-1), true)
        {
            this.handle = cursorBitmap.GetHicon();
        }

        protected override bool ReleaseHandle()
        {
            bool result = DestroyIcon(this.handle);
            
            this.handle = new System.IntPtr(-1);

            return result;
        }
    }
}
