using Obrotro.Settings.Common.Logging;
using Obrotro.Settings.Common.Services;
using ZaltaTor.Bridge;
using ZaltaTor.LogService;

namespace ZaltaTor
{
    /// <summary>
    /// ZaltaTor-side implementation of ISettingsProviderCallbacks.
    /// </summary>
    public class SettingsProviderCallbacks : ISettingsProviderCallbacks
    {
        /// <summary>
        /// The field is volatile so a bridge set on one thread is visible to RefreshSetting on
        /// another without a lock.
        /// </summary>
        private volatile ISettingsNativeBridge? _nativeBridge;

        /// <summary>
        /// Sets the native bridge used to forward refresh requests.
        /// </summary>
        public void SetBridge(ISettingsNativeBridge nativeBridge)
        {
            _nativeBridge = nativeBridge ?? throw new System.ArgumentNullException(nameof(nativeBridge));
            Logger.Instance.Info("SettingsProviderCallbacks: native bridge set.");
        }

        /// <summary>
        /// Forwards a refresh request to the WebView2 UI via the native bridge.
        /// If the bridge is not yet ready the request is logged and dropped.
        /// </summary>
        public void RefreshSetting(string settingKey)
        {
            // Copying to a local means the null check and the call use the same reference, even if
            // SetBridge runs in between.
            var bridge = _nativeBridge;
            if (bridge == null)
            {
                Logger.Instance.Warning($"SettingsProviderCallbacks: RefreshSetting('{settingKey}') called before native bridge is ready — ignored.");
                return;
            }
            bridge.refreshSetting(settingKey);
        }
    }
}
