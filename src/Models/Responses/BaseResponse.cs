using Newtonsoft.Json;
using System;

namespace ZaltaTor.Models.Responses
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
