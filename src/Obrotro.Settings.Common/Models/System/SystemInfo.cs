/*
 * Version details for the workspace app. Every field defaults to an empty string, so an unset
 * field serialises as "" rather than null.
 */
using Newtonsoft.Json;

namespace Obrotro.Settings.Common.Models.System
{
    /// <summary>
    /// System information for the workspace app
    /// </summary>
    public class SystemInfo
    {
        [JsonProperty("version")]
        public string Version { get; set; } = string.Empty;

        [JsonProperty("release")]
        public string Release { get; set; } = string.Empty;

        [JsonProperty("year")]
        public string Year { get; set; } = string.Empty;

        [JsonProperty("thirdPartyNoticesUrl")]
        public string ThirdPartyNoticesUrl { get; set; } = string.Empty;
    }
}
