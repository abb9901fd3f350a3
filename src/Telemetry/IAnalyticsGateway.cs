using Analytics;

namespace ZaltaTor.Telemetry;

/// <summary>
/// Abstraction over <c>libctxgacsWinCLI</c> analytics and GACS policy checks.
/// </summary>
public interface IAnalyticsGateway
{
    /// <summary>Whether Google Analytics may be used.</summary>
    bool IsGoogleAnalyticsEnabled();

    /// <summary>
    /// Loads and initializes the analytics native library.
    /// </summary>
    /// <param name="appVersion">Application version for analytics config strings.</param>
    bool Init(string appVersion);

    /// <summary>Dispatches an analytics event.</summary>
    void LogEvent(
        string action,
        AnalyticsProperty[] props,
        int samplingRate,
        ConfigParams config);

    /// <summary>
    /// Gets the discovery fields used for analytics, when available.
    /// </summary>
    bool TryGetTapDiscoveryInfo(out string? applicationId, out string? discoveryEndPoint, out string? secretKey);
}
