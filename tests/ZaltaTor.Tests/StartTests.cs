/*
 * Covers the start of the program. The tests parse the command line into an entry point and
 * options, and load the provider plug-in for each entry point from the shipped configuration. They
 * also check that missing probe folders are skipped, that only one instance runs per entry point
 * and session, and that debug lines are dropped unless verbose logging is on. Most tests call
 * TestHost.Configure first so that the logger and service container are fresh.
 */
using Obrotro.Settings.Common.Logging;
using Obrotro.Settings.Common.Models;
using Obrotro.Settings.Common.Models.Requests;
using Obrotro.Settings.Common.Services;
using Obrotro.Settings.Common.SettingsProvider;
using ZaltaTor.Configuration;
using ZaltaTor.Controllers;
using ZaltaTor.LogService;
using ZaltaTor.Models;
using ZaltaTor.Services;
using Xunit;

namespace ZaltaTor.Tests
{
    /// <summary>The start, provider loading and logging.</summary>
    public class StartTests
    {
        [Fact]
        public void CommandLineGivesEntryPointAndOptions()
        {
            TestHost.Configure();
            // The first argument names the entry point and each option takes the next argument; an
            // unknown option is kept only as a warning that names it.
            var parsed = CommandLineParser.Parse(new[]
            {
                "DeliveryGroupRegister", "--parent", "0x1A2B", "--session-name", "Desk 1", "--session-id", "7",
                "--session-type", "Desktop", "--category", "privacy", "--bogus", "x"
            });

            // Parse also stores its result as CommandLineParser.Current.
            Assert.Same(parsed, CommandLineParser.Current);
            Assert.Equal(SettingsEntryPoint.DeliveryGroupRegister, parsed.EntryPoint);
            // The parent handle is given in hexadecimal: 0x1A2B is 6699.
            Assert.Equal(new IntPtr(0x1A2B), parsed.ParentHwnd);
            Assert.Equal(("Desk 1", "7", "Desktop", "privacy"), (parsed.SessionName, parsed.SessionId, parsed.SessionType, parsed.SelectedCategory));
            Assert.Contains(parsed.Warnings, w => w.Contains("--bogus"));
        }

        [Fact]
        public void UnknownEntryPointOrBadHandleFallsBack()
        {
            // An unknown entry point and an unparsable handle each add one warning, two in all,
            // and fall back to Caw and IntPtr.Zero.
            var parsed = CommandLineParser.Parse(new[] { "Nowhere", "--parent", "not-a-handle" });

            Assert.Equal(SettingsEntryPoint.Caw, parsed.EntryPoint);
            Assert.Equal(IntPtr.Zero, parsed.ParentHwnd);
            Assert.Equal(2, parsed.Warnings.Count);
            // A bare number must also give Caw.
            Assert.Equal(SettingsEntryPoint.Caw, CommandLineParser.Parse(new[] { "1" }).EntryPoint);
        }

        [Fact]
        public async Task EachEntryPointLoadsTheProviderPlugin()
        {
            // Each name of the enum gets a fresh container, and each must load the CommonSettings
            // provider stub.
            foreach (var entryPoint in Enum.GetNames<SettingsEntryPoint>())
            {
                var container = TestHost.Configure(entryPoint);
                var provider = container.Resolve<ISettingsProvider>();
                var controller = container.Resolve<ISettingsController>();
                controller.SetInitialized(true);

                Assert.True(provider.SupportsSetting(SettingKeys.UpdateChannel), entryPoint);
                var response = await controller.GetSettingAsync(new GetSettingParams { SettingKey = SettingKeys.UpdateChannel });
                Assert.Equal(0, response.Status);
                // The fresh stub holds nothing, so an owned key reads as Status 0 with a null
                // value.
                Assert.Null(response.Data!.SettingValue);
                Assert.Contains(TestHost.Log.Entries, e => e.Message.Contains("activated 'ZaltaTor.CommonSettings.CommonSettingsProvider'"));
            }
        }

        [Fact]
        public void EntryPointWithoutProvidersFailsOnResolve()
        {
            TestHost.Configure();
            // The container is reset after Configure so that only the undefined entry point 99 is
            // configured. ConfigureServices accepts it, and the failure comes only at Resolve.
            ServiceContainer.Reset();
            var container = ServiceContainer.Instance;
            ServiceConfiguration.ConfigureServices(container, (SettingsEntryPoint)99, new AppConfig());

            var error = Assert.Throws<InvalidOperationException>(() => container.Resolve<ISettingsController>());
            Assert.Contains("No provider configurations found", error.Message);
        }

        [Fact]
        public void LoaderSkipsMissingProbeFolder()
        {
            var container = TestHost.Configure();
            var factory = container.Resolve<ISettingsHelperServicesFactory>();

            // One config points at a probe folder that does not exist. It is skipped with a
            // warning and the other still loads, leaving one provider.
            var providers = SettingsProviderLoader.Load(new[]
            {
                new ProviderConfig { Name = "Missing", ProbePath = "Providers/Missing" },
                new ProviderConfig { Name = "ZaltaTor.CommonSettings", ProbePath = "Providers/CommonSettings" }
            }, factory);

            Assert.Single(providers);
            Assert.Contains(TestHost.Log.Entries, e => e.Level == LogLevel.Warning && e.Message.Contains("probe directory for 'Missing' not found"));
        }

        [Fact]
        public void OneInstancePerEntryPointAndSession()
        {
            TestHost.Configure();
            // A fresh session string keeps these instances from meeting those of any other run.
            var session = Guid.NewGuid().ToString("N");
            using var first = new SingleInstanceManager(SettingsEntryPoint.Caw, session);
            using var second = new SingleInstanceManager(SettingsEntryPoint.Caw, session);
            using var otherSession = new SingleInstanceManager(SettingsEntryPoint.Caw, session + "-2");
            using var otherEntryPoint = new SingleInstanceManager(SettingsEntryPoint.Common, session);

            // Only the second manager shares both the entry point and the session with the first,
            // so only it is not the first instance.
            Assert.True(first.IsFirstInstance());
            Assert.False(second.IsFirstInstance());
            Assert.True(otherSession.IsFirstInstance());
            Assert.True(otherEntryPoint.IsFirstInstance());
        }

        [Fact]
        public void DebugLinesOnlyWhenVerbose()
        {
            // With verbose off, Debug lines are dropped whether they are sent through Debug or
            // Log, while Info and Warning pass. With verbose on, Debug passes too.
            var quietInner = new RecordingLogger();
            var quiet = new FilteringLogger(quietInner, verboseEnabled: false);
            quiet.Debug("a");
            quiet.Log(LogLevel.Debug, "b");
            quiet.Info("c");
            quiet.Log(LogLevel.Warning, "d");

            var verboseInner = new RecordingLogger();
            new FilteringLogger(verboseInner, verboseEnabled: true).Debug("e");

            Assert.Equal(new[] { (LogLevel.Info, "c"), (LogLevel.Warning, "d") }, quietInner.Entries);
            Assert.Equal(new[] { (LogLevel.Debug, "e") }, verboseInner.Entries);
        }
    }
}
