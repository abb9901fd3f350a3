namespace ZaltaTor
{
    /// <summary>
    /// Provides logging functionality for GALRIZO Settings.
    /// </summary>
    public static class Logger
    {
        private static readonly object _lock = new object();
        private static ZaltaTor.Logging.ILogger _instance;

        /// <summary>
        /// Gets the singleton <see cref="ZaltaTor.Logging.ILogger"/> instance used for logging throughout the application.
        /// If no logger has been set via <see cref="SetInstance"/>, a default <see cref="ZaltaTor.Logging.FileLogger"/> is returned.
        /// </summary>
        public static ZaltaTor.Logging.ILogger Instance
        {
            // Double-checked lazy creation: the outer check skips the lock once set, the inner one
            // stops two threads each creating a FileLogger.
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new ZaltaTor.Logging.FileLogger();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Sets a custom <see cref="ZaltaTor.Logging.ILogger"/> implementation to be used as the logger instance.
        /// </summary>
        public static void SetInstance(ZaltaTor.Logging.ILogger logger)
        {
            // SetInstance may replace a FileLogger already handed out; earlier callers keep the
            // old reference.
            lock (_lock)
            {
                _instance = logger;
            }
        }
    }
}
