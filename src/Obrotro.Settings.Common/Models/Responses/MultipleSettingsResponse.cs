/*
 * Batch result holding processed and success counts plus one SettingData per entry. Settings
 * starts as an empty array, so a response built without entries serialises "settings" as [] rather
 * than null.
 */
using Newtonsoft.Json;
using System;

namespace Obrotro.Settings.Common.Models.Responses
{
    /// <summary>
    /// Response for getSettings operation
    /// </summary>
    public class MultipleSettingsResponse : BaseResponse
    {
        [JsonProperty("data")]
        public SettingsCollectionData? Data { get; set; }
    }

    /// <summary>
    /// Data structure for getSettings response
    /// </summary>
    public class SettingsCollectionData
    {
        [JsonProperty("processedCount")]
        public int ProcessedCount { get; set; }

        [JsonProperty("successCount")]
        public int SuccessCount { get; set; }

        [JsonProperty("settings")]
        public SettingData[] Settings { get; set; } = Array.Empty<SettingData>();
    }
}
