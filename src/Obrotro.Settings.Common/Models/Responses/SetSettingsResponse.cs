using Newtonsoft.Json;

namespace Obrotro.Settings.Common.Models.Responses
{
    /// <summary>
    /// Response for setSettings operation
    /// </summary>
    public class SetSettingsResponse : BaseResponse
    {
        /// <summary>
        /// Reuses SettingsCollectionData, including its processed and success counts, for batch writes.
        /// </summary>
        [JsonProperty("data")]
        public SettingsCollectionData? Data { get; set; }
    }
}
