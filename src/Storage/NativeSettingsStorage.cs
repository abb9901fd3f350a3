/*
 * Implements ISettingsStorage on Windows by mapping each string setting key to a reader and, for
 * most keys, a writer. The values live in several stores: the registry under HKCU and HKLM, the
 * per-user wfclient.ini, the injected GACS client service, handler classes built on that service,
 * and native helpers. GetSetting and SetSetting dispatch on the key, and most writes are followed
 * by a fresh read, so callers get the stored state after policy and fallbacks are applied. Readers
 * walk a fixed priority chain and report Enabled false when a policy value or a non-overridable
 * service category supplies the value. The keyboard-shortcut and language-bar writes then notify
 * running sessions through window enumeration and window messages.
 */
using CtxGacs.CLI;
using CtxUtils.CLI;
using Citrix.DeliveryServices.Clients.AuthManager;
using Citrix.Settings.Handlers;
using ZaltaTor.Helpers;
using Obrotro.Settings.Common.Models.Responses;
using LibGacsClientService.Net;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using ZaltaTor.Storage.Converters;

namespace ZaltaTor.Storage
{
    /// <summary>
    /// Every field is const or readonly and set in the constructor, so an instance keeps no
    /// changing state between calls; each value is read fresh from the outside stores on every get
    /// and set.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class NativeSettingsStorage : ISettingsStorage
    {
        /// <summary>
        /// Policy-side keyboard lockdown path. It is read through GetRegistryValueFromBothScopes
        /// for TransparentKeyPassthrough and DisableLanguageBar, and any value found there, even an
        /// empty one, locks the setting.
        /// </summary>
        private const string GP_KBD_SUBKEY = @"Software\Policies\Citrix\Ica Client\Engine\Lockdown Profiles\All Regions\Lockdown\Virtual Channels\Keyboard";
        /// <summary>
        /// Same relative path as the LocalMachine lockdown subkey below. Read under HKCU as the
        /// third keyboard-shortcut tier, which does not lock; the writer stores an empty string
        /// here so readers skip this tier.
        /// </summary>
        private const string TRANSPARENT_KEY_PASSTHROUGH_CURRENT_USER_SUBKEY = @"Software\Citrix\ICA Client\Engine\Lockdown Profiles\All Regions\Lockdown\Virtual Channels\Keyboard";
        /// <summary>
        /// Holds the user's TransparentKeyPassthrough and DisableNewIme preferences;
        /// CURRENT_USER_PREFERENCES_SUBKEY holds the identical string.
        /// </summary>
        private const string TRANSPARENT_KEY_PASSTHROUGH_CURRENT_USER_PREFERENCES_SUBKEY = @"Software\Citrix\ICA Client\Engine\Lockdown Profiles\All Regions\Preferences";
        private const string TRANSPARENT_KEY_PASSTHROUGH_LOCAL_MACHINE_SUBKEY = @"Software\Citrix\ICA Client\Engine\Lockdown Profiles\All Regions\Lockdown\Virtual Channels\Keyboard";
        /// <summary>
        /// HKCU location of the user's own DisableLanguageBar value, consulted only when neither
        /// policy path below holds a value, and the only place the language-bar writer stores to.
        /// </summary>
        private const string LANGUAGEBAR_LOCAL_SUBKEY = @"Software\Citrix\ICA Client\Engine\Configuration\Advanced\Modules\LocalIME";
        /// <summary>
        /// Checked first for DisableLanguageBar, in HKLM then HKCU, before GP_KBD_SUBKEY is tried.
        /// </summary>
        private const string GP_DISABLE_KBD_SUBKEY = @"Software\Policies\Citrix\Ica Client\Engine\Lockdown Profiles\All Regions\Lockdown\GPO Disable\Keyboard";
        private const string CURRENT_USER_PREFERENCES_SUBKEY = @"Software\Citrix\ICA Client\Engine\Lockdown Profiles\All Regions\Preferences";
        /// <summary>
        /// Shortcut, category and session-reconnect values are read from this path under HKCU first
        /// and then HKLM; writers only ever store under HKCU.
        /// </summary>
        private const string DAZZLE_SUBKEY = @"Software\Citrix\Dazzle";
        /// <summary>
        /// Read only under HKLM; a value here overrides both the HKCU and HKLM Dazzle values and
        /// marks the setting as locked.
        /// </summary>
        private const string DAZZLE_POLICY_SUBKEY = @"Software\Policies\Citrix\Dazzle";
        private const string AUTO_UPDATE_REG = @"Software\Citrix\ICA Client\AutoUpdate";
        private const string AUTO_UPDATE_CHANNEL_VALUE = "GALRIZOAutoUpdateChannel";
        private const string AUTO_UPDATE_USER_POLICY_REG = @"Software\Citrix\ICA Client\AutoUpdate\User Policy";
        private const string WFCLIENT_SECTION_NAME = "WFClient";
        private const string LOCAL_IME_NAME = "LocalIME";
        /// <summary>
        /// Passed to every handler object built per call and used directly for the feature-flagged
        /// bool, string and int reads and user overrides.
        /// </summary>
        private readonly IGacsClientService _gacsClientService;
        private readonly IHideSettingsProvider _hideSettingsProvider;
        private readonly IAutoUpdateChannelingConfig _autoUpdateChannelingConfig;
        /// <summary>
        /// Converts between the integer channel kept by the channeling config and the string
        /// exchanged with callers, in both directions.
        /// </summary>
        private readonly ISettingValueConverter<string, int> _updateChannelConverter;
        private readonly string _iniFilePath;
        /// <summary>
        /// Window message id obtained once in the constructor and posted to session display windows
        /// when the keyboard-shortcut model changes.
        /// </summary>
        private readonly uint _ctxIMEMessage;
        /// <summary>
        /// Win32 requires this message to be sent rather than posted, because the receiver reads
        /// the pointed-to struct during handling; NotifyLanguageBarChanged uses SendMessageTimeout
        /// for that reason.
        /// </summary>
        private const uint WM_COPYDATA = 0x004a;
        /// <summary>
        /// Travels as wParam with _ctxIMEMessage; one of the three model values below travels as
        /// lParam.
        /// </summary>
        private const uint CTXIME_SUBMESSAGE_TRANSPARENTKEY_SETTING = 13;
        private const uint TRANSPARENTKEY_SETTING_LOCAL_MODEL = 1;
        private const uint TRANSPARENTKEY_SETTING_REMOTE_MODEL = 2;
        private const uint TRANSPARENTKEY_SETTING_FULLSCREENONLY_MODEL = 3;
        private const uint TWI_LANGUAGEBAR_SETTING_CHANGED = 100;
        /// <summary>
        /// Milliseconds passed to SendMessageTimeout, so each matching window can hold up the
        /// language-bar notification for about one second at most.
        /// </summary>
        private const uint TIME_OUT_VALUE = 1000;
        private const string TWI_LINK_CLASS_NAME = "TWI Link";
        /// <summary>
        /// Bit flags packed into one reconnect mode integer; each reconnect-on key reads or toggles
        /// a single bit, e.g. 0x01 | 0x04 gives mode 5.
        /// </summary>
        private const int RECONNECT_ON_LAUNCH = 0x01;
        private const int RECONNECT_ON_REFRESH = 0x02;
        private const int RECONNECT_ON_RECEIVER_OPEN = 0x04;
        private const int RECONNECT_ON_WINDOWS_LOGON = 0x08;

        /// <summary>
        /// Copies one key of an INI section into the buffer, or the default string when the file,
        /// section or key is absent, and returns the number of characters copied.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section, string key,
            string defaultValue, StringBuilder returnValue, int size, string filePath);

        /// <summary>
        /// Writes one key into the given INI section, used only by the keyboard layout sync writer.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern uint WritePrivateProfileString(string lpAppName, string lpKeyName,
            string lpString, string lpFileName);

        /// <summary>
        /// Every process that registers the same name gets the same id, which lets this process and
        /// the session windows agree on the message.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern uint RegisterWindowMessage(string lpString);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool EnumWindows(EnumWindowsProc callback, IntPtr extraData);

        /// <summary>
        /// Callback shape shared by both enumeration calls: returning true continues the
        /// enumeration, returning false stops it.
        /// </summary>
        private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProc callback, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int GetWindowThreadProcessId(HandleRef handle, out int processId);

        /// <summary>
        /// Returns the number of characters copied, or zero on failure; callers treat zero as no
        /// match and move on.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern long GetClassName(IntPtr hwnd, StringBuilder lpClassName, long nMaxCount);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int SendMessageTimeout(IntPtr windowHandle, uint Msg, IntPtr wParam, IntPtr lParam,
            SendMessageTimeoutFlags flags, uint timeout, out int result);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool PostMessage(IntPtr hWnd, uint Msg, UIntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Marshalled into unmanaged memory and passed as lParam with WM_COPYDATA; only dwData is
        /// filled in, and no payload is attached.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct COPYDATASTRUCT
        {
            public uint dwData;
            public int cbData;
            public IntPtr lpData;
        }

        [Flags]
        private enum SendMessageTimeoutFlags : uint
        {
            SMTO_NORMAL = 0x0,
            SMTO_BLOCK = 0x1,
            SMTO_ABORTIFHUNG = 0x2,
            SMTO_NOTIMEOUTIFNOTHUNG = 0x8,
            SMTO_ERRORONEXIT = 0x20,
        }

        #region Constructors

        /// <summary>
        /// Initializes a new instance of NativeSettingsStorage.
        /// Uses the shared GacsClientService instance.
        /// </summary>
        public NativeSettingsStorage()
            : this(GacsClientService.SharedService())
        {
        }

        /// <summary>
        /// Constructor with dependency injection for testing.
        /// </summary>
        /// <param name="gacsClientService">GACS client service instance</param>
        public NativeSettingsStorage(IGacsClientService gacsClientService)
            : this(gacsClientService, new HideSettingsProvider(gacsClientService))
        {
        }

        /// <summary>
        /// Constructor with dependency injection for testing and hide settings control.
        /// </summary>
        /// <param name="gacsClientService">GACS client service instance</param>
        /// <param name="hideSettingsProvider">Hide settings provider instance</param>
        public NativeSettingsStorage(IGacsClientService gacsClientService, IHideSettingsProvider hideSettingsProvider)
            : this(gacsClientService, hideSettingsProvider, new AutoUpdateChannelingConfig())
        {
        }

        /// <summary>
        /// Constructor with dependency injection for testing and hide settings control.
        /// </summary>
        /// <param name="gacsClientService">GACS client service instance</param>
        /// <param name="hideSettingsProvider">Hide settings provider instance</param>
        /// <param name="autoUpdateChannelingConfig">Auto-update channel configuration handler</param>
        public NativeSettingsStorage(IGacsClientService gacsClientService, IHideSettingsProvider hideSettingsProvider, IAutoUpdateChannelingConfig autoUpdateChannelingConfig)
        {
            // Each shorter constructor chains here, supplying the shared service, a
            // HideSettingsProvider built on that service, and a new AutoUpdateChannelingConfig as
            // defaults; passing null for any of the three throws ArgumentNullException.
            _gacsClientService = gacsClientService ?? throw new ArgumentNullException(nameof(gacsClientService));
            _hideSettingsProvider = hideSettingsProvider ?? throw new ArgumentNullException(nameof(hideSettingsProvider));
            _autoUpdateChannelingConfig = autoUpdateChannelingConfig ?? throw new ArgumentNullException(nameof(autoUpdateChannelingConfig));

            // Prefers a converter registered under the update-channel key and falls back to a new
            // UpdateChannelSettingValueConverter when the lookup returns null.
            _updateChannelConverter = SettingValueConverters.GetConverter<string, int>("update-channel")
                ?? new UpdateChannelSettingValueConverter();

            // Roaming application data folder of the current user, combined below with ICAClient
            // and wfclient.ini to form the path read and written by the layout sync setting.
            var externalState = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // The client's per-user settings file, which holds the [WFClient] LocalIME value.
            _iniFilePath = System.IO.Path.Combine(externalState, "ICAClient", "wfclient.ini");
            // The name is registered once per instance, so NotifySessionWindow can post the id
            // without looking it up again.
            _ctxIMEMessage = RegisterWindowMessage("WM_CTXIME_733B75EA_E059_426A_84CF_1757AD0BE406");
        }

        #endregion

        #region ISettingsStorage Implementation

        /// <inheritdoc />
        public SettingData GetSetting(string key)
        {
            // Unknown keys come back as null, so Hidden is applied only to recognised settings and
            // null is returned for anything else. The provider's answer replaces any Hidden value
            // a reader set, including the one GetUpdateChannelSetting derives from the channel
            // config.
            var setting = GetSettingInternal(key);
            if (setting != null)
            {
                setting.Hidden = _hideSettingsProvider.IsSettingHidden(key);
            }
            return setting;
        }

        private SettingData GetSettingInternal(string key)
        {
            // Exact, case-sensitive dispatch from key to reader; for example 'Keyboard-IME' falls
            // to default and yields null.
            switch (key)
            {
                case "keyboard-system-shortcuts":
                    return GetKeyboardShortcutsSetting();
                case "keyboard-layout-sync":
                    return GetKeyboardLayoutSyncSetting();
                case "keyboard-ime":
                    return GetKeyboardImeSetting();
                case "keyboard-show-language-bar":
                    return GetLanguageBarSetting();
                case "auth-sso-entra-id":
                    return GetSSOSetting();
                case "privacy-send-usage-statistics":
                    return GetCEIPSetting();
                case "session-resolution":
                    return GetDPISetting();
                case "file-download-location":
                    return GetDownloadLocationSetting();
                case "shortcut-start-menu-directory-setting":
                    return GetStartMenuDirectorySetting();
                case "shortcut-desktop-directory-setting":
                    return GetDesktopDirectorySetting();
                case "organize-start-menu-categories":
                    return GetOrganizeStartMenuCategoriesSetting();
                case "organize-desktop-categories":
                    return GetOrganizeDesktopCategoriesSetting();
                case "session-reconnect":
                    return GetSessionReconnectSetting();
                case "session-reconnect-to":
                    return GetSessionReconnectToSetting();
                case "reconnect-on-app-desktop":
                    return GetReconnectOnAppDesktopSetting();
                case "reconnect-on-workspace-refresh":
                    return GetReconnectOnWorkspaceRefreshSetting();
                case "reconnect-on-workspace-login":
                    return GetReconnectOnWorkspaceLoginSetting();
                case "reconnect-on-windows-login":
                    return GetReconnectOnWindowsLoginSetting();
                case "trigger-delete-passwords":
                    return GetDeletePasswordsSetting();
                case "notify-updates":
                    return GetNotifyUpdatesSetting();
                case "update-channel":
                    return GetUpdateChannelSetting();
                case "update-channel-config":
                    return GetUpdaterChannelConfigSetting();
                default:
                    return null;
            }
        }

        /// <inheritdoc />
        public SettingData SetSetting(string key, object value)
        {
            // SetSettingInternal never returns null, because unknown keys get an echo object, so
            // Hidden is set without a null check.
            var result = SetSettingInternal(key, value);
            result.Hidden = _hideSettingsProvider.IsSettingHidden(key);
            return result;
        }

        private SettingData SetSettingInternal(string key, object value)
        {
            // Each write is followed by the matching reader, so the caller sees the value as
            // stored, including policy locks and writes skipped after an exception. For example,
            // writing keyboard shortcuts while a policy value exists still returns the policy
            // value with Enabled false. trigger-delete-passwords runs an action instead, and keys
            // without a writer, such as update-channel-config, echo the input with Enabled false.
            switch (key)
            {
                case "keyboard-system-shortcuts":
                    SetKeyboardShortcutsSetting(value);
                    return GetKeyboardShortcutsSetting();
                case "keyboard-layout-sync":
                    SetKeyboardLayoutSyncSetting(value);
                    return GetKeyboardLayoutSyncSetting();
                case "keyboard-ime":
                    SetKeyboardImeSetting(value);
                    return GetKeyboardImeSetting();
                case "keyboard-show-language-bar":
                    SetLanguageBarSetting(value);
                    return GetLanguageBarSetting();
                case "auth-sso-entra-id":
                    SetSSOSetting(value);
                    return GetSSOSetting();
                case "privacy-send-usage-statistics":
                    SetCEIPSetting(value);
                    return GetCEIPSetting();
                case "session-resolution":
                    SetDPISetting(value);
                    return GetDPISetting();
                case "file-download-location":
                    SetDownloadLocationSetting(value);
                    return GetDownloadLocationSetting();
                case "shortcut-start-menu-directory-setting":
                    SetStartMenuDirectorySetting(value);
                    return GetStartMenuDirectorySetting();
                case "shortcut-desktop-directory-setting":
                    SetDesktopDirectorySetting(value);
                    return GetDesktopDirectorySetting();
                case "organize-start-menu-categories":
                    SetOrganizeStartMenuCategoriesSetting(value);
                    return GetOrganizeStartMenuCategoriesSetting();
                case "organize-desktop-categories":
                    SetOrganizeDesktopCategoriesSetting(value);
                    return GetOrganizeDesktopCategoriesSetting();
                case "session-reconnect":
                    SetSessionReconnectSetting(value);
                    return GetSessionReconnectSetting();
                case "session-reconnect-to":
                    SetSessionReconnectToSetting(value);
                    return GetSessionReconnectToSetting();
                case "reconnect-on-app-desktop":
                    SetReconnectOnAppDesktopSetting(value);
                    return GetReconnectOnAppDesktopSetting();
                case "reconnect-on-workspace-refresh":
                    SetReconnectOnWorkspaceRefreshSetting(value);
                    return GetReconnectOnWorkspaceRefreshSetting();
                case "reconnect-on-workspace-login":
                    SetReconnectOnWorkspaceLoginSetting(value);
                    return GetReconnectOnWorkspaceLoginSetting();
                case "reconnect-on-windows-login":
                    SetReconnectOnWindowsLoginSetting(value);
                    return GetReconnectOnWindowsLoginSetting();
                case "notify-updates":
                    SetNotifyUpdatesSetting(value);
                    return GetNotifyUpdatesSetting();
                case "update-channel":
                    SetUpdateChannelSetting(value);
                    return GetUpdateChannelSetting();
                case "trigger-delete-passwords":
                    return TriggerDeletePasswords();
                default:
                    return new SettingData { SettingKey = key, SettingValue = value, Enabled = false };
            }
        }

        /// <inheritdoc />
        public bool HasSetting(string key)
        {
            // Returns true for eighteen keys. notify-updates, update-channel,
            // update-channel-config and trigger-delete-passwords are handled by the get and set
            // paths but report false here.
            switch (key)
            {
                case "keyboard-system-shortcuts":
                case "keyboard-layout-sync":
                case "keyboard-ime":
                case "keyboard-show-language-bar":
                case "auth-sso-entra-id":
                case "privacy-send-usage-statistics":
                case "session-resolution":
                case "file-download-location":
                case "shortcut-start-menu-directory-setting":
                case "shortcut-desktop-directory-setting":
                case "organize-start-menu-categories":
                case "organize-desktop-categories":
                case "session-reconnect":
                case "session-reconnect-to":
                case "reconnect-on-app-desktop":
                case "reconnect-on-workspace-refresh":
                case "reconnect-on-workspace-login":
                case "reconnect-on-windows-login":
                    return true;
                default:
                    return false;
            }
        }

        #endregion

        #region REG HKEY_LOCAL_MACHINE\Software\Policies\Citrix\ICAClient\AutoUpdate

        private SettingData GetNotifyUpdatesSetting()
        {
            try
            {
                // ON and NOT_CONFIGURED both count as on, so a machine where nothing is configured
                // reports update notifications as enabled; every other state gives false.
                var state = NativeReceiverUpdaterHelper.NativeUpdaterHelper.GetAutoUpdateState(IntPtr.Zero, -1, 0);
                bool isOn = state == UpdaterServiceUtility.Models.AUTOUPDATE_STATE.ON
                    || state == UpdaterServiceUtility.Models.AUTOUPDATE_STATE.NOT_CONFIGURED;

                // The owner decides editability on its own, independent of whether updates are
                // currently on.
                var owner = NativeReceiverUpdaterHelper.NativeUpdaterHelper.GetAutoUpdatePolicyOwner();

                // Editable unless the policy is owned by group policy or the command line
                bool isEditable = owner != UpdaterServiceUtility.Models.AUTOUPADTE_POLICY_OWNER.GROUP_POLICY
                    && owner != UpdaterServiceUtility.Models.AUTOUPADTE_POLICY_OWNER.COMMAND_LINE;

                return new SettingData
                {
                    SettingKey = "notify-updates",
                    SettingValue = isOn,
                    Enabled = isEditable
                };
            }
            catch (Exception)
            {
                // Any exception from the native helper makes the caller see a checked but locked
                // toggle: value true, Enabled false.
                return new SettingData
                {
                    SettingKey = "notify-updates",
                    SettingValue = true,
                    Enabled = false
                };
            }
        }

        private void SetNotifyUpdatesSetting(object value)
        {
            if (value == null) return;

            try
            {
                // A bool is used as is. Anything else goes through bool.Parse, which accepts only
                // 'true' or 'false' in any letter case and throws otherwise, so an input like
                // 'yes' reaches the catch and nothing is written.
                var boolValue = value is bool b ? b : bool.Parse(value?.ToString() ?? "true");
                var regValue = boolValue ? "True" : "False";

                // The service override is written only when the feature flag is on, and its error
                // result is not read; the HKCU registry value below is written in both cases.
                if (GALRIZOPlatformHelper.IsEnabledLdFeatureConfigManager())
                {
                    ICtxErrorCLI error = null;
                    _gacsClientService.SetUserOverrideBool(
                        "ICA Client\\autoUpdate",
                        "enable",
                        boolValue,
                        null,
                        ref error);
                }

                // CreateSubKey opens or creates the User Policy key. Enable is stored as the
                // string 'True' or 'False', not as a DWORD.
                using var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(AUTO_UPDATE_USER_POLICY_REG);
                key?.SetValue("Enable", regValue, Microsoft.Win32.RegistryValueKind.String);
            }
            catch (Exception)
            {
            }
        }

        private SettingData GetUpdaterChannelConfigSetting()
        {
            try
            {
                // The config value is returned as is with Enabled true. On failure 0 is reported
                // with Enabled false, the same value that makes GetUpdateChannelSetting mark the
                // channel hidden.
                var config = GALRIZOPlatformHelper.GetAutoUpdateChannelsConfig();
                return new SettingData
                {
                    SettingKey = "update-channel-config",
                    SettingValue = config,
                    Enabled = true
                };
            }
            catch (Exception)
            {
                return new SettingData
                {
                    SettingKey = "update-channel-config",
                    SettingValue = 0,
                    Enabled = false
                };
            }
        }

        private SettingData GetUpdateChannelSetting()
        {
            try
            {
                // Always fetch from Source of Truth (GACS/Native callback)
                var channelValue = _autoUpdateChannelingConfig.GetConfiguredAutoUpdateChannel();
                // The integer channel becomes the caller-facing string through the converter
                // chosen in the constructor.
                var stringValue = _updateChannelConverter.Convert(channelValue);

                // Hidden is true when the channel config reads 0, but GetSetting then overwrites
                // Hidden with the provider's answer.
                return new SettingData
                {
                    SettingKey = "update-channel",
                    SettingValue = stringValue,
                    Enabled = true,
                    Hidden = GALRIZOPlatformHelper.GetAutoUpdateChannelsConfig() == 0
                };
            }
            catch (Exception)
            {
                // Any exception, from the channeling config, the converter or the config helper,
                // yields 'release' with Enabled false.
                return new SettingData
                {
                    SettingKey = "update-channel",
                    SettingValue = "release",
                    Enabled = false
                };
            }
        }

        private void SetUpdateChannelSetting(object value)
        {
            if (value == null) return;

            try
            {
                // ConvertBack maps the caller's string to the integer channel; an exception in the
                // converter or the save lands in the catch, and nothing is saved.
                var intValue = _updateChannelConverter.ConvertBack(value.ToString() ?? "release");
                _autoUpdateChannelingConfig.SaveAutoUpdateChannel(intValue);
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region HKEY_CURRENT_USER\Software\Citrix\ICA Client\Engine\Lockdown Profiles\All Regions\Lockdown\(Virtual Channels|Keyboard|Preferences|Shortcuts)

        private SettingData GetKeyboardShortcutsSetting()
        {
            // Default used when no tier supplies a non-empty value; it still passes through the
            // converter below like any stored value.
            string modelString = "fullscreenSessiononly";
            bool isLocked = false;

            // Priority order (highest to lowest):
            // 1. GPO Policy (Lockdown profiles) - LocalMachine
            // 2. Registry Lockdown profiles (Citrix) - LocalMachine
            // 3. Debug Lockdown profiles - CurrentUser
            // 4. Registry Preferences - CurrentUser

            // 1. GPO Policy
            var gpoValue = GetRegistryValueFromBothScopes(GP_KBD_SUBKEY, "TransparentKeyPassthrough");
            // Any non-null policy value, even an empty string, wins and locks the setting; the
            // lower tiers require a non-empty value before they are used.
            if (gpoValue != null)
            {
                modelString = gpoValue;
                isLocked = true;
            }
            // 2. Registry Lockdown profiles (Citrix) - LocalMachine
            else
            {
                // Reads HKLM only and locks when non-empty. The HKCU copy of this same path is the
                // third tier and does not lock.
                var citrixLockdownValue = GetRegistryValue(Microsoft.Win32.Registry.LocalMachine, TRANSPARENT_KEY_PASSTHROUGH_LOCAL_MACHINE_SUBKEY, "TransparentKeyPassthrough");
                if (citrixLockdownValue != null && !string.IsNullOrEmpty(citrixLockdownValue))
                {
                    modelString = citrixLockdownValue;
                    isLocked = true;
                }
                else
                {
                    // 3. Debug Lockdown profiles - CurrentUser
                    var debugLockdownValue = GetRegistryValue(Microsoft.Win32.Registry.CurrentUser, TRANSPARENT_KEY_PASSTHROUGH_CURRENT_USER_SUBKEY, "TransparentKeyPassthrough");
                    if (debugLockdownValue != null && !string.IsNullOrEmpty(debugLockdownValue))
                    {
                        modelString = debugLockdownValue;
                    }
                    else
                    {
                        // 4. Registry Preferences - CurrentUser
                        var preferencesValue = GetRegistryValue(Microsoft.Win32.Registry.CurrentUser, TRANSPARENT_KEY_PASSTHROUGH_CURRENT_USER_PREFERENCES_SUBKEY, "TransparentKeyPassthrough");
                        if (preferencesValue != null && !string.IsNullOrEmpty(preferencesValue))
                        {
                            modelString = preferencesValue;
                        }
                    }
                }
            }

            // Apply converter if available
            var converter = SettingValueConverters.GetConverter<string, string>("keyboard-system-shortcuts");
            // With no registered converter the raw registry string, or the default, is returned
            // unchanged.
            var convertedValue = converter?.Convert(modelString) ?? modelString;

            // Enabled is false only when the value came from the policy tier or the HKLM lockdown
            // tier.
            return new SettingData
            {
                SettingKey = "keyboard-system-shortcuts",
                SettingValue = convertedValue,
                Enabled = !isLocked
            };
        }

        private void SetKeyboardShortcutsSetting(object value)
        {
            if (value == null) return;

            // Use converter to convert from frontend string format to backend string format
            var converter = SettingValueConverters.GetConverter<string, string>("keyboard-system-shortcuts");
            // The converter maps the caller's string to the stored form; with no converter the
            // input string is stored unchanged.
            var backendValue = converter?.ConvertBack(value.ToString() ?? "") ?? value.ToString() ?? "";

            // Only the exact backend strings 'local' and 'remote' select models 1 and 2. Every
            // other value, including an empty string, selects model 3 for the session
            // notification, while the registry still receives backendValue as it is.
            uint settingType = backendValue switch
            {
                "local" => TRANSPARENTKEY_SETTING_LOCAL_MODEL,
                "remote" => TRANSPARENTKEY_SETTING_REMOTE_MODEL,
                _ /* "fullscreen-seamless" */ => TRANSPARENTKEY_SETTING_FULLSCREENONLY_MODEL
            };

            try
            {
                // For TransparentKeyPassthrough, clear the Lockdown value instead of setting it
                // This forces the fallback logic to read from the Preferences registry value
                // Fallback priority: GPO -> HKLM Lockdown -> HKCU Debug Lockdown -> HKCU Preferences -> Hardcoded default (Fullscreen)

                // Clear HKCU Debug Lockdown value to allow fallback to Preferences
                SetRegistryValue(Microsoft.Win32.Registry.CurrentUser, TRANSPARENT_KEY_PASSTHROUGH_CURRENT_USER_SUBKEY, "TransparentKeyPassthrough", string.Empty);
                // Written after the HKCU lockdown value is emptied. The HKLM lockdown and policy
                // tiers are not touched, so when either holds a value the reader still returns
                // that one.
                SetRegistryValue(Microsoft.Win32.Registry.CurrentUser, TRANSPARENT_KEY_PASSTHROUGH_CURRENT_USER_PREFERENCES_SUBKEY, "TransparentKeyPassthrough", backendValue);

                // Running sessions are notified only after both registry writes succeed; an
                // exception in either write skips the notification.
                NotifyKeyboardShortcutsChanged(settingType);
            }
            catch (Exception)
            {
            }
        }

        #endregion
        #region KeyboardLayoutSync ([WFClient] LocalIME)

        /// <summary>
        /// Always reports Enabled true, because no policy location is consulted for this setting.
        /// </summary>
        private SettingData GetKeyboardLayoutSyncSetting()
        {
            string modelString = "syncOnceSessionStart"; // Default fallback
            try
            {
                // Read from the INI file using Windows API
                var value = new System.Text.StringBuilder(256);
                // '1' is supplied as the default, so a missing file, section or key reads as '1';
                // the 256-character buffer caps the value length.
                GetPrivateProfileString(WFCLIENT_SECTION_NAME, LOCAL_IME_NAME, "1", value, value.Capacity, _iniFilePath);
                var iniValue = value.ToString();

                // Apply converter if available
                var converter = SettingValueConverters.GetConverter<string, string>("keyboard-layout-sync");
                // If the converter throws, the catch leaves modelString at 'syncOnceSessionStart'.
                modelString = converter?.Convert(iniValue) ?? iniValue;
            }
            catch (Exception)
            {
            }

            return new SettingData
            {
                SettingKey = "keyboard-layout-sync",
                SettingValue = modelString,
                Enabled = true
            };
        }

        private void SetKeyboardLayoutSyncSetting(object value)
        {
            if (value == null) return;

            try
            {
                // Input is lowercased before conversion, so 'SyncOnceSessionStart' and
                // 'synconcesessionstart' reach the converter as the same text.
                var frontendValue = value.ToString()?.ToLower() ?? "synconcesessionstart";

                // Use converter to convert from frontend string format to backend INI value
                var converter = SettingValueConverters.GetConverter<string, string>("keyboard-layout-sync");
                // Without a registered converter, '1' is written whatever the input was.
                var iniValue = converter?.ConvertBack(frontendValue) ?? "1";

                // Write to the INI file using Windows API
                WritePrivateProfileString(WFCLIENT_SECTION_NAME, LOCAL_IME_NAME, iniValue, _iniFilePath);
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region KeyboardIme (reads/writes HKEY_CURRENT_USER\Software\Citrix\ICA Client\Engine\Lockdown Profiles\All Regions\Preferences)

        private SettingData GetKeyboardImeSetting()
        {
            // Reads DisableNewIme from the HKCU preferences key. When it is absent, null goes to
            // the converter, and with no converter SettingValue is null. Enabled is always true
            // because no policy path is checked.
            var disableNewImeValue = GetRegistryValue(Microsoft.Win32.Registry.CurrentUser, TRANSPARENT_KEY_PASSTHROUGH_CURRENT_USER_PREFERENCES_SUBKEY, "DisableNewIme");

            // Apply converter if available
            var converter = SettingValueConverters.GetConverter<string, string>("keyboard-ime");
            var convertedValue = converter?.Convert(disableNewImeValue);

            return new SettingData
            {
                SettingKey = "keyboard-ime",
                SettingValue = convertedValue,
                Enabled = true
            };
        }

        private void SetKeyboardImeSetting(object value)
        {
            if (value == null) return;

            // Use converter to convert from frontend string format to backend string value
            var converter = SettingValueConverters.GetConverter<string, string>("keyboard-ime");
            // A missing converter means '0' is stored whatever the input was.
            var backendValue = converter?.ConvertBack(value.ToString() ?? "") ?? "0";

            try
            {
                SetRegistryValue(Microsoft.Win32.Registry.CurrentUser, TRANSPARENT_KEY_PASSTHROUGH_CURRENT_USER_PREFERENCES_SUBKEY, "DisableNewIme", backendValue);
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region KeyboardShowLanguageBar

        /// <summary>
        /// Reports whether the language bar is shown, inverting the stored DisableLanguageBar
        /// number, and locks the setting when either policy path supplies the number.
        /// </summary>
        private SettingData GetLanguageBarSetting()
        {
            bool isLocked = false;
            int disableLanguageBarValue = 0;
            string value;

            // Check if locked via GPO or lockdown policy first
            var gpDisableValue = GetRegistryValueFromBothScopes(GP_DISABLE_KBD_SUBKEY, "DisableLanguageBar");
            // Two policy paths are checked in order, each in HKLM then HKCU; any non-null value
            // from either locks the setting.
            if (gpDisableValue != null)
            {
                isLocked = true;
                value = gpDisableValue;
            }
            else
            {
                var lockdownValue = GetRegistryValueFromBothScopes(GP_KBD_SUBKEY, "DisableLanguageBar");
                if (lockdownValue != null)
                {
                    isLocked = true;
                    value = lockdownValue;
                }
                else
                {
                    // Not locked: read the user preference
                    value = GetRegistryValue(Microsoft.Win32.Registry.CurrentUser, LANGUAGEBAR_LOCAL_SUBKEY, "DisableLanguageBar");
                }
            }

            if (value != null)
            {
                // TryParse leaves 0 when the text is not an integer, so text like 'abc', or no
                // value at all, reports the bar as shown. Example: '1' gives SettingValue false,
                // while '0' or a missing value gives true.
                int.TryParse(value, out disableLanguageBarValue);
            }

            // DisableLanguageBar = 0 means language bar is shown (true)
            // DisableLanguageBar = 1 means language bar is hidden (false)
            // The setting is enabled if it's not locked by policy
            return new SettingData
            {
                SettingKey = "keyboard-show-language-bar",
                SettingValue = disableLanguageBarValue == 0,
                Enabled = !isLocked
            };
        }

        private void SetLanguageBarSetting(object value)
        {
            if (value == null) return;

            // Only a real bool is honoured. A string such as 'true' falls to false, which stores
            // DisableLanguageBar 1 and hides the bar.
            bool isEnabled = value switch
            {
                bool boolValue => boolValue,
                _ => false
            };

            int disableLanguageBar = !isEnabled ? 1 : 0;

            try
            {
                SetRegistryValue(Microsoft.Win32.Registry.CurrentUser, LANGUAGEBAR_LOCAL_SUBKEY, "DisableLanguageBar", disableLanguageBar.ToString());
                // Sessions are notified only after the registry write returns without throwing.
                NotifyLanguageBarChanged(disableLanguageBar);
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region AuthSSO

        private SettingData GetSSOSetting()
        {
            try
            {
                // A new handler is built and initialised on every read and write, so nothing is
                // cached between calls.
                var settingHandler = new AuthenticationSettingsHandler(_gacsClientService);
                settingHandler.Initialize();
                var (isSSOEnabled, isUserConfigurable) = settingHandler.GetSSOSetting();

                return new SettingData
                {
                    SettingKey = "auth-sso-entra-id",
                    SettingValue = isSSOEnabled,
                    Enabled = isUserConfigurable // If not user-configurable (locked via policy), disable editing
                };
            }
            catch (Exception)
            {
                // On any exception the toggle reads as on but locked.
                return new SettingData
                {
                    SettingKey = "auth-sso-entra-id",
                    SettingValue = true,
                    Enabled = false
                };
            }
        }

        private void SetSSOSetting(object value)
        {
            if (value == null) return;

            try
            {
                // Same parsing as the update-notification writer: only a bool, 'true' or 'false'
                // gets through, and other text throws into the catch so the handler is never
                // called.
                var boolValue = value is bool b ? b : bool.Parse(value?.ToString() ?? "true");

                var settingHandler = new AuthenticationSettingsHandler(_gacsClientService);
                settingHandler.Initialize();
                settingHandler.SetSSOSetting(boolValue);
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region CEIP

        private SettingData GetCEIPSetting()
        {
            try
            {
                var settingHandler = new CEIPSettingsHandler(_gacsClientService);
                settingHandler.Initialize();
                var (isCEIPEnabled, isUserConfigurable) = settingHandler.GetCEIPSetting();

                return new SettingData
                {
                    SettingKey = "privacy-send-usage-statistics",
                    SettingValue = isCEIPEnabled,
                    Enabled = isUserConfigurable
                };
            }
            catch (Exception)
            {
                // On any exception usage statistics read as off and locked.
                return new SettingData
                {
                    SettingKey = "privacy-send-usage-statistics",
                    SettingValue = false,
                    Enabled = false
                };
            }
        }

        private void SetCEIPSetting(object value)
        {
            if (value == null) return;

            try
            {
                // A bool passes straight through; any other text goes to bool.Parse, and text it
                // rejects ends in the catch without a change request.
                var boolValue = value is bool b ? b : bool.Parse(value?.ToString() ?? "false");

                var settingHandler = new CEIPSettingsHandler(_gacsClientService);
                settingHandler.Initialize();
                settingHandler.RequestCEIPChange(boolValue);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Hands a fixed command string to NativeHelper.IconItemSelected; returns false only when
        /// that call throws.
        /// </summary>
        private static bool TriggerNativeDeletePasswords()
        {
            try
            {
                var value = new StringBuilder("{A9852000-047D-11DD-95FF-0800200C9A66}+106");
                NativeHelper.IconItemSelected(value);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }


        private static bool TriggerManagedDeletePasswords()
        {
            try
            {
                // Initialize and Uninitialize are paired through the finally once Initialize
                // returns. If Initialize itself throws, the outer catch returns false and
                // Uninitialize is not called.
                ConnectionManager.Initialize();
                try
                {
                    var cm = ConnectionManager.CreateConnection("Receiver.ControlPanel");
                    cm.ClearAllCredentials();
                    return true;
                }
                finally
                {
                    ConnectionManager.Uninitialize();
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Both paths always run, native first. The result is true when either reports success; for
        /// example, a native call that throws followed by a managed clear that succeeds still gives
        /// true.
        /// </summary>
        private SettingData TriggerDeletePasswords()
        {
            bool nativeCallSuccess = TriggerNativeDeletePasswords();
            bool managedCallSuccess = TriggerManagedDeletePasswords();

            bool success = nativeCallSuccess || managedCallSuccess;
            return new SettingData
            {
                SettingKey = "trigger-delete-passwords",
                SettingValue = success,
                Enabled = true
            };
        }

        /// <summary>
        /// There is nothing to read back, so the value is null; the delete action runs only through
        /// SetSetting.
        /// </summary>
        private SettingData GetDeletePasswordsSetting()
        {
            return new SettingData
            {
                SettingKey = "trigger-delete-passwords",
                SettingValue = null,
                Enabled = true
            };
        }

        #endregion

        #region SessionResolution

        private SettingData GetDPISetting()
        {
            try
            {
                var settingHandler = new DPISettingsHandler(_gacsClientService);
                settingHandler.Initialize();
                var (dpiSetting, isUserConfigurable) = settingHandler.GetDPISetting();

                // Use converter to convert from backend enum to frontend string
                var converter = SettingValueConverters.GetConverter<string, DPIScalingOption>("session-resolution");
                // Falls back to 'match-device' when no converter is registered; the same string is
                // the error default below.
                var stringValue = converter?.Convert(dpiSetting) ?? "match-device";

                return new SettingData
                {
                    SettingKey = "session-resolution",
                    SettingValue = stringValue,
                    Enabled = isUserConfigurable
                };
            }
            catch (Exception)
            {
                return new SettingData
                {
                    SettingKey = "session-resolution",
                    SettingValue = "match-device",  // Default to match-device on error
                    Enabled = false
                };
            }
        }

        private void SetDPISetting(object value)
        {
            if (value == null) return;

            try
            {
                var stringValue = value.ToString()?.ToLower() ?? "match-device";

                // Use converter to convert from frontend string to backend enum
                var converter = SettingValueConverters.GetConverter<string, DPIScalingOption>("session-resolution");
                // The lowercased input goes through ConvertBack; without a converter, the enum's
                // default value is saved.
                var dpiOption = converter?.ConvertBack(stringValue) ?? default(DPIScalingOption);

                var settingHandler = new DPISettingsHandler(_gacsClientService);
                settingHandler.Initialize();
                settingHandler.SetDPISetting(dpiOption);
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region FileDownloadLocation

        /// <summary>
        /// Turns the handler's single download path into a JSON object with option and
        /// downloadLocation; editability comes from the handler.
        /// </summary>
        private SettingData GetDownloadLocationSetting()
        {
            try
            {
                var settingHandler = new DownloadPreferencesHandler(_gacsClientService);
                settingHandler.Initialize();
                var (downloadPath, isUserConfigurable) = settingHandler.GetDownloadPath();

                // Convert download path to structured JSON format
                // Default: Ask every time (if path is "*" or empty)
                // Alternative: Always download to a specific location (any other path)
                var option = string.IsNullOrEmpty(downloadPath) || downloadPath == "*"
                    ? "ask-every-time"
                    : "same-location";

                // Example: a path of '*' serialises to option ask-every-time with an empty
                // downloadLocation, while a path such as D:\Files gives option same-location with
                // that path.
                var location = downloadPath == "*" || string.IsNullOrEmpty(downloadPath)
                    ? ""
                    : downloadPath;

                var downloadData = new
                {
                    option = option,
                    downloadLocation = location
                };

                var jsonValue = JsonConvert.SerializeObject(downloadData);

                return new SettingData
                {
                    SettingKey = "file-download-location",
                    SettingValue = jsonValue,
                    Enabled = isUserConfigurable
                };
            }
            catch (Exception)
            {
                // On any exception the setting reads as ask every time and is locked.
                var defaultData = new
                {
                    option = "ask-every-time",
                    downloadLocation = ""
                };
                var defaultJson = JsonConvert.SerializeObject(defaultData);

                return new SettingData
                {
                    SettingKey = "file-download-location",
                    SettingValue = defaultJson,  // Default to ask every time on error
                    Enabled = false
                };
            }
        }

        private void SetDownloadLocationSetting(object value)
        {
            if (value == null) return;

            try
            {
                // Parse JSON format
                // option: "ask-every-time" | "same-location"
                // downloadLocation: string path
                var jsonString = value.ToString() ?? "";

                // Default: Ask every time
                var path = "*";

                // Try to parse as JSON
                try
                {
                    // Example: option same-location with downloadLocation D:\Files stores
                    // D:\Files; same-location with no downloadLocation stores '*'; an unrecognised
                    // option leaves '*'.
                    var jsonData = JsonConvert.DeserializeObject<dynamic>(jsonString);
                    if (jsonData != null)
                    {
                        string option = jsonData.option?.ToString() ?? "";

                        if (option == "same-location")
                        {
                            path = jsonData.downloadLocation?.ToString() ?? "*";
                        }
                        else if (option == "ask-every-time")
                        {
                            path = "*";
                        }
                    }
                }
                catch
                {
                    // JSON parsing failed, use the value directly as the path
                    path = jsonString;
                }

                // The handler receives '*' for ask every time, the chosen folder, or the raw input
                // text when it did not parse as JSON.
                var settingHandler = new DownloadPreferencesHandler(_gacsClientService);
                settingHandler.Initialize();
                settingHandler.SetDownloadPath(path);
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region ShortcutStartMenuDirectorySetting / ShortcutDesktopDirectorySetting / OrganizeStartMenuCategories / OrganizeDesktopCategories
        /// <summary>
        /// Builds JSON with directoryPath and showAppsInStartMenu. The flag comes from the first
        /// tier that has it: the service bool when the feature flag is on, the HKLM policy value,
        /// the HKCU value, then the HKLM value. The path is found separately: service string, then
        /// HKCU, then HKLM. Only the first two flag tiers can lock: the service tier when its
        /// category is not overridable, and the policy tier always.
        /// </summary>
        private SettingData GetStartMenuDirectorySetting()
        {
            bool isLocked = false;

            // For LDAPI-managed
            bool ldapiIsEnabled = true;
            string ldapiDirectoryPath = "";

            try
            {
                // isLDAPIEnabled records that a flag tier supplied the value and stops the lower
                // tiers; isPathFound does the same for the path.
                bool isLDAPIEnabled = false;
                bool isPathFound = false;

                // Check LDAPI storage
                if (GALRIZOPlatformHelper.IsEnabledLdFeatureConfigManager())
                {
                    // Check isEnabled
                    var isEnabledResult = _gacsClientService.GetBoolSetting("Dazzle", "putShortcutsInStartMenu", null);
                    if (isEnabledResult.IsSuccess)
                    {
                        ldapiIsEnabled = isEnabledResult.SettingValue.Value;
                        isLDAPIEnabled = true;

                        // Check if overridable
                        var overridableResult = _gacsClientService.AreSettingsOverridableForCategory("Dazzle", null);

                        // Locks only when the overridable query itself succeeds and answers false;
                        // a failed query leaves the setting editable.
                        if (overridableResult.IsSuccess && !overridableResult.SettingValue.Value)
                        {
                            isLocked = true;
                        }
                    }

                    // Get directoryPath
                    var pathResult = _gacsClientService.GetStringSetting("Dazzle", "startMenuDir", null);
                    if (pathResult.IsSuccess && !string.IsNullOrEmpty(pathResult.SettingValue.Value))
                    {
                        ldapiDirectoryPath = pathResult.SettingValue.Value;
                        isPathFound = true;
                    }
                }

                if (!isLDAPIEnabled)
                {
                    // Check policy
                    var policyValue = GetRegistryValue(Microsoft.Win32.Registry.LocalMachine, DAZZLE_POLICY_SUBKEY, "PutShortcutsInStartMenu");
                    // Any non-null policy text locks. The flag is true only for 'true' in any
                    // letter case, so '1' reads as false.
                    if (policyValue != null)
                    {
                        ldapiIsEnabled = policyValue.Equals("true", StringComparison.OrdinalIgnoreCase);
                        isLocked = true;
                        isLDAPIEnabled = true;
                    }
                }

                if (!isLDAPIEnabled)
                {
                    // For local management, check CurrentUser first, then LocalMachine
                    var userValue = GetRegistryValue(Microsoft.Win32.Registry.CurrentUser, DAZZLE_SUBKEY, "PutShortcutsInStartMenu");
                    if (!string.IsNullOrEmpty(userValue))
                    {
                        ldapiIsEnabled = userValue.Equals("true", StringComparison.OrdinalIgnoreCase);
                        isLDAPIEnabled = true;
                    }
                }

                if (!isLDAPIEnabled)
                {
                    // Last flag tier; it leaves isLDAPIEnabled unset because no tier follows it.
                    var machineValue = GetRegistryValue(Microsoft.Win32.Registry.LocalMachine, DAZZLE_SUBKEY, "PutShortcutsInStartMenu");
                    if (!string.IsNullOrEmpty(machineValue))
                    {
                        ldapiIsEnabled = machineValue.Equals("true", StringComparison.OrdinalIgnoreCase);
                    }
                }

                // Fall back to the registry for directoryPath when LDAPI storage has none
                if (!isPathFound)
                {
                    // Check CurrentUser first
                    var userPath = GetRegistryValue(Microsoft.Win32.Registry.CurrentUser, DAZZLE_SUBKEY, "StartMenuDir");
                    if (!string.IsNullOrEmpty(userPath))
                    {
                        ldapiDirectoryPath = userPath;
                    }
                    else
                    {
                        // Fallback to LocalMachine
                        var machinePath = GetRegistryValue(Microsoft.Win32.Registry.LocalMachine, DAZZLE_SUBKEY, "StartMenuDir");
                        if (!string.IsNullOrEmpty(machinePath))
                        {
                            ldapiDirectoryPath = machinePath;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Return data structure
            var data = new
            {
                directoryPath = ldapiDirectoryPath,
                showAppsInStartMenu = ldapiIsEnabled
            };

            // Example with nothing stored anywhere: directoryPath is empty and showAppsInStartMenu
            // is true. An exception midway keeps whatever the earlier tiers had already set.
            var jsonValue = JsonConvert.SerializeObject(data);

            return new SettingData
            {
                SettingKey = "shortcut-start-menu-directory-setting",
                SettingValue = jsonValue,
                Enabled = !isLocked
            };
        }

        private void SetStartMenuDirectorySetting(object value)
        {
            if (value == null) return;

            try
            {
                // Parse JSON and extract fields
                var data = JsonConvert.DeserializeObject<dynamic>(value.ToString() ?? "");
                if (data != null)
                {
                    // A missing or JSON-null showAppsInStartMenu defaults to true, matching the
                    // reader's default; a missing directoryPath becomes an empty string and is
                    // still written.
                    bool showAppsInStartMenu = data.showAppsInStartMenu ?? true;
                    string directoryPath = data.directoryPath?.ToString() ?? "";

                    var showAppsInStartMenuStr = showAppsInStartMenu ? "true" : "false";

                    // Write to LDAPI storage first
                    if (GALRIZOPlatformHelper.IsEnabledLdFeatureConfigManager())
                    {
                        ICtxErrorCLI error = null;
                        // Both overrides are written under the feature flag, with the error reset
                        // between the two calls and never inspected.
                        _gacsClientService.SetUserOverrideBool(
                        "Dazzle",
                        "putShortcutsInStartMenu",
                        showAppsInStartMenu,
                        null,
                        ref error);

                        error = null;
                        _gacsClientService.SetUserOverrideString(
                        "Dazzle",
                        "startMenuDir",
                        directoryPath,
                        null,
                        ref error);
                    }

                    // Also write to registry as fallback
                    SetRegistryValue(Microsoft.Win32.Registry.CurrentUser, DAZZLE_SUBKEY, "PutShortcutsInStartMenu", showAppsInStartMenuStr);
                    // The registry copies are written regardless of the service writes, so the
                    // HKCU tier holds the same values when the service tier yields nothing.
                    SetRegistryValue(Microsoft.Win32.Registry.CurrentUser, DAZZLE_SUBKEY, "StartMenuDir", directoryPath);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same tier order, locking rules and JSON shape as the start-menu reader, applied to the
        /// desktop keys; the flag defaults to false instead of true.
        /// </summary>
        private SettingData GetDesktopDirectorySetting()
        {
            bool isLocked = false;

            // For LDAPI-managed
            bool ldapiIsEnabled = false;
            string ldapiDirectoryPath = "";

            try
            {
                bool isLDAPIEnabled = false;
                bool isPathFound = false;

                // Check LDAPI storage
                if (GALRIZOPlatformHelper.IsEnabledLdFeatureConfigManager())
                {
                    // Check isEnabled
                    var isEnabledResult = _gacsClientService.GetBoolSetting("Dazzle", "putShortcutsOnDesktop", null);
                    if (isEnabledResult.IsSuccess)
                    {
                        ldapiIsEnabled = isEnabledResult.SettingValue.Value;
                        isLDAPIEnabled = true;

                        // Check if overridable
                        var overridableResult = _gacsClientService.AreSettingsOverridableForCategory("Dazzle", null);

                        if (overridableResult.IsSuccess && !overridableResult.SettingValue.Value)
                        {
                            isLocked = true;
                        }
                    }

                    // Get directoryPath
                    var pathResult = _gacsClientService.GetStringSetting("Dazzle", "desktopDir", null);
                    if (pathResult.IsSuccess && !string.IsNullOrEmpty(pathResult.SettingValue.Value))
                    {
                        ldapiDirectoryPath = pathResult.SettingValue.Value;
                        isPathFound = true;
                    }
                }

                if (!isLDAPIEnabled)
                {
                    // Check policy
                    var policyValue = GetRegistryValue(Microsoft.Win32.Registry.LocalMachine, DAZZLE_POLICY_SUBKEY, "PutShortcutsOnDesktop");
                    if (policyValue != null)
                    {
                        ldapiIsEnabled = policyValue.Equals("true", StringComparison.OrdinalIgnoreCase);
                        isLocked = true;
                        isLDAPIEnabled = true;
                    }
                }

                if (!isLDAPIEnabled)
                {
                    // For local management, check CurrentUser first, then LocalMachine
                    var userValue = GetRegistryValue(Microsoft.Win32.Registry.CurrentUser, DAZZLE_SUBKEY, "PutShortcutsOnDesktop");
                    if (!string.IsNullOrEmpty(userValue))
                    {
                        ldapiIsEnabled = userValue.Equals("true", StringComparison.OrdinalIgnoreCase);
                        isLDAPIEnabled = true;
                    }
                }

                if (!isLDAPIEnabled)
                {
                    var machineValue = GetRegistryValue(Microsoft.Win32.Registry.LocalMachine, DAZZLE_SUBKEY, "PutShortcutsOnDesktop");
                    if (!string.IsNullOrEmpty(machineValue))
                    {
                        ldapiIsEnabled = machineValue.Equals("true", StringComparison.OrdinalIgnoreCase);
                    }
                }

                // Fall back to the registry for directoryPath when LDAPI storage has none
                if (!isPathFound)
                {
                    // Check CurrentUser first
                    var userPath = GetRegistryValue(Microsoft.Win32.Registry.CurrentUser, DAZZLE_SUBKEY, "DesktopDir");
                    if (!string.IsNullOrEmpty(userPath))
                    {
                        ldapiDirectoryPath = userPath;
                    }
                    else
                    {
                        // Fallback to LocalMachine
                        var machinePath = GetRegistryValue(Microsoft.Win32.Registry.LocalMachine, DAZZLE_SUBKEY, "DesktopDir");
                        if (!string.IsNullOrEmpty(machinePath))
                        {
                            ldapiDirectoryPath = machinePath;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Return data structure
            var data = new
            {
                directoryPath = ldapiDirectoryPath,
                showAppsOnDesktop = ldapiIsEnabled
            };

            var jsonValue = JsonConvert.SerializeObject(data);

            return new SettingData
            {
                SettingKey = "shortcut-desktop-directory-setting",
                SettingValue = jsonValue,
                Enabled = !isLocked
            };
        }

        private void SetDesktopDirectorySetting(object value)
        {
            if (value == null) return;

            try
            {
                // Parse JSON and extract fields
                var data = JsonConvert.DeserializeObject<dynamic>(value.ToString() ?? "");
                if (data != null)
                {
                    // A missing or JSON-null showAppsOnDesktop defaults to false, matching the
                    // reader's default.
                    bool showAppsOnDesktop = data.showAppsOnDesktop ?? false;
                    string directoryPath = data.directoryPath?.ToString() ?? "";

                    var showAppsOnDesktopStr = showAppsOnDesktop ? "true" : "false";

                    // Write to LDAPI storage first
                    if (GALRIZOPlatformHelper.IsEnabledLdFeatureConfigManager())
                    {
                        ICtxErrorCLI error = null;
                        _gacsClientService.SetUserOverrideBool(
                            "Dazzle",
                            "putShortcutsOnDesktop",
                            showAppsOnDesktop,
                            null,
                            ref error);

                        error = null;
                        _gacsClientService.SetUserOverrideString(
                        "Dazzle",
                        "desktopDir",
                        directoryPath,
                        null,
                        ref error);
                    }

                    // Also write to registry as fallback
                    SetRegistryValue(Microsoft.Win32.Registry.CurrentUser, DAZZLE_SUBKEY, "PutShortcutsOnDesktop", showAppsOnDesktopStr);
                    SetRegistryValue(Microsoft.Win32.Registry.CurrentUser, DAZZLE_SUBKEY, "DesktopDir", directoryPath);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same tier order and locking rules as the shortcut readers, but returns the string 'true'
        /// or 'false' rather than a bool; defaults to 'true' when no tier has a value.
        /// </summary>
        private SettingData GetOrganizeStartMenuCategoriesSetting()
        {
            bool isLocked = false;
            string preferUseCategoryAsStartMenuPath = "true";  // Default: true

            try
            {
                bool isFound = false;

                // Check LDAPI storage
                if (GALRIZOPlatformHelper.IsEnabledLdFeatureConfigManager())
                {
                    // Get value
                    var valueResult = _gacsClientService.GetBoolSetting("Dazzle", "useCategoryAsStartMenuPath", null);
                    if (valueResult.IsSuccess)
                    {
                        preferUseCategoryAsStartMenuPath = valueResult.SettingValue.Value ? "true" : "false";
                        isFound = true;

                        // Check if overridable
                        var overridableResult = _gacsClientService.AreSettingsOverridableForCategory("Dazzle", null);

                        if (overridableResult.IsSuccess && !overridableResult.SettingValue.Value)
                        {
                            isLocked = true;
                        }
                    }
                }

                if (!isFound)
                {
                    // Check policy
                    var policyValue = GetRegistryValue(Microsoft.Win32.Registry.LocalMachine, DAZZLE_POLICY_SUBKEY, "UseCategoryAsStartMenuPath");
                    // Any non-null policy text locks; only 'true' in any letter case maps to
                    // 'true'.
                    if (policyValue != null)
                    {
                        preferUseCategoryAsStartMenuPath = policyValue.Equals("true", StringComparison.OrdinalIgnoreCase) ? "true" : "false";
                        isLocked = true;
                        isFound = true;
                    }
                }

                if (!isFound)
                {
                    // Check actual setting (CurrentUser before LocalMachine)
                    var userValue = GetRegistryValue(Microsoft.Win32.Registry.CurrentUser, DAZZLE_SUBKEY, "UseCategoryAsStartMenuPath");
                    if (!string.IsNullOrEmpty(userValue))
                    {
                        preferUseCategoryAsStartMenuPath = userValue.Equals("true", StringComparison.OrdinalIgnoreCase) ? "true" : "false";
                        isFound = true;
                    }
                }

                if (!isFound)
                {
                    var machineValue = GetRegistryValue(Microsoft.Win32.Registry.LocalMachine, DAZZLE_SUBKEY, "UseCategoryAsStartMenuPath");
                    if (!string.IsNullOrEmpty(machineValue))
                    {
                        preferUseCategoryAsStartMenuPath = machineValue.Equals("true", StringComparison.OrdinalIgnoreCase) ? "true" : "false";
                    }
                }
            }
            catch (Exception)
            {
            }

            return new SettingData
            {
                SettingKey = "organize-start-menu-categories",
                SettingValue = preferUseCategoryAsStartMenuPath,
                Enabled = !isLocked
            };
        }

        private void SetOrganizeStartMenuCategoriesSetting(object value)
        {
            if (value == null) return;

            try
            {
                // The lowercased ToString makes both a bool true and the string 'True' count as
                // true; any other text stores 'false'.
                var valueStr = value.ToString()?.ToLower() ?? "true";

                var preferUseCategoryAsStartMenuPathStr = valueStr == "true" ? "true" : "false";

                // Write to LDAPI storage first
                if (GALRIZOPlatformHelper.IsEnabledLdFeatureConfigManager())
                {
                    ICtxErrorCLI error = null;
                    _gacsClientService.SetUserOverrideBool(
                        "Dazzle",
                        "useCategoryAsStartMenuPath",
                        valueStr == "true",
                        null,
                        ref error);
                }

                // Also write to registry as fallback
                SetRegistryValue(Microsoft.Win32.Registry.CurrentUser, DAZZLE_SUBKEY, "UseCategoryAsStartMenuPath", preferUseCategoryAsStartMenuPathStr);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Mirror of the start-menu category reader for the desktop key, except that the default is
        /// 'false'.
        /// </summary>
        private SettingData GetOrganizeDesktopCategoriesSetting()
        {
            bool isLocked = false;
            string preferUseCategoryAsDesktopPath = "false";  // Default: false

            try
            {
                bool isFound = false;

                // Check LDAPI storage
                if (GALRIZOPlatformHelper.IsEnabledLdFeatureConfigManager())
                {
                    // Get value
                    var valueResult = _gacsClientService.GetBoolSetting("Dazzle", "useCategoryAsDesktopPath", null);
                    if (valueResult.IsSuccess)
                    {
                        preferUseCategoryAsDesktopPath = valueResult.SettingValue.Value ? "true" : "false";
                        isFound = true;

                        // Check if overridable
                        var overridableResult = _gacsClientService.AreSettingsOverridableForCategory("Dazzle", null);

                        if (overridableResult.IsSuccess && !overridableResult.SettingValue.Value)
                        {
                            isLocked = true;
                        }
                    }
                }

                if (!isFound)
                {
                    // Check policy
                    var policyValue = GetRegistryValue(Microsoft.Win32.Registry.LocalMachine, DAZZLE_POLICY_SUBKEY, "UseCategoryAsDesktopPath");
                    if (policyValue != null)
                    {
                        preferUseCategoryAsDesktopPath = policyValue.Equals("true", StringComparison.OrdinalIgnoreCase) ? "true" : "false";
                        isLocked = true;
                        isFound = true;
                    }
                }

                if (!isFound)
                {
                    // Check actual setting (CurrentUser before LocalMachine)
                    var userValue = GetRegistryValue(Microsoft.Win32.Registry.CurrentUser, DAZZLE_SUBKEY, "UseCategoryAsDesktopPath");
                    if (!string.IsNullOrEmpty(userValue))
                    {
                        preferUseCategoryAsDesktopPath = userValue.Equals("true", StringComparison.OrdinalIgnoreCase) ? "true" : "false";
                        isFound = true;
                    }
                }

                if (!isFound)
                {
                    var machineValue = GetRegistryValue(Microsoft.Win32.Registry.LocalMachine, DAZZLE_SUBKEY, "UseCategoryAsDesktopPath");
                    if (!string.IsNullOrEmpty(machineValue))
                    {
                        preferUseCategoryAsDesktopPath = machineValue.Equals("true", StringComparison.OrdinalIgnoreCase) ? "true" : "false";
                    }
                }
            }
            catch (Exception)
            {
            }

            return new SettingData
            {
                SettingKey = "organize-desktop-categories",
                SettingValue = preferUseCategoryAsDesktopPath,
                Enabled = !isLocked
            };
        }

        private void SetOrganizeDesktopCategoriesSetting(object value)
        {
            if (value == null) return;

            try
            {
                // As in the start-menu writer, only text that lowercases to 'true' stores true;
                // everything else stores false.
                var valueStr = value.ToString()?.ToLower() ?? "false";

                var preferUseCategoryAsDesktopPathStr = valueStr == "true" ? "true" : "false";

                // Write to LDAPI storage first
                if (GALRIZOPlatformHelper.IsEnabledLdFeatureConfigManager())
                {
                    ICtxErrorCLI error = null;
                    _gacsClientService.SetUserOverrideBool(
                        "Dazzle",
                        "useCategoryAsDesktopPath",
                        valueStr == "true",
                        null,
                        ref error);
                }

                // Also write to registry as fallback
                SetRegistryValue(Microsoft.Win32.Registry.CurrentUser, DAZZLE_SUBKEY, "UseCategoryAsDesktopPath", preferUseCategoryAsDesktopPathStr);
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Session Reconnect Settings

        /// <summary>
        /// Reads WSCSupported from HKCU, then HKLM; only 'true' in any letter case enables. A value
        /// missing or empty in both leaves false. Enabled is always true.
        /// </summary>
        private SettingData GetSessionReconnectSetting()
        {
            bool isEnabled = false; // Default false

            try
            {
                var regValue = GetRegistryValue(Microsoft.Win32.Registry.CurrentUser, DAZZLE_SUBKEY, "WSCSupported");

                bool found = false;
                if (!string.IsNullOrEmpty(regValue))
                {
                    isEnabled = regValue.Equals("true", StringComparison.OrdinalIgnoreCase);
                    found = true;
                }

                if (!found)
                {
                    var machineValue = GetRegistryValue(Microsoft.Win32.Registry.LocalMachine, DAZZLE_SUBKEY, "WSCSupported");
                    if (!string.IsNullOrEmpty(machineValue))
                    {
                        isEnabled = machineValue.Equals("true", StringComparison.OrdinalIgnoreCase);
                    }
                }
            }
            catch (Exception)
            {
            }

            return new SettingData
            {
                SettingKey = "session-reconnect",
                SettingValue = isEnabled,
                Enabled = true
            };
        }

        private void SetSessionReconnectSetting(object value)
        {
            if (value == null) return;

            try
            {
                // Convert.ToBoolean accepts a bool, the strings 'true' and 'false', or a number
                // where nonzero is true; other text throws, and nothing is written.
                var boolValue = Convert.ToBoolean(value);
                var regStr = boolValue ? "true" : "false";

                SetRegistryValue(Microsoft.Win32.Registry.CurrentUser, DAZZLE_SUBKEY, "WSCSupported", regStr);
            }
            catch (Exception)
            {
            }
        }

        private SettingData GetSessionReconnectToSetting()
        {
            string valueStr = "active-and-disconnected"; // Default

            try
            {
                var regValue = GetRegistryValue(Microsoft.Win32.Registry.CurrentUser, DAZZLE_SUBKEY, "WSCReconnectAll");

                bool found = false;
                if (!string.IsNullOrEmpty(regValue))
                {
                    // Any non-empty value other than 'true' maps to disconnected-only, e.g.
                    // 'false' or '0'.
                    valueStr = regValue.Equals("true", StringComparison.OrdinalIgnoreCase)
                        ? "active-and-disconnected"
                        : "disconnected-only";
                    found = true;
                }

                if (!found)
                {
                    var machineValue = GetRegistryValue(Microsoft.Win32.Registry.LocalMachine, DAZZLE_SUBKEY, "WSCReconnectAll");
                    if (!string.IsNullOrEmpty(machineValue))
                    {
                        valueStr = machineValue.Equals("true", StringComparison.OrdinalIgnoreCase)
                            ? "active-and-disconnected"
                            : "disconnected-only";
                    }
                }
            }
            catch (Exception)
            {
            }

            return new SettingData
            {
                SettingKey = "session-reconnect-to",
                SettingValue = valueStr,
                Enabled = true
            };
        }

        private void SetSessionReconnectToSetting(object value)
        {
            if (value == null) return;

            try
            {
                var strValue = value.ToString() ?? "active-and-disconnected";
                // Only the exact string 'disconnected-only' stores false; every other input,
                // including unknown text, stores true.
                var regStr = strValue == "disconnected-only" ? "false" : "true";

                SetRegistryValue(Microsoft.Win32.Registry.CurrentUser, DAZZLE_SUBKEY, "WSCReconnectAll", regStr);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads the current WSCReconnectMode integer, respecting policy override.
        /// Returns (modeValue, isLocked).
        /// </summary>
        private (int value, bool isLocked) GetReconnectModeValue()
        {
            // A mode of 0 means every reconnect bit reads as off when no tier holds a parsable
            // value.
            int modeValue = 0;
            bool isLocked = false;

            bool ldapiFound = false;
            try
            {
                if (GALRIZOPlatformHelper.IsEnabledLdFeatureConfigManager())
                {
                    // The service tier and the HKCU tier use the user key name, while the policy
                    // and HKLM machine tiers read WSCReconnectMode.
                    var valueResult = _gacsClientService.GetIntSetting("Dazzle", "wscReconnectModeUser", null);
                    if (valueResult.IsSuccess)
                    {
                        modeValue = valueResult.SettingValue.Value;
                        ldapiFound = true;

                        var overridableResult = _gacsClientService.AreSettingsOverridableForCategory("Dazzle", null);

                        if (overridableResult.IsSuccess && !overridableResult.SettingValue.Value)
                        {
                            isLocked = true;
                        }
                    }
                }

                if (!ldapiFound)
                {
                    var policyValue = GetRegistryValue(Microsoft.Win32.Registry.LocalMachine, DAZZLE_POLICY_SUBKEY, "WSCReconnectMode");
                    // Policy text that does not parse as an integer is skipped rather than
                    // locking, and the lookup moves on to the user tier.
                    if (policyValue != null && int.TryParse(policyValue, out var policyMode))
                    {
                        modeValue = policyMode;
                        isLocked = true;
                        ldapiFound = true;
                    }
                }

                if (!ldapiFound)
                {
                    var userValue = GetRegistryValue(Microsoft.Win32.Registry.CurrentUser, DAZZLE_SUBKEY, "WSCReconnectModeUser");
                    if (!string.IsNullOrEmpty(userValue) && int.TryParse(userValue, out var userMode))
                    {
                        modeValue = userMode;
                        ldapiFound = true;
                    }
                }

                if (!ldapiFound)
                {
                    var machineValue = GetRegistryValue(Microsoft.Win32.Registry.LocalMachine, DAZZLE_SUBKEY, "WSCReconnectMode");
                    if (!string.IsNullOrEmpty(machineValue) && int.TryParse(machineValue, out var machineMode))
                    {
                        modeValue = machineMode;
                    }
                }
            }
            catch (Exception)
            {
            }

            return (modeValue, isLocked);
        }

        /// <summary>Writes the updated WSCReconnectMode integer to storage.</summary>
        private void SetReconnectModeValue(int modeValue)
        {
            try
            {
                // Writes the user override under the feature flag and always writes the HKCU
                // WSCReconnectModeUser string. Policy and machine values are left as they are, so
                // a mode supplied by policy still reads back unchanged.
                if (GALRIZOPlatformHelper.IsEnabledLdFeatureConfigManager())
                {
                    ICtxErrorCLI error = null;
                    _gacsClientService.SetUserOverrideInt(
                        "Dazzle",
                        "wscReconnectModeUser",
                        modeValue,
                        null,
                        ref error);
                }

                SetRegistryValue(Microsoft.Win32.Registry.CurrentUser, DAZZLE_SUBKEY, "WSCReconnectModeUser", modeValue.ToString());
            }
            catch (Exception)
            {
            }
        }

        private SettingData GetReconnectOnAppDesktopSetting()
        {
            var (modeValue, isLocked) = GetReconnectModeValue();
            // Example: mode 10 (0x02 | 0x08) gives false here and true for workspace refresh and
            // Windows login.
            bool value = (modeValue & RECONNECT_ON_LAUNCH) != 0;

            return new SettingData
            {
                SettingKey = "reconnect-on-app-desktop",
                SettingValue = value,
                Enabled = !isLocked // false if locked (disabled in UI)
            };
        }

        private void SetReconnectOnAppDesktopSetting(object value)
        {
            if (value == null) return;

            try
            {
                var boolValue = Convert.ToBoolean(value);
                // Read, modify, write: the current mode from whichever tier won is the base, so
                // the other bits survive. Example: mode 5 with true stays 5; with false it becomes
                // 4.
                var (modeValue, _) = GetReconnectModeValue();

                if (boolValue)
                {
                    modeValue |= RECONNECT_ON_LAUNCH;
                }
                else
                {
                    modeValue &= ~RECONNECT_ON_LAUNCH;
                }

                SetReconnectModeValue(modeValue);
            }
            catch (Exception)
            {
            }
        }

        private SettingData GetReconnectOnWorkspaceRefreshSetting()
        {
            var (modeValue, isLocked) = GetReconnectModeValue();
            // Tests bit 0x02; mode 6 gives true, mode 5 gives false.
            bool value = (modeValue & RECONNECT_ON_REFRESH) != 0;

            return new SettingData
            {
                SettingKey = "reconnect-on-workspace-refresh",
                SettingValue = value,
                Enabled = !isLocked // false if locked (disabled in UI)
            };
        }

        private void SetReconnectOnWorkspaceRefreshSetting(object value)
        {
            if (value == null) return;

            try
            {
                var boolValue = Convert.ToBoolean(value);
                // Example: mode 5 with true becomes 7; mode 7 with false becomes 5.
                var (modeValue, _) = GetReconnectModeValue();

                if (boolValue)
                {
                    modeValue |= RECONNECT_ON_REFRESH;
                }
                else
                {
                    modeValue &= ~RECONNECT_ON_REFRESH;
                }

                SetReconnectModeValue(modeValue);
            }
            catch (Exception)
            {
            }
        }

        private SettingData GetReconnectOnWorkspaceLoginSetting()
        {
            var (modeValue, isLocked) = GetReconnectModeValue();
            // Tests bit 0x04; mode 5 gives true.
            bool value = (modeValue & RECONNECT_ON_RECEIVER_OPEN) != 0;

            return new SettingData
            {
                SettingKey = "reconnect-on-workspace-login",
                SettingValue = value,
                Enabled = !isLocked // false if locked (disabled in UI)
            };
        }

        private void SetReconnectOnWorkspaceLoginSetting(object value)
        {
            if (value == null) return;

            try
            {
                var boolValue = Convert.ToBoolean(value);
                // Example: mode 3 with true becomes 7; mode 7 with false becomes 3.
                var (modeValue, _) = GetReconnectModeValue();

                if (boolValue)
                {
                    modeValue |= RECONNECT_ON_RECEIVER_OPEN;
                }
                else
                {
                    modeValue &= ~RECONNECT_ON_RECEIVER_OPEN;
                }

                SetReconnectModeValue(modeValue);
            }
            catch (Exception)
            {
            }
        }

        private SettingData GetReconnectOnWindowsLoginSetting()
        {
            var (modeValue, isLocked) = GetReconnectModeValue();
            // Tests bit 0x08; modes 8 to 15 give true.
            bool value = (modeValue & RECONNECT_ON_WINDOWS_LOGON) != 0;

            return new SettingData
            {
                SettingKey = "reconnect-on-windows-login",
                SettingValue = value,
                Enabled = !isLocked // false if locked (disabled in UI)
            };
        }

        private void SetReconnectOnWindowsLoginSetting(object value)
        {
            if (value == null) return;

            try
            {
                var boolValue = Convert.ToBoolean(value);
                // Example: mode 7 with true becomes 15; mode 15 with false becomes 7.
                var (modeValue, _) = GetReconnectModeValue();

                if (boolValue)
                {
                    modeValue |= RECONNECT_ON_WINDOWS_LOGON;
                }
                else
                {
                    modeValue &= ~RECONNECT_ON_WINDOWS_LOGON;
                }

                SetReconnectModeValue(modeValue);
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Notification Methods

        /// <summary>
        /// Notifies active ICA sessions that keyboard shortcuts setting has been updated.
        /// Posts CTXIME_SUBMESSAGE_TRANSPARENTKEY_SETTING to toggle key combination models.
        /// </summary>
        private void NotifyKeyboardShortcutsChanged(uint settingType)
        {
            try
            {
                // A nonzero result is treated as failure and skips the session walk. The
                // Uninitialize in the finally runs only after a successful initialise.
                var initResult = NativeHelper.CCMInitialize("ZaltaTor.KeyboardShortcuts");
                if (initResult != 0)
                {
                    return;
                }

                try
                {
                    uint sessionCount;
                    IntPtr sessionsPtr;

                    var enumResult = NativeHelper.CCMEnumerateSessions(out sessionCount, out sessionsPtr);
                    // Notification needs a zero result, at least one session and a non-null array
                    // pointer.
                    if (enumResult == 0 && sessionCount > 0 && sessionsPtr != IntPtr.Zero)
                    {
                        NotifyAllSessions(sessionsPtr, sessionCount, settingType);
                    }
                }
                finally
                {
                    try
                    {
                        NativeHelper.CCMUninitialize();
                    }
                    catch
                    {
                        // Best-effort cleanup
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void NotifyAllSessions(IntPtr sessionsPtr, uint sessionCount, uint settingType)
        {
            try
            {
                // Sessions lie back to back in unmanaged memory; entry i starts at sessionsPtr
                // plus i times this size, e.g. the third entry at offset 2 * sessionSize.
                int sessionSize = Marshal.SizeOf<NativeHelper.CCM_ICASession>();
                // One buffer is shared by every window check across all sessions and is cleared
                // before each use.
                var className = new StringBuilder(1024);

                for (int i = 0; i < (int)sessionCount; i++)
                {
                    try
                    {
                        var session = Marshal.PtrToStructure<NativeHelper.CCM_ICASession>(new IntPtr(sessionsPtr.ToInt64() + i * sessionSize));
                        uint sessionId = (uint)session.SessionID;

                        // Sessions whose engine window lookup returns nonzero or a zero handle are
                        // skipped, as are seamless sessions below.
                        var winResult = NativeHelper.CCMWindowSE_GetEngineMainWindow(sessionId, out var engineMainWnd);
                        if (winResult != 0)
                        {
                            continue;
                        }

                        if (engineMainWnd == IntPtr.Zero)
                        {
                            continue;
                        }

                        // Skip seamless sessions
                        if (session.SeamlessMode == 1)
                        {
                            continue;
                        }

                        // An exception for one session is caught here, so the remaining sessions
                        // are still notified.
                        NotifySessionWindow(engineMainWnd, settingType, className);
                    }
                    catch
                    {
                        // Best-effort - continue with next session
                    }
                }
            }
            catch
            {
                // Best-effort notification
            }
        }

        private void NotifySessionWindow(IntPtr parentWindow, uint settingType, StringBuilder classNameBuffer)
        {
            // EnumChildWindows visits the descendants of the engine window. The callback posts to
            // the first window whose class is exactly CtxICADisp and returns false to stop, so
            // each engine window gets at most one post.
            EnumChildWindows(parentWindow, delegate (IntPtr childWnd, IntPtr lParam)
            {
                try
                {
                    classNameBuffer.Clear();
                    if (GetClassName(childWnd, classNameBuffer, classNameBuffer.Capacity) != 0)
                    {
                        if (classNameBuffer.ToString() == "CtxICADisp")
                        {
                            // PostMessage queues the message and returns without waiting; wParam
                            // carries the sub-message code and lParam the model number 1, 2 or 3.
                            PostMessage(childWnd, _ctxIMEMessage, (UIntPtr)CTXIME_SUBMESSAGE_TRANSPARENTKEY_SETTING, (IntPtr)settingType);
                            return false;
                        }
                    }
                }
                catch
                {
                    // Best-effort
                }
                return true;
            }, IntPtr.Zero);
        }

        /// <summary>
        /// Sends a WM_COPYDATA change code to every TWI Link top-level window owned by a wfica32
        /// process; failures at each level are caught so the rest continue.
        /// </summary>
        private void NotifyLanguageBarChanged(int disableLanguageBar)
        {
            try
            {
                // Only processes named wfica32 are targeted, and each one gets its own full
                // top-level window enumeration.
                var wfIcaProcesses = System.Diagnostics.Process.GetProcessesByName("wfica32");
                foreach (var process in wfIcaProcesses)
                {
                    try
                    {
                        var processId = process.Id;
                        EnumWindows(delegate (IntPtr wnd, IntPtr param)
                        {
                            try
                            {
                                // Matches each top-level window to the current process through its
                                // owning process id.
                                GetWindowThreadProcessId(new HandleRef(null, wnd), out int pidInWindow);
                                if (pidInWindow == processId)
                                {
                                    var className = new StringBuilder(1024);
                                    if (GetClassName(wnd, className, className.Capacity) != 0)
                                    {
                                        if (className.ToString() == TWI_LINK_CLASS_NAME)
                                        {
                                            // dwData carries the language-bar change code; cbData
                                            // is zero and lpData is null, so no payload is sent.
                                            COPYDATASTRUCT dataToSend = new COPYDATASTRUCT
                                            {
                                                dwData = TWI_LANGUAGEBAR_SETTING_CHANGED,
                                                cbData = 0,
                                                lpData = IntPtr.Zero
                                            };

                                            // The struct is copied to unmanaged memory because
                                            // WM_COPYDATA passes a pointer. It is freed in the
                                            // finally after SendMessageTimeout returns, which
                                            // happens once the window has handled the message or
                                            // the timeout expires.
                                            IntPtr dataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(dataToSend));
                                            try
                                            {
                                                Marshal.StructureToPtr(dataToSend, dataPtr, false);
                                                // SMTO_ABORTIFHUNG makes the call return early for a
                                                // hung window instead of waiting the full timeout.
                                                SendMessageTimeout(
                                                    wnd,
                                                    WM_COPYDATA,
                                                    IntPtr.Zero,
                                                    dataPtr,
                                                    SendMessageTimeoutFlags.SMTO_ABORTIFHUNG,
                                                    TIME_OUT_VALUE,
                                                    out int result);
                                            }
                                            finally
                                            {
                                                Marshal.FreeHGlobal(dataPtr);
                                            }
                                        }
                                    }
                                }
                            }
                            catch
                            {
                                // Best-effort - continue enumeration
                            }
                            // Returning true keeps enumerating, so every TWI Link window of the
                            // process receives the message.
                            return true;
                        }, IntPtr.Zero);
                    }
                    catch
                    {
                        // Best-effort - continue with next process
                    }
                }
            }
            catch
            {
                // Best-effort notification
            }
        }

        #endregion

        #region Helper Methods

        private string GetRegistryValue(Microsoft.Win32.RegistryKey rootKey, string subKey, string valueName)
        {
            try
            {
                // A missing subkey gives null from OpenSubKey and a missing value gives null from
                // GetValue, and both are returned as null. Numeric values come back through
                // ToString, e.g. DWORD 1 as '1'. Access errors also return null.
                using var key = rootKey.OpenSubKey(subKey);
                return key?.GetValue(valueName)?.ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }

        private string GetRegistryValueFromBothScopes(string subKey, string valueName)
        {
            // Security-aware lookup for locked settings:
            // Check LocalMachine FIRST - this represents admin-controlled settings.
            // Only fall back to CurrentUser if LocalMachine doesn't have a value.
            // This prevents standard users from creating HKCU override keys that would bypass HKLM locks.
            // Priority: LocalMachine (admin lock) > CurrentUser (user override)

            // First try LocalMachine (admin lock level)
            var value = GetRegistryValue(Microsoft.Win32.Registry.LocalMachine, subKey, valueName);
            // An empty string in HKLM counts as present and stops the lookup, so HKCU is consulted
            // only when HKLM lacks the value entirely.
            if (value != null)
            {
                return value;
            }

            // Fall back to CurrentUser only if LocalMachine doesn't have a value
            return GetRegistryValue(Microsoft.Win32.Registry.CurrentUser, subKey, valueName);
        }

        private void SetRegistryValue(Microsoft.Win32.RegistryKey rootKey, string subKey, string valueName, string value)
        {
            try
            {
                // Registry.SetValue creates the key path when it is missing. Every root other than
                // LocalMachine is written under HKEY_CURRENT_USER, and values are always stored as
                // REG_SZ strings, which GetRegistryValue reads back unchanged.
                Microsoft.Win32.Registry.SetValue(
                    (rootKey == Microsoft.Win32.Registry.LocalMachine ? "HKEY_LOCAL_MACHINE" : "HKEY_CURRENT_USER") + "\\" + subKey,
                    valueName,
                    value,
                    Microsoft.Win32.RegistryValueKind.String
                );
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
