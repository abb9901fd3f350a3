/*
 * Drives the settings controller end to end over the in-memory provider stub. Each test takes a
 * fresh container from TestHost.Configure and must call SetInitialized(true) before the controller
 * answers anything. Every response is checked by Status (0 for success, 1 for failure) and, on
 * failure, by Error.ErrorCode. Together the tests pin down which error code each kind of bad
 * request gets: uninitialized controller, empty key, unowned key, failing provider, reserved
 * prefix, oversized value or refused URL.
 */
using Newtonsoft.Json;
using Obrotro.Settings.Common.Models.Requests;
using Obrotro.Settings.Common.Models.Responses;
using Obrotro.Settings.Common.SettingsProvider;
using ZaltaTor.Controllers;
using ZaltaTor.Models;
using ZaltaTor.Services;
using Xunit;

namespace ZaltaTor.Tests
{
    /// <summary>
    /// getSetting, getSettings, setSetting, setSettings and open-url through the
    /// controller that ServiceConfiguration builds over the provider plug-in.
    /// </summary>
    public class ControllerTests
    {
        /// <summary>
        /// Every test but NothingIsAnsweredBeforeInitialize comes through here, because an
        /// uninitialized controller refuses every request with INTERNAL_ERROR.
        /// </summary>
        private static ISettingsController InitializedController()
        {
            var controller = TestHost.Configure("Caw").Resolve<ISettingsController>();
            controller.SetInitialized(true);
            return controller;
        }

        private static Task<SettingResponse> Get(ISettingsController controller, string key)
            => controller.GetSettingAsync(new GetSettingParams { SettingKey = key });

        private static Task<SettingResponse> Set(ISettingsController controller, string key, object? value)
            => controller.SetSettingAsync(new SetSettingParams { SettingKey = key, SettingValue = value });

        [Fact]
        public async Task SetThenGetKeepsEachKeysValue()
        {
            var controller = InitializedController();

            Assert.Equal(0, (await Set(controller, SettingKeys.UpdateChannel, "beta")).Status);
            // The key is padded with spaces on both sides, and the provider stub matches keys by
            // exact ordinal comparison. So the write only lands, and the later plain-key read only
            // finds true, if the controller trims the key first; the response must also report the
            // trimmed key.
            var saved = await Set(controller, " " + SettingKeys.PrivacyCeip + " ", true);

            // The value is cast to object? so that the tuple's third member compares against the
            // boxed bool the response carries.
            Assert.Equal((0, SettingKeys.PrivacyCeip, (object?)true), (saved.Status, saved.Data!.SettingKey, saved.Data.SettingValue));
            Assert.Equal("beta", (await Get(controller, SettingKeys.UpdateChannel)).Data!.SettingValue);
            Assert.Equal(true, (await Get(controller, SettingKeys.PrivacyCeip)).Data!.SettingValue);
        }

        [Fact]
        public async Task NothingIsAnsweredBeforeInitialize()
        {
            // There is no SetInitialized call here: all four request kinds must come back with
            // Status 1 and INTERNAL_ERROR, even the batch entry that has no value at all.
            var controller = TestHost.Configure("Caw").Resolve<ISettingsController>();

            var get = await Get(controller, SettingKeys.UpdateChannel);
            var getMany = await controller.GetSettingsAsync(new GetSettingsParams { SettingKeys = new[] { SettingKeys.UpdateChannel } });
            var set = await Set(controller, SettingKeys.UpdateChannel, "beta");
            var setMany = await controller.SetSettingsAsync(new SetSettingsParams { Settings = new[] { new SetSettingParams { SettingKey = SettingKeys.UpdateChannel } } });

            Assert.All(new BaseResponse[] { get, getMany, set, setMany }, response =>
                Assert.Equal((1, "INTERNAL_ERROR"), (response.Status, response.Error!.ErrorCode)));
        }

        [Fact]
        public async Task EmptyKeyIsAnInvalidParameter()
        {
            var controller = InitializedController();

            // An empty key counts as a bad parameter rather than an unowned one, and so does a
            // batch whose Settings list was never filled.
            Assert.Equal("INVALID_PARAMETER", (await Get(controller, "")).Error!.ErrorCode);
            Assert.Equal("INVALID_PARAMETER", (await Set(controller, "", 1)).Error!.ErrorCode);
            Assert.Equal("INVALID_PARAMETER", (await controller.SetSettingsAsync(new SetSettingsParams())).Error!.ErrorCode);
        }

        [Fact]
        public async Task UnownedKeyIsNotFoundButProviderFailureIsInternal()
        {
            // A key that no provider supports gives SETTING_NOT_FOUND with Status 1.
            var notFound = await Get(InitializedController(), "no-such-setting");
            Assert.Equal(("SETTING_NOT_FOUND", 1), (notFound.Error!.ErrorCode, notFound.Status));

            // Built by hand rather than from the container, so the composite holds only
            // FailingProvider, which claims every key; a failed read then cannot be mistaken for
            // an unowned key.
            var failing = new SettingsController(new CompositeSettingsProvider(new[] { new FailingProvider() }));
            failing.SetInitialized(true);
            // The provider's failing read surfaces as INTERNAL_ERROR, while the single failing
            // write that follows passes the provider's own Status and Message ("disk full")
            // through.
            Assert.Equal("INTERNAL_ERROR", (await Get(failing, "owned")).Error!.ErrorCode);
            var setFailure = await Set(failing, "owned", 1);
            Assert.Equal((1, "disk full"), (setFailure.Status, setFailure.Message));
            // A failing write inside a batch is reported as INTERNAL_ERROR, and the message must
            // name the key that failed.
            var batchFailure = await failing.SetSettingsAsync(new SetSettingsParams { Settings = new[] { new SetSettingParams { SettingKey = "owned", SettingValue = 1 } } });
            Assert.Equal((1, "INTERNAL_ERROR"), (batchFailure.Status, batchFailure.Error!.ErrorCode));
            Assert.Contains("owned", batchFailure.Message);
        }

        [Fact]
        public async Task ReservedPrefixIsRefused()
        {
            var controller = InitializedController();
            // Both keys differ from a plain "system." prefix by a leading space, and the single
            // write also differs by case. So the reserved-prefix check must run on the trimmed key
            // and ignore case.
            var response = await Set(controller, " System.flag", true);
            var batch = await controller.SetSettingsAsync(new SetSettingsParams { Settings = new[] { new SetSettingParams { SettingKey = " system.flag", SettingValue = true } } });

            Assert.Equal("VALIDATION_FAILED", response.Error!.ErrorCode);
            Assert.Equal("VALIDATION_FAILED", batch.Error!.ErrorCode);
        }

        [Fact]
        public async Task ValueOverTenThousandSerializedCharactersIsRefused()
        {
            var controller = InitializedController();

            // A string serializes with its two quotes.
            Assert.Equal(0, (await Set(controller, SettingKeys.SessionResolution, new string('x', 9998))).Status);
            // Worked limit: 9,998 characters plus two quotes is exactly 10,000 and is stored,
            // while 9,999 gives 10,001 and is refused. The refused write must leave the earlier
            // 9,998-character value in place, as the final read checks.
            var tooLarge = await Set(controller, SettingKeys.SessionResolution, new string('x', 9999));
            Assert.Equal("VALIDATION_FAILED", tooLarge.Error!.ErrorCode);
            Assert.Equal(9998, ((string)(await Get(controller, SettingKeys.SessionResolution)).Data!.SettingValue!).Length);
        }

        [Fact]
        public async Task BatchWithOneInvalidEntrySavesNothing()
        {
            var controller = InitializedController();
            // The first entry is valid and the second is refused, so the response must be
            // VALIDATION_FAILED with a message naming temp.cache.
            var batch = new SetSettingsParams
            {
                Settings = new[]
                {
                    new SetSettingParams { SettingKey = SettingKeys.NotifyUpdates, SettingValue = false },
                    new SetSettingParams { SettingKey = "temp.cache", SettingValue = 1 }
                }
            };

            var refused = await controller.SetSettingsAsync(batch);

            Assert.Equal("VALIDATION_FAILED", refused.Error!.ErrorCode);
            Assert.Contains("temp.cache", refused.Message);
            // The value is still null, which is the stub's value for a key never set, so the valid
            // first entry was not written: the batch is checked as a whole before anything is
            // saved.
            Assert.Null((await Get(controller, SettingKeys.NotifyUpdates)).Data!.SettingValue);

            // The same batch object is reused with only the second key swapped for an owned one.
            // Now both entries are saved, and the integer 1 comes back as written.
            batch.Settings[1].SettingKey = SettingKeys.KeyboardIme;
            Assert.Equal(0, (await controller.SetSettingsAsync(batch)).Status);
            Assert.Equal(false, (await Get(controller, SettingKeys.NotifyUpdates)).Data!.SettingValue);
            Assert.Equal(1, (await Get(controller, SettingKeys.KeyboardIme)).Data!.SettingValue);
        }

        [Fact]
        public async Task GetSettingsTakesBothRequestForms()
        {
            var controller = InitializedController();
            await Set(controller, SettingKeys.UpdateChannel, "beta");
            // The object form lists settings as objects with a settingKey and mixes in a key no
            // provider owns; the array form lists bare keys.
            var objectForm = JsonConvert.DeserializeObject<GetSettingsParams>(
                "{\"settings\":[{\"settingKey\":\"update-channel\"},{\"settingKey\":\"no-such-setting\"},{\"settingKey\":\"notify-updates\"}]}")!;
            var arrayForm = JsonConvert.DeserializeObject<GetSettingsParams>("{\"SettingKeys\":[\"update-channel\"]}")!;

            var fromObjects = await controller.GetSettingsAsync(objectForm);
            var fromArray = await controller.GetSettingsAsync(arrayForm);

            // The unowned key is dropped without failing the request, the request's order is kept,
            // and notify-updates is listed although it was never set.
            Assert.Equal(new[] { SettingKeys.UpdateChannel, SettingKeys.NotifyUpdates }, fromObjects.Data!.Settings.Select(s => s.SettingKey));
            Assert.Equal("beta", Assert.Single(fromArray.Data!.Settings).SettingValue);
        }

        [Fact]
        public async Task OpenUrlRefusesAnythingButHttp()
        {
            var controller = InitializedController();

            // The key is given in mixed case and the URL has a file scheme. The error must be
            // INVALID_PARAMETER with Details holding the key in lower case, so open-url is
            // recognised regardless of case.
            var response = await Set(controller, "Open-URL", "file:///etc/passwd");

            Assert.Equal(("INVALID_PARAMETER", "open-url"), (response.Error!.ErrorCode, (string?)response.Error.Details));
        }

        /// <summary>Owns every key but fails every read and write.</summary>
        private sealed class FailingProvider : ISettingsProvider
        {
            public SettingResponse GetSetting(string key) => new SettingResponse { Status = 1, Message = "disk full" };
            public SettingResponse SetSetting(string key, object value) => new SettingResponse { Status = 1, Message = "disk full" };
            /// <summary>
            /// Claims any key while listing only "owned", so every lookup through SupportsSetting
            /// reaches this provider.
            /// </summary>
            public bool SupportsSetting(string key) => true;
            public IEnumerable<string> GetSupportedSettingKeys() => new[] { "owned" };
        }
    }
}
