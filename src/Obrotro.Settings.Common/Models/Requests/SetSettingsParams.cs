using Newtonsoft.Json;

namespace Obrotro.Settings.Common.Models.Requests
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
