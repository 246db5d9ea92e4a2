using System.IO;
using System.Reflection;
using System.Runtime.Loader;

namespace VelnoMex.Shopify.Sage100Connect.Extensibility
{
    /// <summary>
    /// Loads an extension's entry assembly and its dependencies into a load context of its
    /// own so the extension is isolated from the host and from other extensions.
    ///
    /// CLR assembly identities must be unique within a load context, so when two extensions
    /// ship the same SDK version (e.g. Extensibility.Sdk 1.0.0) they must live in separate
    /// contexts — otherwise the second load fails and falls back to the host's copy.
    ///
    /// Dependencies are resolved from the extension's own folder via
    /// <see cref="AssemblyDependencyResolver"/>, which reads the entry assembly's
    /// <c>.deps.json</c>; anything it does not resolve is left to the host and framework.
    /// </summary>
    internal sealed class ExtensionAssemblyLoadContext : AssemblyLoadContext
    {
        private readonly AssemblyDependencyResolver _resolver;

        public ExtensionAssemblyLoadContext(string systemName, string entryAssemblyPath)
            : base($"Extension:{systemName}", isCollectible: false)
        {
            _resolver = new AssemblyDependencyResolver(entryAssemblyPath);
        }

        /// <summary>Resolves and loads an extension-owned assembly, or null to defer to the host.</summary>
        protected override Assembly Load(AssemblyName assemblyName)
        {
            var path = _resolver.ResolveAssemblyToPath(assemblyName);
            if (path is null || !File.Exists(path))
            {
                return null; // not an extension dependency → host or framework resolves it
            }

            return LoadFromAssemblyPath(path);
        }

        /// <summary>Loads an unmanaged dependency from the extension's folder, or defers to the
        /// default probing when the resolver does not know it.</summary>
        protected override nint LoadUnmanagedDll(string unmanagedDllName)
        {
            var path = _resolver.ResolveUnmanagedDllToPath(unmanagedDllName);
            return path is null ? nint.Zero : LoadUnmanagedDllFromPath(path);
        }

        /// <summary>
        /// Entry point for resolving a dependency from outside this context
        /// (see <see cref="ExtensionManager"/>): returns the assembly if this extension owns
        /// it, or null so the next context can be consulted.
        /// </summary>
        public Assembly ResolveIfOwned(AssemblyName assemblyName)
        {
            var path = _resolver.ResolveAssemblyToPath(assemblyName);
            if (path is null || !File.Exists(path))
            {
                return null;
            }

            return LoadFromAssemblyPath(path);
        }
    }
}
