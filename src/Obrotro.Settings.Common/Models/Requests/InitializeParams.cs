using Obrotro.Settings.Common.Models.System;
using Newtonsoft.Json;

namespace Obrotro.Settings.Common.Models.Requests
{
    /// <summary>
    /// Parameters for initialize operation
    /// </summary>
    public class InitializeParams
    {
        [JsonProperty("systemInfo")]
        public SystemInfo? SystemInfo { get; set; }

        [JsonProperty("platform")]
        public string Platform { get; set; } = "windows";

        /// <summary>
        /// Unlike the response, this has no default and stays null when omitted.
        /// </summary>
        [JsonProperty("settingsEntrypoint")]
        public string? SettingsEntrypoint { get; set; }

        /// <summary>
        /// UI culture name of the host, for example "en-US".
        /// </summary>
        [JsonProperty("language")]
        public string? Language { get; set; }

        /// <summary>
        /// Category the page opens on; null when the command line names none.
        /// </summary>
        [JsonProperty("selectedCategory")]
        public string? SelectedCategory { get; set; }
    }
}
