using System;

namespace SelneTro.Common.Log4Net
{
    /// <summary>
    /// Maps onto log4net levels in SolreVioLoger.Log; System shares Debug.
    /// </summary>
    public enum LogType
    {
        System, //系统日志
        DEBUG, //调试日志
        UserOperation, //用户操作日志
        Error, //错误日志
        Exception, //异常日志,不包括错误异常
        Fatal, //致命错误异常
        // Spellings the callers use; SolreVioLoger.Log maps each onto a level above.
        Info,
        INFO,
        Information,
        SUCC,
        UserOpt,
        Operational,
        Behavior,
        Warn,
        WARN,
        Warning,
        Debug,
        ERROR,
        E,
        DebugError,
        FATAL,
        F,
        Fat,
    }
}
