using Newtonsoft.Json;

namespace ZaltaTor.Models.Responses
{
    /// <summary>
    /// Response for setSetting operation
    /// </summary>
    public class SetSettingResponse : BaseResponse
    {
        /// <summary>
        /// Same data type as GetSettingResponse, so both serialise to the same shape.
        /// </summary>
        [JsonProperty("data")]
        public SettingData? Data { get; set; }
    }
}
