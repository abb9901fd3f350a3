using Newtonsoft.Json;

namespace ZaltaTor.Models.Requests
{
    /// <summary>
    /// Parameters for setSettings operation
    /// </summary>
    public class SetSettingsParams
    {
        /// <summary>
        /// Has no JsonProperty attribute, so the JSON name is the property name.
        /// </summary>
        public SetSettingParams[]? Settings { get; set; }
    }
}
