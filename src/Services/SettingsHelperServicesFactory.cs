using System;
using ZaltaTor.Helpers;
using ZaltaTor.LogService;
using Obrotro.Settings.Common.Logging;
using Obrotro.Settings.Common.Models.System;
using Obrotro.Settings.Common.Services;

namespace ZaltaTor.Services
{
    public class SettingsHelperServicesFactory : ISettingsHelperServicesFactory
    {
        // Window title: a title delivered before the main window attaches its sink is buffered
        // and applied on attach.
        private Action<string>? _windowTitleSink;
        private string? _pendingTitle;
        private readonly object _titleLock = new();

        public void AttachWindowTitleSink(Action<string> sink)
        {
            string? pending;
            lock (_titleLock)
            {
                // Swap, take and apply the pending title under one lock, so a title set at the
                // same time is never lost, applied twice or overwritten by the older pending one.
                // The lock is reentrant, so a sink that calls SetWindowTitle cannot deadlock.
                _windowTitleSink = sink;
                pending = _pendingTitle;
                _pendingTitle = null;
                if (pending != null) sink(pending);
            }
        }

        public void SetWindowTitle(string title)
        {
            if (string.IsNullOrWhiteSpace(title)) return; // keep the neutral default title rather than a blank
            SettingsHelper.SetWindowTitle(title);
            Action<string>? sink;
            lock (_titleLock)
            {
                sink = _windowTitleSink;
                if (sink == null)
                {
                    // Only the latest title is buffered; earlier titles set before attach are
                    // dropped.
                    _pendingTitle = title; // apply when the sink attaches
                    return;
                }
                sink(title);
            }
        }

        public IUIDialogService CreateUIDialogService()
        {
            return new UIDialogService();
        }

        public ILogger GetLogger(string loggerName)
        {
            // Ignore parameter: ZaltaTor uses its native Logger
            return Logger.Instance;
        }

        /// <summary>
        /// Get session information from the current process context.
        /// Parsed from command-line arguments at startup.
        /// </summary>
        public SessionInfo GetSessionInfo()
        {
            var args = CommandLineParser.Current;

            uint sessionId = 0;
            if (!string.IsNullOrWhiteSpace(args?.SessionId))
                uint.TryParse(args.SessionId, out sessionId);

            SessionType sessionType = SessionType.Unknown;
            if (!string.IsNullOrWhiteSpace(args?.SessionType))
                Enum.TryParse(args.SessionType, ignoreCase: true, out sessionType);

            return new SessionInfo
            {
                SessionId = sessionId,
                SessionType = sessionType,
                SessionName = args?.SessionName
            };
        }

        /// <summary>
        /// Get the settings provider callbacks registered in the ServiceContainer.
        /// </summary>
        public ISettingsProviderCallbacks? GetSettingsProviderCallbacks()
        {
            // This throws when no callbacks are registered; it never returns null, despite the
            // nullable return type.
            return ServiceContainer.Instance.Resolve<ISettingsProviderCallbacks>();
        }
    }
}
