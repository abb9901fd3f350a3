using Obrotro.Settings.Common.Logging;
using Obrotro.Settings.Common.Models;
using ZaltaTor.Helpers;
using log4net;
using log4net.Config;
using log4net.Util;
using System;
using System.IO;

namespace ZaltaTor.LogService
{
    /// <summary>
    /// Logger wrapper that filters Debug level messages based on verbosity setting
    /// </summary>
    public class FilteringLogger : ILogger
    {
        private readonly ILogger _inner;
        private readonly bool _verboseEnabled;

        public FilteringLogger(ILogger inner, bool verboseEnabled)
        {
            _inner = inner;
            _verboseEnabled = verboseEnabled;
        }

        public void Debug(string message)
        {
            // Only Debug is filtered. Info, Warning, Error and Aot always pass through whatever
            // the verbose setting is.
            if (_verboseEnabled)
                _inner.Debug(message);
        }

        public void Info(string message) => _inner.Info(message);

        public void Warning(string message) => _inner.Warning(message);

        public void Error(string message) => _inner.Error(message);

        public void Error(string message, Exception exception) => _inner.Error(message, exception);

        public void Log(LogLevel level, string message)
        {
            // Filter Debug messages when verbose is disabled
            if (level == LogLevel.Debug && !_verboseEnabled)
                return;

            _inner.Log(level, message);
        }

        public void LogAot(string message) => _inner.LogAot(message);
    }

    /// <summary>
    /// Logger implementation using log4net with BaseLogger-compatible log level filtering
    /// </summary>
    public class Log4NetLogger : ILogger
    {
        private readonly ILog _log;

        public Log4NetLogger(string loggerName)
        {
            // Set log file path in GlobalContext for ${LogFilePath} variable substitution
            // This must be set BEFORE XmlConfigurator.Configure() is called
            string logDirectory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Citrix",
                "Settings");
            
            // CreateDirectory already succeeds when the directory exists. This check only skips
            // that call.
            if (!Directory.Exists(logDirectory))
            {
                Directory.CreateDirectory(logDirectory);
            }
            
            // The log file is named per logger, for example loggerName "App" gives
            // Citrix_Settings_App.log.
            string logFilePath = Path.Combine(logDirectory, $"Citrix_Settings_{loggerName}.log");
            
            // Set GlobalContext property for log4net config substitution
            GlobalContext.Properties["LogFilePath"] = logFilePath;
            
            // Configure log4net
            XmlConfigurator.Configure();
            
            _log = LogManager.GetLogger(loggerName);
        }

        public void Log(LogLevel level, string message)
        {
            switch (level)
            {
                case LogLevel.Debug:
                    _log.Debug(message);
                    break;
                case LogLevel.Info:
                    _log.Info(message);
                    break;
                case LogLevel.Warning:
                    _log.Warn(message);
                    break;
                case LogLevel.Error:
                    _log.Error(message);
                    break;
                case LogLevel.Aot:
                    _log.Info($"[AOT] {message}");
                    break;
                default:
                    _log.Info(message);
                    break;
            }
        }

        public void Debug(string message) => _log.Debug(message);
        public void Info(string message) => _log.Info(message);
        public void Warning(string message) => _log.Warn(message);
        public void Error(string message) => _log.Error(message);
        public void Error(string message, Exception exception) => _log.Error(message, exception);
        public void LogAot(string message) => _log.Info($"[AOT] {message}");
    }

    /// <summary>
    /// Static logger instance holder
    /// </summary>
    public static class Logger
    {
        private static readonly object _lock = new object();
        private static ILogger? _instance;

        /// <summary>
        /// Instance is null until SetInstance runs, so any logging before that throws
        /// NullReferenceException. The lock applies to writes only, and reads are not synchronized.
        /// </summary>
        public static ILogger Instance => _instance!;

        /// <summary>
        /// Replaces the active logger instance.
        /// Call this once at startup before any logging occurs.
        /// </summary>
        public static void SetInstance(ILogger logger)
        {
            lock (_lock)
            {
                _instance = logger;
            }
        }
    }
}
