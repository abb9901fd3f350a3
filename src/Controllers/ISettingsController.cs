using Obrotro.Settings.Common.Models.Requests;
using Obrotro.Settings.Common.Models.Responses;

namespace ZaltaTor.Controllers;

/// <summary>
/// Interface for the settings controller that handles all business logic for settings operations.
/// Follows Single Responsibility Principle - focused on settings-related operations only.
/// </summary>
public interface ISettingsController
{
    /// <summary>
    /// Sets the initialization state of the controller.
    /// </summary>
    /// <param name="initialized">True if controller is initialized, false otherwise</param>
    void SetInitialized(bool initialized);
    
    /// <summary>
    /// Initializes the settings controller with the provided parameters.
    /// </summary>
    /// <param name="parameters">Initialization parameters</param>
    /// <returns>Initialize response</returns>
    Task<InitializeResponse> InitializeAsync(InitializeParams? parameters);
    
    /// <summary>
    /// Gets a single setting by key.
    /// </summary>
    /// <param name="parameters">Parameters including the setting key</param>
    /// <returns>Setting response with the requested setting</returns>
    Task<SettingResponse> GetSettingAsync(GetSettingParams parameters);
    
    /// <summary>
    /// Gets multiple settings by their keys.
    /// </summary>
    /// <param name="parameters">Parameters including the setting keys</param>
    /// <returns>Multiple settings response with the requested settings</returns>
    Task<MultipleSettingsResponse> GetSettingsAsync(GetSettingsParams parameters);
    
    /// <summary>
    /// Sets a single setting.
    /// </summary>
    /// <param name="parameters">Parameters including the setting key and value</param>
    /// <returns>Setting response confirming the operation</returns>
    Task<SettingResponse> SetSettingAsync(SetSettingParams parameters);
    
    /// <summary>
    /// Sets multiple settings.
    /// </summary>
    /// <param name="parameters">Parameters including the settings to set</param>
    /// <returns>Response confirming the operations</returns>
    Task<MultipleSettingsResponse> SetSettingsAsync(SetSettingsParams parameters);
}
