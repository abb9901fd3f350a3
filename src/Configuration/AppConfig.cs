using System.IO;
using Newtonsoft.Json;

namespace ZaltaTor.Configuration
{
    /// <summary>
    /// Application configuration settings.
    /// </summary>
    public class AppConfig
    {
        private readonly AppSettings _appSettings;

        /// <summary>
        /// Creates a new instance of AppConfig and loads configuration from appsettings.json.
        /// Falls back to default configuration if the file cannot be found.
        /// </summary>
        public AppConfig()
        {
            // The config file is read from the application's base directory, not the current
            // working directory.
            var configPath = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
            if (File.Exists(configPath))
            {
                var jsonContent = File.ReadAllText(configPath);
                // Malformed JSON throws from the constructor; only a missing file or a missing
                // AppSettings section falls back to the defaults.
                var configRoot = JsonConvert.DeserializeObject<ConfigRoot>(jsonContent);
                _appSettings = configRoot?.AppSettings ?? new AppSettings();
            }
            else
            {
                _appSettings = new AppSettings();
            }
        }

        /// <summary>
        /// Gets a value indicating whether to use a local settings HTML file instead of the one from the Obrotro Workspace installation.
        /// </summary>
        public bool UseLocalSettingsHtml => _appSettings.UseLocalSettingsHtml;

        /// <summary>
        /// Gets the path to the settings HTML file when UseLocalSettingsHtml is true.
        /// </summary>
        public string SettingsHtmlPath => _appSettings.SettingsHtmlPath ?? string.Empty;

        /// <summary>
        /// Gets the ordered provider configurations for the specified entry point name
        /// (the enum constant name passed on the command line, e.g. "Common").
        /// </summary>
        /// <param name="entryPointName">The entry point name (enum constant name)</param>
        /// <returns>
        /// The configured providers in order, or an empty list if the entry point
        /// is not present in EntryPointProviders.
        /// </returns>
        public IReadOnlyList<ProviderConfig> GetProvidersForEntryPoint(string entryPointName)
        {
            // The entry-point name is looked up with the dictionary's default comparer, which is
            // case-sensitive, so it must match the enum constant name exactly.
            return _appSettings.EntryPointProviders?.GetValueOrDefault(entryPointName)
                ?? (IReadOnlyList<ProviderConfig>)Array.Empty<ProviderConfig>();
        }
    }

    /// <summary>
    /// A single ISettingsProvider implementation to load, by simple assembly name.
    /// </summary>
    public class ProviderConfig
    {
        /// <summary>
        /// Simple assembly name without the .dll extension (e.g. "ZaltaTor.CommonSettings").
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Relative path to the folder that contains <see cref="Name"/>.dll
        /// (e.g. "." or "Providers/MyProvider").
        /// </summary>
        public string ProbePath { get; set; } = ".";
    }

    /// <summary>
    /// Root configuration object for JSON serialization.
    /// </summary>
    public class ConfigRoot
    {
        /// <summary>
        /// Null when the JSON has no AppSettings section; AppConfig then uses the defaults.
        /// </summary>
        public AppSettings? AppSettings { get; set; }
    }

    /// <summary>
    /// Application settings configuration.
    /// </summary>
    public class AppSettings
    {
        /// <summary>
        /// When false, the settings HTML is taken from the installation path instead of
        /// SettingsHtmlPath.
        /// </summary>
        public bool UseLocalSettingsHtml { get; set; } = false;

        public string? SettingsHtmlPath { get; set; }

        /// <summary>
        /// Ordered ISettingsProvider implementations to load, keyed by the
        /// SettingsEntryPoint enum constant name passed on the command line
        /// (e.g. "Common").
        /// </summary>
        public Dictionary<string, List<ProviderConfig>>? EntryPointProviders { get; set; }
    }
}
