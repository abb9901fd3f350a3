namespace Obrotro.Settings.Common.Logging
{
    /// <summary>
    /// Log levels shared by the host and the providers.
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Info,
        Warning,
        Error,
        Aot
    }

    /// <summary>
    /// Logger the host hands to providers.
    /// </summary>
    public interface ILogger
    {
        void Log(LogLevel level, string message);
        void Debug(string message);
        void Info(string message);
        void Warning(string message);
        void Error(string message);
        void Error(string message, Exception exception);
        void LogAot(string message);
    }
}
