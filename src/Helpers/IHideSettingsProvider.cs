namespace ZaltaTor.Helpers
{
    /// <summary>
    /// Provides visibility and behavior rules for Native AOT settings by checking GACS and legacy GPO data.
    /// </summary>
    public interface IHideSettingsProvider
    {
        bool IsSettingHidden(string settingKey);

        /// <summary>
        /// Returns the raw policy integer, not a per-section flag.
        /// </summary>
        int GetDisableSettingsValue();
    }
}
