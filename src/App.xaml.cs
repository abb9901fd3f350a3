/*
 * Reads the command line once and feeds what it holds to the logger, the single-instance check,
 * crash reporting, the service setup and the settings window, in that order. A second instance
 * stops before crash reporting or services are set up. At exit, the telemetry shutdown is guarded,
 * so a failure there still lets crash reports be flushed and the instance lock be released.
 */
using System.Windows;
using System.Windows.Threading;
using ZaltaTor.Configuration;
using ZaltaTor.Helpers;
using ZaltaTor.LogService;
using ZaltaTor.Services;
using ZaltaTor.Telemetry;

namespace ZaltaTor
{
    /// <summary>
    /// The start: command line, logging, one instance per entry point and session, crash reporting,
    /// services, then the settings window. At exit the telemetry batch, crash reports and the
    /// instance lock are let go.
    /// </summary>
    public partial class App : Application
    {
        private SingleInstanceManager? _instanceManager;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var commandLine = CommandLineParser.Parse(e.Args);

            var environment = new SettingsEnvironment();
            // The logger is set first, so every later step can log; ZALTATOR_VERBOSE decides the
            // flag passed here.
            Logger.SetInstance(new FilteringLogger(new Log4NetLogger("ZaltaTor"), environment.IsVerboseTracingEnabled()));
            Logger.Instance.Info($"ZaltaTor starting: entry point {commandLine.EntryPoint}, session '{commandLine.SessionId}'");
            foreach (var warning in commandLine.Warnings)
            {
                Logger.Instance.Warning("Command line: " + warning);
            }

            // Handlers are hooked before the instance check, so failures from there on are logged.
            DispatcherUnhandledException += OnDispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += OnDomainUnhandledException;

            _instanceManager = new SingleInstanceManager(commandLine.EntryPoint, commandLine.SessionId);
            if (!_instanceManager.IsFirstInstance())
            {
                Logger.Instance.Info($"Another {commandLine.EntryPoint} settings window is open; activating it and exiting.");
                _instanceManager.ActivateExistingInstance();
                // Shutdown does not end this method, so the return keeps a second window from
                // being created.
                Shutdown();
                return;
            }

            var appConfig = new AppConfig();
            var settingsHelper = new SettingsHelper(appConfig);
            SentryReporter.Initialize(commandLine.EntryPoint.ToString(), settingsHelper.GetPlatform(), settingsHelper.GetAppVersion());

            ServiceConfiguration.ConfigureServices(ServiceContainer.Instance, commandLine.EntryPoint, appConfig);

            new MainWindow(commandLine.EntryPoint, commandLine.ParentHwnd, commandLine.SessionName).Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // A second instance reaches here without services, so TryResolve may return null and
            // the call is skipped.
            try
            {
                // Disposing the telemetry service sends the coalesced set_setting batch.
                ServiceContainer.Instance.TryResolve<ISettingsTelemetryService>()?.Dispose();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error($"Telemetry shutdown failed: {ex.Message}", ex);
            }
            SentryReporter.Flush();
            _instanceManager?.Dispose();
            Logger.Instance.Info($"ZaltaTor exiting with code {e.ApplicationExitCode}");
            base.OnExit(e);
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Logger.Instance.Error($"Unhandled UI exception: {e.Exception.Message}", e.Exception);
            // Handled stays false, so the exception still ends the process after it is logged and
            // reported.
            SentryReporter.CaptureException(e.Exception, "DispatcherUnhandledException");
        }

        private void OnDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed object; anything that is not an Exception is neither logged
            // nor reported.
            if (e.ExceptionObject is Exception ex)
            {
                Logger.Instance.Error($"Unhandled exception: {ex.Message}", ex);
                SentryReporter.CaptureException(ex, "AppDomainUnhandledException");
            }
        }
    }
}
