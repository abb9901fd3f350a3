/*
 * Builds the dependency graph for the settings host. ConfigureServices takes the entry point
 * chosen on the command line and the loaded AppConfig, and registers services with the container,
 * mostly as singletons built by lambdas that resolve their own dependencies from the same
 * container. The entry point's name selects which provider assemblies are loaded and wrapped in
 * one composite provider, which the controller then uses. The controller, path configuration,
 * initialization coordinator, callbacks and environment are all handed to each web view host.
 * SettingsPathConfiguration carries the chosen HTML path and rejects null.
 */
using UtilityDotNet;
using ZaltaTor.Controllers;
using ZaltaTor.Helpers;
using ZaltaTor.LogService;
using ZaltaTor.Services;
using ZaltaTor.Bridge;
using ZaltaTor.Telemetry;

namespace ZaltaTor.Configuration
{
    public static class ServiceConfiguration
    {
        public static void ConfigureServices(ServiceContainer container, Obrotro.Settings.Common.Models.SettingsEntryPoint entryPoint, AppConfig appConfig)
        {
            // Register AppConfig as a singleton
            container.RegisterSingleton<AppConfig>(appConfig);

            // Path configuration
            container.RegisterSingleton<SettingsPathConfiguration>(() =>
            {
                string settingsHtmlPath;
                // With the local flag set, the configured path is used as given. A missing value
                // arrives here as an empty string, because AppConfig maps null to string.Empty.
                if (appConfig.UseLocalSettingsHtml)
                {
                    settingsHtmlPath = appConfig.SettingsHtmlPath;
                }
                else
                {
                    var helper = new GALRIZOHelper();
                    var installPath = helper.GetReceiverInstallPath();
                    // Otherwise the page is taken from the folder the helper reports as the
                    // install path, at WebModules\Settings\settings.html below it.
                    settingsHtmlPath = Path.Combine(installPath, "WebModules\\Settings\\settings.html");
                }
                // The log records which page source was chosen, local or installed.
                Logger.Instance.Info("Using settings HTML path: " + settingsHtmlPath);
                return new SettingsPathConfiguration(settingsHtmlPath);
            });

            // Settings provider callbacks
            container.RegisterSingleton<SettingsProviderCallbacks>(new SettingsProviderCallbacks());
            // The same callbacks instance is also exposed through its interface.
            container.RegisterSingleton<Obrotro.Settings.Common.Services.ISettingsProviderCallbacks>(
                container.Resolve<SettingsProviderCallbacks>());

            container.RegisterSingleton<Obrotro.Settings.Common.Services.ISettingsHelperServicesFactory>(() =>
            {
                return new SettingsHelperServicesFactory();
            });

            // Settings provider - a composite of the providers configured for the entry point.
            container.RegisterSingleton<Obrotro.Settings.Common.SettingsProvider.ISettingsProvider>(() =>
            {
                // Each entry point is configured with its own ordered, explicit list of
                // providers in appsettings.json.
                var providerConfigs = appConfig.GetProvidersForEntryPoint(entryPoint.ToString());

                // The lookup uses the enum constant's name as the key, so the entry point Common
                // needs an EntryPointProviders key "Common". A missing key, or no
                // EntryPointProviders section at all, gives an empty list. That case throws here
                // instead of building a composite with nothing in it.
                if (providerConfigs.Count == 0)
                {
                    throw new InvalidOperationException(
                        $"No provider configurations found for entry point '{entryPoint}'. " +
                        "Add at least one ProviderConfig entry under EntryPointProviders in appsettings.json.");
                }

                Logger.Instance.Info($"Loading {providerConfigs.Count} configured provider(s) for entry point '{entryPoint}'");

                var factory = container.Resolve<Obrotro.Settings.Common.Services.ISettingsHelperServicesFactory>();
                // The loader's result is checked separately below. This way a missing
                // configuration and configured assemblies that yielded no provider raise different
                // exceptions with different advice.
                var providers = SettingsProviderLoader.Load(providerConfigs, factory);

                if (providers.Count == 0)
                {
                    throw new InvalidOperationException(
                        $"No ISettingsProvider implementations could be activated for entry point '{entryPoint}'. " +
                        "Verify the Name and ProbePath values in EntryPointProviders in appsettings.json.");
                }

                Logger.Instance.Info($"Loaded {providers.Count} settings provider(s) for entry point '{entryPoint}'");
                // The composite gets the providers in the order the loader returned them.
                return new CompositeSettingsProvider(providers);
            });

            // Usage analytics
            container.RegisterSingleton<IAnalyticsGateway>(() => new CtxAnalyticsGateway());
            // Telemetry is built from the shared helper and analytics gateway. This one instance
            // is then given to both the controller and the initialization coordinator.
            container.RegisterSingleton<ISettingsTelemetryService>(() =>
                new GaSettingsTelemetryService(container.Resolve<ISettingsHelper>(), container.Resolve<IAnalyticsGateway>()));

            // Controllers
            container.RegisterSingleton<ISettingsController>(() =>
            {
                // The controller works against the composite provider built above, not against any
                // single configured provider.
                var settingsProvider = container.Resolve<Obrotro.Settings.Common.SettingsProvider.ISettingsProvider>();
                var telemetry = container.Resolve<ISettingsTelemetryService>();
                return new SettingsController(settingsProvider, telemetry);
            });

            // Helpers
            container.RegisterSingleton<SettingsHelper>(() =>
            {
                // The helper gets the AppConfig instance registered at the top of this method.
                return new SettingsHelper(container.Resolve<AppConfig>());
            });
            // The interface registration resolves the concrete singleton, so requests for
            // ISettingsHelper and for SettingsHelper share one object.
            container.RegisterSingleton<ISettingsHelper>(() => container.Resolve<SettingsHelper>());

            container.RegisterSingleton<ISettingsEnvironment>(() =>
            {
                return new SettingsEnvironment();
            });

            container.RegisterSingleton<ISettingsInitializationCoordinator>(() =>
            {
                var settingsHelper = container.Resolve<ISettingsHelper>();
                var environment = container.Resolve<ISettingsEnvironment>();
                return new SettingsInitializationCoordinator(settingsHelper, environment, container.Resolve<ISettingsTelemetryService>());
            });

            // Web view host
            container.RegisterTransient<ISettingsWebViewHost>(() =>
            {
                // The host is transient, so each resolve creates a new SettingsWebViewHost. Every
                // dependency it pulls here is registered as a singleton, so those dependencies are
                // shared across hosts.
                var settingsController = container.Resolve<ISettingsController>();
                var pathConfig = container.Resolve<SettingsPathConfiguration>();
                var initCoordinator = container.Resolve<ISettingsInitializationCoordinator>();
                var callbacks = container.Resolve<SettingsProviderCallbacks>();
                var environment = container.Resolve<ISettingsEnvironment>();

                return new SettingsWebViewHost(
                    settingsController,
                    pathConfig,
                    initCoordinator,
                    callbacks,
                    environment);
            });
        }
    }

    /// <summary>
    /// Configuration for settings HTML paths.
    /// </summary>
    public class SettingsPathConfiguration
    {
        /// <summary>
        /// Path to the settings.html file.
        /// </summary>
        public string SettingsHtmlPath { get; }

        /// <summary>
        /// Creates a new instance of SettingsPathConfiguration.
        /// </summary>
        /// <param name="settingsHtmlPath">Path to the settings HTML file</param>
        public SettingsPathConfiguration(string settingsHtmlPath)
        {
            // A null path throws ArgumentNullException; an empty string is accepted.
            SettingsHtmlPath = settingsHtmlPath ?? throw new ArgumentNullException(nameof(settingsHtmlPath));
        }
    }
}
