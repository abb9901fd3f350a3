/*
 * Maps DPIScalingOption values to kebab-case strings and back. Unknown enum values, unknown
 * strings and null all fall back to MatchDevice or "match-device". SettingValueConverters
 * registers this converter under the session-resolution key.
 */
using Citrix.Settings.Handlers;

namespace ZaltaTor.Storage.Converters
{
    public class DpiScalingSettingValueConverter : ISettingValueConverter<string, DPIScalingOption>
    {
        public string Convert(DPIScalingOption nativeValue)
        {
            return nativeValue switch
            {
                DPIScalingOption.MatchDevice => "match-device",
                DPIScalingOption.ScaleHighResolution => "scale-high-resolution",
                DPIScalingOption.OSScale => "os-scale",
                _ => "match-device"
            };
        }

        public DPIScalingOption ConvertBack(string webModulesValue)
        {
            // A null input stays null after ?.ToLower, matches no case and so yields MatchDevice;
            // input is lowercased first, so "OS-Scale" maps to OSScale.
            return webModulesValue?.ToLower() switch
            {
                "match-device" => DPIScalingOption.MatchDevice,
                "scale-high-resolution" => DPIScalingOption.ScaleHighResolution,
                "os-scale" => DPIScalingOption.OSScale,
                _ => DPIScalingOption.MatchDevice
            };
        }
    }
}
