/*
 * JSON body for a single setSetting call. SettingValue is typed object, so Newtonsoft gives
 * primitives as CLR values and objects or arrays as JToken instances.
 */
using Newtonsoft.Json;

namespace Obrotro.Settings.Common.Models.Requests
{
    /// <summary>
    /// Parameters for setSetting operation
    /// </summary>
    public class SetSettingParams
    {
        [JsonProperty("settingKey")]
        public string SettingKey { get; set; } = string.Empty;

        [JsonProperty("settingValue")]
        public object? SettingValue { get; set; }
    }
}
