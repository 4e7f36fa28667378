using System;

namespace SelneTro.Common.Log4Net
{
    /// <summary>
    /// One log entry handed from the caller's thread to the writing task.
    /// </summary>
    public class LogContext
    {
        public LogContext(LogType logType, string logContent, Exception exception)
        {
            LogType = logType;
            LogContent = logContent;
            Exception = exception;
        }

        public LogType LogType { get; }

        public string LogContent { get; }

        public Exception Exception { get; }
    }
}
