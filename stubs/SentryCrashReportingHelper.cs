// Stand-in for the outside crash-reporting wrapper (SentryCrashReportingHelper), which is not
// available here. It keeps only the members ZaltaTor calls. Nothing goes over the network: captured
// reports (exception, tags, breadcrumbs) are kept in memory and Flush appends them as JSON lines to
// crash-reports.jsonl under local application data.
using Newtonsoft.Json;

namespace SentryCrashReportingHelper
{
    public sealed class SentryCrashReporting
    {
        public enum BreadcrumbLevel
        {
            Debug,
            Info,
            Warning,
            Error
        }

        /// <summary>Breadcrumbs kept for the next report; the oldest go first past this count.</summary>
        private const int MaxBreadcrumbs = 100;

        private static readonly object _lock = new object();
        private static readonly List<object> _breadcrumbs = new List<object>();
        private static readonly List<string> _pending = new List<string>();
        private static string? _component;

        /// <summary>
        /// Starts recording for the component. The DSN is accepted and never used.
        /// </summary>
        public void InitCrashReporting(string dsn, string component)
        {
            lock (_lock)
            {
                _component = component;
            }
        }

        /// <summary>
        /// Records a report of the exception with the tags, the extra values and the breadcrumbs so far.
        /// </summary>
        public static void CaptureExceptionWithScopeAndCustomTags(Exception exception, Dictionary<string, string> tags, Dictionary<string, string>? extras)
        {
            lock (_lock)
            {
                if (_component == null) return;
                _pending.Add(JsonConvert.SerializeObject(new
                {
                    timestamp = DateTimeOffset.UtcNow.ToString("O"),
                    component = _component,
                    exception = exception.GetType().FullName,
                    message = exception.Message,
                    stackTrace = exception.ToString(),
                    tags,
                    extras,
                    breadcrumbs = _breadcrumbs.ToArray()
                }));
            }
        }

        public static void AddBreadCrumb(string message, string category, BreadcrumbLevel level)
        {
            lock (_lock)
            {
                if (_component == null) return;
                _breadcrumbs.Add(new { timestamp = DateTimeOffset.UtcNow.ToString("O"), message, category, level = level.ToString() });
                if (_breadcrumbs.Count > MaxBreadcrumbs) _breadcrumbs.RemoveAt(0);
            }
        }

        /// <summary>Writes the recorded reports to the local report file.</summary>
        public static void Flush()
        {
            lock (_lock)
            {
                if (_pending.Count == 0) return;
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZaltaTor");
                Directory.CreateDirectory(folder);
                File.AppendAllLines(Path.Combine(folder, "crash-reports.jsonl"), _pending);
                _pending.Clear();
            }
        }
    }
}
