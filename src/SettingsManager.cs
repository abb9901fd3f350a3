/*
 * Reads and writes settings through an injected ISettingsStorage and raises SettingChanged after
 * each stored write. Two keys act as commands rather than values. change-file-download-location
 * opens a folder picker and stores the choice under file-download-location.
 * trigger-update-download set to true starts an update check through the injected updater helpers.
 * Command results come back as SettingData whose SettingValue is a JSON string describing the
 * outcome, not a stored value.
 */
using System;
using System.Text;
using NativeReceiverUpdaterHelper;
using Newtonsoft.Json;
using ZaltaTor.Models;
using Obrotro.Settings.Common.Models.Responses;
using ZaltaTor.Storage;

namespace ZaltaTor
{
    /// <summary>
    /// Manages Obrotro Workspace settings.
    /// </summary>
    public class SettingsManager
    {
        /// <summary>
        /// Occurs when a setting value is changed.
        /// </summary>
        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        /// <summary>
        /// Holds the plain settings. The folder command also reads and writes
        /// file-download-location through it.
        /// </summary>
        private readonly ZaltaTor.Storage.ISettingsStorage _storage;
        /// <summary>
        /// Guards against re-entry into the folder picker: it is set while a dialog is showing and
        /// cleared in finally. It is volatile, so a read on another thread sees the latest write.
        /// </summary>
        private volatile bool _folderDialogOpen;
        private readonly IAutoUpdateHelper _autoUpdateHelper;
        private readonly INativeUpdaterHelperStub _nativeUpdaterHelperStub;

        /// <summary>
        /// storage is required, and a null value throws ArgumentNullException. The two helpers are
        /// optional and default to implementations that call NativeUpdaterHelper directly.
        /// </summary>
        public SettingsManager(ISettingsStorage storage, IAutoUpdateHelper autoUpdateHelper = null, INativeUpdaterHelperStub nativeUpdaterHelperStub = null)
        {
            _storage = storage ?? throw new ArgumentNullException(nameof(storage));
            _autoUpdateHelper = autoUpdateHelper ?? new AutoUpdateHelper();
            _nativeUpdaterHelperStub = nativeUpdaterHelperStub ?? new NativeUpdaterHelperStub();
        }

        /// <summary>
        /// Gets a setting value by key.
        /// </summary>
        public object GetSetting(string key)
        {
            // Returns null when storage returns no SettingData, and also when the stored value
            // itself is null.
            return GetSingleSettingData(key)?.SettingValue;
        }

        public SettingData GetSingleSettingData(string key)
        {
            return _storage.GetSetting(key);
        }

        /// <summary>
        /// Sets a setting value by key.
        /// </summary>
        public SettingData SetSetting(string key, object value)
        {
            // key must not be null, because the first Equals call would throw on it. Neither
            // command key is itself written to storage by its command branch.
            if (key.Equals("change-file-download-location"))
            {
                return LaunchFileExplorerForDownloadLocation();
            }

            // Only a boxed true triggers the update. False, the string "true" or null fall through
            // and are stored like any other setting.
            if (key.Equals("trigger-update-download") && value is bool boolValue && boolValue)
            {
                return TriggerUpdateDownload();
            }

            var settingData = _storage.SetSetting(key, value);
            // Raised after the write, carrying the caller's value rather than what storage
            // returned.
            SettingChanged?.Invoke(this, new SettingChangedEventArgs { SettingKey = key, NewValue = value });
            return settingData;
        }

        /// <summary>
        /// Sets a setting data.
        /// </summary>
        public void SetSettingData(SettingData settingData)
        {
            // Null data or an empty key is ignored without error, which also keeps a null key away
            // from SetSetting.
            if (settingData == null || string.IsNullOrEmpty(settingData.SettingKey))
                return;

            SetSetting(settingData.SettingKey, settingData.SettingValue);
        }

        /// <summary>
        /// Opens a folder browser dialog for the user to select the file download location.
        /// </summary>
        private SettingData LaunchFileExplorerForDownloadLocation()
        {
            // A second call while a dialog is showing does not open another one. It returns the
            // stored file-download-location entry, or a failure result when there is none.
            if (_folderDialogOpen)
            {
                var existing = _storage.GetSetting("file-download-location");
                if (existing != null) return existing;
                return new SettingData
                {
                    SettingKey = "change-file-download-location",
                    SettingValue = JsonConvert.SerializeObject(new { success = false, path = "" }),
                    Enabled = true
                };
            }
            _folderDialogOpen = true;
            try
            {
                // Get the current download location from settings
                var downloadLocationSetting = _storage.GetSetting("file-download-location");
                string currentLocation = "";
                bool isConfigurable = true;
                if (downloadLocationSetting != null)
                {
                    try
                    {
                        // A stored value such as
                        // {"downloadOption":"same-location","downloadLocation":"D:\\Dl"} yields
                        // currentLocation D:\Dl. A null value becomes "", which deserializes to
                        // null and leaves currentLocation empty.
                        var parsed = JsonConvert.DeserializeObject<dynamic>(downloadLocationSetting.SettingValue?.ToString() ?? "");
                        currentLocation = parsed?.downloadLocation?.ToString() ?? "";
                        // Enabled is copied only when parsing succeeds. After a parse error the
                        // result stays configurable (true).
                        isConfigurable = downloadLocationSetting.Enabled;
                    }
                    catch
                    {
                        // If parsing fails, use the raw value
                        currentLocation = downloadLocationSetting.SettingValue?.ToString() ?? "";
                    }
                }

                // If no location is set or it's "*" (current location), use the user's Downloads folder as default
                string initialDirectory = currentLocation;
                // Both an empty location and "*" start the picker at the Downloads folder under
                // the user profile.
                if (string.IsNullOrEmpty(currentLocation) || currentLocation == "*")
                {
                    initialDirectory = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
                }

                // Open folder browser dialog
                using (var folderDialog = new System.Windows.Forms.FolderBrowserDialog())
                {
                    folderDialog.ShowNewFolderButton = true;

                    // A path that no longer exists is not preselected, so the dialog opens at its
                    // own default.
                    if (System.IO.Directory.Exists(initialDirectory))
                    {
                        folderDialog.SelectedPath = initialDirectory;
                    }

                    // Blocks until the user closes the dialog. The guard above handles calls that
                    // arrive in the meantime.
                    var result = folderDialog.ShowDialog();

                    if (result == System.Windows.Forms.DialogResult.OK)
                    {
                        string selectedPath = folderDialog.SelectedPath;

                        // Save the new download location
                        string settingValue = JsonConvert.SerializeObject(new { downloadOption = "same-location", downloadLocation = selectedPath });
                        // Stored in the same JSON shape that the parsing above reads back, so the
                        // next dialog opens at this folder. The event that follows carries the raw
                        // path under the command key, not this JSON.
                        _storage.SetSetting("file-download-location", settingValue);

                        // Trigger SettingChanged event
                        SettingChanged?.Invoke(this, new SettingChangedEventArgs
                        {
                            SettingKey = "change-file-download-location",
                            NewValue = folderDialog.SelectedPath
                        });

                        // Return success with the selected path
                        return new SettingData
                        {
                            SettingKey = "change-file-download-location",
                            SettingValue = JsonConvert.SerializeObject(new { success = true, path = folderDialog.SelectedPath }),
                            Enabled = isConfigurable
                        };
                    }
                    else
                    {
                        // User cancelled - return current path
                        return new SettingData
                        {
                            SettingKey = "change-file-download-location",
                            SettingValue = JsonConvert.SerializeObject(new { success = false, path = currentLocation }),
                            Enabled = isConfigurable
                        };
                    }
                }
            }
            catch (Exception)
            {
                // Return failure on error
                return new SettingData
                {
                    SettingKey = "change-file-download-location",
                    SettingValue = JsonConvert.SerializeObject(new { success = false, path = "" }),
                    Enabled = false
                };
            }
            finally
            {
                // Clearing the flag here, even after an exception, keeps one failed dialog from
                // blocking every later request.
                _folderDialogOpen = false;
            }
        }

        /// <summary>
        /// Triggers AutoUpdate to check for and download updates.
        /// </summary>
        private SettingData TriggerUpdateDownload()
        {
            // Both routes report through the SettingValue JSON. The admin-install route includes
            // the numeric status, while the other only says the updater was launched.
            try
            {
                // Check if update installation was triggered earlier via Admin bootstrap
                if(_nativeUpdaterHelperStub.IsPreviousAdminInstall())
                {
                    // Blocks on the pipe exchange. A status of 2147483647 here means the check
                    // failed or returned no installation status.
                    uint status = _autoUpdateHelper.CheckForUpdates();
                    return new SettingData
                    {
                        SettingKey = "trigger-update-download",
                        SettingValue = JsonConvert.SerializeObject(new { enabled = true, hasStatus = true, status = status }),
                        Enabled = true
                    };
                }
                else
                {
                    // The helper fills this buffer with the temp folder and its return code is not
                    // checked. If the buffer stays empty, AdminCheckForUpdates logs and starts
                    // nothing.
                    StringBuilder tempLoc = new StringBuilder(String.Empty, 260);
                    _nativeUpdaterHelperStub.CopyAUBinariesToTempLoc(tempLoc);
                    _autoUpdateHelper.AdminCheckForUpdates(tempLoc.ToString());
                    
                    return new SettingData
                    {
                        SettingKey = "trigger-update-download",
                        SettingValue = JsonConvert.SerializeObject(new { enabled = true, triggerStatus = false }), // first is enabling, second is for update download trigger status(forAdmin, true: no status)
                        Enabled = true
                    };
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the helpers become enabled=false plus the exception message in
                // the JSON. The SettingData itself still reports Enabled as true.
                return new SettingData
                {
                    SettingKey = "trigger-update-download",
                    SettingValue = JsonConvert.SerializeObject(new { enabled = false, error = ex.Message }),
                    Enabled = true
                };
            }
        }
    }
}
