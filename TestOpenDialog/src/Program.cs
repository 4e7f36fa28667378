/*
 * Shows a WPF open-file dialog owned by the main window of a named running process, then writes
 * the chosen paths to standard output, one per line. The arguments are process name, dialog title,
 * filter string and an optional multiselect flag. With fewer than three arguments, the result
 * stays null and only an empty line is printed.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace TestOpenDialog
{
    class Program
    {

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        extern static int SetWindowLong(HandleRef hWnd, int nIndex, int dwNewLong);


        [STAThread]
        static void Main(string[] args)
        {
            string[] _result = null;
            if (args != null && args.Length > 2)
            {
                string _process_name = args[0];
                string _dlg_text = args[1];
                string _filter = args[2];

                bool _multiselect = false;
                if (args.Length > 3)
                {
                    // Text that does not parse as a boolean leaves multiselect false.
                    bool.TryParse(args[3], out _multiselect);
                }

                int hwnd = 1;
                Process[] _proc_list = Process.GetProcessesByName(_process_name);
                if (_proc_list != null && _proc_list.Length > 0)
                {
                    // Only the first process with that name is used, and one without a main window
                    // keeps the default handle.
                    IntPtr _id = _proc_list[0].MainWindowHandle;
                    if (_id != IntPtr.Zero)
                    {
                        hwnd = _id.ToInt32();
                    }
                }

                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Reset();
                dlg.AddExtension = false;
                dlg.ValidateNames = true;
                dlg.CheckPathExists = true;
                dlg.CheckFileExists = true;
                dlg.Multiselect = _multiselect;
                dlg.Title = _dlg_text;
                dlg.Filter = _filter;

                System.Windows.Window owner = null;
                // Any failure while building the owner is swallowed, and the dialog is still shown
                // with whatever owner was assigned, possibly null.
                try
                {
                    owner = new System.Windows.Window();
                    IntPtr hWndOwner = new System.Windows.Interop.WindowInteropHelper(owner).EnsureHandle();
                    // Index -8 is GWL_HWNDPARENT, so the target window becomes the owner of this
                    // hidden helper window and, through it, of the dialog.
                    SetWindowLong(new HandleRef(owner, hWndOwner), -8, hwnd);
                }
                catch (Exception)
                {
                }

                dlg.ShowDialog(owner);
                _result = dlg.FileNames;
            }

            if (_result != null)
            {
                foreach (string file in _result)
                {
                    System.Console.WriteLine(file);
                }
            }
            else
            {
                System.Console.WriteLine("");
            }
        }
    }
}
