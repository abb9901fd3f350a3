using Obrotro.Settings.Common.Logging;
using Obrotro.Settings.Common.Models.System;

namespace Obrotro.Settings.Common.Services
{
    /// <summary>
    /// Services the host hands to each settings provider it loads.
    /// </summary>
    public interface ISettingsHelperServicesFactory
    {
        /// <summary>Sets the settings window title.</summary>
        void SetWindowTitle(string title);

        /// <summary>Creates a service that shows folder, open and save dialogs owned by the settings window.</summary>
        IUIDialogService CreateUIDialogService();

        /// <summary>Gets the host's logger.</summary>
        ILogger GetLogger(string loggerName);

        /// <summary>Gets the session the settings window was opened for.</summary>
        SessionInfo GetSessionInfo();

        /// <summary>Gets the callbacks through which a provider asks the page to re-read a setting.</summary>
        ISettingsProviderCallbacks? GetSettingsProviderCallbacks();
    }
}
