namespace Obrotro.Settings.Common.Models.Responses
{
    /// <summary>
    /// An unexpected failure, or a request made before the controller is initialized.
    /// </summary>
    public class InternalErrorResponse : SettingResponse
    {
        public InternalErrorResponse(string message) => SetError("INTERNAL_ERROR", message);
    }

    /// <summary>
    /// A missing or malformed request parameter; the parameter name is carried in the details.
    /// </summary>
    public class InvalidParameterResponse : SettingResponse
    {
        public InvalidParameterResponse(string parameterName, string message) => SetError("INVALID_PARAMETER", message, parameterName);
    }

    /// <summary>
    /// A key that no loaded provider owns.
    /// </summary>
    public class SettingNotFoundResponse : SettingResponse
    {
        public SettingNotFoundResponse(string settingKey, object? details) => SetError("SETTING_NOT_FOUND", $"Setting '{settingKey}' not found", details);
    }

    /// <summary>
    /// A key or value refused by validation.
    /// </summary>
    public class ValidationFailedResponse : SettingResponse
    {
        public ValidationFailedResponse(string message) => SetError("VALIDATION_FAILED", message);
    }

    /// <summary>
    /// Batch form of <see cref="InternalErrorResponse"/>.
    /// </summary>
    public class MultipleInternalErrorResponse : MultipleSettingsResponse
    {
        public MultipleInternalErrorResponse(string message) => SetError("INTERNAL_ERROR", message);
    }

    /// <summary>
    /// Batch form of <see cref="InvalidParameterResponse"/>.
    /// </summary>
    public class MultipleInvalidParameterResponse : MultipleSettingsResponse
    {
        public MultipleInvalidParameterResponse(string parameterName, string message) => SetError("INVALID_PARAMETER", message, parameterName);
    }

    /// <summary>
    /// Batch form of <see cref="ValidationFailedResponse"/>.
    /// </summary>
    public class MultipleValidationFailedResponse : MultipleSettingsResponse
    {
        public MultipleValidationFailedResponse(string message) => SetError("VALIDATION_FAILED", message);
    }
}
