using Newtonsoft.Json;

namespace Obrotro.Settings.Common.Models.Requests
{
    /// <summary>
    /// Parameters for getSetting operation
    /// </summary>
    public class GetSettingParams
    {
        /// <summary>
        /// Defaults to empty, so a request without a key deserialises without null.
        /// </summary>
        [JsonProperty("settingKey")]
        public string SettingKey { get; set; } = string.Empty;
    }
}
