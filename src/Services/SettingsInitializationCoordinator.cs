/*
 * Builds the settings page's initialization payload from the settings helper, the environment and
 * the parsed command line, then passes it as JSON to the native bridge's initialize call under a
 * fresh transaction id. When telemetry is supplied, it is initialized with the payload's platform
 * and entry point and records a launch before the bridge call. A missing bridge is logged and the
 * method returns; exceptions raised while building or sending are logged and not rethrown.
 */
using System;
using ZaltaTor.Bridge;
using ZaltaTor.Helpers;
using ZaltaTor.LogService;
using ZaltaTor.Telemetry;
using Obrotro.Settings.Common.Models;
using Obrotro.Settings.Common.Models.Requests;
using Newtonsoft.Json;

namespace ZaltaTor.Services
{
    /// <summary>
    /// Coordinates settings initialization by calling the web bridge.
    /// </summary>
    public sealed class SettingsInitializationCoordinator : ISettingsInitializationCoordinator
    {
        private readonly ISettingsHelper _settingsHelper;
        private readonly ISettingsEnvironment _environment;
        /// <summary>
        /// Optional; when null, the null-conditional calls below skip all analytics.
        /// </summary>
        private readonly ISettingsTelemetryService? _telemetry;

        public SettingsInitializationCoordinator(ISettingsHelper settingsHelper, ISettingsEnvironment environment, ISettingsTelemetryService? telemetry = null)
        {
            _settingsHelper = settingsHelper ?? throw new ArgumentNullException(nameof(settingsHelper));
            _environment = environment ?? throw new ArgumentNullException(nameof(environment));
            _telemetry = telemetry;
        }

        public void Initialize(ISettingsNativeBridge? bridge, SettingsEntryPoint entryPoint)
        {
            if (bridge == null)
            {
                Logger.Instance.Error("Cannot initialize settings: native bridge is not available");
                // This return comes before the try, so telemetry is neither initialized nor sent a
                // launch event when there is no bridge.
                return;
            }
            try
            {
                // Build initialization params
                var initParams = new InitializeParams
                {
                    Platform = _settingsHelper.GetPlatform().ToLowerInvariant(),
                    SettingsEntrypoint = entryPoint.ToString(),
                    SystemInfo = _settingsHelper.GetSystemInfo(),
                    Language = _environment.GetLanguage(),
                    SelectedCategory = CommandLineParser.Current?.SelectedCategory
                };

                // Settings usage analytics: one-time initialization (platform + entrypoint, fixed at init)
                // and the launch event, before the bridge call. The sends themselves run on a background task.
                _telemetry?.EnsureInitialized(initParams.Platform, initParams.SettingsEntrypoint);
                // Must follow EnsureInitialized: TrackLaunch returns early unless that call has
                // enabled the service.
                _telemetry?.TrackLaunch();

                // The "N" format gives 32 hex digits without hyphens; the same id appears in the
                // log line and the bridge call.
                var transId = Guid.NewGuid().ToString("N");
                var paramsJson = JsonConvert.SerializeObject(initParams);

                // Logs the payload length rather than the JSON itself, which includes the system
                // info.
                Logger.Instance.Info(
                    $"Handing initialization to web bridge (id: {transId}): platform={initParams.Platform}, " +
                    $"entrypoint={initParams.SettingsEntrypoint}, language={initParams.Language}, " +
                    $"selectedCategory={initParams.SelectedCategory ?? "(none)"}, payloadLength={paramsJson.Length}");

                // Call the web page's initialize() via the bridge
                bridge.initialize(transId, paramsJson);
            }
            catch (Exception ex)
            {
                // Covers failures in the helper getters, telemetry, serialization and the bridge
                // call alike.
                Logger.Instance.Error($"InitializeSettings error: {ex.Message}", ex);
            }
        }
    }
}
