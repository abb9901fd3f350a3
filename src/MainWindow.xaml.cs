using System.Windows;
using ZaltaTor.Helpers;
using ZaltaTor.LogService;
using ZaltaTor.Services;
using ZaltaTor.Bridge;
using Obrotro.Settings.Common.Models;
using Obrotro.Settings.Common.Services;

namespace ZaltaTor
{
    /// <summary>
    /// MainWindow for ZaltaTor.
    /// 
    /// Adaptive Window Sizing:
    /// This window uses adaptive sizing to handle different resolutions and DPI scales.
    /// See WindowSizingManager for detailed implementation notes.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly WindowSizingManager _sizingManager;
        private readonly ReceiverWindowLifecycle _receiver;
        private readonly ISettingsWebViewHost _webViewHost;

        /// <summary>
        /// The default launch uses the Caw entry point with no parent and no session name, so the
        /// window is resizable and centered on screen.
        /// </summary>
        public MainWindow() : this(SettingsEntryPoint.Caw, System.IntPtr.Zero, null)
        {
        }

        /// <summary>
        /// Launch-context-aware constructor.
        /// entryPoint drives resize behavior (DeliveryGroupRegister=fixed,
        /// others=resizable). parentHwnd, when nonzero, parents the
        /// window to the Receiver so it never appears in the Windows taskbar.
        /// </summary>
        public MainWindow(SettingsEntryPoint entryPoint, System.IntPtr parentHwnd = default, string? sessionName = null)
        {
            InitializeComponent();

            _sizingManager = new WindowSizingManager(this);
            _sizingManager.ApplyInitialSize();

            // Resize policy by entry point:
            // DeliveryGroupRegister = fixed-size; others = resizable.
            ResizeMode = entryPoint == SettingsEntryPoint.DeliveryGroupRegister
                ? ResizeMode.NoResize
                : ResizeMode.CanResize;

            // With a parent, place the window relative to the owner;
            // without one, center on screen.
            WindowStartupLocation = parentHwnd != System.IntPtr.Zero
                ? WindowStartupLocation.CenterOwner
                : WindowStartupLocation.CenterScreen;

            // The title includes the session name when the host supplied one.
            Title = SettingsHelper.GetWindowTitle(entryPoint, sessionName);

            // Parent to the Receiver when hosted so the window never
            // appears in the Windows taskbar.
            _receiver = new ReceiverWindowLifecycle(parentHwnd);
            _receiver.OnWindowCreated(this);

            // This is a static event, so it must be unsubscribed in MainWindow_Closed. Otherwise
            // the event would keep the closed window reachable.
            SettingsReadyInformer.SettingsReady += HideSkeletonLoader;

            Closed += MainWindow_Closed;

            // Register the title sink on the settings service layer so title updates
            // requested through the services reach this window.
            if (ServiceContainer.Instance.Resolve<ISettingsHelperServicesFactory>()
                    is SettingsHelperServicesFactory helperFactory)
            {
                helperFactory.AttachWindowTitleSink(ApplyWindowTitle);
            }

            _webViewHost = ServiceContainer.Instance.Resolve<ISettingsWebViewHost>();
            // A fatal host error closes the window, which runs the normal closing and teardown
            // path.
            _webViewHost.FatalErrorOccurred += Close;
            // This is not awaited, so the constructor returns while WebView2 starts up. The
            // skeleton loader stays visible until the page signals ready.
            _webViewHost.InitializeAsync(webView, entryPoint);
        }

        /// Applies the title set by SettingsHelperServicesFactory.
        /// Marshals to the Dispatcher because the call can originate off the UI thread.
        private void ApplyWindowTitle(string title)
        {
            try
            {
                // On the UI thread the title is set synchronously. From any other thread it is
                // queued and applied later.
                if (Dispatcher.CheckAccess())
                {
                    Title = title;
                    return;
                }
                Dispatcher.BeginInvoke(new System.Action(() => Title = title));
            }
            catch (System.Exception ex)
            {
                Logger.Instance.Warning($"Could not apply window title '{title}': {ex.Message}");
            }
        }

        protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
        {
            base.OnDpiChanged(oldDpi, newDpi);

            Logger.Instance.Info($"DPI changed from {oldDpi.PixelsPerInchX}x{oldDpi.PixelsPerInchY} to {newDpi.PixelsPerInchX}x{newDpi.PixelsPerInchY}");
            _sizingManager.OnDpiChanged(newDpi);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // The receiver is told only when no handler cancelled the close, so a cancelled close
            // leaves the parenting in place.
            if (!e.Cancel)
            {
                _receiver.OnClosing();
            }
        }

        private void MainWindow_Closed(object? sender, System.EventArgs e)
        {
            Logger.Instance.Info("ZaltaTor window closed; tearing down.");
            SettingsReadyInformer.SettingsReady -= HideSkeletonLoader;

            // Component disposal is best-effort and logged: a throwing teardown step must not
            // abort the remaining steps.
            try
            {
                // The handler is removed before Dispose so a fatal error raised during teardown
                // cannot call Close on a window that is already closed.
                _webViewHost.FatalErrorOccurred -= Close;
                _webViewHost.Dispose();
            }
            catch (System.Exception ex)
            {
                Logger.Instance.Error($"WebView host teardown failed: {ex.Message}", ex);
            }
            try
            {
                _sizingManager.Dispose();
            }
            catch (System.Exception ex)
            {
                Logger.Instance.Error($"Sizing manager teardown failed: {ex.Message}", ex);
            }
            try
            {
                _receiver.OnClosed();
            }
            catch (System.Exception ex)
            {
                Logger.Instance.Error($"Receiver window teardown failed: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Hide the skeleton loader after webview initialization is complete.
        /// </summary>
        private void HideSkeletonLoader()
        {
            // The ready event is raised from the bridge, not necessarily on the UI thread, so the
            // fade is queued to this window's dispatcher.
            Dispatcher.InvokeAsync(() => skeletonLoader.FadeOutAndCollapse());
        }
    }
}
