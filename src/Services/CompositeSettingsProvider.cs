#if !HOST_SETTINGS_IN_APP
using System.Collections.Generic;
using System.Linq;
using Obrotro.Settings.Common.Models.Responses;
using Obrotro.Settings.Common.SettingsProvider;

namespace ZaltaTor.Services
{
    /// <summary>
    /// Routes setting calls to the correct provider based on setting key ownership.
    /// Each provider declares which setting keys it supports via SupportsSetting().
    /// </summary>
    public sealed class CompositeSettingsProvider : ISettingsProvider
    {
        private readonly IReadOnlyList<ISettingsProvider> _providers;

        public CompositeSettingsProvider(IReadOnlyList<ISettingsProvider> providers)
        {
            _providers = providers;
        }

        public SettingResponse GetSetting(string key)
        {
            foreach (var provider in _providers)
            {
                if (provider.SupportsSetting(key)) return provider.GetSetting(key);
            }
            LogService.Logger.Instance.Warning($"CompositeSettingsProvider: no provider owns setting '{key}'");
            return new SettingResponse { Status = 1, Message = $"Setting '{key}' not found in any loaded provider", Data = null };
        }

        public SettingResponse SetSetting(string key, object value)
        {
            foreach (var provider in _providers)
            {
                if (provider.SupportsSetting(key)) return provider.SetSetting(key, value);
            }
            LogService.Logger.Instance.Warning($"CompositeSettingsProvider: no provider owns setting '{key}' during set");
            return new SettingResponse { Status = 1, Message = $"Setting '{key}' not found in any loaded provider", Data = null };
        }

        public bool HasSetting(string key) => _providers.Any(p => p.SupportsSetting(key));

        public bool SupportsSetting(string key) => _providers.Any(p => p.SupportsSetting(key));

        public IEnumerable<string> GetSupportedSettingKeys() => _providers.SelectMany(p => p.GetSupportedSettingKeys()).Distinct();
    }
}
#endif
