/*
 * InitializeResponse carries InitializeData under "data", next to BaseResponse's status fields.
 * Platform and SettingsEntrypoint default to "windows" and "settings" when not assigned, while
 * SystemInfo stays null unless set.
 */
using Obrotro.Settings.Common.Models.System;
using Newtonsoft.Json;

namespace Obrotro.Settings.Common.Models.Responses
{
    /// <summary>
    /// Response for initialize operation
    /// </summary>
    public class InitializeResponse : BaseResponse
    {
        [JsonProperty("data")]
        public InitializeData? Data { get; set; }
    }

    /// <summary>
    /// Data structure for initialize response
    /// </summary>
    public class InitializeData
    {
        [JsonProperty("systemInfo")]
        public SystemInfo? SystemInfo { get; set; }

        [JsonProperty("platform")]
        public string Platform { get; set; } = "windows";

        [JsonProperty("settingsEntrypoint")]
        public string SettingsEntrypoint { get; set; } = "settings";
    }
}
