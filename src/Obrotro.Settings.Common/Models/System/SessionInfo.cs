namespace Obrotro.Settings.Common.Models.System
{
    /// <summary>
    /// Kind of session the settings window was opened for.
    /// </summary>
    public enum SessionType
    {
        Unknown,
        Application,
        Desktop
    }

    /// <summary>
    /// The session the settings window was opened for, as the host read it from its command line.
    /// </summary>
    public class SessionInfo
    {
        public uint SessionId { get; set; }

        public SessionType SessionType { get; set; }

        public string? SessionName { get; set; }
    }
}
