using System;
using System.Runtime.InteropServices;
using System.Threading;
using Obrotro.Settings.Common.Models;
using ZaltaTor.Helpers;
using ZaltaTor.LogService;

namespace ZaltaTor.Services
{
    /// <summary>
    /// Manages single instance enforcement for GALRIZO Settings application
    /// Uses named mutex and Win32 API to ensure only one instance runs per entry point
    /// </summary>
    public class SingleInstanceManager : IDisposable
    {
        /// <summary>
        /// The mutex is created already owned, so the first instance holds it for its whole
        /// lifetime until Dispose.
        /// </summary>
        private readonly Mutex _mutex;
        private readonly string _mutexName;
        private readonly SettingsEntryPoint _entryPoint;
        /// <summary>
        /// WM_SHOW_WINDOW is not used by this class.
        /// </summary>
        private const int WM_SHOW_WINDOW = 0x8001;
        private bool _ownsMutex;

        // Win32 API imports for bringing existing window to foreground
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        // ShowWindow commands
        private const int SW_RESTORE = 9;
        private const int SW_SHOWMAXIMIZED = 3;
        
        // WINDOWPLACEMENT structure for getting window state
        [StructLayout(LayoutKind.Sequential)]
        private struct WINDOWPLACEMENT
        {
            /// <summary>
            /// The field order and sizes must match the native WINDOWPLACEMENT layout.
            /// System.Drawing Point and Rectangle are each made of int fields, matching POINT and
            /// RECT.
            /// </summary>
            public int length;
            public int flags;
            public int showCmd;
            public System.Drawing.Point ptMinPosition;
            public System.Drawing.Point ptMaxPosition;
            public System.Drawing.Rectangle rcNormalPosition;
        }
        
        [DllImport("user32.dll")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

        public SingleInstanceManager(SettingsEntryPoint entryPoint, string? sessionId = null)
            : this(entryPoint, sessionId, "Local\\ZaltaTor")
        {
        }

        /// <summary>
        /// Allows overriding the mutex-name prefix; the public ctor pins the default prefix.
        /// </summary>
        internal SingleInstanceManager(SettingsEntryPoint entryPoint, string? sessionId, string mutexNamePrefix)
        {
            // The mutex name is session-scoped under Local\. The entry point and the optional
            // session id each produce a separate instance slot, for example
            // "Local\ZaltaTor_X_abc". A blank session id is treated the same as none.
            _entryPoint = entryPoint;
            
            // Generate mutex name based on entry point and optional session ID
            // Local\ prefix means per-session
            if (!string.IsNullOrWhiteSpace(sessionId))
                _mutexName = $"{mutexNamePrefix}_{entryPoint}_{sessionId}";
            else
                _mutexName = $"{mutexNamePrefix}_{entryPoint}";
            
            // `_ownsMutex` is false when another process already created this name. In that case
            // this instance must not call ReleaseMutex.
            _mutex = new Mutex(true, _mutexName, out _ownsMutex);
        }

        /// <summary>
        /// Checks if this is the first instance of the application
        /// </summary>
        public bool IsFirstInstance()
        {
            return _ownsMutex;
        }

        /// <summary>
        /// Activates the existing instance window by bringing it to foreground
        /// </summary>
        public bool ActivateExistingInstance()
        {
            try
            {
                var windowTitle = SettingsHelper.GetWindowTitle(_entryPoint);
                
                // Find the window by its title
                var hWnd = FindWindow(null, windowTitle);
                
                // This lookup matches exact titles only. If the window title is localised or
                // changed at runtime, both lookups miss and this method returns false.
                if (hWnd == IntPtr.Zero)
                {
                    // Fall back to the default title pattern
                    windowTitle = $"Citrix Workspace - {_entryPoint}";
                    hWnd = FindWindow(null, windowTitle);
                }

                if (hWnd != IntPtr.Zero)
                {
                    // Check if window is minimized
                    if (IsIconic(hWnd))
                    {
                        // Get current window placement to determine state
                        WINDOWPLACEMENT wp = new WINDOWPLACEMENT();
                        // GetWindowPlacement requires `length` to be set to the struct size before
                        // the call, or the call fails.
                        wp.length = Marshal.SizeOf(wp);
                        
                        if (GetWindowPlacement(hWnd, ref wp))
                        {
                            // flags == 2 (WPF_RESTORETOMAXIMIZED) means the window was maximized before minimizing
                            if (wp.showCmd == SW_SHOWMAXIMIZED || wp.flags == 2)
                            {
                                // Window was maximized - restore to maximized
                                ShowWindow(hWnd, SW_SHOWMAXIMIZED);
                                Logger.Instance.Debug($"Restoring window to maximized state");
                            }
                            else
                            {
                                // Window was normal - restore to normal
                                ShowWindow(hWnd, SW_RESTORE);
                                Logger.Instance.Debug($"Restoring window to normal state");
                            }
                        }
                        else
                        {
                            // Fallback to normal restore
                            ShowWindow(hWnd, SW_RESTORE);
                        }
                    }
                    
                    // Bring window to foreground
                    SetForegroundWindow(hWnd);

                    Logger.Instance.Info($"Activated existing {_entryPoint} settings window");
                    return true;
                }

                Logger.Instance.Info($"No existing window found for {_entryPoint}");
                return false;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error($"Failed to activate existing instance: {ex.Message}", ex);
                return false;
            }
        }

        /// <summary>
        /// Releases the mutex and cleanup resources
        /// </summary>
        public void Dispose()
        {
            // Only the owner releases the mutex. ReleaseMutex must run on the thread that created
            // it, otherwise it throws, and that throw is caught and logged here.
            if (_ownsMutex)
            {
                try
                {
                    _mutex.ReleaseMutex();
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error($"Failed to release mutex: {ex.Message}", ex);
                }
            }

            // This runs for both owners and non-owners so that every instance closes its handle.
            _mutex?.Dispose();
        }
    }
}
