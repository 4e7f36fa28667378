/*
 * Shows a save-file dialog set up from "key:value" command-line arguments and writes the chosen
 * path to standard output, or an empty line when nothing is chosen. Arguments are first parsed
 * into a dictionary and then read by key. A processName argument makes that process's main window
 * the owner of a hidden helper window, which in turn owns the dialog.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace FileSaveDialog
{
    class Program
    {
        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        static extern int SetWindowLong(HandleRef hWnd, int nIndex, int dwNewLong);

        [STAThread]
        static void Main(string[] args)
        {
            int owner = 1;

            Dictionary<string, string> dic = new Dictionary<string, string>();

            if (args != null)
            {
                try
                {
                    foreach (var arg in args)
                    {
                        // 删除命令中的双引号后再分割，防止存储分割后的命令出错
                        var cmdSplit = arg.Trim(new char[] { '"' }).Split(new char[] { ':' }, 2);
                        // Only the first colon splits, so "initialDirectory:C:\Temp" keeps
                        // "C:\Temp" as its value; arguments without any colon are skipped.
                        if (cmdSplit.Length == 2)
                        {
                            // A repeated key keeps its last value.
                            if (dic.ContainsKey(cmdSplit[0]) == false)
                            {
                                dic.Add(cmdSplit[0], cmdSplit[1]);
                            }
                            else
                            {
                                dic[cmdSplit[0]] = cmdSplit[1];
                            }
                        }
                    }
                }
                catch { }
            }

            if (dic.TryGetValue("processName", out string processName))
            {
                var processArray = Process.GetProcessesByName(processName);
                if (processArray != null && processArray.Length > 0)
                {
                    // Only the first matching process is used; if it has no main window, owner
                    // keeps its default.
                    var handle = processArray[0].MainWindowHandle;
                    if (handle != IntPtr.Zero)
                    {
                        owner = handle.ToInt32();
                    }
                }
            }

            var m_saveFileDialog = new SaveFileDialog();
            m_saveFileDialog.Reset();

            // 设置标题
            if (dic.TryGetValue("title", out string title))
            {
                m_saveFileDialog.Title = title;
            }

            if (dic.TryGetValue("filter", out string filter))
            {
                m_saveFileDialog.Filter = filter;
            }

            if (dic.TryGetValue("exportName", out string exportName))
            {
                m_saveFileDialog.FileName = exportName;
            }
            if (dic.TryGetValue("defaultExt", out string defaultExt))
            {
                m_saveFileDialog.DefaultExt = defaultExt;
            }

            if (dic.TryGetValue("initialDirectory", out string initialDirectory))
            {
                m_saveFileDialog.InitialDirectory = initialDirectory;
            }

            System.Windows.Window dialogOwner = null;
            try
            {
                var ownerWindow = new System.Windows.Window();
                // EnsureHandle creates the native window without showing it, so SetWindowLong has
                // a real handle to change.
                IntPtr pSys = new WindowInteropHelper(ownerWindow).EnsureHandle();
                HandleRef refFileDialogOwner = new HandleRef(ownerWindow, pSys);
                // Index -8 (GWL_HWNDPARENT) sets the helper window's owner to the other process's
                // window.
                SetWindowLong(refFileDialogOwner, -8, owner);
                dialogOwner = ownerWindow;
            }
            catch (Exception)
            {
            }

            // If the helper setup threw, dialogOwner is still null and the dialog opens without an
            // owner.
            var flag = dialogOwner != null ? m_saveFileDialog.ShowDialog(dialogOwner) : m_saveFileDialog.ShowDialog();
            // ShowDialog returns a nullable bool, and only true counts as a choice.
            if (flag == true)
            {
                Console.WriteLine(m_saveFileDialog.FileName);
            }
            else
            {
                Console.WriteLine("");
            }
        }
    }
}
