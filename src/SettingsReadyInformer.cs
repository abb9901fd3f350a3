namespace ZaltaTor
{
    /// <summary>
    /// Tells the window that the settings page has shown itself, so the skeleton loader can go.
    /// </summary>
    public static class SettingsReadyInformer
    {
        /// <summary>
        /// Raised on the thread that calls <see cref="NotifySettingsReady"/>, not necessarily the UI thread.
        /// </summary>
        public static event Action? SettingsReady;

        public static void NotifySettingsReady()
        {
            SettingsReady?.Invoke();
        }
    }
}
