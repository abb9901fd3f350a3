/*
 * Starts an update check in one of two ways: by sending a CheckForUpdates request to the updater
 * service over a local named pipe, or by launching the updater executable from a temp folder.
 * NativeUpdaterHelper.IsPreviousAdminInstall picks the route. On the pipe route the request is one
 * JSON line and the service answers with one JSON line. A Disconnect line follows only when that
 * answer is an installation status. Failure paths report the sentinel 2147483647 (Int32.MaxValue
 * cast to uint) instead of throwing.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using Newtonsoft.Json;
using UpdaterServiceUtility.Models;

namespace NativeReceiverUpdaterHelper
{
    public class AutoUpdateHelper : IAutoUpdateHelper
    {
        /// <summary>
        /// Chooses the route. The status returned by CheckForUpdates is not used here.
        /// </summary>
        public void CheckForUpdatesUtil()
        {
            if (NativeUpdaterHelper.IsPreviousAdminInstall())
            {
                CheckForUpdates();
            }
            else
            {
                // Capacity 260 matches what SettingsManager uses; the copy's return code is
                // ignored, so an empty path can reach AdminCheckForUpdates, which then starts
                // nothing.
                System.Text.StringBuilder tempLoc = new System.Text.StringBuilder(string.Empty, 260);
                NativeUpdaterHelper.CopyAUBinariesToTempLoc(tempLoc);
                AdminCheckForUpdates(tempLoc.ToString());
            }
        }

        /// <summary>
        /// Returns the service's installation exit code, or 2147483647 when serialization, the pipe
        /// exchange or the reply fails.
        /// </summary>
        public uint CheckForUpdates()
        {
            try
            {
                // UpdateFilePath is left unset, so it serializes as null next to the message type.
                NamedPipeMessage updateCheckMessage = new UpdateMessage()
                {
                    MessageType = MessageType.CheckForUpdates
                };
                string serializedUpdateMessage = JsonConvert.SerializeObject(updateCheckMessage);
                return CommunicateWithUpdaterService(serializedUpdateMessage);
            }
            catch (Exception ex)
            {
                NativeUpdaterHelper.WriteUILog($"Error occurred while triggering update validation and installation {ex}");
                return Int32.MaxValue;
            }
        }

        /// <summary>
        /// Starts the updater from the copied folder without waiting for it, so its outcome is not
        /// reported back. Failures are only logged.
        /// </summary>
        public void AdminCheckForUpdates(string tempLocPath)
        {
            try
            {
                // An empty path means the binaries were not copied; the bare file name would be
                // looked up in the working directory, so no updater is started.
                if (string.IsNullOrEmpty(tempLocPath))
                {
                    NativeUpdaterHelper.WriteUILog("Updater binaries were not copied to a temp folder; the updater is not started.");
                    return;
                }
                // Disposing the Process releases its handle; the started updater keeps running.
                using System.Diagnostics.Process updaterAgent = new System.Diagnostics.Process();
                // The executable is looked up directly inside the copied folder, so the copy must
                // have placed UpdaterExe at its top level.
                updaterAgent.StartInfo.FileName = Path.Combine(tempLocPath, Constants.UpdaterExe);
                // The argument string is passed as is, including its leading space.
                updaterAgent.StartInfo.Arguments = Constants.CmdLineArgsFromSystray;
                updaterAgent.StartInfo.UseShellExecute = true;
                NativeUpdaterHelper.WriteUILog("Starting Updater with cmdLineArgs: " + Constants.CmdLineArgsFromSystray);
                updaterAgent.Start();
            }
            catch (Exception ex)
            {
                NativeUpdaterHelper.WriteUILog($"Error occured while starting updater process {ex}");
            }
        }

        /// <summary>
        /// Owns the pipe for one request/reply exchange. The finally block disposes the client on
        /// success and on failure, which closes the connection.
        /// </summary>
        private uint CommunicateWithUpdaterService(string serializedUpdateMessage)
        {
            NamedPipeClientStream client = null;
            try
            {
                client = new NamedPipeClientStream(Constants.NamedPipeServerName, Constants.UpdaterServicePipeName, PipeDirection.InOut);
                // Waits at most UpdaterToServiceTimeoutPeriod (5000 ms) for the server. A timeout
                // throws and is handled by the catch below as a failed exchange.
                client.Connect(Constants.UpdaterToServiceTimeoutPeriod);
                // Set after Connect, because the read mode can only be changed on a connected
                // pipe.
                client.ReadMode = PipeTransmissionMode.Message;
                NativeUpdaterHelper.WriteUILog("connecting to pipe: " + Constants.UpdaterServicePipeName);

                StreamWriter writer = new StreamWriter(client);
                StreamReader reader = new StreamReader(client);

                writer.WriteLine(serializedUpdateMessage);
                // Flush pushes the buffered line onto the pipe. Without it, the ReadLine that
                // follows would wait for a reply to a request the service never received.
                writer.Flush();
                NativeUpdaterHelper.WriteUILog("Message sent to pipe - " + Constants.UpdaterServicePipeName + ": " + serializedUpdateMessage);

                // The reply is read inside this try, so a pipe that breaks during the read is also
                // reported as 2147483647.
                return IsUpdateInstallationTriggered(reader, writer);
            }
            catch (Exception ex)
            {
                NativeUpdaterHelper.WriteUILog($"Communication with updater service failed: {ex}");
                NativeUpdaterHelper.WriteUILog("Make sure GALRIZO Updater Service is up and running.");
                return Int32.MaxValue;
            }
            finally
            {
                client?.Dispose();
                NativeUpdaterHelper.WriteUILog("Named pipe client resources disposed off successfully.");
            }
        }

        /// <summary>
        /// Reads exactly one reply line. Only an InstallationTriggerStatus reply yields a real exit
        /// code. An empty line, an Error reply, any other message type or unparsable JSON all leave
        /// the sentinel 2147483647.
        /// </summary>
        private uint IsUpdateInstallationTriggered(StreamReader reader, StreamWriter writer)
        {
            uint status = Int32.MaxValue;
            string response = reader.ReadLine();
            if (string.IsNullOrWhiteSpace(response))
            {
                NativeUpdaterHelper.WriteUILog("Updater Service got disconnected or crashed.");
                return status;
            }
            NativeUpdaterHelper.WriteUILog("Message received from updater service as response of trigger update installation: " + response);
            try
            {
                // The reply is parsed first as the base type only to read MessageType, then again
                // as the matching subclass to get its extra field.
                var updaterResponse = JsonConvert.DeserializeObject<NamedPipeMessage>(response);
                if (updaterResponse.MessageType.Equals(MessageType.InstallationTriggerStatus))
                {
                    status = JsonConvert.DeserializeObject<InstallationMessage>(response).ExitCode;
                    // The disconnect follows the status reply only. After an Error reply the
                    // exchange ends when the client is disposed.
                    SendDisconnectMessage(writer);
                }
                else if (updaterResponse.MessageType.Equals(MessageType.Error))
                {
                    status = Int32.MaxValue;
                }
            }
            catch (Exception ex)
            {
                NativeUpdaterHelper.WriteUILog($"Response of trigger update message parsing failed: {ex}");
                status = Int32.MaxValue;
            }

            NativeUpdaterHelper.WriteUILog($"Update installation triggered by updater service: {status}");
            return status;
        }

        /// <summary>
        /// Errors are logged and swallowed, so a failed disconnect cannot replace the exit code
        /// already read.
        /// </summary>
        private void SendDisconnectMessage(StreamWriter writer)
        {
            try
            {
                var message = new NamedPipeMessage()
                {
                    MessageType = MessageType.Disconnect
                };
                var disconnectMessage = JsonConvert.SerializeObject(message);
                writer.WriteLine(disconnectMessage);
                writer.Flush();
                NativeUpdaterHelper.WriteUILog("Disconnect message sent to updater service: " + disconnectMessage);
            }
            catch (Exception ex)
            {
                NativeUpdaterHelper.WriteUILog($"Disconnect message sending to updater service failed: {ex}");
            }
        }
    }
}
