using NLog;
using NLog.Config;
using NLog.Targets;
using taldario.PDFCreator.Core.Settings.Enums;

namespace taldario.PDFCreator.Shared.Helper.Logging
{
    /// <summary>
    /// Sets NLog up to write to the event log or to a file.
    /// </summary>
    public static class LoggingHelper
    {
        private const string LogLayout = "${date:format=yyyy-MM-dd HH\\:mm\\:ss} [${level}] ${logger}: ${message}";

        /// <summary>
        /// Writes to the Application log under the given source, from the given level on.
        /// </summary>
        public static void InitEventLogLogger(string appName, string source, LoggingLevel loggingLevel)
        {
            var target = new EventLogTarget(appName) { Source = source, Log = "Application", Layout = LogLayout };
            Init(target, ToLogLevel(loggingLevel));
        }

        public static void InitFileLogger(string appName, LogLevel logLevel, string logFilePath)
        {
            var target = new FileTarget(appName) { FileName = logFilePath, Layout = LogLayout };
            Init(target, logLevel);
        }

        private static LogLevel ToLogLevel(LoggingLevel loggingLevel)
        {
            return loggingLevel == LoggingLevel.Off ? LogLevel.Off : LogLevel.FromString(loggingLevel.ToString());
        }

        private static void Init(Target target, LogLevel logLevel)
        {
            var config = new LoggingConfiguration();
            config.AddTarget(target);
            if (logLevel != LogLevel.Off)
                config.AddRule(logLevel, LogLevel.Fatal, target);
            LogManager.Configuration = config;
        }
    }
}
