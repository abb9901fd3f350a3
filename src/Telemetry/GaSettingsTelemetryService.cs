using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Analytics;
using ZaltaTor.Helpers;
using ZaltaTor.LogService;
using Newtonsoft.Json;

namespace ZaltaTor.Telemetry
{
    /// <summary>Process-wide, fire-and-forget Google Analytics telemetry facade for ZaltaTor.</summary>
    public sealed class GaSettingsTelemetryService : ISettingsTelemetryService, IDisposable
    {
        private readonly ISettingsHelper _settingsHelper;
        private readonly IAnalyticsGateway _gateway;
        // The initialized-once guard is taken synchronously on the calling thread, so a second call sees it.
        private bool _initialized;
        private volatile bool _enabled;
        private volatile bool _disposed;
        private ConfigParams _config;
        private readonly object _initLock = new object();
        private readonly object _sendLock = new object();
        private readonly object _pendingLock = new object();
        private string _platform = "windows";
        private string _entryPoint = string.Empty;
        private readonly Dictionary<string, string> _pendingSettings = new Dictionary<string, string>();
        private Task _sendChain = Task.CompletedTask;

        public GaSettingsTelemetryService(ISettingsHelper settingsHelper, IAnalyticsGateway gateway)
        {
            _settingsHelper = settingsHelper ?? throw new ArgumentNullException(nameof(settingsHelper));
            _gateway = gateway ?? throw new ArgumentNullException(nameof(gateway));
        }

        public void EnsureInitialized(string platform, string entryPoint)
        {
            try
            {
                lock (_initLock)
                {
                    if (_initialized) return;
                    // Claimed before any gateway call, so a failed init is never retried; a later
                    // call keeps the disabled state.
                    _initialized = true; // claim the once-guard synchronously
                    // Platform and entry point are fixed by the first call; later calls cannot
                    // change them.
                    _platform = string.IsNullOrWhiteSpace(platform) ? "windows" : platform.Trim();
                    _entryPoint = entryPoint?.Trim() ?? string.Empty;
                    if (!_gateway.IsGoogleAnalyticsEnabled())
                    {
                        Logger.Instance.Info("Settings telemetry: Google Analytics disabled by opt-in; skipping.");
                        return;
                    }
                    if (!_gateway.Init(_settingsHelper.GetAppVersion()))
                    {
                        Logger.Instance.Warning("Settings telemetry: failed to initialize AnalyticsInterface; telemetry disabled.");
                        return;
                    }
                    if (!_gateway.TryGetTapDiscoveryInfo(out var appId, out var discovery, out var secret)
                        || string.IsNullOrEmpty(appId) || string.IsNullOrEmpty(discovery) || string.IsNullOrEmpty(secret))
                    {
                        Logger.Instance.Warning("Settings telemetry: TAP discovery config unavailable from SDK; telemetry disabled.");
                        return;
                    }
                    _config = SettingsTapConfig.Build(_settingsHelper, appId, discovery, secret);
                    // Set last, so Track calls stay no-ops unless every gateway step above
                    // succeeded and _config holds a built config.
                    _enabled = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("Settings telemetry: EnsureInitialized failed: " + ex.Message, ex);
            }
        }

        public void TrackLaunch()
        {
            // Checks run without a lock; a call that races with Dispose is stopped again by the
            // _disposed checks in EnqueueSend.
            if (!_enabled || _disposed) return;
            EnqueueSend(SettingsTelemetryConstants.ActionSettingsLaunch, new[]
            {
                new AnalyticsProperty { propertyName = SettingsTelemetryConstants.DimensionPlatform, propertyValue = _platform },
                new AnalyticsProperty { propertyName = SettingsTelemetryConstants.DimensionEntryPoint, propertyValue = _entryPoint }
            });
        }

        public void TrackSetSetting(string settingKey, object settingValue)
        {
            if (!_enabled || _disposed) return;
            var key = (settingKey ?? string.Empty).Trim();
            // A blank or whitespace-only key is dropped, not recorded under an empty name.
            if (key.Length == 0) return;
            // Truncate the key so it honours the same length rule as the serialized "settings_changed" property.
            if (key.Length > CtxAnalyticsConst.MAX_LENGTH) key = key.Substring(0, CtxAnalyticsConst.MAX_LENGTH);
            var sanitized = SettingValueSanitizer.Sanitize(key, settingValue);
            // Coalesce: latest value wins per key. The batch is flushed once, on disposal
            // (settings close / app exit), so a window mutating settings live does not flood the GA stream.
            lock (_pendingLock)
            {
                // A repeated key overwrites its earlier value, so ten writes to one key make one
                // entry in the flushed batch.
                _pendingSettings[key] = sanitized;
            }
        }

        /// <summary>Drains the coalesced settings batch as one set_setting event. Invoked on settings shutdown.</summary>
        private void FlushPendingSettings()
        {
            // Only _enabled is checked here, not _disposed, because Dispose calls this before it
            // sets _disposed.
            if (!_enabled) return;
            Dictionary<string, string> changed;
            lock (_pendingLock)
            {
                if (_pendingSettings.Count == 0) return;
                // Copy then clear inside the lock, so a change recorded during the send goes into
                // a later batch and is not lost or sent twice.
                changed = new Dictionary<string, string>(_pendingSettings); // snapshot, then reset
                _pendingSettings.Clear();
            }
            EnqueueSend(SettingsTelemetryConstants.ActionSetSetting, new[]
            {
                new AnalyticsProperty { propertyName = SettingsTelemetryConstants.DimensionPlatform, propertyValue = _platform },
                new AnalyticsProperty { propertyName = SettingsTelemetryConstants.DimensionEntryPoint, propertyValue = _entryPoint },
                new AnalyticsProperty { propertyName = SettingsTelemetryConstants.DimensionSettingCount, propertyValue = changed.Count.ToString(CultureInfo.InvariantCulture) },
                new AnalyticsProperty { propertyName = SettingsTelemetryConstants.DimensionSettingsChanged, propertyValue = SerializeChanged(changed) }
            });
        }

        private static string SerializeChanged(Dictionary<string, string> changed)
        {
            string json;
            // A serialization failure sends an empty string but still keeps setting_count.
            try { json = JsonConvert.SerializeObject(changed); } catch { json = string.Empty; }
            // The JSON is cut to MAX_LENGTH characters, so a long batch can reach the event as
            // invalid, truncated JSON.
            return json.Length > CtxAnalyticsConst.MAX_LENGTH ? json.Substring(0, CtxAnalyticsConst.MAX_LENGTH) : json;
        }

        // Serializes all sends onto one background chain so the NOT thread-safe native AnalyticsInterface
        // is never driven concurrently, while keeping each send off the UI thread. config is captured and
        // the chain read under _sendLock, so Dispose can flip _disposed without racing an in-flight enqueue.
        private void EnqueueSend(string action, AnalyticsProperty[] props)
        {
            // First check skips the lock on the common disposed path; the second one inside the
            // lock is the one that counts.
            if (_disposed) return;
            var config = _config;
            lock (_sendLock)
            {
                if (_disposed) return;
                // Each send is chained after the previous one, so events go out in enqueue order
                // and one at a time. A failed send is logged inside, so the chain never faults.
                _sendChain = _sendChain.ContinueWith(_ =>
                {
                    try { _gateway.LogEvent(action, props, SettingsTelemetryConstants.SamplingRate, config); }
                    catch (Exception ex) { Logger.Instance.Error("Settings telemetry: send failed (" + action + "): " + ex.Message, ex); }
                }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
            }
        }

        /// <summary>Send queued events best-effort. We intentionally do NOT call AnalyticsInterface.DeInit().</summary>
        public void Dispose()
        {
            // Fire the coalesced setting changes as one event before draining (Dispose runs on shutdown).
            FlushPendingSettings();
            // Set after the flush, so the coalesced batch is still enqueued. Any enqueue that
            // takes _sendLock after this returns early.
            _disposed = true; // no further enqueues after this point
            Task chain;
            lock (_sendLock) { chain = _sendChain; }
            // Drain pending events before shutdown; best-effort and bounded so a slow
            // endpoint cannot hang settings exit.
            try
            {
                // Waits at most 2 seconds; events still pending after that may never be sent.
                if (!chain.Wait(TimeSpan.FromSeconds(2)))
                    Logger.Instance.Warning("Settings telemetry: pending send did not drain within timeout on shutdown.");
            }
            catch (Exception ex) { Logger.Instance.Error("Settings telemetry: error draining pending sends on shutdown: " + ex.Message, ex); }
        }
    }
}
