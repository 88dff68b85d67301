using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Common.Helpers;
using Common.Shared;

namespace Common
{
    /// <summary>
    /// Writes the app's log: one file per day (yyyy-MM-dd.log) in the Logs folder of the app data folder. Logging
    /// never throws and may be called from any thread.
    /// </summary>
    public static class Log
    {
        #region Fields

        private const string LOG_FOLDER_NAME = "Logs";
        private const string LOG_FILE_PATTERN = "*.log";
        private const string LOG_DATE_TIME_FORMAT = "yyyy-MM-dd HH:mm:ss.fff";

        private static readonly object _fileLock = new object();

        #endregion

        #region Methods

        /// <summary>
        /// Logs <paramref name="message"/> with <paramref name="exception"/> (type, message, stack trace and inner
        /// exceptions).
        /// </summary>
        public static void Event(string message, Exception exception, SharedEnums.LogLevel logLevel = SharedEnums.LogLevel.Error,
            [CallerFilePath] string callerFilePath = "", [CallerMemberName] string callerMemberName = "", [CallerLineNumber] int callerLineNumber = 0)
        {
            Write(message, exception, logLevel, callerFilePath, callerMemberName, callerLineNumber);
        }

        /// <summary>
        /// Logs <paramref name="message"/>; with no message, the calling member's name.
        /// </summary>
        public static void Event(string message = "", SharedEnums.LogLevel logLevel = SharedEnums.LogLevel.Info,
            [CallerFilePath] string callerFilePath = "", [CallerMemberName] string callerMemberName = "", [CallerLineNumber] int callerLineNumber = 0)
        {
            Write(message, null, logLevel, callerFilePath, callerMemberName, callerLineNumber);
        }

        /// <summary>
        /// Logs <paramref name="message"/> as coming from the given source file.
        /// </summary>
        public static void Event(string message, string callerFilePath, [CallerMemberName] string callerMemberName = "", [CallerLineNumber] int callerLineNumber = 0)
        {
            Write(message, null, SharedEnums.LogLevel.Info, callerFilePath, callerMemberName, callerLineNumber);
        }

        /// <summary>
        /// Logs to the file and to the trace listeners (e.g. an attached debugger).
        /// </summary>
        public static void All(string message, Exception exception = null, SharedEnums.LogLevel logLevel = SharedEnums.LogLevel.Info,
            [CallerFilePath] string callerFilePath = "", [CallerMemberName] string callerMemberName = "", [CallerLineNumber] int callerLineNumber = 0)
        {
            var line = Write(message, exception, logLevel, callerFilePath, callerMemberName, callerLineNumber);
            Trace.WriteLine(line);
        }

        /// <summary>
        /// The name of the calling member.
        /// </summary>
        public static string Me([CallerMemberName] string callerMemberName = "")
        {
            return callerMemberName;
        }

        /// <summary>
        /// Full path of the newest log file; empty when none has been written yet.
        /// </summary>
        public static string GetLatestLogFilePath()
        {
            try
            {
                var folder = Path.Combine(WindowHelpers.AppDataFolder, LOG_FOLDER_NAME);
                if (!Directory.Exists(folder))
                {
                    return string.Empty;
                }

                return Directory.GetFiles(folder, LOG_FILE_PATTERN).OrderByDescending(File.GetLastWriteTimeUtc).FirstOrDefault() ?? string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private static string Write(string message, Exception exception, SharedEnums.LogLevel logLevel, string callerFilePath, string callerMemberName, int callerLineNumber)
        {
            var now = DateTime.Now;
            var source = (callerFilePath ?? string.Empty).Split('\\', '/').Last();
            var text = string.IsNullOrWhiteSpace(message) ? callerMemberName : message;
            var line = $"{now.ToString(LOG_DATE_TIME_FORMAT)} [{GetLevelName(logLevel)}] {source}:{callerLineNumber} {callerMemberName}: {text}";
            if (exception != null)
            {
                line += Environment.NewLine + exception;
            }

            try
            {
                var folder = Path.Combine(WindowHelpers.AppDataFolder, LOG_FOLDER_NAME);
                lock (_fileLock)
                {
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(Path.Combine(folder, $"{now:yyyy-MM-dd}.log"), line + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                // A log that cannot be written must not break the caller, which is often a catch block.
            }

            return line;
        }

        private static string GetLevelName(SharedEnums.LogLevel logLevel)
        {
            return logLevel switch
            {
                SharedEnums.LogLevel.Debug => "DEBUG",
                SharedEnums.LogLevel.Info => "INFO",
                SharedEnums.LogLevel.Warning => "WARNING",
                SharedEnums.LogLevel.Error => "ERROR",
                _ => "ALERT"
            };
        }

        #endregion
    }
}
