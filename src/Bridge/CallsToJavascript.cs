/*
 * Runs JavaScript in a WebView2 page on behalf of native code. Each public call builds a script
 * string and passes it to CoreWebView2.ExecuteScriptAsync. It logs the start and the end with the
 * first argument as an id, and on failure it logs and rethrows. The two builders turn C# arguments
 * into JavaScript literals and wrap the call in a self-invoking function that checks the target
 * exists and catches script errors, so those errors reach the browser console rather than the
 * returned task. InvokeScript is the one blocking entry point and waits by pumping the dispatcher.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace ZaltaTor.Bridge
{
    /// <summary>
    /// Implementation of communication utilities for calling JavaScript from native C#.
    /// </summary>
    public class CallsToJavascript : ICallsToJavascript
    {
        /// <summary>
        /// Set once in the constructor and never null afterwards; every script in this class runs
        /// through it.
        /// </summary>
        private readonly CoreWebView2 _coreWebView2;

        /// <summary>
        /// Initializes a new instance of the CallsToJavascript class.
        /// </summary>
        /// <param name="coreWebView2">The CoreWebView2 instance for script execution.</param>
        public CallsToJavascript(CoreWebView2 coreWebView2)
        {
            _coreWebView2 = coreWebView2 ?? throw new ArgumentNullException(nameof(coreWebView2));
        }

        /// <summary>
        /// Synchronously calls a JavaScript function in the WebView2 context.
        /// </summary>
        /// <param name="functionName">The name of the JavaScript function to call.</param>
        /// <param name="args">Arguments to pass to the JavaScript function.</param>
        public void InvokeScript(string functionName, params object[] args)
        {
            try
            {
                // The first argument serves only as an id in log lines; with null or empty args
                // the comparison is false and "unknown" is logged.
                var id0 = args?.Length > 0 ? args[0] : "unknown";
                LogService.Logger.Instance.Debug($"InvokeScript: Calling {functionName} id={id0} with {args?.Length ?? 0} arguments");

                string scriptCall = BuildJavaScriptCall(functionName, args);

                // This returns once the script has run. ExecuteScriptAsync completes through the UI
                // thread's message loop, so the wait keeps pumping messages in a nested frame
                // instead of blocking the thread it is called on.
                var scriptTask = _coreWebView2.ExecuteScriptAsync(scriptCall);
                var frame = new System.Windows.Threading.DispatcherFrame();
                // The continuation is scheduled on the caller's synchronization context, so it
                // runs inside the pumped frame and sets Continue to false, which makes PushFrame
                // return; without a current synchronization context
                // FromCurrentSynchronizationContext throws, and the catch logs and rethrows that.
                scriptTask.ContinueWith(_ => frame.Continue = false, TaskScheduler.FromCurrentSynchronizationContext());
                System.Windows.Threading.Dispatcher.PushFrame(frame);
                // By now the task has finished, so Wait returns at once; a faulted script call
                // surfaces here wrapped in an AggregateException.
                scriptTask.Wait();
                LogService.Logger.Instance.Debug($"InvokeScript: Successfully called {functionName} id={id0}");
            }
            catch (Exception ex)
            {
                object id0 = args?.Length > 0 ? args[0] : "unknown";
                LogService.Logger.Instance.Error($"InvokeScript error calling {functionName} id={id0}: {ex.Message}", ex);
                // A bare throw keeps the original stack trace after logging.
                throw;
            }
        }

        /// <summary>
        /// Asynchronously calls a JavaScript function in the WebView2 context.
        /// </summary>
        public async Task InvokeScriptAsync(string functionName, params object[] args)
        {
            try
            {
                var id0 = args?.Length > 0 ? args[0] : "unknown";
                LogService.Logger.Instance.Debug($"InvokeScriptAsync: Calling {functionName} id={id0} with {args?.Length ?? 0} arguments");

                string scriptCall = BuildJavaScriptCall(functionName, args);

                // Errors thrown while the target function runs are caught inside the built script
                // and only reach the browser console; exceptions here come from the WebView2 call
                // itself.
                await _coreWebView2.ExecuteScriptAsync(scriptCall);
                LogService.Logger.Instance.Debug($"InvokeScriptAsync: Successfully called {functionName} id={id0}");
            }
            catch (Exception ex)
            {
                object id0 = args?.Length > 0 ? args[0] : "unknown";
                LogService.Logger.Instance.Error($"InvokeScriptAsync error calling {functionName} id={id0}: {ex.Message}", ex);
                throw;
            }
        }

        public async Task InvokeCallbackAsync(string objectName, string callbackName, params object[] args)
        {
            try
            {
                var id0 = args?.Length > 0 ? args[0] : "unknown";
                LogService.Logger.Instance.Debug($"InvokeCallbackAsync: Calling {objectName}.{callbackName} id={id0} with {args?.Length ?? 0} arguments");

                // Unlike InvokeScriptAsync, the target is looked up as a property of window rather
                // than by a bare name.
                string script = BuildCallbackScript(objectName, callbackName, args);

                await _coreWebView2.ExecuteScriptAsync(script);
                LogService.Logger.Instance.Debug($"InvokeCallbackAsync: Successfully called {objectName}.{callbackName} id={id0}");
            }
            catch (Exception ex)
            {
                object id0 = args?.Length > 0 ? args[0] : "unknown";
                LogService.Logger.Instance.Error($"InvokeCallbackAsync error calling {objectName}.{callbackName} id={id0}: {ex.Message}", ex);
                throw;
            }
        }

        public async Task AddScriptToExecuteOnDocumentCreatedAsync(string script)
        {
            try
            {
                // Logs at most the first 80 characters: a 200-character script appears as its
                // first 80 followed by "..."; a null script throws here and is logged and
                // rethrown.
                string preview = script.Length > 80 ? script[..80] + "..." : script;
                LogService.Logger.Instance.Debug($"AddScriptToExecuteOnDocumentCreatedAsync: Adding script '{preview}'");

                await _coreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(script);
                LogService.Logger.Instance.Debug($"AddScriptToExecuteOnDocumentCreatedAsync: Successfully added script '{preview}'");
            }
            catch (Exception ex)
            {
                LogService.Logger.Instance.Error($"AddScriptToExecuteOnDocumentCreatedAsync error: {ex.Message}", ex);
                throw;
            }
        }

        /// <summary>
        /// functionName is inserted into the script text as written, so it has to be a valid
        /// JavaScript expression naming a function, such as a global name.
        /// </summary>
        private string BuildJavaScriptCall(string functionName, params object[] args)
        {
            // Build argument list
            var argList = new System.Collections.Generic.List<string>();
            if (args != null)
            {
                foreach (var arg in args)
                {
                    // Arguments become JavaScript literals. Null becomes null, strings are
                    // single-quoted and escaped, bools become lowercase true or false, and
                    // everything else is written in the invariant culture, so a number keeps
                    // its decimal point.
                    if (arg == null)
                    {
                        argList.Add("null");
                    }
                    else if (arg is string str)
                    {
                        argList.Add($"'{EscapeJsonForJavaScript(str)}'");
                    }
                    else if (arg is bool b)
                    {
                        // bool.ToString gives True or False, which lowercases to the JavaScript
                        // literals true and false.
                        argList.Add(b.ToString()?.ToLower() ?? "false");
                    }
                    else
                    {
                        // For example, the double 1.5 becomes 1.5 even where the current culture
                        // writes 1,5; any other object contributes its invariant-culture string
                        // form, unquoted.
                        argList.Add(Convert.ToString(arg, CultureInfo.InvariantCulture) ?? "null");
                    }
                }
            }

            // For args ("a'b", 5, true, null) this yields 'a\'b', 5, true, null.
            string argsString = string.Join(", ", argList);
            // The id is the already formatted first literal, so it can be placed directly in
            // console.log; the fallback is quoted so that it is a JavaScript string.
            string id0 = argList.Count > 0 ? argList[0] : "'N/A'";

            // Simple script without return statement
            return $@"
                (function() {{
                    try {{
                        console.log('[BRIDGE C#] {functionName} id:', {id0});
                        if (typeof {functionName} === 'function') {{
                            {functionName}({argsString});
                        }} else {{
                            console.error('[BRIDGE C#] {functionName} is not a function');
                        }}
                    }} catch (e) {{
                        console.error('[BRIDGE C#] Error calling {functionName} id:', {id0}, e);
                    }}
                }})();";
        }

        /// <summary>
        /// Uses the same argument conversion as BuildJavaScriptCall; the generated script calls
        /// window.objectName.callbackName only when both are truthy, and otherwise logs "not
        /// available" to the console.
        /// </summary>
        private string BuildCallbackScript(string objectName, string callbackName, params object[] args)
        {
            // Build argument list
            var argList = new System.Collections.Generic.List<string>();
            if (args != null)
            {
                foreach (var arg in args)
                {
                    if (arg == null)
                    {
                        argList.Add("null");
                    }
                    else if (arg is string str)
                    {
                        argList.Add($"'{EscapeJsonForJavaScript(str)}'");
                    }
                    else if (arg is bool b)
                    {
                        argList.Add(b.ToString()?.ToLower() ?? "false");
                    }
                    else
                    {
                        argList.Add(Convert.ToString(arg, CultureInfo.InvariantCulture) ?? "null");
                    }
                }
            }

            string argsString = string.Join(", ", argList);
            string id0 = argList.Count > 0 ? argList[0] : "'N/A'";

            // Script that calls the callback object's method directly from window
            return $@"
                (function() {{
                    try {{
                        console.log('[BRIDGE C#] {objectName}.{callbackName} id:', {id0});
                        if (window.{objectName} && window.{objectName}.{callbackName}) {{
                            window.{objectName}.{callbackName}({argsString});
                        }} else {{
                            console.error('[BRIDGE C#] {objectName}.{callbackName} not available');
                        }}
                    }} catch (e) {{
                        console.error('[BRIDGE C#] Error calling {objectName}.{callbackName} id:', {id0}, e);
                    }}
                }})();";
        }

        private static string EscapeJsonForJavaScript(string json)
        {
            // Backslashes are doubled first so the backslashes added before quotes are not doubled
            // again; carriage returns and line feeds are dropped rather than escaped, keeping the
            // single-quoted literal on one line, so it's followed by CR LF and ok becomes it\'sok.
            return json.Replace("\\", "\\\\")
                       .Replace("'", "\\'")
                       .Replace("\"", "\\\"")
                       .Replace("\r", "")
                       .Replace("\n", "");
        }
    }
}
