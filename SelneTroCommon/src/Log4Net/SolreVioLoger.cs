/*
 * Singleton ILog that configures log4net's default repository once and writes each entry from a
 * thread-pool task. The constructor attaches three rolling file appenders (debug, error, info) to
 * the root logger, and each appender's level filter decides which file an entry lands in. Log
 * formats the line on the caller's thread, then hands a LogContext to a task that maps the many
 * LogType spellings onto four log4net levels. Because each entry is written by its own task,
 * entries from close calls can reach the file in a different order than they were logged.
 */
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Filter;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using SelneTro.Common.Base;
using SelneTro.Common.Utls;
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SelneTro.Common.Log4Net
{
    public sealed class SolreVioLoger : SingletonBase<SolreVioLoger>, SelneTro.Common.Base.ILog
    {
        private log4net.ILog m_logSystem = LogManager.GetLogger(LogType.System.ToString());
        private log4net.ILog m_logDebug = LogManager.GetLogger(LogType.DEBUG.ToString());
        private log4net.ILog m_logError = LogManager.GetLogger(LogType.Error.ToString());
        private log4net.ILog m_logUserOperation = LogManager.GetLogger(LogType.UserOperation.ToString());
        private log4net.ILog m_logFatal = LogManager.GetLogger(LogType.Fatal.ToString());

        /// <summary>
        /// Running the configuration in the constructor ties appender setup to the creation of the
        /// single instance.
        /// </summary>
        private SolreVioLoger()
        {
            InitialLoger();
        }

        private static void InitialLoger()
        {
            try
            {
                // The layout prints only the message because Log already prefixes type, timestamp
                // and thread ID; all three appenders share it.
                PatternLayout _layout = new PatternLayout("%message%newline");

                //调试日志
                log4net.Repository.ILoggerRepository repositoryDebug = LogManager.CreateRepository("debug");
                RollingFileAppender appenderDebug = new RollingFileAppender();
                appenderDebug.Name = "DebugAppender";
                appenderDebug.Layout = _layout;
                // With StaticLogFileName false this is a prefix, and the date formatted by
                // DatePattern is appended to form each file name.
                appenderDebug.File = Path.Combine(PathUtils.LogPath,@"DebugLog\DebugLog_");
                appenderDebug.Encoding = Encoding.UTF8;
                appenderDebug.MaximumFileSize = "1MB";
                appenderDebug.MaxSizeRollBackups = 5;
                appenderDebug.AppendToFile = true;
                appenderDebug.StaticLogFileName = false;
                appenderDebug.DatePattern = "yyyy-MM-dd'.log'";
                // Composite rolling starts a new file each day and also when a file passes 1MB
                // within a day, keeping at most five size backups.
                appenderDebug.RollingStyle = log4net.Appender.RollingFileAppender.RollingMode.Composite;
                // MinimalLock opens the file only for each write, so other processes can open it
                // between writes, at the cost of reopening it every time.
                appenderDebug.LockingModel = new FileAppender.MinimalLock();
                // Only Debug passes, so System, DEBUG and Debug messages land here and nothing else.
                LevelRangeFilter filterDebug = new LevelRangeFilter();
                filterDebug.LevelMin = Level.Debug;
                filterDebug.LevelMax = Level.Debug;
                appenderDebug.AddFilter(filterDebug);
                appenderDebug.ActivateOptions();

                //错误日志
                log4net.Repository.ILoggerRepository repositoryError = LogManager.CreateRepository("error");
                RollingFileAppender appenderError = new RollingFileAppender();
                appenderError.Name = "ErrorAppender";
                appenderError.Layout = _layout;
                appenderError.File = Path.Combine(PathUtils.LogPath, @"ErrorLog\ErrorLog_");
                appenderError.Encoding = Encoding.UTF8;
                appenderError.MaximumFileSize = "1MB";
                appenderError.MaxSizeRollBackups = 5;
                appenderError.AppendToFile = true;
                appenderError.StaticLogFileName = false;
                appenderError.DatePattern = "yyyy-MM-dd'.log'";
                appenderError.RollingStyle = log4net.Appender.RollingFileAppender.RollingMode.Composite;
                appenderError.LockingModel = new FileAppender.MinimalLock();
                // Error through Fatal share this file, covering Error, Exception, Fatal and their other spellings.
                LevelRangeFilter filterError = new LevelRangeFilter();
                filterError.LevelMin = Level.Error;
                filterError.LevelMax = Level.Fatal;
                appenderError.AddFilter(filterError);
                appenderError.ActivateOptions();

                //信息日志
                log4net.Repository.ILoggerRepository repositoryInfo = LogManager.CreateRepository("info");
                RollingFileAppender appenderInfo = new RollingFileAppender();
                appenderInfo.Name = "InfoAppender";
                appenderInfo.Layout = _layout;
                appenderInfo.File = Path.Combine(PathUtils.LogPath, @"InfoLog\InfoLog_");
                appenderInfo.Encoding = Encoding.UTF8;
                appenderInfo.MaximumFileSize = "1MB";
                appenderInfo.MaxSizeRollBackups = 5;
                appenderInfo.AppendToFile = true;
                appenderInfo.StaticLogFileName = false;
                appenderInfo.DatePattern = "yyyy-MM-dd'.log'";
                appenderInfo.RollingStyle = log4net.Appender.RollingFileAppender.RollingMode.Composite;
                appenderInfo.LockingModel = new FileAppender.MinimalLock();
                // Only Info passes: UserOperation and the info and warning spellings.
                LevelRangeFilter filterInfo = new LevelRangeFilter();
                filterInfo.LevelMin = Level.Info;
                filterInfo.LevelMax = Level.Info;
                appenderInfo.AddFilter(filterInfo);
                appenderInfo.ActivateOptions();

                //日志配置信息
                Hierarchy repository = (Hierarchy)LogManager.GetRepository();
                Logger root = repository.Root;
                root.AddAppender(appenderDebug);
                root.AddAppender(appenderError);
                root.AddAppender(appenderInfo);
                // Level.All lets every entry reach the appenders; the range filters alone decide
                // which file receives it.
                root.Level = Level.All;
                // Marking the repository configured stops log4net from treating it as unconfigured
                // and dropping events.
                repository.Configured = true;
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// The prefix is built here so timestamp and thread ID belong to the caller, e.g.
        /// "[Error][&lt;yyyy-MM-dd HH:mm:ss fff&gt;][12] disk full" for a call from managed thread
        /// 12.
        /// </summary>
        public void Log(LogType logType, string logContent, Exception ex = null)
        {
            //日志类型
            string _type = logType.ToString();

            //线程ID
            string _threadID = Thread.CurrentThread.ManagedThreadId.ToString();

            //日志内容
            LogContext context = new LogContext(logType, string.Format("[{0}][{1}][{2}] {3}", _type, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff"), _threadID, logContent), ex);

            //多线程写日志
            Task.Factory.StartNew((logContext) =>
            {
                // The entry arrives as the task's state object, so the lambda captures nothing
                // from the caller.
                LogContext _context = logContext as LogContext;

                // Every entry goes through the "Logging" logger, which inherits the root
                // appenders, so only the level chosen below controls routing.
                log4net.ILog m_log = LogManager.GetLogger("Logging");

                // The cases name all 23 LogType values, so only integers cast outside that set
                // reach default and are dropped.
                switch (_context.LogType)
                {
                    case LogType.UserOperation:
                    case LogType.Info:
                    case LogType.INFO:
                    case LogType.Information:
                    case LogType.SUCC:
                    case LogType.UserOpt:
                    case LogType.Operational:
                    case LogType.Behavior:
                    // The appenders' filters pass Debug, Info or Error..Fatal only: warnings go to the info log.
                    case LogType.Warn:
                    case LogType.WARN:
                    case LogType.Warning:
                        m_log.Info(_context.LogContent);
                        break;
                    case LogType.System:
                    case LogType.DEBUG:
                    case LogType.Debug:
                        m_log.Debug(_context.LogContent);
                        break;
                    // Error-level calls pass only the message, so an exception supplied with these
                    // types is not written.
                    case LogType.Error:
                    case LogType.ERROR:
                    case LogType.E:
                    case LogType.DebugError:
                        m_log.Error(_context.LogContent);
                        break;
                    // Exception is written at Fatal with the exception attached, so log4net
                    // appends its details; both Error and Fatal pass the error file's range
                    // filter.
                    case LogType.Exception:
                    case LogType.Fatal:
                    case LogType.FATAL:
                    case LogType.F:
                    case LogType.Fat:
                        m_log.Fatal(_context.LogContent, _context.Exception);
                        break;
                    default:
                        break;
                }
              
            }, context, TaskCreationOptions.None);
        }
    }
}
