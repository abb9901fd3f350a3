using System.Threading.Tasks;

namespace ZaltaTor.Bridge
{
    /// <summary>
    /// Provides utilities for calling JavaScript functions from native C# code through the WebView2 bridge.
    /// </summary>
    public interface ICallsToJavascript
    {
        /// <summary>
        /// Synchronously calls a JavaScript function in the WebView2 context.
        /// </summary>
        /// <param name="functionName">The name of the JavaScript function to call.</param>
        /// <param name="args">Arguments to pass to the JavaScript function.</param>
        void InvokeScript(string functionName, params object[] args);

        /// <summary>
        /// Asynchronously calls a JavaScript function in the WebView2 context.
        /// </summary>
        /// <param name="functionName">The name of the JavaScript function to call.</param>
        /// <param name="args">Arguments to pass to the JavaScript function.</param>
        /// <returns>Task representing the execution.</returns>
        Task InvokeScriptAsync(string functionName, params object[] args);

        /// <summary>
        /// Asynchronously invokes a callback method on a specific JavaScript callback object.
        /// This is used for custom callback objects like SettingsProviderCallbacks.
        /// </summary>
        /// <param name="objectName">The name of the JavaScript callback object (e.g., "SettingsProviderCallbacks").</param>
        /// <param name="callbackName">The name of the callback method to invoke.</param>
        /// <param name="args">Arguments to pass to the callback method.</param>
        /// <returns>Task representing the execution.</returns>
        Task InvokeCallbackAsync(string objectName, string callbackName, params object[] args);

        /// <summary>
        /// Adds a script that WebView2 executes immediately after each new document is created,
        /// before any document scripts run. Use for in-document early injection only, not page navigation.
        /// </summary>
        /// <param name="script">JavaScript source to add.</param>
        Task AddScriptToExecuteOnDocumentCreatedAsync(string script);
    }
}
