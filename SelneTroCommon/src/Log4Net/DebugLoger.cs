/*
 * Console-only ILog that prints a blank line, then local time and message; logType and ex are
 * ignored.
 */
using System;
using SelneTro.Common.Base;

namespace SelneTro.Common.Log4Net
{
    public class DebugLoger:ILog
    {
        public void Log(LogType logType, string logContent, Exception ex = null)
        {
            Console.WriteLine();
            Console.WriteLine(DateTime.Now.ToString() + ":" + logContent);
        }
    }
}
