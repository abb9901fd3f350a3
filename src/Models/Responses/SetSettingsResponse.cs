using Newtonsoft.Json;

namespace ZaltaTor.Models.Responses
{
    /// <summary>
    /// Response for setSettings operation
    /// </summary>
    public class SetSettingsResponse : BaseResponse
    {
        /// <summary>
        /// Reuses GetSettingsData, including its processed and success counts, for batch writes.
        /// </summary>
        [JsonProperty("data")]
        public GetSettingsData? Data { get; set; }
    }
}
