using System.Windows;
using ZaltaTor.LogService;

namespace ZaltaTor
{
    /// <summary>
    /// Adaptive window sizing. The window opens at its preferred size in device-independent pixels,
    /// shrunk to fit the work area when the screen is smaller, and is fitted again when it moves to a
    /// monitor with another DPI, so it never opens or stays larger than the screen.
    /// </summary>
    public sealed class WindowSizingManager : IDisposable
    {
        private const double PreferredWidth = 1024;
        private const double PreferredHeight = 720;
        private const double MinimumWidth = 640;
        private const double MinimumHeight = 480;
        /// <summary>Share of the work area the window may take at most.</summary>
        private const double WorkAreaShare = 0.9;

        private readonly Window _window;
        private bool _disposed;

        public WindowSizingManager(Window window)
        {
            _window = window ?? throw new ArgumentNullException(nameof(window));
        }

        /// <summary>
        /// Sets the starting size: the preferred size, bounded by the work area.
        /// </summary>
        public void ApplyInitialSize()
        {
            var area = SystemParameters.WorkArea;
            _window.MinWidth = Math.Min(MinimumWidth, area.Width * WorkAreaShare);
            _window.MinHeight = Math.Min(MinimumHeight, area.Height * WorkAreaShare);
            _window.Width = Math.Min(PreferredWidth, area.Width * WorkAreaShare);
            _window.Height = Math.Min(PreferredHeight, area.Height * WorkAreaShare);
        }

        /// <summary>
        /// Fits the window again after a DPI change: a window larger than the work area is shrunk.
        /// </summary>
        public void OnDpiChanged(DpiScale newDpi)
        {
            if (_disposed) return;
            var area = SystemParameters.WorkArea;
            _window.Width = Math.Min(_window.Width, area.Width * WorkAreaShare);
            _window.Height = Math.Min(_window.Height, area.Height * WorkAreaShare);
            Logger.Instance.Debug($"Window fitted for DPI scale {newDpi.DpiScaleX}: {_window.Width}x{_window.Height}");
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }
}
