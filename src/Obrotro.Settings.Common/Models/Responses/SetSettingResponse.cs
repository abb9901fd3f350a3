using Newtonsoft.Json;

namespace Obrotro.Settings.Common.Models.Responses
{
    /// <summary>
    /// Response for setSetting operation
    /// </summary>
    public class SetSettingResponse : BaseResponse
    {
        /// <summary>
        /// Same data type as SettingResponse, so both serialise to the same shape.
        /// </summary>
        [JsonProperty("data")]
        public SettingData? Data { get; set; }
    }
}
