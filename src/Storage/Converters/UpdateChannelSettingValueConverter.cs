/*
 * Maps integer update channels to names: 2 is beta, 3 dev, 4 canary, and anything else is release.
 * ConvertBack turns unknown names into 1, so a native 0 round-trips to 1.
 */
using System;

namespace ZaltaTor.Storage.Converters
{
    public class UpdateChannelSettingValueConverter : ISettingValueConverter<string, int>
    {
        public string Convert(int nativeValue)
        {
            return nativeValue switch
            {
                2 => "beta",
                3 => "dev",
                4 => "canary",
                _ => "release"
            };
        }

        public int ConvertBack(string webModulesValue)
        {
            // ToLowerInvariant gives the same lowercasing under every culture, so "BETA" always
            // maps to 2.
            return webModulesValue?.ToLowerInvariant() switch
            {
                "beta" => 2,
                "dev" => 3,
                "canary" => 4,
                _ => 1
            };
        }
    }
}
