using System.IO;
using Microsoft.Web.WebView2.Core;

namespace ZaltaTor
{
    /// <summary>
    /// Creates the WebView2 environment once per process and hands the same one to every caller.
    /// Its user data lives under local application data, not beside the program.
    /// </summary>
    public static class WebView2EnvironmentWarmer
    {
        private static readonly object _lock = new object();
        private static Task<CoreWebView2Environment>? _environment;

        public static Task<CoreWebView2Environment> GetAsync()
        {
            lock (_lock)
            {
                if (_environment == null)
                {
                    var userDataFolder = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZaltaTor", "WebView2");
                    _environment = CoreWebView2Environment.CreateAsync(null, userDataFolder);
                }
                return _environment;
            }
        }
    }
}
