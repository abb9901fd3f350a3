/*
 * Checks the services the host hands to providers, and its reporting.
 * SettingsHelperServicesFactory holds a window title until a sink is attached, reads session
 * details from the command line, and shares the process logger and provider callbacks. The
 * telemetry tests swap in RecordingGateway after Configure and before the controller is resolved.
 * They expect a launch event at initialize and the collected changes sent as one event when the
 * telemetry service is disposed. SentryReporter must write crash reports as JSON lines under the
 * test's data folder, and only after an opt-in through an environment variable.
 */
using Newtonsoft.Json.Linq;
using Obrotro.Settings.Common.Models;
using Obrotro.Settings.Common.Models.Requests;
using Obrotro.Settings.Common.Models.System;
using Obrotro.Settings.Common.Services;
using ZaltaTor.Controllers;
using ZaltaTor.Helpers;
using ZaltaTor.Models;
using ZaltaTor.Services;
using ZaltaTor.Telemetry;
using Xunit;

namespace ZaltaTor.Tests
{
    /// <summary>Services handed to providers, usage telemetry and crash reporting.</summary>
    public class ServicesTests
    {
        [Fact]
        public void WindowTitleSetBeforeTheWindowAttachesIsApplied()
        {
            var factory = (SettingsHelperServicesFactory)TestHost.Configure("Caw").Resolve<ISettingsHelperServicesFactory>();
            var applied = new List<string>();

            // Titles set before a sink exists are held. Attaching applies only the latest one, and
            // each later title then goes straight to the sink.
            factory.SetWindowTitle("Early");
            factory.SetWindowTitle("  ");
            factory.SetWindowTitle("Latest");
            factory.AttachWindowTitleSink(applied.Add);
            factory.SetWindowTitle("After");

            Assert.Equal(new[] { "Latest", "After" }, applied);
            // GetWindowTitle gives back the last title set; with a session name, it gives the
            // fixed settings title, then " - ", then the name.
            Assert.Equal("After", SettingsHelper.GetWindowTitle(SettingsEntryPoint.Caw));
            Assert.Equal("GALRIZO Settings - Desk", SettingsHelper.GetWindowTitle(SettingsEntryPoint.Caw, "Desk"));
        }

        [Fact]
        public void ProvidersGetSessionLoggerAndCallbacksFromTheHost()
        {
            var container = TestHost.Configure("Common", "--session-id", "42", "--session-type", "desktop", "--session-name", "Desk");
            var factory = container.Resolve<ISettingsHelperServicesFactory>();

            var session = factory.GetSessionInfo();

            // "42" parses to 42u and "desktop" to SessionType.Desktop, so the type name is matched
            // regardless of case.
            Assert.Equal((42u, SessionType.Desktop, "Desk"), (session.SessionId, session.SessionType, session.SessionName));
            Assert.Same(container.Resolve<SettingsProviderCallbacks>(), factory.GetSettingsProviderCallbacks());
            // Any logger name gets the one process logger that TestHost installed.
            Assert.Same(TestHost.Log, factory.GetLogger("provider"));

            // The command line is parsed again with an id that is not a number and a type with no
            // match. The factory is then resolved from the earlier container variable and must
            // give id 0 and SessionType.Unknown.
            TestHost.Configure("Common", "--session-id", "not-a-number", "--session-type", "Kiosk");
            var unknown = container.Resolve<ISettingsHelperServicesFactory>().GetSessionInfo();
            Assert.Equal((0u, SessionType.Unknown), (unknown.SessionId, unknown.SessionType));
        }

        [Fact]
        public async Task LaunchIsSentAtInitializeAndChangesOnceAtShutdown()
        {
            var container = TestHost.Configure("DeliveryGroupRegister");
            var gateway = new RecordingGateway();
            // The recording gateway is registered after Configure and before the controller is
            // resolved.
            container.RegisterSingleton<IAnalyticsGateway>(gateway);
            var controller = container.Resolve<ISettingsController>();
            var bridge = new SettingsNativeBridge(new RecordingCalls(), controller);

            container.Resolve<ISettingsInitializationCoordinator>().Initialize(bridge, SettingsEntryPoint.DeliveryGroupRegister);
            // No page answers the handshake here, so the controller is marked initialized
            // directly.
            controller.SetInitialized(true);
            foreach (var value in new[] { "stable", "beta" })
            {
                await controller.SetSettingAsync(new SetSettingParams { SettingKey = SettingKeys.UpdateChannel, SettingValue = value });
            }
            await controller.SetSettingAsync(new SetSettingParams { SettingKey = SettingKeys.PrivacyCeip, SettingValue = true });
            // This reserved key is refused by the controller, so it must not appear among the
            // recorded changes.
            await controller.SetSettingAsync(new SetSettingParams { SettingKey = "system.x", SettingValue = 1 });
            // Only the launch event is out at this point, because changes are held. The lock
            // matches the one LogEvent takes on Events.
            lock (gateway.Events) Assert.Single(gateway.Events);

            // Disposing the telemetry service sends the held changes as a single event.
            container.Resolve<ISettingsTelemetryService>().Dispose();

            Assert.Equal(new[] { "settings_launch", "set_setting" }, gateway.Events.Select(e => e.Action));
            Assert.Equal(("windows", "DeliveryGroupRegister"),
                (gateway.Events[0].Properties["settings_platform"], gateway.Events[0].Properties["settings_entrypoint"]));
            var changes = gateway.Events[1].Properties;
            // Worked count: three accepted writes over two keys give setting_count 2.
            // update-channel keeps its last value, beta, and the bool true is recorded as
            // bool:true.
            Assert.Equal("2", changes["setting_count"]);
            Assert.Equal(new JObject { ["update-channel"] = "beta", ["privacy-ceip"] = "bool:true" }, JObject.Parse(changes["settings_changed"]), JToken.EqualityComparer);
        }

        [Fact]
        public async Task NothingIsSentWhenOptedOut()
        {
            var container = TestHost.Configure("Caw");
            // With an opted-out gateway, not even the launch event may be sent.
            var gateway = new RecordingGateway { OptedIn = false };
            container.RegisterSingleton<IAnalyticsGateway>(gateway);
            var controller = container.Resolve<ISettingsController>();

            container.Resolve<ISettingsInitializationCoordinator>().Initialize(new SettingsNativeBridge(new RecordingCalls(), controller), SettingsEntryPoint.Caw);
            controller.SetInitialized(true);
            await controller.SetSettingAsync(new SetSettingParams { SettingKey = SettingKeys.UpdateChannel, SettingValue = "beta" });
            container.Resolve<ISettingsTelemetryService>().Dispose();

            Assert.Empty(gateway.Events);
        }

        [Fact]
        public void CrashReportsOnlyAfterOptInWithTags()
        {
            TestHost.Configure("Caw");
            // The report file lives under the data folder redirected by TestHost.
            var reports = Path.Combine(TestHost.DataFolder, "ZaltaTor", "crash-reports.jsonl");

            SentryReporter.Initialize("Caw", "Windows", "1.0.0");
            // Without the opt-in variable, Initialize leaves reporting off and a captured
            // exception writes nothing.
            SentryReporter.CaptureException(new InvalidOperationException("before opt-in"), "test");
            Assert.False(File.Exists(reports));

            // The variable is set only around the second Initialize and cleared in finally, yet
            // reports are written afterwards, so the opt-in is read when Initialize runs.
            Environment.SetEnvironmentVariable("ZALTATOR_CRASH_REPORTING", "1");
            try
            {
                SentryReporter.Initialize("Caw", "Windows", "1.0.0");
            }
            finally
            {
                Environment.SetEnvironmentVariable("ZALTATOR_CRASH_REPORTING", null);
            }
            SentryReporter.AddBreadcrumb("window opened");
            SentryReporter.CaptureException(new InvalidOperationException("boom"), "DispatcherUnhandledException");

            // There must be exactly one line, so the exception captured before the opt-in was not
            // kept for later. The tags must hold the entry point and platform in lower case, the
            // version, and the context passed to CaptureException, and the breadcrumb added
            // earlier must come first.
            var report = JObject.Parse(Assert.Single(File.ReadAllLines(reports)));
            Assert.Equal("boom", (string?)report["message"]);
            Assert.Equal(new JObject
            {
                ["Component"] = "zaltator", ["EntryPoint"] = "caw", ["Platform"] = "windows",
                ["Version"] = "1.0.0", ["Context"] = "DispatcherUnhandledException"
            }, report["tags"], JToken.EqualityComparer!);
            Assert.Equal("window opened", (string?)report["breadcrumbs"]?[0]?["message"]);
        }
    }
}
