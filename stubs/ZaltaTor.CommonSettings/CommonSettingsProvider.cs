// Stand-in for the settings provider plug-in that the client installs; the real one is not
// available here. It owns the keys of ZaltaTor.Models.SettingKeys and keeps their values in memory
// for the life of the process: every value is unset (null) until it is set.
using System.Collections.Concurrent;
using System.Reflection;
using Obrotro.Settings.Common.Logging;
using Obrotro.Settings.Common.Models.Responses;
using Obrotro.Settings.Common.Services;
using Obrotro.Settings.Common.SettingsProvider;
using ZaltaTor.Models;

namespace ZaltaTor.CommonSettings
{
    public sealed class CommonSettingsProvider : ISettingsProvider
    {
        private static readonly HashSet<string> OwnedKeys = typeof(SettingKeys)
            .GetFields(BindingFlags.Public | BindingFlags.Static)
            .Where(field => field.IsLiteral && field.FieldType == typeof(string))
            .Select(field => (string)field.GetRawConstantValue()!)
            .ToHashSet(StringComparer.Ordinal);

        private readonly ConcurrentDictionary<string, object?> _values = new ConcurrentDictionary<string, object?>(StringComparer.Ordinal);
        private readonly ILogger _logger;

        public CommonSettingsProvider(ISettingsHelperServicesFactory servicesFactory)
        {
            if (servicesFactory == null) throw new ArgumentNullException(nameof(servicesFactory));
            _logger = servicesFactory.GetLogger(nameof(CommonSettingsProvider));
        }

        public SettingResponse GetSetting(string key)
        {
            if (!SupportsSetting(key)) return NotOwned(key);
            _values.TryGetValue(key, out var value);
            return new SettingResponse { Status = 0, Data = new SettingData { SettingKey = key, SettingValue = value } };
        }

        public SettingResponse SetSetting(string key, object value)
        {
            if (!SupportsSetting(key)) return NotOwned(key);
            _values[key] = value;
            _logger.Info($"CommonSettingsProvider: stored '{key}'");
            return new SettingResponse { Status = 0, Data = new SettingData { SettingKey = key, SettingValue = value } };
        }

        public bool SupportsSetting(string key) => key != null && OwnedKeys.Contains(key);

        public IEnumerable<string> GetSupportedSettingKeys() => OwnedKeys;

        private static SettingResponse NotOwned(string key)
            => new SettingResponse { Status = 1, Message = $"Setting '{key}' is not owned by CommonSettingsProvider" };
    }
}
