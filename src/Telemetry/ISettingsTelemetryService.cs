using System;

namespace ZaltaTor.Telemetry;

/// <summary>
/// These strings are the names the analytics backend receives, so changing one breaks any reports
/// keyed on the old name.
/// </summary>
internal static class SettingsTelemetryConstants
{
    /// <summary>Analytics category label for settings telemetry.</summary>
    public const string Category = "galrizo_settings";

    /// <summary>Analytics action when settings launches.</summary>
    public const string ActionSettingsLaunch = "settings_launch";

    /// <summary>Analytics action when settings are altered.</summary>
    public const string ActionSetSetting = "set_setting";

    /// <summary>Custom dimension: current platform.</summary>
    public const string DimensionPlatform = "settings_platform";

    /// <summary>Custom dimension: how settings was started.</summary>
    public const string DimensionEntryPoint = "settings_entrypoint";

    /// <summary>Custom dimension: setting count.</summary>
    public const string DimensionSettingCount = "setting_count";

    /// <summary>Custom dimension: settings changed.</summary>
    public const string DimensionSettingsChanged = "settings_changed";

    /// <summary>Default sampling rate passed to analytics events.</summary>
    public const int SamplingRate = 1;
}

public interface ISettingsTelemetryService : IDisposable
{
    void EnsureInitialized(string platform, string entryPoint);

    void TrackLaunch();

    void TrackSetSetting(string settingKey, object? settingValue);
}
