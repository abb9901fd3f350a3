using System.IO;
using System.Diagnostics;
using Obrotro.Settings.Common.Models;
using Obrotro.Settings.Common.Models.System;
using ZaltaTor.Configuration;
using ZaltaTor.LogService;

namespace ZaltaTor.Helpers;

/// <summary>
/// Platform and application information, read from this assembly's own version, and the
/// settings window title.
/// </summary>
public class SettingsHelper : ISettingsHelper
{
    private const string DefaultWindowTitle = "GALRIZO Settings";

    private static readonly object _titleLock = new object();
    private static string? _lastWindowTitle;

    private readonly object _instanceIdLock = new object();
    private string? _instanceId;

    public SettingsHelper(AppConfig appConfig)
    {
        if (appConfig == null) throw new ArgumentNullException(nameof(appConfig));
    }

    /// <summary>
    /// The window title: the default title with " - sessionName" when a session name is given,
    /// otherwise the last title set through <see cref="SetWindowTitle"/>, or the default title.
    /// </summary>
    public static string GetWindowTitle(SettingsEntryPoint entryPoint, string? sessionName = null)
    {
        if (!string.IsNullOrWhiteSpace(sessionName))
        {
            return $"{DefaultWindowTitle} - {sessionName}";
        }
        lock (_titleLock)
        {
            return _lastWindowTitle ?? DefaultWindowTitle;
        }
    }

    /// <summary>Remembers the title last set on the window.</summary>
    public static void SetWindowTitle(string title)
    {
        lock (_titleLock)
        {
            _lastWindowTitle = title;
        }
    }

    public string GetPlatform() => "Windows";

    /// <summary>
    /// Only the version is stated by the assembly; release, year and third-party notices URL stay
    /// empty.
    /// </summary>
    public SystemInfo GetSystemInfo()
    {
        return new SystemInfo { Version = GetAppVersion() };
    }

    /// <summary>
    /// The assembly's product (informational) version without its source-revision suffix. It is
    /// read from the file's version resource: reflecting over the assembly's attributes would load
    /// the WPF assemblies that some of them come from.
    /// </summary>
    public string GetAppVersion()
    {
        var assembly = typeof(SettingsHelper).Assembly;
        var productVersion = string.IsNullOrEmpty(assembly.Location)
            ? null
            : FileVersionInfo.GetVersionInfo(assembly.Location).ProductVersion;
        if (!string.IsNullOrEmpty(productVersion))
        {
            return productVersion.Split('+')[0];
        }
        return assembly.GetName().Version?.ToString() ?? string.Empty;
    }

    /// <summary>
    /// A GUID made on first use and kept in ZaltaTor\instance-id under local application data, so
    /// it stays the same across runs.
    /// </summary>
    public string GetInstanceId()
    {
        lock (_instanceIdLock)
        {
            if (_instanceId != null) return _instanceId;

            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZaltaTor");
            var path = Path.Combine(folder, "instance-id");
            try
            {
                if (File.Exists(path) && Guid.TryParse(File.ReadAllText(path).Trim(), out var stored))
                {
                    return _instanceId = stored.ToString();
                }
                _instanceId = Guid.NewGuid().ToString();
                Directory.CreateDirectory(folder);
                File.WriteAllText(path, _instanceId);
            }
            catch (Exception ex)
            {
                // The id still holds for this run when the file cannot be read or written.
                Logger.Instance.Warning($"Could not keep the instance id in '{path}': {ex.Message}");
                _instanceId ??= Guid.NewGuid().ToString();
            }
            return _instanceId;
        }
    }
}
