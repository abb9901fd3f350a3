/*
 * Translates shortcut modes between native and web strings, matching case-insensitively. Anything
 * unrecognised, including null, falls back to the fullscreen-only mode in both directions.
 */
using System;

namespace ZaltaTor.Storage.Converters
{
    /// <summary>
    /// Converter for keyboard-system-shortcuts enum setting
    /// Client values: "Local", "Remote", "FullScreenOnly"
    /// Web values: "localDeviceOnly", "anyActiveSession", "fullscreenSessionOnly"
    /// </summary>
    public class KeyboardShortcutsSettingValueConverter : ISettingValueConverter<string, string>
    {
        public string Convert(string nativeValue)
        {
            // Lowercasing first lets "FullScreenOnly", "fullscreenonly" or "FULLSCREENONLY" all
            // map to fullscreenSessionOnly.
            return nativeValue?.ToLower() switch
            {
                "local" => "localDeviceOnly",
                "fullscreenonly" => "fullscreenSessionOnly",
                "remote" => "anyActiveSession",
                _ => "fullscreenSessionOnly" // Default
            };
        }

        public string ConvertBack(string webModulesValue)
        {
            // Returns the lowercase native forms, such as "local" and "remote", not the
            // capitalised spellings.
            return webModulesValue?.ToLower() switch
            {
                "localdeviceonly" => "local",
                "fullscreensessiononly" => "fullscreenonly",
                "anyactivesession" => "remote",
                _ => "fullscreenonly" // Default
            };
        }
    }
}
