namespace ZaltaTor.Helpers
{
    /// <summary>
    /// Environment-dependent toggles used by settings host/bootstrap.
    /// </summary>
    public interface ISettingsEnvironment
    {
        /// <summary>Whether WebView2 DevTools should be enabled.</summary>
        bool AreDevToolsEnabled();

        /// <summary>Whether verbose tracing should be enabled.</summary>
        bool IsVerboseTracingEnabled();

        /// <summary>Current culture language code (for example: en-US).</summary>
        string GetLanguage();
    }
}
