/*
 * Wraps a Sentry crash-reporting helper behind a static, once-only initialization that first
 * checks the crash-reporting opt-in through the GACS analytics helper. If the shared GACS client
 * cannot be obtained, a null service is passed to that check instead. Initialize stores lowercase
 * base tags and sets the shared _initialized flag last, so CaptureException, AddBreadcrumb and
 * Flush do nothing until it has succeeded. Each public method catches and logs exceptions from its
 * reporting calls.
 */
using System;
using System.Collections.Generic;
using ZaltaTor.LogService;

namespace ZaltaTor.Telemetry
{
    /// <summary>ZaltaTor-local Sentry crash reporting.</summary>
    internal static class SentryReporter
    {
        private const string Component = "ZaltaTor";
        private const string Dsn = "https://SENTRY_PUBLIC_KEY@o0.ingest.sentry.io/0";
        private static readonly object _lock = new object();
        /// <summary>
        /// Volatile so the capture, breadcrumb and flush methods can read it without taking _lock.
        /// </summary>
        private static volatile bool _initialized;
        /// <summary>
        /// Replaced wholesale in Initialize; CaptureException copies it per call, so a per-event
        /// Context tag never lands in the shared base tags.
        /// </summary>
        private static Dictionary<string, string> _baseTags = new Dictionary<string, string>();

        /// <summary>Gated on the GACS crash-reporting opt-in, then initialize (idempotent).</summary>
        public static void Initialize(string entryPoint, string platform, string version)
        {
            try
            {
                lock (_lock)
                {
                    // Only a successful run sets the flag, so after an opt-out or a failure a
                    // later call checks the opt-in again.
                    if (_initialized) return;
                    var gacsService = TryGetGacsService();
                    if (!LibGacsClientService.Net.AnalyticsSettingsHelper.IsAnalyticsEnabled(
                            LibGacsClientService.Net.AnalyticsSettingsHelper.AnalyticsType.CrashReporting, gacsService))
                    {
                        Logger.Instance.Info("Settings Sentry: crash reporting disabled by opt-in; skipping.");
                        return;
                    }
                    // Example: entry point "Desktop" and platform "Windows" become "desktop" and
                    // "windows"; null values become empty strings, and Version keeps its case.
                    _baseTags = new Dictionary<string, string>
                    {
                        { "Component", Component.ToLowerInvariant() },
                        { "EntryPoint", (entryPoint ?? string.Empty).ToLowerInvariant() },
                        { "Platform", (platform ?? string.Empty).ToLowerInvariant() },
                        { "Version", version ?? string.Empty }
                    };
                    var sentry = new SentryCrashReportingHelper.SentryCrashReporting();
                    sentry.InitCrashReporting(Dsn, Component);
                    // Set only after InitCrashReporting returns; if it throws, the catch below
                    // logs the error and the flag stays false.
                    _initialized = true;
                    Logger.Instance.Info("Settings Sentry: crash reporting initialized.");
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("Settings Sentry: initialization failed: " + ex.Message, ex);
            }
        }

        private static LibGacsClientService.Net.IGacsClientService TryGetGacsService()
        {
            try { return LibGacsClientService.Net.GacsClientService.SharedService(); }
            catch (Exception ex)
            {
                // GACS is optional here (the registry opt-in is the fallback), but log so a real service
                // failure is not mistaken for an opt-out.
                Logger.Instance.Info("Settings Sentry: GACS client unavailable, using registry opt-in: " + ex.Message);
                return null;
            }
        }

        public static void CaptureException(Exception ex, string context)
        {
            // A null exception is ignored rather than reported.
            if (!_initialized || ex == null) return;
            try
            {
                var tags = new Dictionary<string, string>(_baseTags);
                // A null or empty context adds no Context tag.
                if (!string.IsNullOrEmpty(context)) tags["Context"] = context;
                SentryCrashReportingHelper.SentryCrashReporting.CaptureExceptionWithScopeAndCustomTags(ex, tags, null);
                // Flushes right after each capture instead of waiting for a separate Flush call.
                SentryCrashReportingHelper.SentryCrashReporting.Flush();
            }
            catch (Exception inner)
            {
                Logger.Instance.Error("Settings Sentry: CaptureException failed: " + inner.Message, inner);
            }
        }

        public static void AddBreadcrumb(string message, SentryCrashReportingHelper.SentryCrashReporting.BreadcrumbLevel level = SentryCrashReportingHelper.SentryCrashReporting.BreadcrumbLevel.Info)
        {
            if (!_initialized) return;
            // The breadcrumb carries the same component name that was passed to
            // InitCrashReporting.
            try { SentryCrashReportingHelper.SentryCrashReporting.AddBreadCrumb(message, Component, level); }
            catch (Exception ex) { Logger.Instance.Error("Settings Sentry: AddBreadcrumb failed: " + ex.Message, ex); }
        }

        public static void Flush()
        {
            if (!_initialized) return;
            try { SentryCrashReportingHelper.SentryCrashReporting.Flush(); }
            catch (Exception ex) { Logger.Instance.Error("Settings Sentry: Flush failed: " + ex.Message, ex); }
        }
    }
}
