/*
 * Message shapes sent as JSON over the updater service pipe. Each carries MessageType, which the
 * reader checks first to choose the subclass to deserialize into.
 */
namespace UpdaterServiceUtility.Models
{
    public class InstallationMessage : NamedPipeMessage
    {
        /// <summary>
        /// Read as the service's result after a check request.
        /// </summary>
        public uint ExitCode;
    }

    public class NamedPipeMessage
    {
        public MessageType MessageType;
    }

    public class UpdateMessage : NamedPipeMessage
    {
        public string UpdateFilePath;
    }

    public class PluginIdsList : NamedPipeMessage
    {
        public string[] PluginIds;
    }

    public class ProcessCMD : NamedPipeMessage
    {
        public string CommandLine;
    }

    public class ProcessWaitInstruction : NamedPipeMessage
    {
        public string ProcessWait = "false";
    }
}
