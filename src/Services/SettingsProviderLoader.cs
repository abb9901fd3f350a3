using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using System.Threading.Tasks;
using Obrotro.Settings.Common.Services;
using Obrotro.Settings.Common.SettingsProvider;
using ZaltaTor.Configuration;
using ZaltaTor.LogService;

namespace ZaltaTor.Services
{
    /// <summary>
    /// Discovers and loads <see cref="ISettingsProvider"/> implementations from configured
    /// probe directories.
    ///
    /// Loading strategy per probe directory:
    ///   1. If a DLL whose name equals the config entry Name exists in the directory, load it;
    ///      otherwise scan all DLLs in that directory.
    ///   2. Load via <see cref="PluginLoadContext"/> for per-plugin dependency isolation.
    ///   3. For every concrete, non-abstract type that implements <see cref="ISettingsProvider"/>,
    ///      attempt construction in order:
    ///      a. Constructor with <see cref="ISettingsHelperServicesFactory"/>.
    ///      b. Parameterless constructor.
    /// </summary>
    internal static class SettingsProviderLoader
    {
        // Maximum time to wait for a provider constructor before abandoning it.
        private const int PluginConstructorTimeoutMs = 10_000;

        /// <summary>
        /// Returns providers in config order, then file order, then exported-type order. An entry
        /// whose directory is missing, or whose DLLs hold no provider, adds nothing. A failing DLL
        /// or constructor never stops the remaining entries.
        /// </summary>
        public static IReadOnlyList<ISettingsProvider> Load(
            IEnumerable<ProviderConfig> providerConfigs,
            ISettingsHelperServicesFactory servicesFactory)
        {
            var providers = new List<ISettingsProvider>();
            var contractType = typeof(ISettingsProvider);

            foreach (var entry in providerConfigs)
            {
                // A relative ProbePath is resolved against the application base directory, not the
                // current working directory, so launching from another folder finds the same
                // plug-ins.
                var probeDirectory = Path.IsPathRooted(entry.ProbePath)
                    ? entry.ProbePath
                    : Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, entry.ProbePath));

                if (!Directory.Exists(probeDirectory))
                {
                    Logger.Instance.Warning($"SettingsProviderLoader: probe directory for '{entry.Name}' not found: '{probeDirectory}'");
                    continue;
                }

                // When the named DLL exists only that file is scanned. Its sibling DLLs are then
                // treated as dependencies and are not searched for providers.
                var candidateDlls = GetCandidateDlls(probeDirectory, entry.Name);

                foreach (var dllPath in candidateDlls)
                {
                    // Each candidate DLL gets its own load context, so two plug-ins can carry
                    // different versions of the same dependency. The context is kept alive by the
                    // assembly loaded into it.
                    var pluginContext = new PluginLoadContext(dllPath);
                    try
                    {
                        Assembly assembly;
                        try
                        {
                            assembly = pluginContext.LoadFromAssemblyPath(dllPath);
                        }
                        catch (BadImageFormatException)
                        {
                            // Not a managed assembly (e.g. native DLL) — skip
                            continue;
                        }
                        catch (FileLoadException)
                        {
                            // Already loaded or version conflict — skip
                            continue;
                        }

                        // GetExportedTypes can throw when a dependency is missing. That lands in
                        // the outer catch and skips the whole DLL, not just one type.
                        var candidates = assembly.GetExportedTypes()
                            .Where(t => !t.IsAbstract && !t.IsInterface && contractType.IsAssignableFrom(t))
                            .ToList();

                        if (candidates.Count == 0) continue;

                        foreach (var providerType in candidates)
                        {
                            // These lookups only pick which warning to log. TryActivate repeats
                            // them to choose the constructor.
                            var hasFactoryCtor = providerType.GetConstructor(new[] { typeof(ISettingsHelperServicesFactory) }) != null;
                            var hasDefaultCtor = providerType.GetConstructor(Type.EmptyTypes) != null;

                            // Factory-first with parameterless fallback.
                            var provider = TryActivate(providerType, servicesFactory);
                            // A null result means either no usable constructor, a timeout, or a
                            // constructor that threw. The branches below tell these apart using
                            // the lookups above.
                            if (provider != null)
                            {
                                providers.Add(provider);
                                Logger.Instance.Info(
                                    $"SettingsProviderLoader: activated '{providerType.FullName}' " +
                                    $"(config: '{entry.Name}') from '{dllPath}'");
                            }
                            else if (!hasFactoryCtor && !hasDefaultCtor)
                            {
                                Logger.Instance.Warning(
                                    $"SettingsProviderLoader: skipping '{providerType.FullName}' from '{dllPath}': " +
                                    $"no compatible constructor (ISettingsHelperServicesFactory or parameterless).");
                            }
                            else
                            {
                                // Constructor threw an exception — the exception was logged
                                // by TryActivate. The warning below provides secondary context.
                                Logger.Instance.Warning(
                                    $"SettingsProviderLoader: failed to activate '{providerType.FullName}' " +
                                    $"from '{dllPath}': constructor threw — see preceding ERROR log for the root cause.");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only the message is logged here, not the stack trace. Any failure in
                        // this DLL ends up here, apart from bad-image and file-load errors during
                        // the load.
                        Logger.Instance.Warning($"SettingsProviderLoader: error processing '{dllPath}': {ex.Message}");
                    }
                }
            }

            return providers;
        }

        /// <summary>
        /// Returns the DLL path(s) to try for a probe directory.
        /// If a file named <c>{name}.dll</c> exists, returns just that.
        /// Otherwise returns all .dll files in the directory.
        /// </summary>
        private static IEnumerable<string> GetCandidateDlls(string probeDir, string name)
        {
            // A blank or null name skips straight to scanning every DLL. A name with no matching
            // file does the same.
            if (!string.IsNullOrWhiteSpace(name))
            {
                var named = Path.Combine(probeDir, name + ".dll");
                if (File.Exists(named)) return new[] { named };
            }

            // The enumeration is lazy, so the directory is read as the caller's foreach runs, not
            // when this method returns.
            return Directory.EnumerateFiles(probeDir, "*.dll", SearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// The factory constructor wins even when a parameterless one also exists. The
        /// parameterless one is only tried when the factory one is absent, never after it throws or
        /// times out.
        /// </summary>
        private static ISettingsProvider? TryActivate(Type providerType, ISettingsHelperServicesFactory servicesFactory)
        {
            var factoryCtor = providerType.GetConstructor(new[] { typeof(ISettingsHelperServicesFactory) });
            if (factoryCtor != null)
            {
                Logger.Instance.Info($"SettingsProviderLoader: TryActivate '{providerType.FullName}' via ISettingsHelperServicesFactory constructor");
                return InvokeWithTimeout(
                    () => (ISettingsProvider)factoryCtor.Invoke(new object[] { servicesFactory }),
                    providerType.FullName ?? providerType.Name,
                    "ISettingsHelperServicesFactory constructor");
            }

            var defaultCtor = providerType.GetConstructor(Type.EmptyTypes);
            if (defaultCtor != null)
            {
                Logger.Instance.Info($"SettingsProviderLoader: TryActivate '{providerType.FullName}' via parameterless constructor");
                return InvokeWithTimeout(
                    () => (ISettingsProvider)defaultCtor.Invoke(null),
                    providerType.FullName ?? providerType.Name,
                    "parameterless constructor");
            }

            return null;
        }

        /// <summary>
        /// Runs the constructor on a thread-pool thread with a timeout.
        /// The constructor task is abandoned on timeout (logged as an error) — it may complete
        /// in the background after the timeout.
        /// </summary>
        private static ISettingsProvider? InvokeWithTimeout(Func<ISettingsProvider> factory, string typeName, string ctorDescription)
        {
            using var cts = new CancellationTokenSource();
            // The token only stops the task if it has not started yet. A constructor that is
            // already running is not interrupted, because the constructor lambda never receives
            // the token.
            var task = Task.Run(factory, cts.Token);
            try
            {
                // This blocks the calling thread for up to 10,000 ms per provider. Three stuck
                // providers delay the load by about 30 s.
                if (!task.Wait(PluginConstructorTimeoutMs))
                {
                    // When the wait returns false, Cancel cannot stop the running constructor. The
                    // task keeps running unobserved, and anything it throws later is never logged
                    // here.
                    cts.Cancel();
                    Logger.Instance.Error(
                        $"SettingsProviderLoader: TryActivate '{typeName}' via {ctorDescription} " +
                        $"timed out after {PluginConstructorTimeoutMs} ms. " +
                        $"The constructor task has been abandoned on the thread-pool and may still " +
                        $"hold native handles or static state. " +
                        $"Ensure '{typeName}' constructors complete within {PluginConstructorTimeoutMs} ms, " +
                        $"or observe CancellationToken for long-running initialisation.");
                    return null;
                }
                // GetResult rethrows the original exception rather than an AggregateException. In
                // practice the Wait above has already thrown if the task faulted, so the
                // AggregateException catch is what handles constructor failures.
                return task.GetAwaiter().GetResult();
            }
            catch (AggregateException ae)
            {
                // Unwrap the TargetInvocationException wrapper from reflection-based invocation.
                var inner = ae.InnerException ?? ae;
                // ConstructorInfo.Invoke wraps exceptions in TargetInvocationException. Unwrapping
                // it logs the constructor's own exception and stack instead of the reflection
                // wrapper.
                if (inner is TargetInvocationException tie && inner.InnerException != null)
                    inner = tie.InnerException;
                Logger.Instance.Error(
                    $"SettingsProviderLoader: TryActivate '{typeName}' threw during {ctorDescription}: " +
                    $"{inner.GetType().Name}: {inner.Message}" +
                    $"{Environment.NewLine}{inner.StackTrace}");
                return null;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(
                    $"SettingsProviderLoader: TryActivate '{typeName}' threw during {ctorDescription}: " +
                    $"{ex.GetType().Name}: {ex.Message}" +
                    $"{Environment.NewLine}{ex.StackTrace}");
                return null;
            }
        }
    }
}
