using ZaltaTor.Models.System;
using Newtonsoft.Json;

namespace ZaltaTor.Models.Requests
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
    }
}
