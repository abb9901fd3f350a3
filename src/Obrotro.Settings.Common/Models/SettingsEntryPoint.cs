namespace Obrotro.Settings.Common.Models
{
    /// <summary>
    /// How the settings window was started; the constant name is the first command-line argument
    /// and the key of EntryPointProviders in appsettings.json.
    /// </summary>
    public enum SettingsEntryPoint
    {
        Caw,
        DeliveryGroupRegister,
        Common
    }
}
