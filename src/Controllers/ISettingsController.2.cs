using System.Threading.Tasks;
using Citrix.Settings.Common.Models.Requests;
using Citrix.Settings.Common.Models.Responses;

namespace ZaltaTor.Controllers;

/// <summary>
/// Interface for the SettingsController
/// Handles business logic for settings operations
/// </summary>
public interface ISettingsController
{
    /// <summary>
    /// Initializes the settings controller with platform information
    /// </summary>
    /// <param name="parameters">Initialization parameters</param>
    /// <returns>Initialization result</returns>
    Task<InitializeResponse> InitializeAsync(InitializeParams? parameters);

    /// <summary>
    /// Sets whether the WebView has completed initialization.
    /// </summary>
    /// <param name="initialized">Whether the WebView is initialized</param>
    void SetInitialized(bool initialized);

    /// <summary>
    /// Gets a single setting value
    /// </summary>
    /// <param name="parameters">Parameters containing the setting key</param>
    /// <returns>Setting value response</returns>
    Task<SettingResponse> GetSettingAsync(GetSettingParams parameters);

    /// <summary>
    /// Gets multiple setting values
    /// </summary>
    /// <param name="parameters">Parameters containing setting keys</param>
    /// <returns>Multiple settings response</returns>
    Task<MultipleSettingsResponse> GetSettingsAsync(GetSettingsParams parameters);

    /// <summary>
    /// Sets a single setting value
    /// </summary>
    /// <param name="parameters">Parameters containing the setting key and value</param>
    /// <returns>Setting change response</returns>
    Task<SettingResponse> SetSettingAsync(SetSettingParams parameters);

    /// <summary>
    /// Sets multiple setting values
    /// </summary>
    /// <param name="parameters">Parameters containing settings to change</param>
    /// <returns>Multiple settings change response</returns>
    Task<MultipleSettingsResponse> SetSettingsAsync(SetSettingsParams parameters);
}
