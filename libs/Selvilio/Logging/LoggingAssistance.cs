using System;
using NLog;

namespace Selvilio.Logging
{
    /// <summary>
    /// Log entries that the program writes at fixed points, through NLog.
    /// </summary>
    public static class LoggingAssistance
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public static void LogApplicationStartupAndArguments(string[] arguments)
        {
            Log.Info("Application started with arguments: {0}", string.Join(" ", arguments));
        }

        /// <summary>
        /// Writes the whole exception, with its stack trace and inner exceptions, to the log file;
        /// the program's NLog.config has no other target.
        /// </summary>
        public static void LogExceptionDetailToFileOnly(Exception exception)
        {
            Log.Error(exception.ToString());
        }
    }
}
