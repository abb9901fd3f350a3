/*
 * Answers whether a settings-page entry is hidden or disabled by policy. It asks the GACS client
 * service first and falls back to machine-wide registry values under HKLM. IsSettingHidden routes
 * each known setting key either to CheckHideSetting, which reads one boolean flag, or to
 * GetDisableSettingsValue, which reads one integer. Every call queries the sources again, and no
 * result is cached. Exceptions and unusable values at each source are swallowed, so the answer
 * becomes not hidden or 0 instead of failing.
 */
using CtxGacs.CLI;
using LibGacsClientService.Net;
using Microsoft.Win32;

namespace ZaltaTor.Helpers
{
    public class HideSettingsProvider : IHideSettingsProvider
    {
        /// <summary>
        /// Either injected or the shared GACS service, and never null after construction, so the
        /// lookups below call it without checks.
        /// </summary>
        private readonly IGacsClientService _gacsClientService;

        // GACS setting keys
        private const string GACS_HIDE_DATA_COLLECTION = "hideDataCollection";
        private const string GACS_HIDE_DPI_SETTINGS = "hideDPISettings";
        private const string GACS_HIDE_LOCAL_KEYBOARD_LAYOUT = "hideLocalKeyboardLayoutSetting";
        private const string GACS_HIDE_DELETE_PASSWORD = "hideDeletePassword";

        // GPO registry setting names (legacy machine policies key)
        private const string GPO_HIDE_DATA_COLLECTION = "hideDataCollection";
        private const string GPO_HIDE_DPI_SETTINGS = "hideDPISettings";
        private const string GPO_HIDE_LOCAL_KEYBOARD_LAYOUT = "hideLocalKeyboardLayoutSetting";
        private const string GPO_HIDE_DELETE_PASSWORD = "hideDeletePassword";
        private const string GACS_DISABLE_SETTINGS = "disableSettings";
        /// <summary>
        /// This name is read under both registry paths in GetDisableSettingsValue; the GACS name
        /// differs from it only in case.
        /// </summary>
        private const string GPO_DISABLE_SETTINGS = "DisableSettings";
        private const string GPO_DAZZLE_REGISTRY_PATH = @"Software\Citrix\Dazzle";
        // Bitmask values for DisableSettings
        private const int DISABLE_APPLICATIONS_TAB = 1;
        private const int DISABLE_RECONNECT_OPTIONS_TAB = 2;
        /// <summary>
        /// These values are compared for equality, not tested bit by bit: 3 turns off both
        /// sections, while a value such as 7 turns off neither.
        /// </summary>
        private const int DISABLE_ENTIRE_UI = 3;// includes all tabs

        // GPO Registry path
        private const string GPO_REGISTRY_PATH = @"Software\Policies\Citrix";

        // GACS category constant
        private const string GACS_CATEGORY_ROOT = "root";

        public HideSettingsProvider() : this(GacsClientService.SharedService())
        {
        }

        public HideSettingsProvider(IGacsClientService gacsClientService)
        {
            _gacsClientService = gacsClientService ?? throw new ArgumentNullException(nameof(gacsClientService));
        }

        /// <summary>
        /// Several keys share one flag, so hiding data collection hides both privacy entries
        /// together. Any key not listed, including null or a SettingKeys value such as
        /// auth-sso-entra-id, returns false without touching GACS or the registry.
        /// </summary>
        public bool IsSettingHidden(string settingKey)
        {
            return settingKey switch
            {
                // Data Collection settings (both use the same hide setting)
                "privacy-ceip" => CheckHideSetting(GACS_HIDE_DATA_COLLECTION, GPO_HIDE_DATA_COLLECTION),
                "privacy-send-usage-statistics" => CheckHideSetting(GACS_HIDE_DATA_COLLECTION, GPO_HIDE_DATA_COLLECTION),

                // DPI Settings (both use the same hide setting)
                "display-dpi-scaling" => CheckHideSetting(GACS_HIDE_DPI_SETTINGS, GPO_HIDE_DPI_SETTINGS),
                "session-resolution" => CheckHideSetting(GACS_HIDE_DPI_SETTINGS, GPO_HIDE_DPI_SETTINGS),

                // Local Keyboard Layout settings (all use the same hide setting)
                "keyboard-ime" => CheckHideSetting(GACS_HIDE_LOCAL_KEYBOARD_LAYOUT, GPO_HIDE_LOCAL_KEYBOARD_LAYOUT),
                "keyboard-system-shortcuts" => CheckHideSetting(GACS_HIDE_LOCAL_KEYBOARD_LAYOUT, GPO_HIDE_LOCAL_KEYBOARD_LAYOUT),
                "keyboard-layout-sync" => CheckHideSetting(GACS_HIDE_LOCAL_KEYBOARD_LAYOUT, GPO_HIDE_LOCAL_KEYBOARD_LAYOUT),
                "keyboard-language-bar" => CheckHideSetting(GACS_HIDE_LOCAL_KEYBOARD_LAYOUT, GPO_HIDE_LOCAL_KEYBOARD_LAYOUT),
                "keyboard-show-language-bar" => CheckHideSetting(GACS_HIDE_LOCAL_KEYBOARD_LAYOUT, GPO_HIDE_LOCAL_KEYBOARD_LAYOUT),

                // Trigger Delete Password
                "trigger-delete-passwords" => CheckHideSetting(GACS_HIDE_DELETE_PASSWORD, GPO_HIDE_DELETE_PASSWORD),

                // Disable Settings (bitmask-based)
                "shortcuts" => IsShortcutsSectionDisabled(),
                "session-reconnect" => IsSessionReconnectSectionDisabled(),
                _ => false,
            };
        }

        private bool IsShortcutsSectionDisabled()
        {
            var value = GetDisableSettingsValue();
            // Example: a DisableSettings value of 1 or 3 hides the shortcuts section; 0, 2 or any
            // other value leaves it shown.
            return value == DISABLE_APPLICATIONS_TAB || value == DISABLE_ENTIRE_UI;
        }

        private bool IsSessionReconnectSectionDisabled()
        {
            var value = GetDisableSettingsValue();
            return value == DISABLE_RECONNECT_OPTIONS_TAB || value == DISABLE_ENTIRE_UI;
        }

        /// <summary>
        /// A successful GACS answer wins even when it is false, so a GACS false overrides a
        /// registry value of 1. Only a failed or throwing GACS lookup reaches the registry.
        /// </summary>
        private bool CheckHideSetting(string gacsKey, string gpoKey)
        {
            try
            {
                // Check GACS first
                var result = _gacsClientService.GetBoolSetting(GACS_CATEGORY_ROOT, gacsKey, null);
                if (result.IsSuccess)
                {
                    return result.SettingValue.Value;
                }
            }
            catch (Exception)
            {
                // Fall through to GPO check
            }

            // Check GPO registry
            return CheckGpoRegistry(gpoKey);
        }

        /// <summary>
        /// Reads a DWORD or string value under HKLM Software\Policies\Citrix, since both pass
        /// through ToString and int.TryParse. Only a value that parses to exactly 1 means hidden.
        /// </summary>
        private bool CheckGpoRegistry(string gpoKey)
        {
            try
            {
                // The key is opened read-only; a missing key yields null rather than an exception,
                // which leads to the final false.
                using var key = Registry.LocalMachine.OpenSubKey(GPO_REGISTRY_PATH, false);
                if (key != null)
                {
                    // The default of 0 makes a missing value parse to 0, so it reads as not
                    // hidden.
                    var value = key.GetValue(gpoKey, 0);
                    if (value != null && int.TryParse(value.ToString(), out int intValue))
                    {
                        return intValue == 1; // 1 = Hidden
                    }
                }
            }
            catch (Exception)
            {
                // Registry access failed, assume not hidden
            }
            // Reached when the key or value is absent, unparsable or not 1, or when registry
            // access threw.
            return false;
        }

        /// <summary>
        /// Sources are tried in order: GACS, then the policies key, then the Dazzle key. The first
        /// one that yields an integer is returned unchanged, with no range check, and 0 means
        /// nothing is disabled.
        /// </summary>
        public int GetDisableSettingsValue()
        {
            // GACS first (primary source)
            try
            {
                var result = _gacsClientService.GetIntSetting(GACS_CATEGORY_ROOT, GACS_DISABLE_SETTINGS, null);
                if (result.IsSuccess)
                {
                    return result.SettingValue.Value;
                }
            }
            catch (Exception)
            {
                // Fall through to GPO check
            }

            // GPO Path 1: machine policies key — DisableSettings
            try
            {
                using var key = Registry.LocalMachine.OpenSubKey(GPO_REGISTRY_PATH, false);
                if (key != null)
                {
                    // The default here is null, unlike in CheckGpoRegistry, so an absent value
                    // falls through to the next source instead of returning 0.
                    var value = key.GetValue(GPO_DISABLE_SETTINGS, null);
                    if (value != null && int.TryParse(value.ToString(), out int intValue))
                        return intValue;
                }
            }
            catch (Exception)
            {
                // Registry access failed, assume not disabled
            }

            // GPO Path 2: self-service plugin key — DisableSettings
            try
            {
                // Second registry source, consulted only when neither GACS nor the policies key
                // gives a parsable value.
                using var key = Registry.LocalMachine.OpenSubKey(GPO_DAZZLE_REGISTRY_PATH, false);
                if (key != null)
                {
                    var value = key.GetValue(GPO_DISABLE_SETTINGS, null);
                    if (value != null && int.TryParse(value.ToString(), out int intValue))
                        return intValue;
                }
            }
            catch (Exception)
            {
                // Registry access failed, assume not disabled
            }

            // No source produced a value, so the shortcuts and reconnect sections stay enabled.
            return 0;
        }
    }
}
