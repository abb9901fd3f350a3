using Newtonsoft.Json;
using System;
using System.Linq;

namespace Obrotro.Settings.Common.Models.Requests
{
    /// <summary>
    /// Individual setting item
    /// </summary>
    public class SettingItem
    {
        [JsonProperty("settingKey")]
        public string SettingKey { get; set; } = string.Empty;
    }

    /// <summary>
    /// Parameters for getSettings operation
    /// </summary>
    public class GetSettingsParams
    {
        [JsonProperty("settings")]
        public SettingItem[]? Settings { get; set; }

        // Fallback for array format (for backwards compatibility)
        [JsonProperty("SettingKeys")]
        public string[]? SettingKeys { get; set; }

        // Helper method to get setting keys from either format
        public string[] GetSettingKeys()
        {
            // A non-empty Settings array takes precedence; SettingKeys is read only when Settings
            // is null or empty.
            if (Settings != null && Settings.Length != 0)
            {
                // Entries with null or empty keys are dropped, so the result can be shorter than
                // the input.
                return Settings
                    .Where(s => !string.IsNullOrEmpty(s.SettingKey))
                    .Select(s => s.SettingKey)
                    .ToArray();
            }
            // The fallback array is returned as is, without filtering.
            return SettingKeys ?? Array.Empty<string>();
        }
    }
}
