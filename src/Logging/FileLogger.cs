using System;
using System.IO;

namespace ZaltaTor.Logging
{
    /// <summary>
    /// File-based logger implementation
    /// </summary>
    public class FileLogger : ILogger
    {
        private readonly string _logFilePath;
        private readonly object _lockObject = new object();

        /// <summary>
        /// Without a path, entries go to ZaltaTor_yyyyMMdd.log under local application data; the
        /// date in the name is taken once, at construction.
        /// </summary>
        public FileLogger(string? logFilePath = null)
        {
            if (string.IsNullOrEmpty(logFilePath))
            {
                var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                var logDirectory = Path.Combine(appDataPath, "ZaltaTor");
                Directory.CreateDirectory(logDirectory);
                _logFilePath = Path.Combine(logDirectory, $"ZaltaTor_{DateTime.Now:yyyyMMdd}.log");
            }
            else
            {
                _logFilePath = logFilePath;
            }
        }

        public void Log(LogLevel level, string message)
        {
            // Local time with milliseconds; the level is upper-cased, as in "[WARNING]".
            var timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            var logEntry = $"{timestamp} [{level.ToString().ToUpper()}] {message}";

            // The lock orders appends from this instance only; other instances writing the same
            // file are not coordinated with it.
            lock (_lockObject)
            {
                try
                {
                    // Ensure directory exists (in case it was deleted after constructor)
                    var logDirectory = Path.GetDirectoryName(_logFilePath);
                    if (!string.IsNullOrEmpty(logDirectory) && !Directory.Exists(logDirectory))
                    {
                        Directory.CreateDirectory(logDirectory);
                    }

                    File.AppendAllText(_logFilePath, logEntry + Environment.NewLine);
                    Console.WriteLine(logEntry); // Also write to console for debugging
                }
                catch (Exception)
                {
                    // Ignore logging errors to prevent disrupting the main application
                }
            }
        }

        public void Debug(string message) => Log(LogLevel.Debug, message);
        public void Info(string message) => Log(LogLevel.Info, message);
        public void Warning(string message) => Log(LogLevel.Warning, message);
        public void Error(string message) => Log(LogLevel.Error, message);

        /// <summary>
        /// Writes two separate entries, so another thread's entry can fall between them; the
        /// stack-trace entry is skipped when StackTrace is null.
        /// </summary>
        public void Error(string message, Exception exception)
        {
            Log(LogLevel.Error, message + " - Exception: " + exception.Message);
            if (exception.StackTrace != null)
            {
                Log(LogLevel.Error, "Stack trace: " + exception.StackTrace);
            }
        }
    }
}
