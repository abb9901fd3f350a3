using Newtonsoft.Json;

namespace Obrotro.Settings.Common.Models.Requests
{
    /// <summary>
    /// Event log categories matching native AOT constants
    /// </summary>
    public static class AotCategory
    {
        /// <summary>
        /// These are string forms of native numeric codes and must stay in step with them.
        /// </summary>
        public const string Error = "1";       //AOT_EL_ERROR_TYPE
        public const string Info = "2";        //AOT_EL_INFO_TYPE
        public const string Warning = "64";    //AOT_EL_WARNING_TYPE
        public const string Failure = "128";   //AOT_EL_FAILURE_AUDIT
    }


    /// <summary>
    /// Log level constants
    /// </summary>
    public static class LogConstants
    {
        /// <summary>
        /// Level is a free string, so values other than these are not rejected here.
        /// </summary>
        public const string INFO = "info";
        public const string ERROR = "error";
        public const string DEBUG= "debug";
    }


    /// <summary>
    /// Parameters for writeTrace operation
    /// </summary>
    public class WriteTraceParams
    {
        /// <summary>
        /// Message defaults to empty; the other three stay null when omitted.
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; } = string.Empty;

        [JsonProperty("level")]
        public string? Level { get; set; }

        [JsonProperty("aotCategory")]
        public string? AotCategory { get; set; }

        [JsonProperty("aotMessage")]
        public string? AotMessage { get; set; }
    }
}
