// Stand-in for the outside GACS client library (LibGacsClientService.Net), which is not available
// here. It keeps only the members ZaltaTor calls: the shared service and the analytics opt-in. The
// opt-in is read from environment variables (see README); unset means opted out.
namespace LibGacsClientService.Net
{
    /// <summary>
    /// The GACS policy client; ZaltaTor only hands it to the opt-in check.
    /// </summary>
    public interface IGacsClientService
    {
    }

    /// <summary>
    /// Process-wide GACS client.
    /// </summary>
    public sealed class GacsClientService : IGacsClientService
    {
        private static readonly GacsClientService Shared = new GacsClientService();

        public static IGacsClientService SharedService() => Shared;
    }

    /// <summary>
    /// Answers whether the user opted in to a kind of analytics.
    /// </summary>
    public static class AnalyticsSettingsHelper
    {
        public enum AnalyticsType
        {
            ContinuousDataCollection,
            CrashReporting
        }

        /// <summary>
        /// True only when the variable for the type is "1" or "true" (any case).
        /// </summary>
        public static bool IsAnalyticsEnabled(AnalyticsType type, IGacsClientService? service)
        {
            var name = type == AnalyticsType.CrashReporting ? "ZALTATOR_CRASH_REPORTING" : "ZALTATOR_USAGE_ANALYTICS";
            var value = Environment.GetEnvironmentVariable(name)?.Trim();
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
