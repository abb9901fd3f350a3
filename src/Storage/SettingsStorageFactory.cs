/*
 * Returns a new in-memory storage when AppConfig reports debug mode and a new native storage
 * otherwise. A fresh instance is made on every call, while the single AppConfig is created at type
 * initialisation.
 */
using ZaltaTor.Configuration;

namespace ZaltaTor.Storage
{
    public class SettingsStorageFactory
    {
        public static ISettingsStorage GetSettingsStorage()
        {
            if (_appConfig.IsDebugMode)
            {
                return new InMemorySettingsStorage();
            }
            else
            {
                return new NativeSettingsStorage();
            }
        }

        private static AppConfig _appConfig = new AppConfig();
    }
}
