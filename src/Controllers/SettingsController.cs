/*
 * Serves settings requests by reading from and writing to one ISettingsProvider, and turns every
 * outcome into a response object with Status 0 for success instead of letting exceptions escape.
 * Every get and set call is refused until SetInitialized(true) has been called. InitializeAsync
 * does not set that flag; it only checks its parameters and echoes them back. Provider calls run
 * through Task.Run. Writes are validated before anything is saved, and only successful writes are
 * reported to the optional telemetry service. A write to the key "open-url" is handled as an
 * action that opens a browser instead of being saved.
 */
using ZaltaTor;
using ZaltaTor.Telemetry;
using Obrotro.Settings.Common.Models.Requests;
using Obrotro.Settings.Common.Models.Responses;
using Obrotro.Settings.Common.SettingsProvider;
using ZaltaTor.LogService;
using System.Diagnostics;

namespace ZaltaTor.Controllers;

/// <summary>
/// Controller that handles all settings-related operations.
/// Implements Single Responsibility Principle - focused solely on settings business logic.
/// </summary>
public class SettingsController : ISettingsController
{
    /// <summary>
    /// Only SetSettingAsync treats this key as an action. Inside a SetSettingsAsync batch it is
    /// validated and sent to the provider like any other key.
    /// </summary>
    private const string OpenUrlActionKey = "open-url";
    private readonly ISettingsProvider _settingsProvider;
    /// <summary>
    /// This may be null; TryTrackSetSetting then records nothing.
    /// </summary>
    private readonly ISettingsTelemetryService? _telemetry;
    /// <summary>
    /// Starts false and changes only through SetInitialized. Until it is true, each get and set
    /// method returns an internal-error response.
    /// </summary>
    private bool _isInitialized = false;

    public SettingsController(ISettingsProvider settingsProvider, ISettingsTelemetryService? telemetry = null)
    {
        _settingsProvider = settingsProvider ?? throw new ArgumentNullException(nameof(settingsProvider));
        _telemetry = telemetry;
    }

    /// <summary>
    /// Sets the initialization state of the controller.
    /// </summary>
    /// <param name="initialized">True if controller is initialized, false otherwise</param>
    public void SetInitialized(bool initialized)
    {
        _isInitialized = initialized;
        Logger.Instance.Info($"Settings controller initialized state set to: {initialized}");
    }

    /// <summary>
    /// Checks if the controller is ready to handle requests.
    /// </summary>
    /// <returns>True if initialized, false otherwise</returns>
    private bool IsControllerInitialized()
    {
        return _isInitialized;
    }

    /// <summary>
    /// Initializes the settings controller with the provided parameters.
    /// </summary>
    public async Task<InitializeResponse> InitializeAsync(InitializeParams? parameters)
    {
        try
        {
            // A null request gets Status 1 with INVALID_PARAMETER, while an unexpected exception
            // below gets INTERNAL_ERROR.
            if (parameters == null)
            {
                return new InitializeResponse
                {
                    Status = 1,
                    Message = "Invalid initialization parameters",
                    Error = new ErrorDetails
                    {
                        ErrorCode = "INVALID_PARAMETER",
                        ErrorDescription = "Initialization parameters are required"
                    }
                };
            }

            // No state is stored here; the request is echoed back. A null Platform is reported as
            // "windows".
            return new InitializeResponse
            {
                Status = 0,
                Message = "Settings controller initialized successfully",
                Data = new InitializeData
                {
                    Platform = parameters.Platform ?? "windows",
                    SettingsEntrypoint = parameters.SettingsEntrypoint,
                    SystemInfo = parameters.SystemInfo
                }
            };
        }
        catch (Exception ex)
        {
            Logger.Instance.Error("Settings controller initialization failed: " + ex.Message, ex);
            return new InitializeResponse
            {
                Status = 1,
                Message = "Initialization failed.",
                Error = new ErrorDetails
                {
                    ErrorCode = "INTERNAL_ERROR",
                    ErrorDescription = "An internal error occurred during initialization"
                }
            };
        }
    }

    /// <summary>
    /// Gets a single setting by key.
    /// </summary>
    public async Task<SettingResponse> GetSettingAsync(GetSettingParams parameters)
    {
        try
        {
            // The initialization check comes before the parameter check. An uninitialized
            // controller therefore answers even a null request with an internal error, not an
            // invalid-parameter response.
            if (!IsControllerInitialized())
            {
                return new InternalErrorResponse("Settings controller not initialized");
            }

            if (parameters == null || string.IsNullOrEmpty(parameters.SettingKey))
            {
                return new InvalidParameterResponse("settingKey", "Setting key is required");
            }

            var requestedKey = parameters.SettingKey.Trim();
            // The synchronous provider call runs through Task.Run instead of directly on the
            // caller's thread.
            var settingResponse = await Task.Run(() => _settingsProvider.GetSetting(requestedKey));

            // Success needs both Status 0 and non-null Data. A Status 0 reply with null Data falls
            // through to the branches below.
            if (settingResponse.Status == 0 && settingResponse.Data != null)
            {
                return new SettingResponse
                {
                    Status = 0,
                    Message = "Setting retrieved successfully",
                    Data = settingResponse.Data
                };
            }

            Logger.Instance.Warning($"GetSetting for '{requestedKey}' returned no data (status {settingResponse.Status}): {settingResponse.Message}");

            // This separates a failed read from an unknown key. If the provider supports the key
            // but returned no data, the caller gets an internal error. If it does not support the
            // key, the caller gets a not-found response naming that key.
            if (_settingsProvider.SupportsSetting(requestedKey))
            {
                return new InternalErrorResponse("Failed to retrieve setting.");
            }

            return new SettingNotFoundResponse(requestedKey, null);
        }
        catch (Exception ex)
        {
            Logger.Instance.Error("Failed to get setting: " + ex.Message, ex);
            return new InternalErrorResponse("Failed to get setting.");
        }
    }

    /// <summary>
    /// Gets multiple settings by their keys.
    /// </summary>
    public async Task<MultipleSettingsResponse> GetSettingsAsync(GetSettingsParams parameters)
    {
        try
        {
            if (!IsControllerInitialized())
            {
                return new MultipleInternalErrorResponse("Settings controller not initialized");
            }

            var settingsList = new List<SettingData>();
            // A null request, or one with no keys, gives an empty array. That yields a successful
            // response with an empty settings list, not an error.
            var settingKeys = parameters?.GetSettingKeys() ?? Array.Empty<string>();

            if (settingKeys.Length > 0)
            {
                foreach (var requestKey in settingKeys)
                {
                    // Null or empty keys are skipped without any entry in the result.
                    if (string.IsNullOrEmpty(requestKey))
                    {
                        continue;
                    }

                    try
                    {
                        var settingResponse = await Task.Run(() => _settingsProvider.GetSetting(requestKey.Trim()));
                        // Keys whose reply has a non-zero status or null data are dropped just
                        // like keys that threw. For example, with three requested keys of which
                        // one is unknown, the response has two entries and still Status 0.
                        if (settingResponse.Status == 0 && settingResponse.Data != null)
                        {
                            settingsList.Add(settingResponse.Data);
                        }
                    }
                    catch (Exception ex)
                    {
                        // One bad provider / one bad key shouldn't take down the
                        // whole batch load - log and skip that entry.
                        Logger.Instance.Error($"GetSetting threw for '{requestKey}', omitting from results: {ex.Message}", ex);
                    }
                }
            }

            return new MultipleSettingsResponse
            {
                Status = 0,
                Message = "Settings retrieved successfully",
                Data = new SettingsCollectionData
                {
                    Settings = settingsList.ToArray()
                }
            };
        }
        catch (Exception ex)
        {
            Logger.Instance.Error("Failed to get settings: " + ex.Message, ex);
            return new MultipleInternalErrorResponse("Failed to get settings.");
        }
    }

    /// <summary>
    /// Sets a single setting.
    /// </summary>
    public async Task<SettingResponse> SetSettingAsync(SetSettingParams parameters)
    {
        try
        {
            if (!IsControllerInitialized())
            {
                return new InternalErrorResponse("Settings controller not initialized");
            }

            // As in GetSettingAsync, the raw key must be non-empty before it is trimmed.
            if (parameters == null || string.IsNullOrEmpty(parameters.SettingKey))
            {
                return new InvalidParameterResponse("settingKey", "Setting key is required");
            }

            var settingKey = parameters.SettingKey.Trim();
            // The comparison uses the trimmed key and ignores case, so " Open-URL " also triggers
            // the action. The action skips validation, saving and telemetry.
            if (string.Equals(settingKey, OpenUrlActionKey, StringComparison.OrdinalIgnoreCase))
            {
                return OpenUrlInDefaultBrowser(parameters.SettingValue?.ToString());
            }

            // Validation runs before the provider is called, so a rejected value never reaches
            // storage.
            var (isValid, errorMessage) = ValidateSetting(settingKey, parameters.SettingValue);
            if (!isValid)
            {
                return new ValidationFailedResponse(errorMessage);
            }

            var updatedSettingResponse = await Task.Run(() => _settingsProvider.SetSetting(settingKey, parameters.SettingValue));

            // The provider's own failure response is returned unchanged, so its status and message
            // reach the caller. No telemetry is recorded for it.
            if (updatedSettingResponse.Status != 0)
            {
                Logger.Instance.Error("Failed to save setting: " + updatedSettingResponse.Message);
                return updatedSettingResponse;
            }

            // Telemetry is recorded only after the provider reports success.
            TryTrackSetSetting(settingKey, parameters.SettingValue);

            return new SettingResponse
            {
                Status = 0,
                Message = "Setting saved successfully",
                Data = updatedSettingResponse.Data
            };
        }
        catch (Exception ex)
        {
            Logger.Instance.Error("Failed to set setting: " + ex.Message, ex);
            return new InternalErrorResponse("Failed to set setting.");
        }
    }

    /// <summary>
    /// Sets multiple settings.
    /// </summary>
    public async Task<MultipleSettingsResponse> SetSettingsAsync(SetSettingsParams parameters)
    {
        try
        {
            if (!IsControllerInitialized())
            {
                return new MultipleInternalErrorResponse("Settings controller not initialized");
            }

            if (parameters?.Settings == null || !parameters.Settings.Any())
            {
                return new MultipleInvalidParameterResponse("settings", "Settings data is required");
            }

            // One list serves both phases. The validation phase returns early when the list is
            // non-empty, so the save phase always starts with an empty list.
            var errors = new List<string>();

            // Validate all settings first
            foreach (var setting in parameters.Settings)
            {
                // Validation runs on the trimmed key, the one the save below uses.
                var (isValid, errorMessage) = ValidateSetting(setting.SettingKey?.Trim() ?? string.Empty, setting.SettingValue);
                // A null key is validated as an empty string and fails with "Setting key cannot be
                // empty". The error text uses the key as sent, before trimming.
                if (!isValid)
                {
                    errors.Add($"{setting.SettingKey}: {errorMessage}");
                }
            }

            if (errors.Any())
            {
                // Validation is all-or-nothing: one invalid entry means no entry in the batch is
                // saved.
                return new MultipleValidationFailedResponse("Validation failed: " + string.Join(", ", errors));
            }

            // Save all settings
            foreach (var setting in parameters.Settings)
            {
                // Trim cannot meet a null key here, because the validation pass has already
                // rejected null and whitespace-only keys.
                var settingKey = setting.SettingKey.Trim();
                // Saves run one at a time, in request order, each awaited before the next starts.
                var setResponse = await Task.Run(() => _settingsProvider.SetSetting(settingKey, setting.SettingValue));
                if (setResponse.Status != 0)
                {
                    Logger.Instance.Error($"Failed to save setting {settingKey}: {setResponse.Message}");
                    // A failed save is collected and the rest of the batch is still saved; the
                    // caller then gets an error naming the settings that were not saved.
                    errors.Add($"{settingKey}: {setResponse.Message}");
                    continue;
                }

                TryTrackSetSetting(settingKey, setting.SettingValue);
            }

            // Earlier successful saves stay saved. For example, if the second of three settings
            // fails, the first and third are stored and tracked, and the response names only the
            // second.
            if (errors.Any())
            {
                return new MultipleInternalErrorResponse("Failed to save settings: " + string.Join(", ", errors));
            }

            // Data is left unset on a successful batch save.
            return new MultipleSettingsResponse
            {
                Status = 0,
                Message = "All settings saved successfully",
            };
        }
        catch (Exception ex)
        {
            Logger.Instance.Error("Failed to set settings: " + ex.Message, ex);
            return new MultipleInternalErrorResponse("Failed to set settings.");
        }
    }

    /// <summary>
    /// Action handler for "open-url": validates the URL and opens it in the user's default browser.
    /// </summary>
    private SettingResponse OpenUrlInDefaultBrowser(string? url)
    {
        try
        {
            // The URL is accepted only if it is non-blank, parses as an absolute URI and has an
            // http or https scheme. "example.com" with no scheme does not parse as absolute, and
            // an ftp or file URI has the wrong scheme, so both are refused.
            if (!string.IsNullOrWhiteSpace(url) &&
                Uri.TryCreate(url.Trim(), UriKind.Absolute, out var uri) &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                // UseShellExecute lets the operating system open the address with its default
                // handler. AbsoluteUri passes the parsed, normalized form rather than the raw
                // input.
                var startInfo = new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true };
                // The handle is only disposed; the method does not wait for the browser.
                using var process = Process.Start(startInfo);
                return new SettingResponse { Status = 0, Message = "URL opened in default browser" };
            }

            // The log message leaves out the refused URL itself.
            Logger.Instance.Warning("open-url refused a URL that is empty or not http/https.");
            return new InvalidParameterResponse(OpenUrlActionKey, "URL is empty or not an http/https address");
        }
        catch (Exception ex)
        {
            Logger.Instance.Error("open-url failed to launch the URL.", ex);
            return new InternalErrorResponse("Failed to open URL");
        }
    }

    /// <summary>
    /// Records a successful setting write in telemetry.
    /// Swallows its own failures - telemetry must never fail a settings write.
    /// </summary>
    private void TryTrackSetSetting(string settingKey, object settingValue)
    {
        try
        {
            // With no telemetry service this does nothing. Any exception is caught below, so a
            // tracking failure never changes the result of a save.
            _telemetry?.TrackSetSetting(settingKey, settingValue);
        }
        catch (Exception ex)
        {
            Logger.Instance.Error("Telemetry TrackSetSetting failed: " + ex.Message, ex);
        }
    }

    /// <summary>
    /// Validates a setting key and value.
    /// </summary>
    private (bool IsValid, string ErrorMessage) ValidateSetting(string key, object? value)
    {
        // Validate key
        if (string.IsNullOrWhiteSpace(key))
        {
            // Whitespace-only keys are rejected as well as empty ones.
            return (false, "Setting key cannot be empty");
        }

        // Validate key doesn't contain reserved prefixes
        var reservedPrefixes = new[] { "system.", "internal.", "temp." };
        // The prefix check ignores case, so "System.Theme" is rejected, while "mysystem.theme"
        // passes because the prefix must start the key.
        if (reservedPrefixes.Any(reserved => key.StartsWith(reserved, StringComparison.OrdinalIgnoreCase)))
        {
            return (false, "Cannot modify reserved setting keys");
        }

        // Validate value size (prevent extremely large settings)
        if (value != null)
        {
            // The size is measured as the length of the JSON text in characters, including quotes.
            // A 9,999-character string serializes to 10,001 characters and is rejected. A null
            // value skips this check.
            var valueString = Newtonsoft.Json.JsonConvert.SerializeObject(value);
            if (valueString.Length > 10000) // 10KB limit
            {
                return (false, "Setting value too large (maximum 10KB)");
            }
        }

        return (true, string.Empty);
    }
}
