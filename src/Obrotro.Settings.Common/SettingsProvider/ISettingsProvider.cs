using Obrotro.Settings.Common.Models.Responses;

namespace Obrotro.Settings.Common.SettingsProvider
{
    /// <summary>
    /// A settings provider plug-in: it owns a set of setting keys and reads and writes their values.
    /// </summary>
    public interface ISettingsProvider
    {
        /// <summary>Reads a setting; Status 0 with Data on success.</summary>
        SettingResponse GetSetting(string key);

        /// <summary>Writes a setting; Status 0 with the stored Data on success.</summary>
        SettingResponse SetSetting(string key, object value);

        /// <summary>Whether this provider owns the key.</summary>
        bool SupportsSetting(string key);

        /// <summary>Every key this provider owns.</summary>
        IEnumerable<string> GetSupportedSettingKeys();
    }
}
