using Newtonsoft.Json;
using System;

namespace Obrotro.Settings.Common.Models.Responses
{
    /// <summary>
    /// Base response class for all API responses
    /// </summary>
    public abstract class BaseResponse
    {
        [JsonProperty("status")]
        public int Status { get; set; }

        [JsonProperty("message")]
        public string? Message { get; set; }

        [JsonProperty("error")]
        public ErrorDetails? Error { get; set; }

        /// <summary>
        /// Stamped in UTC with the "O" round-trip format when the object is constructed, not when
        /// it is serialised.
        /// </summary>
        [JsonProperty("timestamp")]
        public string Timestamp { get; set; } = DateTimeOffset.UtcNow.ToString("O");

        /// <summary>
        /// Marks the response as failed (Status 1) with the given error code and description.
        /// </summary>
        protected void SetError(string errorCode, string message, object? details = null)
        {
            Status = 1;
            Message = message;
            Error = new ErrorDetails { ErrorCode = errorCode, ErrorDescription = message, Details = details };
        }
    }

    /// <summary>
    /// Error details for failed responses
    /// </summary>
    public class ErrorDetails
    {
        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; } = string.Empty;

        [JsonProperty("errorDescription")]
        public string ErrorDescription { get; set; } = string.Empty;

        /// <summary>
        /// Untyped, so any serialisable object can be attached.
        /// </summary>
        [JsonProperty("details")]
        public object? Details { get; set; }
    }
}
