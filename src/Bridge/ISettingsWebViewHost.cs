using System;
using System.Threading.Tasks;
using Obrotro.Settings.Common.Models;
using Microsoft.Web.WebView2.Wpf;

namespace ZaltaTor.Bridge;

/// <summary>
/// Hosts the settings WebView2 and its native bridge.
/// </summary>
public interface ISettingsWebViewHost : IDisposable
{
    /// <summary>Raised after a fatal setup error.</summary>
    event Action? FatalErrorOccurred;

    /// <summary>Initializes the WebView2 control and navigates to the settings page.</summary>
    Task InitializeAsync(WebView2 webView, SettingsEntryPoint entryPoint);
}
