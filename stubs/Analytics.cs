// Stand-in for the outside analytics wrapper (CtxAnalytics over a native library), which is not
// available here. It keeps only the members ZaltaTor calls. Nothing goes over the network: each
// event is appended as one JSON line to analytics-events.jsonl under local application data.
using Newtonsoft.Json;

namespace Analytics
{
    /// <summary>
    /// Limits of the analytics backend.
    /// </summary>
    public static class CtxAnalyticsConst
    {
        /// <summary>Longest property value the backend takes, in characters.</summary>
        public const int MAX_LENGTH = 100;
    }

    /// <summary>
    /// Process-wide analytics client.
    /// </summary>
    public sealed class CtxAnalytics
    {
        private static readonly object _lock = new object();
        private static CtxAnalytics? _instance;

        private readonly string _applicationId;
        private readonly string _version;

        private CtxAnalytics(string applicationId, string version)
        {
            _applicationId = applicationId;
            _version = version;
        }

        /// <summary>Creates the client once; later calls keep the first one.</summary>
        public static bool InitAnalytics(string applicationId, string version)
        {
            lock (_lock)
            {
                _instance ??= new CtxAnalytics(applicationId, version);
                return true;
            }
        }

        /// <summary>The client made by <see cref="InitAnalytics"/>.</summary>
        public static CtxAnalytics GetAnalytics()
        {
            lock (_lock)
            {
                return _instance ?? throw new InvalidOperationException("Analytics is not initialized.");
            }
        }

        /// <summary>
        /// The discovery settings, from ZALTATOR_TAP_APP_ID, ZALTATOR_TAP_DISCOVERY_ENDPOINT and
        /// ZALTATOR_TAP_SECRET; false when any of them is unset.
        /// </summary>
        public bool TryGetTapDiscoveryInfo(out string applicationId, out string discoveryEndPoint, out string secretKey)
        {
            applicationId = Environment.GetEnvironmentVariable("ZALTATOR_TAP_APP_ID") ?? string.Empty;
            discoveryEndPoint = Environment.GetEnvironmentVariable("ZALTATOR_TAP_DISCOVERY_ENDPOINT") ?? string.Empty;
            secretKey = Environment.GetEnvironmentVariable("ZALTATOR_TAP_SECRET") ?? string.Empty;
            return applicationId.Length > 0 && discoveryEndPoint.Length > 0 && secretKey.Length > 0;
        }

        /// <summary>
        /// Appends the event and its first <paramref name="propertiesLength"/> properties to the
        /// local event file. The secret key is never written. Returns 0.
        /// </summary>
        public int LogEventWithPropertiesV2(string eventName, AnalyticsEventType eventType, AnalyticsProperty[]? properties,
            int propertiesLength, bool isEventAsync, int samplingRate, ConfigParams config)
        {
            var props = new Dictionary<string, string>();
            foreach (var property in (properties ?? Array.Empty<AnalyticsProperty>()).Take(propertiesLength))
            {
                props[property.propertyName] = property.propertyValue;
            }
            var line = JsonConvert.SerializeObject(new
            {
                timestamp = DateTimeOffset.UtcNow.ToString("O"),
                eventName,
                eventType = eventType.ToString(),
                samplingRate,
                applicationId = string.IsNullOrEmpty(config.applicationID) ? _applicationId : config.applicationID,
                clientVersion = string.IsNullOrEmpty(config.clientVersion) ? _version : config.clientVersion,
                config.platform,
                config.instanceID,
                properties = props
            });
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZaltaTor");
            Directory.CreateDirectory(folder);
            lock (_lock)
            {
                File.AppendAllText(Path.Combine(folder, "analytics-events.jsonl"), line + Environment.NewLine);
            }
            return 0;
        }
    }
}
