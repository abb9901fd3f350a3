/*
 * String identifiers for settings-page entries. The same literals appear in HideSettingsProvider's
 * switch and in the SettingValueConverters dictionary, which compare them exactly. Changing a
 * value here without changing those literals stops the hide rules or converters from matching.
 */
namespace ZaltaTor.Models
{
    /// <summary>
    /// These values are compile-time constants, so assemblies that reference them embed the strings
    /// and need rebuilding after a change.
    /// </summary>
    public static class SettingKeys
    {
        public const string KeyboardSystemShortcuts = "keyboard-system-shortcuts";
        public const string KeyboardLayoutSync = "keyboard-layout-sync";
        public const string KeyboardIme = "keyboard-ime";
        public const string KeyboardLanguageBar = "keyboard-language-bar";
        public const string KeyboardShowLanguageBar = "keyboard-show-language-bar";
        /// <summary>
        /// No hide rule or converter matches this key, so IsSettingHidden always returns false for
        /// it.
        /// </summary>
        public const string AuthSsoEntraId = "auth-sso-entra-id";
        public const string PrivacyCeip = "privacy-ceip";
        public const string PrivacySendUsageStatistics = "privacy-send-usage-statistics";
        public const string DisplayDpiScaling = "display-dpi-scaling";
        public const string SessionResolution = "session-resolution";
        public const string FileDownloadLocation = "file-download-location";
        public const string ChangeFileDownloadLocation = "change-file-download-location";
        public const string UpdatesAutoUpdate = "updates-auto-update";
        public const string NotifyUpdates = "notify-updates";
        public const string UpdateChannel = "update-channel";
        public const string UpdateStatus = "update-status";
        public const string TriggerUpdateDownload = "trigger-update-download";
        public const string UpdaterChannelConfig = "update-channel-config";
        public const string TriggerDeletePasswords = "trigger-delete-passwords";
        public const string WorkspaceUpdate = "workspace-update";
        public const string GeneralPlaceholder = "general-placeholder";
        /// <summary>
        /// A section key: HideSettingsProvider checks it against the DisableSettings value rather
        /// than a hide flag, and hides it when that value is 1 or 3.
        /// </summary>
        public const string Shortcuts = "shortcuts";
        public const string ShortcutStartMenuDirectorySetting = "shortcut-start-menu-directory-setting";
        public const string ShortcutDesktopDirectorySetting = "shortcut-desktop-directory-setting";
        public const string OrganizeStartMenuCategories = "organize-start-menu-categories";
        public const string OrganizeDesktopCategories = "organize-desktop-categories";
        /// <summary>
        /// Also a section key, disabled when DisableSettings is 2 or 3.
        /// </summary>
        public const string SessionReconnect = "session-reconnect";
        public const string SessionReconnectTo = "session-reconnect-to";
        public const string ReconnectOnAppDesktop = "reconnect-on-app-desktop";
        public const string ReconnectOnWorkspaceRefresh = "reconnect-on-workspace-refresh";
        public const string ReconnectOnWorkspaceLogin = "reconnect-on-workspace-login";
        public const string ReconnectOnWindowsLogin = "reconnect-on-windows-login";
    }
}
