using System;
using System.Reflection;
using System.Runtime.Loader;

namespace ZaltaTor.Services
{
    /// <summary>
    /// Minimal plugin isolation. Obrotro.Settings.Common is excluded so shared types resolve from the default
    /// host loader; plugin-local dependencies are resolved beside their plugin assembly.
    /// </summary>
    internal sealed class PluginLoadContext : AssemblyLoadContext
    {
        private readonly AssemblyDependencyResolver _resolver;

        /// <summary>
        /// Not collectible, so a plugin assembly stays loaded for the life of the process.
        /// </summary>
        public PluginLoadContext(string pluginPath) : base(isCollectible: false)
        {
            // GacsClientService.Net must also resolve from the default host context (like Obrotro.Settings.Common) so
            // plugins and host share the same instance. Also excluded: libctxgacsWinCLI (the native wrapper requires
            // the default context).
            _resolver = new AssemblyDependencyResolver(pluginPath);
        }

        protected override Assembly? Load(AssemblyName assemblyName)
        {
            // Returning null sends these names to the default context, so type identity and the
            // native wrapper are shared with the host. A plugin that ships its own copy of one of
            // them does not have that copy loaded.
            if (string.Equals(assemblyName.Name, "Obrotro.Settings.Common", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(assemblyName.Name, "GacsClientService.Net", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(assemblyName.Name, "libctxgacsWinCLI", StringComparison.OrdinalIgnoreCase))
                return null; // Let default host context resolve it

            var assemblyPath = _resolver.ResolveAssemblyToPath(assemblyName);
            // Null means the dependency is not beside the plugin, so it falls back to the default
            // context.
            if (assemblyPath is not null) return LoadFromAssemblyPath(assemblyPath);
            return null;
        }

        protected override IntPtr LoadUnmanagedDll(string unmanagedDllName)
        {
            var dllPath = _resolver.ResolveUnmanagedDllToPath(unmanagedDllName);
            // IntPtr.Zero sends the native lookup on to the default probing.
            return dllPath is null ? IntPtr.Zero : LoadUnmanagedDllFromPath(dllPath);
        }
    }
}
