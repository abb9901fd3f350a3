/*
 * Declares the settings bridge surface: request methods take an id with a JSON parameter string,
 * the on...Complete methods take an id with a JSON response string, and writeTrace, settingsReady
 * and refreshSetting carry no id.
 */
namespace ZaltaTor.Bridge;

public interface ISettingsNativeBridge
{
    // Settings operations
    void getSetting(string id, string paramsJson);
    void getSettings(string id, string paramsJson);
    void setSetting(string id, string paramsJson);
    void setSettings(string id, string paramsJson);

    // Trace logging
    void writeTrace(string paramsJson);

    void settingsReady();

    // Native → web (C# → settingsNativeBridge_* on window)
    void initialize(string id, string paramsJson);
    void onInitializeComplete(string id, string responseJson);
    void onGetSettingComplete(string id, string responseJson);
    void onGetSettingsComplete(string id, string responseJson);
    void onSetSettingComplete(string id, string responseJson);
    void onSetSettingsComplete(string id, string responseJson);
    void refreshSetting(string settingKey);
}
