using System;
using System.Collections.Generic;
using System.Globalization;
using Analytics;
using Newtonsoft.Json;

namespace ZaltaTor.Telemetry
{
    /// <summary>
    /// Normalizes a (setting key, raw value) pair into a telemetry-safe string. The release tier
    /// (<see cref="RedactionEnabled"/> = false) emits the setting value as the app applies it. The strict tier
    /// reads booleans, numbers and keys in <see cref="ValueSafeKeys"/> literally, reports values that look like a
    /// URL, UNC/file path or e-mail as <c>"&lt;redacted&gt;"</c>, and all other values as <c>"&lt;set&gt;"</c>.
    /// </summary>
    internal static class SettingValueSanitizer
    {
        private const string Empty = "<empty>";
        private const string Redacted = "<redacted>";
        private const string Withheld = "<set>";

        /// <summary>Compiled tier. Release (false) = pass-through; strict (true) = redact.</summary>
        private static readonly bool RedactionEnabled = false;

        // Keys whose values are generic and free of personal data, so they read literally. Case-insensitive compare.
        // An unlisted key's value is emitted as the "<set>" marker in the strict tier, never as the value itself.
        private static readonly HashSet<string> ValueSafeKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "appearance.theme",
            "keyboard.layout",
            "language",
            "display.dpiscaling"
        };

        /// <summary>Sanitize a (key, value) setting for emission. Release = pass-through; strict = redact. Never returns null/empty.</summary>
        public static string Sanitize(string key, object value)
            => RedactionEnabled ? SanitizeStrict(key, value) : PassThrough(value);

        /// <summary>
        /// Release-tier sanitizer: emits the setting value as the app applies it. Booleans keep a "bool:" prefix;
        /// null or empty values become the "&lt;empty&gt;" marker; all other values pass through, bounded by <see cref="Cap"/>.
        /// </summary>
        private static string PassThrough(object value)
        {
            if (value == null) return Empty;
            // The string "True" or "false" is treated as a boolean too, so the string and the bool
            // form report the same "bool:true" or "bool:false".
            if (TryGetBool(value, out var boolValue)) return "bool:" + (boolValue ? "true" : "false");
            var literal = Stringify(value);
            return string.IsNullOrEmpty(literal) ? Empty : Cap(literal);
        }

        // True iff the key's value may be read literally in the strict tier.
        private static bool IsValueSafeKey(string key)
            => !string.IsNullOrEmpty(key) && ValueSafeKeys.Contains(key);

        /// <summary>Strict-tier sanitizer; callable directly regardless of the compiled tier.</summary>
        internal static string SanitizeStrict(string key, object value)
        {
            if (value == null) return Empty;
            // Booleans are checked before the key allowlist, so a bool of any key is sent
            // literally.
            if (TryGetBool(value, out var boolValue)) return "bool:" + (boolValue ? "true" : "false");
            // Loose numeric (int/long/float/double/decimal). Booleans are already handled above (TryGetBool),
            // so a bool is never misclassified as a number here.
            if (IsNumeric(value)) return Stringify(value);
            // The allowlist is checked before Stringify, so the value of a key not on the list is
            // never turned into a string.
            if (!IsValueSafeKey(key)) return Withheld; // any non-listed key: never trust the value ("<set>")
            var s = Stringify(value);
            if (string.IsNullOrEmpty(s)) return Empty;
            if (LooksLikePii(s)) return Redacted;
            // Bound the value so an over-length value does not exceed the analytics max-string rule.
            return Cap(s);
        }

        /// <summary>
        /// Bounds a property value to <see cref="CtxAnalyticsConst.MAX_LENGTH"/> characters.
        /// </summary>
        private static string Cap(string s)
            => s.Length > CtxAnalyticsConst.MAX_LENGTH ? s.Substring(0, CtxAnalyticsConst.MAX_LENGTH) : s;

        private static bool IsNumeric(object value)
            => value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint
               || value is long || value is ulong || value is float || value is double || value is decimal;

        private static bool LooksLikePii(string s)
        {
            if (s.IndexOf("://", StringComparison.Ordinal) >= 0) return true;        // URL
            // Both '@' and '.' must be present; "a@b" alone is not redacted by this rule.
            if (s.IndexOf('@') >= 0 && s.IndexOf('.') >= 0) return true;                  // email-ish
            // Any slash counts, so a value like "16/9" on an allowlisted key is redacted.
            if (s.IndexOf('\\') >= 0 || s.IndexOf('/') >= 0) return true;                 // UNC / file path / URL
            return false;
        }

        private static bool TryGetBool(object value, out bool result)
        {
            if (value is bool b) { result = b; return true; }
            if (value is string bs && bool.TryParse(bs, out var parsed)) { result = parsed; return true; }
            result = false;
            return false;
        }

        private static string Stringify(object value)
        {
            if (value is string s) return s;
            // InvariantCulture keeps 1.5 as "1.5" rather than "1,5" under any user locale.
            if (value is IFormattable f) return f.ToString(null, CultureInfo.InvariantCulture);
            // Objects that are not formattable become JSON; if serialization throws, ToString is
            // used instead.
            try { return JsonConvert.SerializeObject(value); } catch { return value.ToString() ?? string.Empty; }
        }
    }
}
