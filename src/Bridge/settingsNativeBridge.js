// Injected into every document before its own scripts run (SettingsWebViewHost). It joins the
// settings page to the native host object "bridge" (SettingsNativeBridge):
// - the page calls settingsNative.getSetting / getSettings / setSetting / setSettings, each a
//   Promise of the parsed response, paired with its native reply by request id; writeTrace; ready;
// - the host calls settingsNative.initialize, the on*Complete replies and refreshSetting;
// - the page sets settingsNative.onInitialize(params) and settingsNative.onRefresh(settingKey).
// The host answers requests only once the initialize handshake has marked its controller
// initialized, so the page's requests are held until the answer to initialize has reached it.
(function () {
    'use strict';

    var pending = {};
    var nextId = 1;
    var markAnswered;
    var answered = new Promise(function (resolve) { markAnswered = resolve; });

    function bridge() {
        return window.chrome.webview.hostObjects.bridge;
    }

    // Sends one request and returns a Promise that the matching on*Complete reply settles.
    function request(method, params) {
        var id = method + '-' + (nextId++);
        return new Promise(function (resolve, reject) {
            pending[id] = resolve;
            answered.then(function () {
                return bridge()[method](id, JSON.stringify(params));
            }).catch(function (error) {
                delete pending[id];
                reject(error);
            });
        });
    }

    // The native reply for a request: resolves its Promise with the parsed response.
    function complete(id, responseJson) {
        var resolve = pending[id];
        if (!resolve) {
            console.warn('[settingsNative] reply for unknown request id:', id);
            return;
        }
        delete pending[id];
        var response;
        try {
            response = JSON.parse(responseJson);
        } catch (e) {
            response = { status: 1, message: 'Malformed response', error: { errorCode: 'INTERNAL_ERROR', errorDescription: String(e) } };
        }
        resolve(response);
    }

    var settingsNative = {
        // Hooks the page sets.
        onInitialize: null,
        onRefresh: null,

        getSetting: function (settingKey) {
            return request('getSetting', { settingKey: settingKey });
        },

        getSettings: function (settingKeys) {
            return request('getSettings', {
                settings: settingKeys.map(function (key) { return { settingKey: key }; })
            });
        },

        setSetting: function (settingKey, settingValue) {
            return request('setSetting', { settingKey: settingKey, settingValue: settingValue });
        },

        // items: an array of { settingKey, settingValue }.
        setSettings: function (items) {
            return request('setSettings', { settings: items });
        },

        writeTrace: function (level, message) {
            bridge().writeTrace(JSON.stringify({ level: level, message: String(message) }));
        },

        // The page has shown itself; the host hides its loading placeholder.
        ready: function () {
            bridge().settingsReady();
        },

        // Host: runs the page's onInitialize hook, then answers onInitializeComplete with status 0,
        // or 1 with the reason when the hook throws or its Promise fails.
        initialize: function (id, paramsJson) {
            function answer(status, message) {
                Promise.resolve(bridge().onInitializeComplete(id, JSON.stringify({ status: status, message: message })))
                    .then(markAnswered, markAnswered);
            }
            try {
                var params = JSON.parse(paramsJson);
                var hook = settingsNative.onInitialize;
                Promise.resolve(typeof hook === 'function' ? hook(params) : undefined).then(
                    function () { answer(0, 'Settings page initialized'); },
                    function (error) { answer(1, 'Settings page failed to initialize: ' + error); });
            } catch (e) {
                answer(1, 'Settings page failed to initialize: ' + e);
            }
        },

        onGetSettingComplete: complete,
        onGetSettingsComplete: complete,
        onSetSettingComplete: complete,
        onSetSettingsComplete: complete,

        // Host: a provider asked that the page re-read this setting.
        refreshSetting: function (settingKey) {
            if (typeof settingsNative.onRefresh === 'function') {
                settingsNative.onRefresh(settingKey);
            }
        }
    };

    window.settingsNative = settingsNative;

    document.addEventListener('DOMContentLoaded', function () {
        window.chrome.webview.postMessage(JSON.stringify({
            type: 'settingsNativeBridgeReady',
            message: 'Settings native bridge ready at ' + location.href
        }));
    });
})();
