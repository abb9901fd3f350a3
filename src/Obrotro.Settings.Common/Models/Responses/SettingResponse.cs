/*
 * Single-setting response; SettingData is also the payload shape for set responses. Hidden
 * defaults to false and Enabled to true, so a SettingData built without them reports the setting
 * as visible and editable.
 */
using Newtonsoft.Json;

namespace Obrotro.Settings.Common.Models.Responses
{
    /// <summary>
    /// Response for getSetting operation
    /// </summary>
    public class SettingResponse : BaseResponse
    {
        [JsonProperty("data")]
        public SettingData? Data { get; set; }
    }

    /// <summary>
    /// Setting data structure
    /// </summary>
    public class SettingData
    {
        [JsonProperty("settingValue")]
        public object? SettingValue { get; set; }

        [JsonProperty("settingKey")]
        public string SettingKey { get; set; } = string.Empty;

        [JsonProperty("hidden")]
        public bool Hidden { get; set; } = false;

        [JsonProperty("enabled")]
        public bool Enabled { get; set; } = true;
    }
}
