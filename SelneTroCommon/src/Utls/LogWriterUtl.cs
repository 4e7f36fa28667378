namespace SelneTro.Common.Utls
{
    /// <summary>
    ///  基类日志调试工具
    /// </summary>
    public static class LogWriterUtl
    {
        /// <summary>
        /// Consoles the log.
        /// </summary>
        /// <param name="logContent">Content of the log.</param>
        [System.Diagnostics.Conditional("Test")]
        public static void ConsoleWriteLog(string logContent)
        {
        }
    }
}
