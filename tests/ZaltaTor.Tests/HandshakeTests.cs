/*
 * Covers the bridge between host and page. SettingsNativeBridge receives the page's calls and
 * sends its own through ICallsToJavascript, here RecordingCalls, while the initialization
 * coordinator starts the handshake. The handshake needs this order: the coordinator sends
 * settingsNative.initialize with a request id and JSON parameters, the page answers
 * onInitializeComplete with the same id, and only a Status 0 answer marks the controller
 * initialized. The other tests check the embedded bridge script, trace logging by level, the
 * static ready event and refresh requests from providers.
 */
using System.Globalization;
using Newtonsoft.Json.Linq;
using Obrotro.Settings.Common.Logging;
using Obrotro.Settings.Common.Models;
using Obrotro.Settings.Common.Models.Requests;
using Obrotro.Settings.Common.Services;
using ZaltaTor.Bridge;
using ZaltaTor.Controllers;
using ZaltaTor.Models;
using ZaltaTor.Services;
using Xunit;

namespace ZaltaTor.Tests
{
    /// <summary>The initialize handshake and the page's other bridge calls.</summary>
    public class HandshakeTests
    {
        [Fact]
        public async Task InitializeHandsParamsToPageAndOnlySuccessInitializesController()
        {
            var container = TestHost.Configure("Common", "--category", "privacy");
            // The culture is set after Configure but before Initialize, and the parameters still
            // carry de-DE, so the language is read when the handshake is sent.
            CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
            var calls = new RecordingCalls();
            var controller = container.Resolve<ISettingsController>();
            var bridge = new SettingsNativeBridge(calls, controller);

            container.Resolve<ISettingsInitializationCoordinator>().Initialize(bridge, SettingsEntryPoint.Common);

            // Initialize makes exactly one call into the page; its first argument is the request
            // id and its second is the parameters as a JSON string.
            var call = Assert.Single(calls.Calls);
            Assert.Equal(("settingsNative", "initialize"), (call.Object, call.Method));
            var id = (string)call.Args[0];
            var parameters = JObject.Parse((string)call.Args[1]);
            Assert.Equal("windows", (string?)parameters["platform"]);
            Assert.Equal("Common", (string?)parameters["settingsEntrypoint"]);
            Assert.Equal("de-DE", (string?)parameters["language"]);
            // selectedCategory comes from the --category option given to Configure.
            Assert.Equal("privacy", (string?)parameters["selectedCategory"]);
            // The ?[] access turns a missing systemInfo object into a failed assertion rather than
            // a null reference exception.
            Assert.Equal("1.0.0", (string?)parameters["systemInfo"]?["version"]);

            var request = new GetSettingParams { SettingKey = SettingKeys.PrivacyCeip };
            // Until the page answers, the controller refuses requests with this message.
            Assert.Equal("Settings controller not initialized", (await controller.GetSettingAsync(request)).Message);

            // The right id with a failure status from the page leaves the controller
            // uninitialized.
            bridge.onInitializeComplete(id, "{\"status\":1,\"message\":\"page failed\"}");
            Assert.Equal("Settings controller not initialized", (await controller.GetSettingAsync(request)).Message);

            // The same id answered with Status 0 is what finally lets the read succeed.
            bridge.onInitializeComplete(id, "{\"status\":0,\"message\":\"ok\"}");
            Assert.Equal(0, (await controller.GetSettingAsync(request)).Status);
        }

        [Fact]
        public void BridgeScriptIsEmbeddedWithEveryCallbackTheHostCalls()
        {
            // The script is read from the resource embedded in the host's assembly, and only its
            // text is checked. Each callback the host invokes must appear as a member (its name
            // followed by a colon), the object must be published on window, and an object typed
            // settingsNativeBridgeReady must be built.
            using var stream = typeof(SettingsWebViewHost).Assembly.GetManifestResourceStream("ZaltaTor.Bridge.settingsNativeBridge.js");
            var script = new StreamReader(stream!).ReadToEnd();

            foreach (var callback in new[] { "initialize", "onGetSettingComplete", "onGetSettingsComplete", "onSetSettingComplete", "onSetSettingsComplete", "refreshSetting" })
            {
                Assert.Contains(callback + ":", script);
            }
            Assert.Contains("window.settingsNative = settingsNative", script);
            Assert.Contains("type: 'settingsNativeBridgeReady'", script);
        }

        [Fact]
        public void WriteTraceLogsByLevel()
        {
            var container = TestHost.Configure();
            var bridge = new SettingsNativeBridge(new RecordingCalls(), container.Resolve<ISettingsController>());
            // Configure itself logs, so the entries are cleared to leave only what writeTrace
            // adds.
            TestHost.Log.Entries.Clear();

            bridge.writeTrace("{\"level\":\"ERROR\",\"message\":\"e\"}");
            bridge.writeTrace("{\"level\":\"debug\",\"message\":\"d\"}");
            bridge.writeTrace("{\"level\":\"warn\",\"message\":\"w\"}");
            bridge.writeTrace("{\"message\":\"i\"}");
            bridge.writeTrace("{\"level\":\"error\",\"message\":\"\"}");

            // Expected mapping: ERROR matches Error regardless of case, debug gives Debug, and
            // warn and a missing level both give Info. Every message gains the [Settings] prefix,
            // and the entry with an empty message is not logged at all.
            Assert.Equal(new[]
            {
                (LogLevel.Error, "[Settings] e"), (LogLevel.Debug, "[Settings] d"),
                (LogLevel.Info, "[Settings] w"), (LogLevel.Info, "[Settings] i")
            }, TestHost.Log.Entries);
        }

        [Fact]
        public void SettingsReadyRaisesReadyEvent()
        {
            var container = TestHost.Configure();
            var bridge = new SettingsNativeBridge(new RecordingCalls(), container.Resolve<ISettingsController>());
            var raised = 0;
            Action handler = () => raised++;
            // SettingsReady is a static event, so the handler is removed in finally; left
            // attached, it would outlive this test and count raises from other tests.
            SettingsReadyInformer.SettingsReady += handler;
            try
            {
                bridge.settingsReady();
            }
            finally
            {
                SettingsReadyInformer.SettingsReady -= handler;
            }

            Assert.Equal(1, raised);
        }

        [Fact]
        public void ProviderRefreshReachesBridgeOnceSet()
        {
            var container = TestHost.Configure();
            // These are the callbacks that providers receive from the services factory; the
            // container resolves the same instance below to attach the bridge.
            var callbacks = container.Resolve<ISettingsHelperServicesFactory>().GetSettingsProviderCallbacks()!;

            // No bridge is attached yet, so the refresh only logs a warning and must not throw.
            callbacks.RefreshSetting(SettingKeys.UpdateStatus);
            Assert.Contains(TestHost.Log.Entries, e => e.Level == LogLevel.Warning && e.Message.Contains("before native bridge is ready"));

            var bridge = new RefreshRecordingBridge();
            // The bridge is attached through the container's SettingsProviderCallbacks, and the
            // refresh after that must reach it exactly once.
            container.Resolve<SettingsProviderCallbacks>().SetBridge(bridge);
            callbacks.RefreshSetting(SettingKeys.UpdateStatus);
            Assert.Equal(new[] { SettingKeys.UpdateStatus }, bridge.Refreshed);
        }

        /// <summary>The bridge's own refreshSetting goes through WPF's dispatcher, so a recording one stands in.</summary>
        private sealed class RefreshRecordingBridge : ISettingsNativeBridge
        {
            public List<string> Refreshed { get; } = new List<string>();

            public void refreshSetting(string settingKey) => Refreshed.Add(settingKey);
            /// <summary>
            /// Every other member throws, so any call besides refreshSetting fails the test.
            /// </summary>
            public void getSetting(string id, string paramsJson) => throw new NotSupportedException();
            public void getSettings(string id, string paramsJson) => throw new NotSupportedException();
            public void setSetting(string id, string paramsJson) => throw new NotSupportedException();
            public void setSettings(string id, string paramsJson) => throw new NotSupportedException();
            public void writeTrace(string paramsJson) => throw new NotSupportedException();
            public void settingsReady() => throw new NotSupportedException();
            public void initialize(string id, string paramsJson) => throw new NotSupportedException();
            public void onInitializeComplete(string id, string responseJson) => throw new NotSupportedException();
            public void onGetSettingComplete(string id, string responseJson) => throw new NotSupportedException();
            public void onGetSettingsComplete(string id, string responseJson) => throw new NotSupportedException();
            public void onSetSettingComplete(string id, string responseJson) => throw new NotSupportedException();
            public void onSetSettingsComplete(string id, string responseJson) => throw new NotSupportedException();
        }
    }
}
