/*
 * Keeps settings in a process-local dictionary that starts with a fixed set of defaults and is
 * lost when the process ends. Reads, writes and existence checks each take the same lock around
 * the dictionary. Each write replaces a setting's value if its key exists, or else adds an enabled
 * entry. After the lock is released, the write queues an informational dialog showing the key and
 * a shortened value.
 */
using System;
using System.Collections.Generic;
using Obrotro.Settings.Common.Models.Responses;

namespace ZaltaTor.Storage
{
    public class InMemorySettingsStorage : ISettingsStorage
    {
        /// <summary>
        /// Keyed by setting key with the default case-sensitive string comparison. Every default
        /// entry's SettingKey matches its dictionary key.
        /// </summary>
        private readonly Dictionary<string, SettingData> _settings;
        /// <summary>
        /// Guards every dictionary access in GetSetting, SetSetting and HasSetting. The constructor
        /// fills the dictionary without it, before the instance can be shared.
        /// </summary>
        private readonly object _lock = new object();

        public InMemorySettingsStorage()
        {
            _settings = new Dictionary<string, SettingData>();
            InitializeDefaultSettings();
        }

        private void InitializeDefaultSettings()
        {
            // Default values mix strings, booleans and null, so SettingValue is typed as object
            // and readers must check the type themselves.
            _settings["keyboard-system-shortcuts"] = new SettingData
            {
                SettingKey = "keyboard-system-shortcuts",
                SettingValue = "fullscreenSessionOnly",
                Enabled = true
            };

            _settings["keyboard-layout-sync"] = new SettingData
            {
                SettingKey = "keyboard-layout-sync",
                SettingValue = "syncOnceSessionStart",
                Enabled = true
            };

            _settings["keyboard-ime"] = new SettingData
            {
                SettingKey = "keyboard-ime",
                SettingValue = "legacyClientIME",
                Enabled = true
            };

            _settings["keyboard-language-bar"] = new SettingData
            {
                SettingKey = "keyboard-language-bar",
                SettingValue = "showWhenNotificationsOccur",
                Enabled = true
            };

            // Initialize settings with default values
            _settings["auth-sso-entra-id"] = new SettingData
            {
                SettingKey = "auth-sso-entra-id",
                SettingValue = true,
                Enabled = true
            };

            _settings["privacy-ceip"] = new SettingData
            {
                SettingKey = "privacy-ceip",
                SettingValue = false,
                Enabled = true
            };

            _settings["display-dpi-scaling"] = new SettingData
            {
                SettingKey = "display-dpi-scaling",
                SettingValue = "noScaling",
                Enabled = true
            };

            // The profile path is resolved once, when the instance is constructed, and is not
            // recomputed later.
            _settings["file-download-location"] = new SettingData
            {
                SettingKey = "file-download-location",
                SettingValue = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                    "Downloads"),
                Enabled = true
            };

            _settings["updates-auto-update"] = new SettingData
            {
                SettingKey = "updates-auto-update",
                SettingValue = true,
                Enabled = true
            };

            // A null value still counts as a stored entry: GetSetting returns a non-null
            // SettingData, and HasSetting returns true.
            _settings["trigger-delete-passwords"] = new SettingData
            {
                SettingKey = "trigger-delete-passwords",
                SettingValue = null,
                Enabled = true
            };

            _settings["notify-updates"] = new SettingData
            {
                SettingKey = "notify-updates",
                SettingValue = true,
                Enabled = true
            };

            _settings["update-channel"] = new SettingData
            {
                SettingKey = "update-channel",
                SettingValue = "release",
                Enabled = true
            };

            _settings["update-status"] = new SettingData
            {
                SettingKey = "update-status",
                SettingValue = "checking",
                Enabled = true
            };

            _settings["workspace-update"] = new SettingData
            {
                SettingKey = "workspace-update",
                SettingValue = null,
                Enabled = true
            };

            _settings["general-placeholder"] = new SettingData
            {
                SettingKey = "general-placeholder",
                SettingValue = "placeholder",
                Enabled = true
            };
        }

        /// <summary>
        /// Returns the stored instance itself rather than a copy, or null when the key is absent. A
        /// null key makes the dictionary throw ArgumentNullException.
        /// </summary>
        public SettingData GetSetting(string key)
        {
            lock (_lock)
            {
                if (_settings.TryGetValue(key, out SettingData setting))
                {
                    return setting;
                }
                return null;
            }
        }

        /// <summary>
        /// Inserts or updates the entry under the lock and returns the resulting SettingData
        /// instance.
        /// </summary>
        public SettingData SetSetting(string key, object value)
        {
            SettingData result;
            lock (_lock)
            {
                if (_settings.TryGetValue(key, out SettingData existing))
                {
                    // Only the value changes here, so an existing entry keeps its Enabled flag and
                    // SettingKey.
                    existing.SettingValue = value;
                    result = existing;
                }
                else
                {
                    // Keys without a default are accepted, and they always start enabled.
                    var newSetting = new SettingData
                    {
                        SettingKey = key,
                        SettingValue = value,
                        Enabled = true
                    };
                    _settings[key] = newSetting;
                    result = newSetting;
                }
            }

            // Show message box for testing
            string valueStr = value?.ToString() ?? "null";
            // Keeps the dialog short. For example, a 150-character value is cut to its first 100
            // characters plus "...", giving 103 characters. A null value is shown as the text
            // null.
            if (valueStr.Length > 100)
            {
                valueStr = valueStr.Substring(0, 100) + "...";
            }
            // The pop-up is queued after the lock is released, so a modal dialog never holds the
            // lock; it is shown later on the UI thread, and the caller returns without waiting
            // for it to be dismissed.
            System.Windows.Application.Current?.Dispatcher.BeginInvoke(() => System.Windows.MessageBox.Show(
                $"Setting Updated:\n\nKey: {key}\nValue: {valueStr}",
                "InMemorySettingsStorage - Testing",
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Information));

            // Returned whether or not a dialog was queued. When Application.Current is null, no
            // dialog is shown and the stored change still stands.
            return result;
        }

        /// <summary>
        /// Reports whether the key is present, even if its value is null. It uses the same lock as
        /// the read and write paths.
        /// </summary>
        public bool HasSetting(string key)
        {
            lock (_lock)
            {
                return _settings.ContainsKey(key);
            }
        }
    }
}
