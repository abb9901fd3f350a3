using System;

namespace ZaltaTor.Storage.Converters
{
    /// <summary>
    /// Converter for keyboard-layout-sync enum setting
    /// Client values: "0" = Don't sync, "1" = Sync once per session, "2" = Dynamically sync
    /// Web values: "dontSync", "syncOnceSessionStart", "dynamicallySync"
    /// </summary>
    public class KeyboardLayoutSyncSettingValueConverter : ISettingValueConverter<string, string>
    {
        /// <summary>
        /// Native matching is exact and case-sensitive; null or any other value reads as sync once
        /// per session.
        /// </summary>
        public string Convert(string nativeValue)
        {
            return nativeValue switch
            {
                "1" => "syncOnceSessionStart",
                "2" => "dynamicallySync",
                "0" => "dontSync",
                _ => "syncOnceSessionStart" // Default: Sync once per session
            };
        }

        /// <summary>
        /// Web values match ignoring case, so the arms are lower case; null or unknown input stores
        /// "1".
        /// </summary>
        public string ConvertBack(string webModulesValue)
        {
            return webModulesValue?.ToLower() switch
            {
                "synconcesessionstart" => "1",
                "dynamicallysync" => "2",
                "dontsync" => "0",
                _ => "1" // Default: Sync once per session
            };
        }
    }
}
