using Obrotro.Settings.Common.Models;
using ZaltaTor.Bridge;

namespace ZaltaTor.Services;

/// <summary>
/// Orchestrates Settings SDK <c>initialize</c> once per settings process and waiting state until complete.
/// </summary>
public interface ISettingsInitializationCoordinator
{
    /// <summary>
    /// Starts settings initialization and reports completion through the bridge.
    /// </summary>
    /// <param name="bridge">Native bridge (for completion callback).</param>
    /// <param name="entryPoint">CLI entry point metadata.</param>
    void Initialize(
        ISettingsNativeBridge bridge,
        SettingsEntryPoint entryPoint);
}
