using System.Runtime.CompilerServices;
using Analytics;
using Obrotro.Settings.Common.Logging;
using Obrotro.Settings.Common.Models;
using ZaltaTor.Bridge;
using ZaltaTor.Configuration;
using ZaltaTor.Services;
using ZaltaTor.Telemetry;
using Xunit;

// The program's static state (logger, service container, command line) is shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZaltaTor.Tests
{
    internal static class TestHost
    {
        /// <summary>Local application data of this test run, so nothing is written to the user's own.</summary>
        public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "ZaltaTor.Tests-" + Guid.NewGuid().ToString("N"));

        public static RecordingLogger Log { get; private set; } = new RecordingLogger();

        [ModuleInitializer]
        internal static void RedirectLocalApplicationData()
        {
            // GetFolderPath answers an empty path for a folder that does not exist.
            Directory.CreateDirectory(DataFolder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
        }

        /// <summary>
        /// Starts the way App does, without its window: a fresh logger, the command line, and the
        /// services configured with the shipped appsettings.json.
        /// </summary>
        public static ServiceContainer Configure(params string[] args)
        {
            Log = new RecordingLogger();
            LogService.Logger.SetInstance(Log);
            var commandLine = CommandLineParser.Parse(args);
            ServiceContainer.Reset();
            var container = ServiceContainer.Instance;
            ServiceConfiguration.ConfigureServices(container, commandLine.EntryPoint, new AppConfig());
            return container;
        }
    }

    internal sealed class RecordingLogger : ILogger
    {
        public List<(LogLevel Level, string Message)> Entries { get; } = new List<(LogLevel, string)>();

        public void Log(LogLevel level, string message) { lock (Entries) Entries.Add((level, message)); }
        public void Debug(string message) => Log(LogLevel.Debug, message);
        public void Info(string message) => Log(LogLevel.Info, message);
        public void Warning(string message) => Log(LogLevel.Warning, message);
        public void Error(string message) => Log(LogLevel.Error, message);
        public void Error(string message, Exception exception) => Log(LogLevel.Error, message);
        public void LogAot(string message) => Log(LogLevel.Aot, message);
    }

    /// <summary>Stands where the WebView2 page is: records each call the host makes into the page.</summary>
    internal sealed class RecordingCalls : ICallsToJavascript
    {
        public List<(string Object, string Method, object[] Args)> Calls { get; } = new List<(string, string, object[])>();

        public void InvokeScript(string functionName, params object[] args) => Calls.Add((string.Empty, functionName, args));
        public Task InvokeScriptAsync(string functionName, params object[] args) { InvokeScript(functionName, args); return Task.CompletedTask; }
        public Task InvokeCallbackAsync(string objectName, string callbackName, params object[] args)
        {
            Calls.Add((objectName, callbackName, args));
            return Task.CompletedTask;
        }
        public Task AddScriptToExecuteOnDocumentCreatedAsync(string script) => Task.CompletedTask;
    }

    /// <summary>Stands where the analytics library is: records each event sent.</summary>
    internal sealed class RecordingGateway : IAnalyticsGateway
    {
        public bool OptedIn { get; set; } = true;
        public List<(string Action, Dictionary<string, string> Properties)> Events { get; } = new List<(string, Dictionary<string, string>)>();

        public bool IsGoogleAnalyticsEnabled() => OptedIn;
        public bool Init(string appVersion) => true;

        public void LogEvent(string action, AnalyticsProperty[] props, int samplingRate, ConfigParams config)
        {
            lock (Events) Events.Add((action, props.ToDictionary(p => p.propertyName, p => p.propertyValue)));
        }

        public bool TryGetTapDiscoveryInfo(out string? applicationId, out string? discoveryEndPoint, out string? secretKey)
        {
            applicationId = "app";
            discoveryEndPoint = "discovery";
            secretKey = "secret";
            return true;
        }
    }
}
