using Obrotro.Settings.Common.Models.System;

namespace ZaltaTor.Helpers;

/// <summary>
/// Interface for settings helper operations providing platform and application information
/// </summary>
public interface ISettingsHelper
{
    /// <summary>
    /// Gets the current platform
    /// </summary>
    /// <returns>Platform string constant</returns>
    string GetPlatform();

    /// <summary>
    /// Gets the current system information
    /// </summary>
    /// <returns>SystemInfo object with platform and architecture information</returns>
    SystemInfo GetSystemInfo();

    /// <summary>
    /// Gets the application version
    /// </summary>
    /// <returns>Application version string</returns>
    string GetAppVersion();

    /// <summary>
    /// Gets the instance ID
    /// </summary>
    /// <returns>Instance ID string</returns>
    string GetInstanceId();
}
