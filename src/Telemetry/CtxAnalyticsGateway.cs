/*
 * Connects the settings telemetry interface to the CtxAnalytics wrapper and the GACS client
 * service. The enabled check asks the analytics helper about continuous data collection and passes
 * it the GACS service, or null when that service cannot be obtained. TryGetTapDiscoveryInfo,
 * LogEvent and the GACS lookup catch and log library exceptions instead of throwing; Init and the
 * enabled check let any other exception pass to the caller.
 */
using System;
using Analytics;
using LibGacsClientService.Net;
using ZaltaTor.LogService;

namespace ZaltaTor.Telemetry
{
    /// <summary>
    /// Telemetry transport backed by the CtxAnalytics wrapper and the GACS client service.
    /// </summary>
    internal sealed class CtxAnalyticsGateway : IAnalyticsGateway
    {
        public bool IsGoogleAnalyticsEnabled()
        {
            // Null here means the GACS service could not be obtained; the helper is still called
            // with it.
            IGacsClientService? gacs = TryGetGacsService();
            return AnalyticsSettingsHelper.IsAnalyticsEnabled(AnalyticsSettingsHelper.AnalyticsType.ContinuousDataCollection, gacs);
        }

        /// <summary>
        /// A null version is sent as an empty string.
        /// </summary>
        public bool Init(string appVersion)
        {
            // No app id is passed; only the application version.
            return CtxAnalytics.InitAnalytics(string.Empty, appVersion ?? string.Empty);
        }

        public bool TryGetTapDiscoveryInfo(out string applicationId, out string discoveryEndPoint, out string secretKey)
        {
            // The out values are cleared first, so every failure path returns false with empty
            // strings.
            applicationId = string.Empty;
            discoveryEndPoint = string.Empty;
            secretKey = string.Empty;
            try
            {
                if (CtxAnalytics.GetAnalytics().TryGetTapDiscoveryInfo(out string appId, out string endPoint, out string key))
                {
                    // Null values from the library are turned into empty strings.
                    applicationId = appId ?? string.Empty;
                    discoveryEndPoint = endPoint ?? string.Empty;
                    secretKey = key ?? string.Empty;
                    return true;
                }
            }
            catch (Exception e)
            {
                // Logged at Info level, not Error.
                Logger.Instance.Info("Settings telemetry: TAP discovery info unavailable: " + e.Message);
            }
            return false;
        }

        public void LogEvent(string action, AnalyticsProperty[]? props, int samplingRate, ConfigParams config)
        {
            try
            {
                // The property count is derived from the array, and is 0 when props is null.
                CtxAnalytics.GetAnalytics().LogEventWithPropertiesV2(
                    action,
                    AnalyticsEventType.UsageAnalyticsAction,
                    props,
                    props?.Length ?? 0,
                    false,
                    samplingRate,
                    config);
            }
            catch (Exception e)
            {
                Logger.Instance.Error("Settings telemetry: LogEvent failed (" + action + "): " + e.Message, e);
            }
        }

        private static IGacsClientService? TryGetGacsService()
        {
            try
            {
                return GacsClientService.SharedService();
            }
            catch (Exception e)
            {
                // GACS unavailable: fall back to the registry opt-in.
                Logger.Instance.Info("Settings telemetry: GACS client unavailable, using registry opt-in: " + e.Message);
                // Returning null makes IsGoogleAnalyticsEnabled continue without GACS.
                return null;
            }
        }
    }
}
