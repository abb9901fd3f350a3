using System;
using System.Linq;

namespace ZaltaTor.Storage.Converters
{
    /// <summary>
    /// Base interface for all setting value converters between Web Modules format and Native AOT storage format
    /// </summary>
    /// <typeparam name="TWebModules">Type of value stored in Web Modules storage (e.g., string)</typeparam>
    /// <typeparam name="TNative">Type of value returned by Native AOT (e.g., int, bool, DPIScalingOption)</typeparam>
    public interface ISettingValueConverter<TWebModules, TNative>
    {
        /// <summary>
        /// Convert from Native AOT value to Web Modules value
        /// </summary>
        TWebModules Convert(TNative nativeValue);

        /// <summary>
        /// Convert from Web Modules value to Native AOT value
        /// </summary>
        TNative ConvertBack(TWebModules webModulesValue);
    }
}
