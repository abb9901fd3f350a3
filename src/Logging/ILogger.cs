using System;

namespace ZaltaTor.Logging
{
    /// <summary>
    /// Log levels for settings app logging
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Ordered from least to most severe; FileLogger writes the names upper-cased, for example
        /// "DEBUG".
        /// </summary>
        Debug,
        Info,
        Warning,
        Error
    }

    /// <summary>
    /// Logging interface for settings app
    /// </summary>
    public interface ILogger
    {
        void Log(LogLevel level, string message);
        void Debug(string message);
        void Info(string message);
        void Warning(string message);
        void Error(string message);
        void Error(string message, Exception exception);
    }
}
