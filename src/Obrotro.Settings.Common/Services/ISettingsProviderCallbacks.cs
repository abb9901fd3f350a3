namespace Obrotro.Settings.Common.Services
{
    /// <summary>
    /// Calls a provider makes back into the host.
    /// </summary>
    public interface ISettingsProviderCallbacks
    {
        /// <summary>Asks the settings page to re-read the given setting.</summary>
        void RefreshSetting(string settingKey);
    }
}
