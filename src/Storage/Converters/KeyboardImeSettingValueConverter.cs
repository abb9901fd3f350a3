using System;

namespace ZaltaTor.Storage.Converters
{
    /// <summary>
    /// Converter for keyboard-ime boolean setting
    /// Client value: "1" = Legacy, "0" = Modern (default)
    /// Web value: "legacyClientIME" or "modernClientIME"
    /// </summary>
    public class KeyboardImeSettingValueConverter : ISettingValueConverter<string, string>
    {
        /// <summary>
        /// Null and "0" mean modern; any other value, not only "1", reads as legacy.
        /// </summary>
        public string Convert(string nativeValue)
        {
            // Client "1" = Legacy IME, "0" = Modern IME
            if (nativeValue != null && nativeValue != "0")
            {
                return "legacyClientIME";
            }
            return "modernClientIME";
        }

        /// <summary>
        /// Only "modernClientIME" in any case stores "0"; null, empty or unknown strings store "1",
        /// the legacy setting.
        /// </summary>
        public string ConvertBack(string webModulesValue)
        {
            // Web "legacyClientIME" = "1", "modernClientIME" = "0"
            return webModulesValue?.ToLower() == "modernclientime" ? "0" : "1";
        }
    }
}
