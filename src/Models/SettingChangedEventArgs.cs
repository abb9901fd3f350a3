namespace ZaltaTor.Models
{
    /// <summary>
    /// Event arguments for setting changed events
    /// </summary>
    public class SettingChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The key of the setting that changed
        /// </summary>
        public required string SettingKey { get; init; }

        /// <summary>
        /// The new value of the setting
        /// </summary>
        public object? NewValue { get; init; }
    }
}
