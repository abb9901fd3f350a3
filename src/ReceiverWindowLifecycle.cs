using System.Windows;
using System.Windows.Interop;
using ZaltaTor.LogService;

namespace ZaltaTor
{
    /// <summary>
    /// Parents the settings window to the Receiver's window when the Receiver passed its handle, so
    /// the window stays above its owner and never appears in the taskbar.
    /// </summary>
    public sealed class ReceiverWindowLifecycle
    {
        private readonly IntPtr _parentHwnd;
        private WindowInteropHelper? _interop;

        public ReceiverWindowLifecycle(IntPtr parentHwnd)
        {
            _parentHwnd = parentHwnd;
        }

        /// <summary>
        /// Sets the Receiver as the window's owner; does nothing without a parent.
        /// </summary>
        public void OnWindowCreated(Window window)
        {
            if (window == null) throw new ArgumentNullException(nameof(window));
            if (_parentHwnd == IntPtr.Zero) return;

            _interop = new WindowInteropHelper(window) { Owner = _parentHwnd };
            window.ShowInTaskbar = false;
            Logger.Instance.Info($"Settings window parented to Receiver window 0x{_parentHwnd.ToInt64():X}");
        }

        /// <summary>
        /// Releases the owner before the window goes, so closing it does not take the owner along.
        /// </summary>
        public void OnClosing()
        {
            if (_interop != null)
            {
                _interop.Owner = IntPtr.Zero;
            }
        }

        public void OnClosed()
        {
            _interop = null;
        }
    }
}
