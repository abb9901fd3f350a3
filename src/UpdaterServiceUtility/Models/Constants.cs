using System;
using System.Collections.Generic;
using System.IO;

namespace UpdaterServiceUtility.Models
{
    public class Constants
    {
        public const string NamedPipeServerName = @".";

        public const string CDF_COLLECTOR_DIAGNOSTIC_TOOL = "DiagnosticTools\\CdfCollector.exe";

        public const string UpdaterServiceLogFileName = "UpdaterService.log";

        public const string InstallerMutexName = @"CtxPluginInstallMutex";

        public const string UpdaterMutexName = @"ObrotroReceiverUpdater";

        public const string IcaClientRegistry = @"SOFTWARE\Obrotro\ICA Client";

        public const string ReceiverFolderName = "Receiver";

        public const string IcaClientFolderName = "ICA Client\\";

        public const string UpdaterServicePipeName = @"UpdaterServicePipe-800fad42-1d0f-4f66-8e18-8a0938cdc721";

        public const string AutoUpdateCommandLinePolicyRegistry = @"Software\Obrotro\ICA Client\AutoUpdate\Commandline Policy";

        public const string ReceiverToSspNamedPipeName = @"ReceiverToSspNamedPipe-B975DEC8-A3B8-442F-B9BF-78A827ADDAAC";

        public const string AutoUpdateUserPolicyRegistry = @"Software\Obrotro\ICA Client\AutoUpdate\User Policy";

        public const string APPPROTECTIONSRVNAME = "appprotectionsvc";

        public const string APPPROTECTIONFILEPATH = "appprotection.exe";

        public const string UpdaterExe = "ObrotroReceiverUpdater.exe";

        public const string AutoUpdateRegistryKeyPath = @"Software\Obrotro\Ica Client\AutoUpdate";

        public const string SchedulerDeferCount = "SchedulerDeferCount";

        public const string HangOnUIEventName = @"Local\UpdaterToSelfService-7FEF7431-DFD7-4723-8F9D-3CECC167D018";

        public const int UpdaterToSelfServiceEventTimeoutIntervalInMS = 60000;

        public const int NamedPipeBufferSize = 0;

        public const int UpdaterToServiceTimeoutPeriod = 5000;

        public const int ReceiverToSspTimeoutPeriod = 5000;

        /// <summary>
        /// Updater with cli argument -fromsystray. Coming due to ui trigger
        /// </summary>
        public const string CmdLineArgsFromSystray = " fromsystray";

        /// <summary>
        /// Updater with cli argument -appreceiver. Coming from timer event
        /// </summary>
        public const string CmdLineArgsPeriodicUpdateCheck = " fromappreceiver";

        public const string CmdLineArgsPluginInstall = " fromssp";

        public const string ReceiverExe = "Receiver.exe";

        public const string PrefPanelExe = "PrefPanel.exe";

        public const string AuthManSvrExe = @"AuthManSvr.exe";

        public const string PrimaryAuthModuleExe = "PrimaryAuthModule.exe";

        public const string PrimaryAuthInterfacesDll = "PrimaryAuthInterfaces.dll";

        public const string ZaltaTorExe = "ZaltaTor.exe";

        public const string EnterpriseBrowserExe = @"ObrotroEnterpriseBrowser.exe";

        public const string CmdLineArgsForRTMEUpdateInstall = "/quiet";

        public const string MsiExec = "msiexec.exe";

        public const string ExplorerProcessName = "explorer";

        public const string ObrotroReceiverUpdaterName = "ObrotroReceiverUpdater";

        public const string GalrizoInstallerExe = "cwainstaller";

        public const string SilentUpdateStatusWindowName = "SilentUpdateStatus";

        public const string DateTimeFormat = "yyyy-MM-ddTHH:mm:ss";

        public const double DefaultUpdaterCheckInterval = 24d * 3600d * 1000; // every 24 hrs

        public const uint InfiniteTimeout = 0xFFFFFFFF;

        public const uint ProcessWaitTimeout = 180000;

        public const int DefaultPollPeriod = 12 * 3600 * 1000; // Default Polling Interval in ms

        public const int DefaultPollPeriodForCanary = 6 * 3600 * 1000; // Default CanaryPolling Interval in ms

        public const string ObrotroRegistryPath = @"SOFTWARE\Obrotro";

        public const string AutoUpdateRegistryPath = @"ICA Client\AutoUpdate";

        public const string IntervalInSecForUpdateInstall = @"IntervalInSecForSilentUpdate";

        public const string PollingTimeElapsed = "PollingTimeElapsed";

        public const string SelfServiceProcessName = @"SelfService";

        public const int PollIntervalToNotifySilentAU = 5 * 60 * 1000; // Poll interval to notify silent AU

        public const string GALRIZOProductName = "Obrotro Workspace";

        public const string ObrotroBaseFolderName = "Obrotro";

        public const string ActionKey = "action";

        public const string ShutdownCmd = "shutdown";

        public const string RebootArguments = "/r /t 0";

        public const char CommaDelimiter = ',';

        public const string SelfServicePath = @"SelfServicePlugin\SelfService.exe";

        public const string SettingsCategoryPolicy = @"Software\Policies\Obrotro";

        public const string DesktopLockRegistryPath = @"Software\Obrotro\XenDesktop";

        public const string EnableDesktopLockForUser = "EnableDesktopLockForUser";

        public const string EnableDesktopLockForAllStandardUsers = "EnableDesktopLockForAllStandardUsers";

        public const string AllowDesktopLockKey = "AllowDesktopLockOnMachine";

        public const string FsoModeKey = "FSOMode";

        public const string WinLogonRegPath = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon";

        public const string ShellValue = "shell";

        public const string BackupShellValue = "CtxBackupShell";

        public const string BackupUserInitValue = "CtxBackupUserInit";

        public const string IcaClientInstallRegistryPath = @"Software\Obrotro\Install\ICA Client";

        public const string InstallFolderKey = "InstallFolder";

        public const string SelfServiceArguments = @"-showAppPicker";

        public const string ObrotroWorkspaceNotificationExe = @"ObrotroWorkspaceNotification.exe";

        public const string ExplorerExe = @"explorer.exe";

        public const string UserInitExe = @"userinit.exe";

        public const string ObrotroUserInitExe = @"ObrotroUserInit.exe";

        public const string ObrotroReceiverFolder = @"Obrotro\Receiver";

        public const string ObrotroWorkspacePluginInfoExe = @"ObrotroWorkspacePluginInfo.exe";

        public const string ObrotroWorkspaceNotificationLogFileName = @"ObrotroWorkspaceNotification.log";

        public const string ObrotroUserInitLogFileName = @"ObrotroUserInit.log";

        public const string ObrotroPluginInstallInfoJsonFileName = @"ObrotroPluginInstallInfo.json";

        public const string ToastActivatedArgument = @"-ToastActivated";

        public const string LogsFolderName = @"Logs";

        public const int REGISTER_OBSERVER = 100;

        public const int UPDATEFROMSYSTRAY = 0;

        public const int SENDMESSAGE_TIMEOUT = 1000;

        public const string RECEIVER_WINDOW_CLASS = "ReceiverMessageClass";

        public const string RECEIVER_WINDOW_MESSAGE = "ReceiverMessageWindow";

        public const string LASTDOWNLOADTIMEINMIN = "LastDownloadTimeInMin";

        public const int APPPSRVTIMEOUTINSECOND = 20;

        public const int DATAPSRVTIMEOUTINSECOND = 20;

        public const char DelimiterForAppList = ';';

        public static HashSet<string> ProcessesRunningDuringAutoUpdate = new HashSet<string> { ObrotroReceiverUpdaterName.ToLowerInvariant(), "bootstrapperhelper", "prerequisiteinstaller", GalrizoInstallerExe.ToLowerInvariant() };

        public static HashSet<string> InstallerProcesses = new HashSet<string>() { GalrizoInstallerExe.ToLowerInvariant() };

        public static HashSet<string> PossibleShellProcesses = new HashSet<string> { SelfServiceProcessName, ExplorerProcessName };

        public static HashSet<MessageType> AllowedMsgTypesForUpdaterServiceIpc = new HashSet<MessageType>
        {
            MessageType.CheckForUpdates,
            MessageType.StartAppProtectionSvc,
            MessageType.UpdateShellForDesktopLock,
            MessageType.StartDataProtectionSvc,
            MessageType.StopDataProtectionSvc,
            MessageType.InstallPlugins,
            MessageType.AdpInfoFromCeb,
            MessageType.AdpHealthCheck,
            MessageType.InstallSpecifiedPluginsOnly,
            MessageType.InstallDataProtectionDrivers,
            MessageType.LaunchCDFCollector,
            MessageType.StopCDFCollector,
            MessageType.RepairAuthManagerCOMRegistration
        };

        public static Dictionary<string, string> AutoUpdateBinaries = new Dictionary<string, string>()
        {
            // ObrotroReceiverUpdater binaries
            { UpdaterExe, UpdaterExe },
            { "ObrotroReceiverUpdater.dll", "ObrotroReceiverUpdater.dll" },
            { "ObrotroReceiverUpdaterHelper.dll", "ObrotroReceiverUpdaterHelper.dll" },
            { "ObrotroReceiverUpdater.runtimeconfig.json", "ObrotroReceiverUpdater.runtimeconfig.json" },
            { "ObrotroReceiverUpdater_UI.dll", "ObrotroReceiverUpdater_UI.dll" },
            { "UpdaterServiceUtility.dll", "UpdaterServiceUtility.dll" },
            // ObrotroReceiverUpdater Resource dlls
            { @"de\ObrotroReceiverUpdater_UI.resources.dll", @"de\ObrotroReceiverUpdater_UI.resources.dll" },
            { @"es\ObrotroReceiverUpdater_UI.resources.dll", @"es\ObrotroReceiverUpdater_UI.resources.dll" },
            { @"fr\ObrotroReceiverUpdater_UI.resources.dll", @"fr\ObrotroReceiverUpdater_UI.resources.dll" },
            { @"it\ObrotroReceiverUpdater_UI.resources.dll", @"it\ObrotroReceiverUpdater_UI.resources.dll" },
            { @"ja\ObrotroReceiverUpdater_UI.resources.dll", @"ja\ObrotroReceiverUpdater_UI.resources.dll" },
            { @"ko\ObrotroReceiverUpdater_UI.resources.dll", @"ko\ObrotroReceiverUpdater_UI.resources.dll" },
            { @"ru\ObrotroReceiverUpdater_UI.resources.dll", @"ru\ObrotroReceiverUpdater_UI.resources.dll" },
            { @"pt-BR\ObrotroReceiverUpdater_UI.resources.dll", @"pt-BR\ObrotroReceiverUpdater_UI.resources.dll" },
            { @"zh-CN\ObrotroReceiverUpdater_UI.resources.dll", @"zh-CN\ObrotroReceiverUpdater_UI.resources.dll"
},
            { @"zh-TW\ObrotroReceiverUpdater_UI.resources.dll", @"zh-TW\ObrotroReceiverUpdater_UI.resources.dll" },
            { @"nl\ObrotroReceiverUpdater_UI.resources.dll", @"nl\ObrotroReceiverUpdater_UI.resources.dll" },
            // AutoUpdateUtilities binaries
            { "ObrotroBrandingHelper.dll", "ObrotroBrandingHelper.dll" },
            { "UtilityDotNet.dll", "UtilityDotNet.dll" },
            { "Ijwhost.dll", "Ijwhost.dll" },
            { "libctxgacsWinCLI.dll", "libctxgacsWinCLI.dll" },
            { "GacsClientService.Net.dll", "GacsClientService.Net.dll" },
            { "GalrizoWindowsCommonLogger.dll", "GalrizoWindowsCommonLogger.dll" },
            { "Newtonsoft.Json.dll", "Newtonsoft.Json.dll" }
        };

        /// <summary>
        /// AutoUpdate binaries coming from current installation
        /// (these binaries are installed using wtih DesktopPackaging)
        /// </summary>
        public static Dictionary<string, string> AutoUpdateOptionalBinaries = new Dictionary<string, string>()
        {
            // This dictionary maps source and destination file paths
            // Source file path should be relative to Receiver Folder
            // Destination filepath should be relative to Temp Folder
            // C++ binaries
            { $"{ProcessArchitecture()}\\SettingsInterface.dll", "SettingsInterface.dll" },
            { $"{ProcessArchitecture()}\\cpprest143_2_10.dll", "cpprest143_2_10.dll" },
            { "..\\cck.dll", "cck.dll" },
            { "..\\fips.dll", "fips.dll" }
        };

        public static string DownloadedBinariesFolder = "ObrotroReceiver";

        public static readonly List<string> GALRIZOProcessList = new()
        {
           "SelfService", "SelfServicePlugin",
           "WebHelper", // DaaS diff
           "concentr", "PrefPanel", // UX processes
           "wfica32"
        };

        public static string UserInitExePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), UserInitExe);

        public static Dictionary<string, string> defaultWin32Window = new()
        {
            { "ReceiverMessageClass", "ReceiverMessageWindow" }
        };

        #region App Protection

        public const string ZTNARegPath = @"SOFTWARE\Obrotro\Secure Access Client";

        public const string EPARegPath = @"SOFTWARE\Obrotro\Secure Access Client";

        public const string GacsRegPath = @"SOFTWARE\Obrotro\GlobalAppConfig";

        public const string GacsStagingValueName = "EnableAppConfigStagingEnv";

        /// <summary>
        /// Used in ZTNA dll loader to block the presence of standard ZTNA client.
        /// </summary>
        public const string DisableIconHideValue = "DisableIconHide";

        public const string EPAInstallKey = "InstallDir";

        public const string ZTNAInstallKey = "InstallDir";

        #endregion App Protection

        #region Data Protection

        public const string DATAPROTECTIONSRVNAME = "CtxPkm";

        public const string DATAPROTECTIONPOLICYSRVNAME = "CtxAdpPolicy";

        public const string DATAPROTECTIONFILEPATH = "CtxPkm.exe";
        #endregion Data Protection

        public static readonly string[] schedulerTimeFormat = new string[] { "HH", "HH:mm", "HH:mm:ss", "H:m", "HH:m", "H:mm" };

        public const string VcRedistRenameFilePrefix = "ctx_delete_";

        public static readonly List<string> VcRedistBinariesWatchList = new() {
            "msvcp140.dll",
            "vcruntime140.dll",
            "api-ms-win-core*.dll",
            "api-ms-win-crt*.dll",
            "ucrtbase.dll"
        };

        public static readonly List<string> VcRedistBinariesForDeletion = new() {
            "*msvcp140.dll",
            "*vcruntime140.dll",
            "*api-ms-win-core*.dll",
            "*api-ms-win-crt*.dll",
            "*ucrtbase.dll"
        };

        private static string ProcessArchitecture()
        {
            string ProcessArchitecture = "x86";
#if NET
            if (System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture == System.Runtime.InteropServices.Architecture.X64)
            {
                ProcessArchitecture = "x64";
            }
            else if (System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture == System.Runtime.InteropServices.Architecture.Arm64)
            {
                ProcessArchitecture = "ARM64";
            }
#endif
            return ProcessArchitecture;
        }
    }
}
