/*
 * Routes Info, Debug, Warn, Error and Fatal messages to a log4net logger and, in the same call, to
 * optional display callbacks held on one shared Logger instance. The log4net logger is built
 * lazily from a Logger.config file on first use, or replaced by Config, which can also point
 * rolling file appenders at a new path. Error(string) and its string-format overloads also feed a
 * bounded, lock-guarded list that StartHistErrorList and EndHistErrorList reset and HasError and
 * LastError read. Block timers carry a title and a start time, so Record and End calls can log
 * elapsed time. Every Format overload formats first and delegates to its plain overload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

using log4net;
using log4net.Appender;
using log4net.Config;

namespace Toolkit.Logging
{
    /// <summary>
    /// Carries only a title and a start time; Logger.RecordBlockTimer and Logger.EndBlockTimer
    /// measure elapsed time against DateTime.Now, so the start time must be local time, as
    /// StartBlockTimer supplies.
    /// </summary>
    public class BlockTimer
    {
        public BlockTimer(string title, DateTime dateTime)
        {
            this.Title = title;
            this.StartTime = dateTime;
        }

        public string Title { get; protected set; }
        public DateTime StartTime { get; protected set; }
    }

    public class Logger
    {
        /// <summary>
        /// Name of the current error-tracking session; empty or whitespace means none is open,
        /// which only changes whether start and end log a message.
        /// </summary>
        private static string _HistName = string.Empty;
        /// <summary>
        /// Error messages collected by Error(string); the list also serves as the lock object for
        /// every hist method.
        /// </summary>
        private static List<string> _HistErrorList = new List<string>();
        private const int MaxErrorCount = 50;
        private const int MinErrorCount = 5;
        /// <summary>
        /// Trims before adding: once the list holds more than MaxErrorCount, that is 51 entries,
        /// the oldest 45 are dropped, so 51 becomes 6 and then 7 with the new message.
        /// </summary>
        private static void AddError(string errorMessage)
        {
            lock (_HistErrorList)
            {
                if (_HistErrorList.Count > MaxErrorCount)
                {
                    _HistErrorList.RemoveRange(0, 45);
                }
                _HistErrorList.Add(errorMessage);
            }
        }

        /// <summary>
        /// If a session is still open, this logs that it was forced to end, then starts the new one
        /// and clears the collected errors. InfoFormat runs while the lock is held, so display
        /// callbacks also run inside it.
        /// </summary>
        public static void StartHistErrorList(string histName = "")
        {
            lock (_HistErrorList)
            {
                if (!string.IsNullOrWhiteSpace(_HistName))
                {
                    InfoFormat("Force to end hist error list - '{0}'", _HistName);
                }
                _HistName = histName;
                InfoFormat("Start hist error list - '{0}'", _HistName);
                _HistErrorList.Clear();
            }
        }

        /// <summary>
        /// The end message is logged only when a session name was set, but the name and the errors
        /// are cleared either way.
        /// </summary>
        public static void EndHistErrorList()
        {
            lock (_HistErrorList)
            {
                if (!string.IsNullOrWhiteSpace(_HistName))
                {
                    InfoFormat("End hist error list - '{0}'", _HistName);
                }
                _HistName = string.Empty;
                _HistErrorList.Clear();
            }
        }

        /// <summary>
        /// These reads lock, like the writers above.
        /// </summary>
        public static bool HasError()
        {
            lock (_HistErrorList)
            {
                return _HistErrorList.Any();
            }
        }

        public static string LastError()
        {
            lock (_HistErrorList)
            {
                // Returns the most recently added error, or null when none has been collected.
                return _HistErrorList.LastOrDefault();
            }
        }

        /// <summary>
        /// If set, OnShow receives every message from Info, Debug, Warn, Error and Fatal before it
        /// is logged, with the bare message text only.
        /// </summary>
        public delegate void ShowHandler(string message, MessageType type);
        public ShowHandler OnShow = null;

        /// <summary>
        /// The detail handlers for Error, Warn and Fatal run after the logger write; detail is
        /// empty when no exception was given and otherwise holds the full text written to the log.
        /// </summary>
        public delegate void ShowErrorHandler(string message, MessageType type, string detail);
        public ShowErrorHandler OnShowError = null;

        public delegate void ShowWarnHandler(string message, MessageType type, string detail);
        public ShowWarnHandler OnShowWarn = null;

        public delegate void ShowFatalHandler(string message, MessageType type, string detail);
        public ShowFatalHandler OnShowFatal = null;

        /// <summary>
        /// The handler fields are instance members, so the static methods read them, and callers
        /// assign them, through this one shared instance.
        /// </summary>
        private static readonly Logger _Instance = new Logger();
        public static Logger Instance { get { return _Instance; } }

        private static ILog _ILoggerInstance = null;
        /// <summary>
        /// Built from the default Logger.config on first access unless Config has already set the
        /// field; a later Config call replaces it.
        /// </summary>
        private static ILog ILoggerInstance
        {
            get
            {
                if (_ILoggerInstance == null)
                {
                    _ILoggerInstance = GetLogger(null, null);
                }
                return _ILoggerInstance;
            }
        }

        /// <summary>
        /// Loads log4net settings from the given config file, or from Logger.config beside the
        /// assembly that Assembly.GetCallingAssembly reports, then returns the named logger. A
        /// missing file throws before log4net is configured, and that exception reaches whoever
        /// first touched ILoggerInstance.
        /// </summary>
        private static ILog GetLogger(string loggerName, string loggerConfigFilePath)
        {
            string configFilePath = loggerConfigFilePath;
            if (string.IsNullOrWhiteSpace(loggerConfigFilePath))
            {
                // CodeBase is a file URI, so Uri.LocalPath turns it into a file-system path before
                // the directory is taken.
                var assemblyPath = new Uri(Assembly.GetCallingAssembly().CodeBase).LocalPath;
                var directory = Path.GetDirectoryName(assemblyPath);
                configFilePath = Path.Combine(directory, "Logger.config");
            }
            FileInfo configFile = new FileInfo(configFilePath);
            if (!configFile.Exists)
            {
                throw new Exception(string.Format(
                    "Logger config file doesn't exist, {0}.",
                    configFile.FullName));
            }
            XmlConfigurator.Configure(configFile);
            if (string.IsNullOrWhiteSpace(loggerName))
            {
                return LogManager.GetLogger(string.Empty);
            }
            else
            {
                return LogManager.GetLogger(loggerName);
            }
        }

        /// <summary>
        /// Replaces the shared logger with one built from the given name and config file, then
        /// optionally redirects rolling file appenders; calling it before any log call means the
        /// default Logger.config is never loaded.
        /// </summary>
        public static void Config(string loggerName = null, string loggerConfigFilePath = null, string logFilePath = null)
        {
            _ILoggerInstance = GetLogger(loggerName, loggerConfigFilePath);
            if (!string.IsNullOrWhiteSpace(logFilePath))
            {
                ChangeLogFilePath(_ILoggerInstance, logFilePath);
            }
        }

        /// <summary>
        /// Only RollingFileAppender instances are changed; all other appenders are left as they
        /// are.
        /// </summary>
        private static void ChangeLogFilePath(ILog log, string logFilePath)
        {
            var repository = log.Logger.Repository;
            var appenderList = repository.GetAppenders();
            foreach (var appender in appenderList)
            {
                var fileAppender = appender as RollingFileAppender;
                if (fileAppender == null)
                {
                    continue;
                }

                // An appender with at least one filter keeps its current file's extension, so
                // C:\logs\run with app.log becomes C:\logs\run.log; an appender without a filter
                // gets C:\logs\run as written.
                string logFileName = logFilePath;
                if (fileAppender.FilterHead != null)
                {
                    logFileName += string.Format("{0}", Path.GetExtension(fileAppender.File));
                }
                fileAppender.File = logFileName;
                // ActivateOptions makes the appender switch to the new file; the appender is then
                // handed to BasicConfigurator.Configure, which attaches it to the root logger.
                fileAppender.ActivateOptions();
                log4net.Config.BasicConfigurator.Configure(fileAppender);
            }
        }

        /// <summary>
        /// Captures DateTime.Now as the start and logs the title; Record and End measure from the
        /// returned timer.
        /// </summary>
        public static BlockTimer StartBlockTimer(string title)
        {
            BlockTimer blockTimer = new BlockTimer(title, DateTime.Now);
            InfoFormat("Start Timer - '{0}'", title);
            return blockTimer;
        }

        public static BlockTimer StartBlockTimerFormat(string format, object arg0)
        {
            return StartBlockTimer(string.Format(format, arg0));
        }
        public static BlockTimer StartBlockTimerFormat(string format, params object[] args)
        {
            return StartBlockTimer(string.Format(format, args));
        }

        /// <summary>
        /// Logs TimeSpan components plus the total tick count, e.g. 1.5 s elapsed prints 0h 0m 1s
        /// 500ms 15000000t; Hours is only the hours component, so whole days are not shown.
        /// </summary>
        public static void RecordBlockTimer(BlockTimer blockTimer, string title)
        {
            var timespan = DateTime.Now - blockTimer.StartTime;
            InfoFormat("Record Timer - '{0}', Step= '{1}' Time = {2}h {3}m {4}s {5}ms {6}t",
                blockTimer.Title, title, timespan.Hours, timespan.Minutes,
                timespan.Seconds, timespan.Milliseconds, timespan.Ticks);
        }
        public static void RecordBlockTimerFormat(BlockTimer blockTimer, string format, object arg0)
        {
            RecordBlockTimer(blockTimer, string.Format(format, arg0));
        }
        public static void RecordBlockTimerFormat(BlockTimer blockTimer, string format, params object[] args)
        {
            RecordBlockTimer(blockTimer, string.Format(format, args));
        }

        /// <summary>
        /// Same measurement as RecordBlockTimer without a step name; the timer is not changed, so
        /// this can be called more than once.
        /// </summary>
        public static void EndBlockTimer(BlockTimer blockTimer)
        {
            var timespan = DateTime.Now - blockTimer.StartTime;
            InfoFormat("End Timer - '{0}', Time = {1}h {2}m {3}s {4}ms {5}t",
                blockTimer.Title, timespan.Hours, timespan.Minutes,
                timespan.Seconds, timespan.Milliseconds, timespan.Ticks);
        }


        /// <summary>
        /// Calls OnShow first, then writes at Info level, loading the logger on first use if
        /// needed.
        /// </summary>
        public static void Info(string msg)
        {
            if (Instance.OnShow != null)
            {
                Instance.OnShow(msg, MessageType.Info);
            }
            ILoggerInstance.Info(msg);
        }
        public static void InfoFormat(string format, object arg0)
        {
            Info(string.Format(format, arg0));
        }
        public static void InfoFormat(string format, params object[] args)
        {
            Info(string.Format(format, args));
        }

        /// <summary>
        /// Passes a null exception, so the message is logged as is and OnShowFatal gets an empty
        /// detail.
        /// </summary>
        public static void Fatal(string errorMessage)
        {
            Fatal(null, errorMessage);
        }
        public static void FatalFormat(string format, object arg0)
        {
            Fatal(string.Format(format, arg0));
        }
        public static void FatalFormat(string format, params object[] args)
        {
            Fatal(string.Format(format, args));
        }
        
        public static void Fatal(Exception ex)
        {
            Fatal(ex, "");
        }
        public static void FatalFormat(Exception ex, string format, object arg0)
        {
            Fatal(ex, string.Format(format, arg0));
        }
        public static void FatalFormat(Exception ex, string format, params object[] args)
        {
            Fatal(ex, string.Format(format, args));
        }
        /// <summary>
        /// Shared body of the Fatal overloads, mirrored by Error, Warn and Debug: OnShow, if set,
        /// gets the bare message first, then the logger write and the level's detail handler run.
        /// </summary>
        public static void Fatal(Exception ex, string message)
        {
            if (Instance.OnShow != null)
            {
                Instance.OnShow(message, MessageType.Fatal);
            }

            // Nothing is caught on this branch, so a logger that cannot load or a throwing handler
            // reaches the caller.
            if (ex == null)
            {
                ILoggerInstance.Fatal(message);
                if (Instance.OnShowFatal != null)
                {
                    Instance.OnShowFatal(message, MessageType.Fatal, string.Empty);
                }
            }
            else
            {
                // With an exception, any failure while building the text, logging or running
                // OnShowFatal is swallowed, so this branch never throws.
                try
                {
                    if (ILoggerInstance != null)
                    {
                        // The text starts with the message and ' Exception: ' on the same line,
                        // e.g. 'Save failed Exception: ' followed by the exception message, a
                        // newline and its stack trace.
                        StringBuilder sb = new StringBuilder(message);
                        sb.AppendLine(" Exception: " + GetExceptionInfo(ex));

                        // Walks the whole InnerException chain, adding one ' Inner Exception: '
                        // block per level, outermost first.
                        Exception innerEx = ex.InnerException;
                        while (innerEx != null)
                        {
                            sb.AppendLine(" Inner Exception: " + GetExceptionInfo(innerEx));
                            innerEx = innerEx.InnerException;
                        }

                        ILoggerInstance.Fatal(sb.ToString());
                        if (Instance.OnShowFatal != null)
                        {
                            Instance.OnShowFatal(message, MessageType.Fatal, sb.ToString());
                        }
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Only this overload and the ErrorFormat(string, ...) overloads built on it add the
        /// message to the hist error list; exception overloads and ErrorAndException do not.
        /// </summary>
        public static void Error(string errorMessage)
        {
            AddError(errorMessage);
            Error(null, errorMessage);
        }
        public static void ErrorFormat(string format, object arg0)
        {
            Error(string.Format(format, arg0));
        }
        public static void ErrorFormat(string format, params object[] args)
        {
            Error(string.Format(format, args));
        }
        
        /// <summary>
        /// Logs through Error(Exception), which skips the hist list and uses an empty message, then
        /// throws the same exception object.
        /// </summary>
        public static void ThrowErrorException(Exception ex)
        {
            Error(ex);
            throw ex;
        }
        /// <summary>
        /// Logs without adding to the hist list and returns a new Exception carrying the message,
        /// leaving the throw to the caller.
        /// </summary>
        public static Exception ErrorAndException(string errorMessage)
        {
            Error(null, errorMessage);
            return new Exception(errorMessage);
        }
        public static Exception ErrorFormatAndException(string format, object arg0)
        {
            return ErrorAndException(string.Format(format, arg0));
        }
        public static Exception ErrorFormatAndException(string format, params object[] args)
        {
            return ErrorAndException(string.Format(format, args));
        }

        public static void Error(Exception ex)
        {
            Error(ex, "");
        }
        public static void ErrorFormat(Exception ex, string format, object arg0)
        {
            Error(ex, string.Format(format, arg0));
        }
        public static void ErrorFormat(Exception ex, string format, params object[] args)
        {
            Error(ex, string.Format(format, args));
        }
        /// <summary>
        /// Same flow as Fatal(Exception, string) at Error level, with OnShowError receiving the
        /// detail.
        /// </summary>
        public static void Error(Exception ex, string message)
        {
            if (Instance.OnShow != null)
            {
                Instance.OnShow(message, MessageType.Error);
            }

            if (ex == null)
            {
                ILoggerInstance.Error(message);
                if (Instance.OnShowError != null)
                {
                    Instance.OnShowError(message, MessageType.Error, string.Empty);
                }
            }
            else
            {
                try
                {
                    if (ILoggerInstance != null)
                    {
                        StringBuilder sb = new StringBuilder(message);
                        sb.AppendLine(" Exception: " + GetExceptionInfo(ex));

                        Exception innerEx = ex.InnerException;
                        while (innerEx != null)
                        {
                            sb.AppendLine(" Inner Exception: " + GetExceptionInfo(innerEx));
                            innerEx = innerEx.InnerException;
                        }

                        ILoggerInstance.Error(sb.ToString());

                        if (Instance.OnShowError != null)
                        {
                            Instance.OnShowError(message, MessageType.Error, sb.ToString());
                        }
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        public static void Warn(string errorMessage)
        {
            Warn(null, errorMessage);
        }
        public static void WarnFormat(string format, object arg0)
        {
            Warn(string.Format(format, arg0));
        }
        public static void WarnFormat(string format, params object[] args)
        {
            Warn(string.Format(format, args));
        }

        public static void Warn(Exception ex)
        {
            Warn(ex, "");
        }
        public static void WarnFormat(Exception ex, string format, object arg0)
        {
            Warn(ex, string.Format(format, arg0));
        }
        public static void WarnFormat(Exception ex, string format, params object[] args)
        {
            Warn(ex, string.Format(format, args));
        }
        /// <summary>
        /// Same flow as Fatal(Exception, string) at Warn level, with OnShowWarn receiving the
        /// detail.
        /// </summary>
        public static void Warn(Exception ex, string message)
        {
            if (Instance.OnShow != null)
            {
                Instance.OnShow(message, MessageType.Warn);
            }

            if (ex == null)
            {
                ILoggerInstance.Warn(message);
                if (Instance.OnShowWarn != null)
                {
                    Instance.OnShowWarn(message, MessageType.Warn, string.Empty);
                }
            }
            else
            {
                try
                {
                    if (ILoggerInstance != null)
                    {
                        StringBuilder sb = new StringBuilder(message);
                        sb.AppendLine(" Exception: " + GetExceptionInfo(ex));

                        Exception innerEx = ex.InnerException;
                        while (innerEx != null)
                        {
                            sb.AppendLine(" Inner Exception: " + GetExceptionInfo(innerEx));
                            innerEx = innerEx.InnerException;
                        }

                        ILoggerInstance.Warn(sb.ToString());
                        if (Instance.OnShowWarn != null)
                        {
                            Instance.OnShowWarn(message, MessageType.Warn, sb.ToString());
                        }
                    }
                }
                catch (Exception)
                {

                }
            }
        }


        public static void Debug(string errorMessage)
        {
            Debug(null, errorMessage);
        }
        public static void DebugFormat(string format, object arg0)
        {
            Debug(string.Format(format, arg0));
        }
        public static void DebugFormat(string format, params object[] args)
        {
            Debug(string.Format(format, args));
        }

        public static void Debug(Exception ex)
        {
            Debug(ex, "");
        }
        public static void DebugFormat(Exception ex, string format, object arg0)
        {
            Debug(ex, string.Format(format, arg0));
        }
        public static void DebugFormat(Exception ex, string format, params object[] args)
        {
            Debug(ex, string.Format(format, args));
        }
        /// <summary>
        /// Debug messages reach OnShow tagged as MessageType.Info, and no detail handler is called
        /// at this level.
        /// </summary>
        public static void Debug(Exception ex, string message)
        {
            if (Instance.OnShow != null)
            {
                Instance.OnShow(message, MessageType.Info);
            }

            if (ex == null)
            {
                ILoggerInstance.Debug(message);
            }
            else
            {
                try
                {
                    if (ILoggerInstance != null)
                    {
                        StringBuilder sb = new StringBuilder(message);
                        sb.AppendLine(" Exception: " + GetExceptionInfo(ex));

                        Exception innerEx = ex.InnerException;
                        while (innerEx != null)
                        {
                            sb.AppendLine(" Inner Exception: " + GetExceptionInfo(innerEx));
                            innerEx = innerEx.InnerException;
                        }

                        ILoggerInstance.Debug(sb.ToString());
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// 获取异常信息
        /// </summary>
        /// <param name="ex">异常</param>
        /// <returns>异常信息</returns>
        private static string GetExceptionInfo(Exception ex)
        {
            // Concatenating a null StackTrace, as on an exception that was never thrown, yields
            // just the message and a newline.
            return (ex.Message + Environment.NewLine + ex.StackTrace);
        }

        /// <summary>
        /// Writes a Debug line prefixed with BlockStart: or BlockEnd: and skips OnShow; any
        /// failure, including loading the logger, is swallowed.
        /// </summary>
        public static void LogBlockTimer(string strBlockTimer, bool bStart)
        {
            try
            {
                if (ILoggerInstance != null)
                {
                    ILoggerInstance.Debug((bStart ? "BlockStart: " : "BlockEnd: ") + strBlockTimer);
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
