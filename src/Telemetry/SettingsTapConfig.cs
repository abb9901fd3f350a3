/*
 * Assembles the analytics ConfigParams from the application id, discovery endpoint and secret
 * supplied by the caller, plus values read from the settings helper. Each helper read falls back
 * to a default if it throws or returns null or empty. It also prepares the directory for the
 * discovery response file, using the temp folder if that fails. The URL, log dump location and
 * pointer fields are left null, zero or IntPtr.Zero.
 */
using System;
using System.IO;
using Analytics;
using ZaltaTor.Helpers;
using ZaltaTor.LogService;

namespace ZaltaTor.Telemetry
{
    /// <summary>
    /// Builds the consumer-TAP <see cref="ConfigParams"/> for ZaltaTor. Discovery endpoint and secret are
    /// sourced from AnalyticsInterface.GetTAPDiscoveryInfo (via the gateway).
    /// </summary>
    internal static class SettingsTapConfig
    {
        private const string ProductName = "Obrotro Workspace App for Windows";
        private const int PlatformTap = 1;
        private const string DiscoveryFileName = "tap.dat";

        public static ConfigParams Build(ISettingsHelper settingsHelper, string applicationId, string discoveryEndPoint, string secretKey)
        {
            // Platform is trimmed and lower-cased, so " Windows " becomes "windows". A missing
            // instance id is replaced by a new GUID on every Build, so it does not stay the same
            // between runs.
            return new ConfigParams
            {
                applicationID = applicationId,
                platform = SafeGet(() => settingsHelper.GetPlatform().Trim().ToLowerInvariant(), "windows"),
                instanceID = SafeGet(() => settingsHelper.GetInstanceId(), Guid.NewGuid().ToString()),
                secretKey = secretKey, // never logged or emitted
                discoveryResponseFilePath = GetDiscoveryFilePath(),
                discoveryEndPoint = discoveryEndPoint,
                productName = ProductName,
                clientVersion = SafeGet(() => settingsHelper.GetAppVersion(), string.Empty),
                url = null,
                platforms = PlatformTap,
                logDumpLocation = null,
                user_property = IntPtr.Zero,
                properties_length = 0,
                appConfigManager = IntPtr.Zero
            };
        }

        private static string GetDiscoveryFilePath()
        {
            try
            {
                var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obrotro", "Receiver", "Telemetry");
                // Creates any missing parent folders and does nothing if the directory already
                // exists.
                Directory.CreateDirectory(dir);
                return Path.Combine(dir, DiscoveryFileName);
            }
            catch (Exception ex)
            {
                Logger.Instance.Info("Settings telemetry: could not prepare discovery file path: " + ex.Message);
                // The temp folder path is returned without creating anything; only the file name
                // is shared with the main path.
                return Path.Combine(Path.GetTempPath(), DiscoveryFileName);
            }
        }

        private static string SafeGet(Func<string> get, string fallback)
        {
            // Null and empty results both count as missing, and exceptions are swallowed without
            // logging.
            try { var value = get(); return string.IsNullOrEmpty(value) ? fallback : value; }
            catch { return fallback; }
        }
    }
}
