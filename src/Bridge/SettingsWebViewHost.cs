using System;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using ZaltaTor.Configuration;
using ZaltaTor.Controllers;
using ZaltaTor.Helpers;
using ZaltaTor.Services;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Obrotro.Settings.Common.Models;

namespace ZaltaTor.Bridge
{
    /// <summary>
    /// Hosts the settings WebView2: WPF container setup, native bridge wiring, and page load.
    /// Initialization is driven by <see cref="ISettingsInitializationCoordinator"/> (Settings.initialize once per process).
    ///
    /// WebView2 fires <c>NavigationCompleted</c> before the injected bridge JS runs — settings init is
    /// deferred until the <c>settingsNativeBridgeReady</c> web message arrives.
    /// </summary>
    public sealed class SettingsWebViewHost : ISettingsWebViewHost
    {
        private const string VirtualHostName = "settings.galrizo";

        private readonly ISettingsController _settingsController;
        private readonly SettingsPathConfiguration _pathConfig;
        private readonly ISettingsInitializationCoordinator _initializationCoordinator;
        private readonly SettingsProviderCallbacks _callbacks;
        private readonly ISettingsEnvironment _environment;

        /// <summary>True after the first successful main-document navigation (avoids duplicate settings init).</summary>
        private bool _settingsInitArmed;

        private WebView2? _webView;
        private SettingsEntryPoint _entryPoint;

        /// <summary>Invoked after WPF fatal setup errors (e.g. WebView2 init).</summary>
        public event Action? FatalErrorOccurred;

        private ISettingsNativeBridge? _settingsBridge;
        private ICallsToJavascript? _callsToJavascript;

        /// <summary>Completed on web ready message or canceled on dispose (prevents stuck <see cref="InitializeSettingsWhenReadyAsync"/>).</summary>
        private readonly TaskCompletionSource<string> _bridgeReadySignal =
            new(TaskCreationOptions.RunContinuationsAsynchronously);

        public SettingsWebViewHost(
            ISettingsController settingsController,
            SettingsPathConfiguration pathConfig,
            ISettingsInitializationCoordinator initializationCoordinator,
            SettingsProviderCallbacks callbacks,
            ISettingsEnvironment environment)
        {
            _settingsController = settingsController ?? throw new ArgumentNullException(nameof(settingsController));
            _pathConfig = pathConfig ?? throw new ArgumentNullException(nameof(pathConfig));
            _initializationCoordinator = initializationCoordinator ?? throw new ArgumentNullException(nameof(initializationCoordinator));
            _callbacks = callbacks ?? throw new ArgumentNullException(nameof(callbacks));
            _environment = environment ?? throw new ArgumentNullException(nameof(environment));
        }

        /// <summary>
        /// Initializes the WebView2 control and navigates to settings.html. Settings <c>initialize</c> runs later from the coordinator.
        /// </summary>
        public async Task InitializeAsync(WebView2 webView, SettingsEntryPoint entryPoint)
        {
            _webView = webView ?? throw new ArgumentNullException(nameof(webView));
            // The entry point is stored for the coordinator call, which happens only after the
            // page reports that it is ready.
            _entryPoint = entryPoint;

            try
            {
                // Path to the settings HTML file
                string settingsHtmlPath = _pathConfig.SettingsHtmlPath;

                // Use shared/cached environment.
                var env = await WebView2EnvironmentWarmer.GetAsync().ConfigureAwait(true);
                // CoreWebView2 is null until this completes, so all CoreWebView2 setup below must
                // come after it.
                await webView.EnsureCoreWebView2Async(env);

                // Map virtual host to local folder containing settings assets
                webView.CoreWebView2.SetVirtualHostNameToFolderMapping(
                    VirtualHostName,
                    Path.GetDirectoryName(settingsHtmlPath) ?? "",
                    CoreWebView2HostResourceAccessKind.Allow);

                // Ensure the control itself has a transparent default background
                webView.DefaultBackgroundColor = System.Drawing.Color.Transparent;

                // Create the calls to JavaScript handler
                _callsToJavascript = new CallsToJavascript(webView.CoreWebView2);

                // Create the settings bridge and set up callback handler
                _settingsBridge = new SettingsNativeBridge(_callsToJavascript, _settingsController);
                // The callbacks receive the bridge before the page loads, so native callbacks can
                // reach the page once it is running.
                _callbacks.SetBridge(_settingsBridge);

                // Add the bridge object
                webView.CoreWebView2.AddHostObjectToScript("bridge", _settingsBridge);

                // Load and inject the JavaScript bridge on document creation,
                // before any document scripts run.
                string bridgeScript = LoadBridgeScript();
                // This is registered before Navigate, so the bridge script is present in the first
                // document and in every later one.
                await webView.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(bridgeScript);

                // Set up WebView2 settings
                webView.CoreWebView2.Settings.AreDevToolsEnabled = _environment.AreDevToolsEnabled();
                webView.CoreWebView2.Settings.IsWebMessageEnabled = true;
                webView.CoreWebView2.Settings.IsScriptEnabled = true;
                webView.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = true;
                webView.CoreWebView2.Settings.IsStatusBarEnabled = true;
                webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = true;

                // Set up event handlers for diagnostics
                webView.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;

                // Listen for web messages sent by the settings page
                webView.CoreWebView2.WebMessageReceived += CoreWebView2_WebMessageReceived;

                // Navigate to the settings page
                if (File.Exists(settingsHtmlPath))
                {
                    // Use a virtual host instead of a raw file URL so that
                    // the WebView2 security model allows executing the
                    // injected native-bridge script in the top-level frame.
                    string fileName = Path.GetFileName(settingsHtmlPath);
                    string virtualUrl = $"https://{VirtualHostName}/{fileName}#settings";
                    webView.CoreWebView2.Navigate(virtualUrl);
                }
                else
                {
                    // When settings.html is missing, a blank page is loaded. Its navigation still
                    // succeeds, but settings start only if a ready message arrives.
                    webView.CoreWebView2.NavigateToString("");
                }
            }
            catch (Exception ex)
            {
                // Any setup failure is shown to the user and then raised as FatalErrorOccurred; it
                // is not rethrown to the caller.
                MessageBox.Show(
                    $"Error initializing WebView2: {ex.Message}",
                    "Initialization Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);

                FatalErrorOccurred?.Invoke();
            }
        }

        private void CoreWebView2_NavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            if (e.IsSuccess)
            {
                // Only the first success arms settings init.
                if (!_settingsInitArmed)
                {
                    _settingsInitArmed = true;
                    // This is fire-and-forget. The method waits for the page's ready message,
                    // because NavigationCompleted can arrive before the injected bridge has run.
                    _ = InitializeSettingsWhenReadyAsync();
                }
            }
            else
            {
                MessageBox.Show(
                    $"Navigation failed with error: {e.WebErrorStatus}",
                    "Navigation Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Schedules Settings initialize on the first signal from settings HTML
        /// <c>settingsNativeBridgeReady</c>.
        /// </summary>
        private async Task InitializeSettingsWhenReadyAsync()
        {
            string reason;
            try
            {
                // Dispose cancels the signal, so a window closed before the page is ready ends
                // here quietly instead of waiting forever.
                reason = await _bridgeReadySignal.Task;
            }
            catch (OperationCanceledException)
            {
                return;
            }

            LogService.Logger.Instance.Info(
                $"Triggering settings initialization ({reason})");
            // The bridge is non-null here because it is assigned in InitializeAsync before
            // Navigate, and this method only runs after a successful navigation.
            _initializationCoordinator.Initialize(_settingsBridge!, _entryPoint);
        }

        private void CoreWebView2_WebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                // TryGetWebMessageAsString throws when the page posted a non-string message, and
                // Parse throws on invalid JSON. Both cases end in the catch below.
                string json = e.TryGetWebMessageAsString();
                using JsonDocument doc = JsonDocument.Parse(json);
                string? type = doc.RootElement.TryGetProperty("type", out var typeEl) ? typeEl.GetString() : null;
                string? message = doc.RootElement.TryGetProperty("message", out var msgEl) ? msgEl.GetString() : null;

                if (string.Equals(type, "settingsNativeBridgeReady", StringComparison.OrdinalIgnoreCase))
                {
                    LogService.Logger.Instance.Info($"Received settingsNativeBridgeReady from web: {message}");
                    // TrySetResult ignores repeated ready messages and messages after Dispose has
                    // cancelled the signal, so initialization starts at most once.
                    _bridgeReadySignal.TrySetResult("settingsNativeBridgeReady web message");
                    return;
                }

                // Every other message type is only logged at debug level, in the form "[WebView2
                // TYPE] message".
                LogService.Logger.Instance.Debug($"[WebView2 {type?.ToUpper()}] {message}");
            }
            catch (Exception ex)
            {
                LogService.Logger.Instance.Error($"Error processing web message: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Loads the embedded settingsNativeBridge.js resource
        /// </summary>
        /// <returns>The content of the settingsNativeBridge.js file</returns>
        private static string LoadBridgeScript()
        {

            Assembly assembly = Assembly.GetExecutingAssembly();
            // The name must match the embedded resource, which is the default namespace plus the
            // folder path plus the file name.
            string resourceName = "ZaltaTor.Bridge.settingsNativeBridge.js";

            using Stream? stream = assembly.GetManifestResourceStream(resourceName);
            if (stream == null)
            {
                throw new InvalidOperationException($"Could not find embedded resource: {resourceName}");
            }

            using StreamReader reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // The signal is cancelled first, so a pending InitializeSettingsWhenReadyAsync returns
            // even if unhooking the events below throws.
            _bridgeReadySignal.TrySetCanceled();
            try
            {
                // Reading CoreWebView2 can throw when the control is already disposed, which is
                // why this block is wrapped in try/catch.
                var core = _webView?.CoreWebView2;
                if (core != null)
                {
                    core.NavigationCompleted -= CoreWebView2_NavigationCompleted;
                    core.WebMessageReceived -= CoreWebView2_WebMessageReceived;
                }
            }
            catch (Exception ex)
            {
                LogService.Logger.Instance.Error($"Error disposing SettingsWebViewHost: {ex.Message}", ex);
            }
            finally
            {
                _webView = null;
            }
        }
    }
}
