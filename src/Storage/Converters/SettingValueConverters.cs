using System;
using System.Collections.Generic;

namespace ZaltaTor.Storage.Converters
{
    /// <summary>
    /// Static registry of all setting value converters
    /// </summary>
    public static class SettingValueConverters
    {
        /// <summary>
        /// Values are held as object because each converter has its own generic type pair; callers
        /// must request the matching pair.
        /// </summary>
        public static readonly Dictionary<string, object> Converters = new()
        {
            // Dictionary of all converters
            { "keyboard-system-shortcuts", new KeyboardShortcutsSettingValueConverter() },
            { "keyboard-layout-sync", new KeyboardLayoutSyncSettingValueConverter() },
            { "keyboard-ime", new KeyboardImeSettingValueConverter()},
            { "session-resolution", new DpiScalingSettingValueConverter() },
            { "update-channel",      new UpdateChannelSettingValueConverter()   },
        };

        /// <summary>
        /// Get converter instance by setting key
        /// </summary>
        /// <typeparam name="TWebModules">Type of Web Modules value</typeparam>
        /// <typeparam name="TNative">Type of Native value</typeparam>
        /// <param name="settingKey">Setting key to look up converter for</param>
        /// <returns>Converter instance, or null if not found</returns>
        public static ISettingValueConverter<TWebModules, TNative>? GetConverter<TWebModules, TNative>(string settingKey)
        {
            // Key lookup uses the default comparer, so it is case-sensitive.
            if (Converters.TryGetValue(settingKey, out var converter))
            {
                // A mismatched type pair returns null through the cast, just like an unknown key;
                // for example, "update-channel" needs <string, int>.
                return converter as ISettingValueConverter<TWebModules, TNative>;
            }
            return null;
        }
    }
}
