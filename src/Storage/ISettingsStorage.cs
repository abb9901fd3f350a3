/*
 * Storage contract: read or write a setting by key as SettingData, and test whether a key exists.
 */
using Obrotro.Settings.Common.Models.Responses;

namespace ZaltaTor.Storage
{
    public interface ISettingsStorage
    {
        SettingData? GetSetting(string key);
        SettingData? SetSetting(string key, object? value);
        bool HasSetting(string key);
    }
}
