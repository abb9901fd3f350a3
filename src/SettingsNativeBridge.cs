/*
 * Receives settings requests from the web UI, each carrying a correlation id and a JSON parameter
 * string, deserializes them, runs them through the controller and sends the serialized result back
 * by calling the matching on…Complete method with the same id. Those callbacks move onto the WPF
 * dispatcher and invoke a same-named function on the web side's settingsNative object through
 * ICallsToJavascript. Any exception while handling a request becomes a Status 1 INTERNAL_ERROR
 * response sent on that same callback, so the web side hears back for the id whether the
 * controller succeeds or throws. initialize runs the other way: it hands setup to the web side,
 * whose answer comes back through onInitializeComplete and sets the controller's initialized flag.
 * settingsReady, writeTrace and refreshSetting are one-way signals with no reply.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obrotro.Settings.Common.Models.Requests;
using Obrotro.Settings.Common.Models.Responses;
using Obrotro.Settings.Common.Logging;
using ZaltaTor.Bridge;
using ZaltaTor.Controllers;
using ZaltaTor.Helpers;
using ZaltaTor.LogService;

namespace ZaltaTor
{
    /// <summary>
    /// Native bridge for Settings WebView2 communication.
    /// Exposes JSON-based API for JavaScript to call native .NET methods.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class SettingsNativeBridge : ISettingsNativeBridge
    {
        /// <summary>
        /// Does the actual settings reads and writes, and receives the initialization outcome from
        /// onInitializeComplete.
        /// </summary>
        private readonly ISettingsController _controller;
        /// <summary>
        /// Outbound channel to JavaScript, used by initialize and by every callback method below.
        /// </summary>
        private readonly ICallsToJavascript _callsToJavascript;

        /// <summary>
        /// Both dependencies are required: a null controller or null channel throws
        /// ArgumentNullException at construction.
        /// </summary>
        public SettingsNativeBridge(ICallsToJavascript callsToJavascript, ISettingsController controller)
        {
            _controller = controller ?? throw new ArgumentNullException(nameof(controller));
            _callsToJavascript = callsToJavascript ?? throw new ArgumentNullException(nameof(callsToJavascript));
        }

        /// <summary>
        /// async void so the script call returns at the first await; the result reaches the page
        /// later through onGetSettingComplete keyed by id. The whole body sits in try/catch because
        /// an exception escaping an async void method would be rethrown on the synchronization
        /// context instead of reaching the caller.
        /// </summary>
        public async void getSetting(string id, string paramsJson)
        {
            try
            {
                Logger.Instance.Debug($"getSetting called with id: {id}, params: {paramsJson}");

                // Malformed JSON or a null string throws and lands in the catch; the JSON literal
                // null yields a null param that is passed to the controller as is.
                var param = JsonConvert.DeserializeObject<GetSettingParams>(paramsJson);
                var result = await _controller.GetSettingAsync(param);
                var responseJson = JsonConvert.SerializeObject(result);
                onGetSettingComplete(id, responseJson);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("getSetting error: " + ex.Message, ex);
                // Status 1 marks failure, and the exception message becomes the description the
                // web side sees for this id.
                var errorResponse = new SettingResponse
                {
                    Status = 1,
                    Error = new ErrorDetails
                    {
                        ErrorCode = "INTERNAL_ERROR",
                        ErrorDescription = ex.Message
                    }
                };
                var errorResponseJson = JsonConvert.SerializeObject(errorResponse);
                onGetSettingComplete(id, errorResponseJson);
            }
        }

        /// <summary>
        /// Same request/reply pattern as getSetting, but for several settings, with the reply sent
        /// on onGetSettingsComplete.
        /// </summary>
        public async void getSettings(string id, string paramsJson)
        {
            try
            {
                Logger.Instance.Debug($"getSettings called with id: {id}, params: {paramsJson}");

                var param = JsonConvert.DeserializeObject<GetSettingsParams>(paramsJson);
                var result = await _controller.GetSettingsAsync(param);
                var responseJson = JsonConvert.SerializeObject(result);
                onGetSettingsComplete(id, responseJson);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("getSettings error: " + ex.Message, ex);
                // The error reply uses the multi-setting response type, so success and failure
                // replies for getSettings have the same shape.
                var errorResponse = new MultipleSettingsResponse
                {
                    Status = 1,
                    Error = new ErrorDetails
                    {
                        ErrorCode = "INTERNAL_ERROR",
                        ErrorDescription = ex.Message
                    }
                };
                var errorResponseJson = JsonConvert.SerializeObject(errorResponse);
                onGetSettingsComplete(id, errorResponseJson);
            }
        }

        public async void setSetting(string id, string paramsJson)
        {
            try
            {
                Logger.Instance.Debug($"setSetting called with id: {id}, params: {paramsJson}");

                var param = JsonConvert.DeserializeObject<SetSettingParams>(paramsJson);
                // Null-conditional access because a JSON null payload deserializes to null; both
                // key and value are written to the debug log.
                Logger.Instance.Debug($"setSetting deserialized params: settingKey={param?.SettingKey}, settingValue={param?.SettingValue}");

                var result = await _controller.SetSettingAsync(param);
                var responseJson = JsonConvert.SerializeObject(result);
                onSetSettingComplete(id, responseJson);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("setSetting error: " + ex.Message, ex);
                var errorResponse = new SettingResponse
                {
                    Status = 1,
                    Error = new ErrorDetails
                    {
                        ErrorCode = "INTERNAL_ERROR",
                        ErrorDescription = ex.Message
                    }
                };
                var errorResponseJson = JsonConvert.SerializeObject(errorResponse);
                onSetSettingComplete(id, errorResponseJson);
            }
        }

        /// <summary>
        /// Same request/reply pattern for a batch write, with the reply sent on
        /// onSetSettingsComplete.
        /// </summary>
        public async void setSettings(string id, string paramsJson)
        {
            try
            {
                Logger.Instance.Debug($"setSettings called with id: {id}, params: {paramsJson}");

                var param = JsonConvert.DeserializeObject<SetSettingsParams>(paramsJson);
                var result = await _controller.SetSettingsAsync(param);

                Logger.Instance.Debug("setSettings success, calling onSetSettingsComplete");
                var responseJson = JsonConvert.SerializeObject(result);
                // Unlike the other three replies, onSetSettingsComplete writes no payload summary
                // to the log, so the debug line above is the only success trace.
                onSetSettingsComplete(id, responseJson);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("setSettings error: " + ex.Message, ex);

                // Create error response
                var errorResponse = new MultipleSettingsResponse
                {
                    Status = 1,
                    Error = new ErrorDetails
                    {
                        ErrorCode = "INTERNAL_ERROR",
                        ErrorDescription = ex.Message
                    }
                };
                var errorResponseJson = JsonConvert.SerializeObject(errorResponse);
                onSetSettingsComplete(id, errorResponseJson);
            }
        }
        
        /// <summary>
        /// Write trace log native call - synchronous void method for WebView2.
        /// </summary>
        public void writeTrace(string paramsJson)
        {
            try
            {
                // Script-side log messages are routed into the native log; a reply is never sent
                // back.
                var param = JsonConvert.DeserializeObject<WriteTraceParams>(paramsJson);
                // A null payload or an empty message is dropped without logging anything.
                if (param != null && !string.IsNullOrEmpty(param.Message))
                {
                    // A missing level falls back to the INFO constant.
                    var level = param.Level ?? LogConstants.INFO;
                    // The prefix marks lines that came from the web UI.
                    var message = "[Settings] " + param.Message;
                    
                    // The level is lowercased before comparison, so it matches only when the ERROR
                    // or DEBUG constants are lowercase; every other value, including unknown ones,
                    // is logged as Info.
                    switch (level.ToLower())
                    {
                        case LogConstants.ERROR:
                            Logger.Instance.Error(message);
                            break;
                        case LogConstants.DEBUG:
                            Logger.Instance.Debug(message);
                            break;
                        default:
                            Logger.Instance.Info(message);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Parse failures are logged here and never rethrown into script.
                Logger.Instance.Error("writeTrace error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Called by JS after the web UI has registered its handler and is ready to receive
        /// native callbacks.
        /// </summary>
        public void settingsReady()
        {
            try
            {
                // Raises SettingsReady, which MainWindow handles by fading out the skeleton
                // loader.
                SettingsReadyInformer.NotifySettingsReady();
                Logger.Instance.Debug("settingsReady: Settings module initialized");
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("settingsReady error: " + ex.Message, ex);
            }
        }

        public async void initialize(string id, string paramsJson)
        {
            try
            {
                // Only the payload length is logged, not its contents.
                Logger.Instance.Debug($"initialize called with id: {id}, params length: {paramsJson?.Length ?? 0}");

                // Let the web side run its setup. Its outcome is delivered as a callback on the
                // onInitializeComplete channel.
                await _callsToJavascript.InvokeCallbackAsync("settingsNative", "initialize", id, paramsJson);

                // The await finishing means the call was dispatched, not that web-side setup
                // finished; the outcome arrives later through onInitializeComplete.
                Logger.Instance.Debug($"settingsNative.initialize dispatched to web (id: {id}); outcome is delivered via the onInitializeComplete callback");
            }
            catch (Exception ex)
            {
                // Bridge failure: report it through the same id-correlated onInitializeComplete
                // channel so the awaiting caller does not hang.
                Logger.Instance.Error("initialize error: " + ex.Message, ex);
                // Routed through onInitializeComplete on this object: Status 1 makes isSuccess
                // false, so the controller is set to not initialized, just as if the web side had
                // reported failure.
                var errorResponse = new InitializeResponse
                {
                    Status = 1,
                    Message = "Bridge initialization failed: " + ex.Message
                };
                var errorResponseJson = JsonConvert.SerializeObject(errorResponse);
                onInitializeComplete(id, errorResponseJson);
            }
        }

        /// <summary>
        /// Completion callback for initialize, correlated by the same id. Status 0 means the web
        /// side initialized successfully and marks the controller as initialized.
        /// </summary>
        public void onInitializeComplete(string id, string responseJson)
        {
            try
            {
                Logger.Instance.Debug($"onInitializeComplete raw response (id: {id}): {responseJson}");

                // If the JSON is malformed this throws before SetInitialized, so the controller is
                // left unchanged and only the error is logged.
                var response = JsonConvert.DeserializeObject<InitializeResponse>(responseJson);
                // A null response or any nonzero status counts as failure; for example, the Status
                // 1 reply built in initialize's catch gives false.
                bool isSuccess = response != null && response.Status == 0;

                // The controller is told the outcome in both cases, not only on success.
                _controller.SetInitialized(isSuccess);

                if (isSuccess)
                {
                    Logger.Instance.Debug($"Settings web UI acknowledged initialization (id: {id}, status: {response.Status}, message: \"{response.Message}\")");
                }
                else
                {
                    Logger.Instance.Error($"Settings web UI reported initialization failure (id: {id}, status: {response?.Status}, message: \"{response?.Message}\")");
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("onInitializeComplete error: " + ex.Message, ex);
            }
        }

        // ===== CALLBACK METHODS (Native → Web) =====

        /// <summary>
        /// Condenses a bridge response payload to status + shape so the log keeps
        /// key/status/count information without the whole payload.
        /// </summary>
        private static string SummarizeResponseForLog(string responseJson)
        {
            // Null or empty input is reported without attempting a parse.
            if (string.IsNullOrEmpty(responseJson))
            {
                return "empty response";
            }
            try
            {
                // Non-object JSON (an array or invalid text) throws here and falls through to the
                // length-only summary.
                var root = JObject.Parse(responseJson);
                // If the status key is absent, the indexer returns null and the part reads
                // "status=".
                var parts = new System.Collections.Generic.List<string> { $"status={root["status"]}" };

                if (root["data"] is JObject data)
                {
                    // Example:
                    // {"status":0,"data":{"settings":[a,b,c],"processedCount":3,"successCount":2}}
                    // gives "status=0, settings=3, processed=3, success=2".
                    if (data["settings"] is JArray settings)
                    {
                        parts.Add($"settings={settings.Count}");
                        if (data["processedCount"] != null) parts.Add($"processed={data["processedCount"]}");
                        if (data["successCount"] != null) parts.Add($"success={data["successCount"]}");
                    }
                    else
                    {
                        // Any other data object is reduced to a marker, so setting values stay out
                        // of the log.
                        parts.Add("data=1");
                    }
                }

                // The as cast skips an error field that is not an object instead of throwing.
                var errorCode = (root["error"] as JObject)?["errorCode"]?.ToString();
                if (!string.IsNullOrEmpty(errorCode)) parts.Add($"error={errorCode}");

                return string.Join(", ", parts);
            }
            catch (Exception ex)
            {
                // The fallback reports only the length and the exception type name.
                return $"{responseJson.Length} chars (summary failed: {ex.GetType().Name})";
            }
        }
        /// <summary>
        /// Callback method for getSetting async completion - calls JavaScript callback.
        /// </summary>
        public void onGetSettingComplete(string id, string responseJson)
        {
            // The summary is logged on the calling thread before the dispatch is queued.
            Logger.Instance.Debug($"onGetSettingComplete id={id}: {SummarizeResponseForLog(responseJson)}");
            // Marshal to the UI thread, where the WebView2 lives.
            Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                try
                {
                    Logger.Instance.Debug($"onGetSettingComplete id={id}: calling InvokeCallbackAsync to JavaScript");
                    // The caller does not await the dispatcher operation, so this catch is the
                    // only place a failed JavaScript call is observed.
                    await _callsToJavascript.InvokeCallbackAsync("settingsNative", "onGetSettingComplete", id, responseJson);
                    Logger.Instance.Debug($"onGetSettingComplete id={id}: JavaScript callback completed successfully");
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error($"onGetSettingComplete id={id}: error — {ex.Message}", ex);
                }
            });
        }

        /// <summary>
        /// Callback method for getSettings async completion - calls JavaScript callback.
        /// </summary>
        public void onGetSettingsComplete(string id, string responseJson)
        {
            Logger.Instance.Debug($"onGetSettingsComplete id={id}: {SummarizeResponseForLog(responseJson)}");
            // Same dispatcher marshaling and error handling as onGetSettingComplete.
            Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                try
                {
                    Logger.Instance.Debug($"onGetSettingsComplete id={id}: calling InvokeCallbackAsync to JavaScript");
                    await _callsToJavascript.InvokeCallbackAsync("settingsNative", "onGetSettingsComplete", id, responseJson);
                    Logger.Instance.Debug($"onGetSettingsComplete id={id}: JavaScript callback completed successfully");
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error($"onGetSettingsComplete id={id}: error — {ex.Message}", ex);
                }
            });
        }

        /// <summary>
        /// Callback method for setSetting async completion - calls JavaScript callback.
        /// </summary>
        public void onSetSettingComplete(string id, string responseJson)
        {
            Logger.Instance.Debug($"onSetSettingComplete id={id}: {SummarizeResponseForLog(responseJson)}");
            // Same dispatcher marshaling and error handling as onGetSettingComplete.
            Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                try
                {
                    Logger.Instance.Debug($"onSetSettingComplete id={id}: calling InvokeCallbackAsync to JavaScript");
                    await _callsToJavascript.InvokeCallbackAsync("settingsNative", "onSetSettingComplete", id, responseJson);
                    Logger.Instance.Debug($"onSetSettingComplete id={id}: JavaScript callback completed successfully");
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error($"onSetSettingComplete id={id}: error — {ex.Message}", ex);
                }
            });
        }

        /// <summary>
        /// Callback method for setSettings async completion - calls JavaScript callback.
        /// </summary>
        public void onSetSettingsComplete(string id, string responseJson)
        {
            // Same dispatch as the other callbacks, but without a payload summary line first.
            Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                try
                {
                    Logger.Instance.Debug($"onSetSettingsComplete id={id}: calling InvokeCallbackAsync to JavaScript");
                    await _callsToJavascript.InvokeCallbackAsync("settingsNative", "onSetSettingsComplete", id, responseJson);
                    Logger.Instance.Debug($"onSetSettingsComplete id={id}: JavaScript callback completed successfully");
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error($"onSetSettingsComplete id={id}: error — {ex.Message}", ex);
                }
            });
        }
        
        /// <summary>
        /// Callback method to refresh a specific setting in the webview UI.
        /// </summary>
        public void refreshSetting(string settingKey)
        {
            // A null, empty or whitespace key is dropped before anything is scheduled.
            if (string.IsNullOrWhiteSpace(settingKey))
            {
                Logger.Instance.Debug("refreshSetting called with null or empty settingKey — ignoring.");
                return;
            }
            try
            {
                Logger.Instance.Debug($"refreshSetting called for settingKey: {settingKey}");
                Application.Current.Dispatcher.InvokeAsync(async () =>
                {
                    try
                    {
                        Logger.Instance.Debug($"refreshSetting: calling InvokeCallbackAsync to JavaScript for settingKey: {settingKey}");
                        // Only the key is sent, with no correlation id, because this is a push
                        // from native code rather than a reply to a request.
                        await _callsToJavascript.InvokeCallbackAsync("settingsNative", "refreshSetting", settingKey);
                        Logger.Instance.Debug($"refreshSetting: JavaScript callback completed successfully for settingKey: {settingKey}");
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.Error($"refreshSetting JavaScript callback error for settingKey {settingKey}: {ex.Message}", ex);
                    }
                });
            }
            catch (Exception ex)
            {
                // Catches failures in scheduling the work, such as a missing Application or
                // dispatcher, which the inner catch cannot see.
                Logger.Instance.Error($"refreshSetting error for settingKey {settingKey}: {ex.Message}", ex);
            }
        }
    }
}
