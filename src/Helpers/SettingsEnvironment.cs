using System.Globalization;

namespace ZaltaTor.Helpers
{
    /// <summary>
    /// Reads the host's toggles from environment variables: ZALTATOR_DEVTOOLS turns on the WebView2
    /// DevTools and ZALTATOR_VERBOSE the Debug log lines, each when set to "1" or "true".
    /// </summary>
    public class SettingsEnvironment : ISettingsEnvironment
    {
        public bool AreDevToolsEnabled() => IsSet("ZALTATOR_DEVTOOLS");

        public bool IsVerboseTracingEnabled() => IsSet("ZALTATOR_VERBOSE");

        public string GetLanguage() => CultureInfo.CurrentUICulture.Name;

        private static bool IsSet(string name)
        {
            var value = Environment.GetEnvironmentVariable(name)?.Trim();
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
