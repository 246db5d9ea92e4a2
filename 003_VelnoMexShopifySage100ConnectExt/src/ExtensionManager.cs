/*
 * Scans each subfolder of the extensions directory for an extension.json manifest, lets an
 * optional provider choose which parsed manifests are active, and loads each active one into its
 * own load context, running its startup types against the passed service collection. Loaded
 * extensions are indexed by system name and by entry assembly, so a caller can map a type back to
 * its extension. Problems during Initialize are recorded as diagnostic lines rather than thrown.
 * The default load context's Resolving event is hooked so that assemblies the host cannot find are
 * looked up in the contexts of extensions loaded so far.
 */
using VelnoMex.Shopify.Sage100Connect.Extensibility.Sdk;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.Json;

namespace VelnoMex.Shopify.Sage100Connect.Extensibility
{
    /// <summary>
    /// Discovers extensions, loads each one into its own
    /// <see cref="ExtensionAssemblyLoadContext"/> and runs its registration startups.
    /// An optional <see cref="IExtensionProvider"/> selects which discovered extensions are active.
    /// </summary>
    public sealed class ExtensionManager : IExtensionManager
    {
        private const string ManifestFileName = "extension.json";

        /// <summary>
        /// Case-insensitive binding lets a manifest write "systemName" or "SystemName" and still
        /// fill the same property.
        /// </summary>
        private static readonly JsonSerializerOptions ManifestJsonOptions = new()
        {
            PropertyNameCaseInsensitive = true
        };

        private readonly ExtensionManagerOptions _options;
        private bool _initialized;

        private readonly List<string> _diagnostics = new();
        /// <summary>
        /// Only contexts of successfully loaded extensions are added, in load order, which is the
        /// order TryResolveFromExtensions asks them in.
        /// </summary>
        private readonly List<ExtensionAssemblyLoadContext> _loadContexts = new();
        /// <summary>
        /// Names compare ordinal-ignore-case, so "Orders" and "orders" count as the same extension
        /// and the second is skipped as a duplicate.
        /// </summary>
        private readonly Dictionary<string, Extension> _bySystemName = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Keyed by entry assembly only: GetExtension(Type) returns null for a type that lives in
        /// one of an extension's dependency assemblies.
        /// </summary>
        private readonly Dictionary<Assembly, Extension> _byAssembly = new();

        /// <summary>
        /// The handler is attached here, before any extension is loaded; it reads _loadContexts at
        /// resolve time, so it sees every extension added later.
        /// </summary>
        public ExtensionManager(ExtensionManagerOptions options)
        {
            _options = options;

            // When the default context cannot resolve an assembly, offer the loaded
            // extensions' folders before resolution fails.
            AssemblyLoadContext.Default.Resolving += TryResolveFromExtensions;
        }

        public IReadOnlyCollection<Extension> Extensions => _bySystemName.Values;

        public IReadOnlyList<string> Diagnostics => _diagnostics;

        /// <summary>
        /// The null check avoids the ArgumentNullException that TryGetValue would throw, so a null
        /// name yields null.
        /// </summary>
        public Extension GetExtension(string systemName) =>
            systemName is not null && _bySystemName.TryGetValue(systemName, out var extension)
                ? extension
                : null;

        public Extension GetExtension(Type type) =>
            type is not null && _byAssembly.TryGetValue(type.Assembly, out var extension)
                ? extension
                : null;

        /// <summary>
        /// Discovers and loads every active extension, consulting <see cref="ExtensionManagerOptions.Provider"/>
        /// to select the active ones. Safe to call more than once;
        /// only the first call does any work.
        /// </summary>
        public void Initialize(IServiceCollection services)
        {
            if (_initialized)
            {
                return;
            }

            // The flag is set before any work, so even if InitializeCore throws, a later call
            // returns at once and nothing is loaded twice.
            _initialized = true;

            try
            {
                InitializeCore(services);
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-manifest and per-extension handlers, such as
                // directory enumeration or the provider throwing; extensions already loaded before
                // the failure stay registered.
                _diagnostics.Add($"Extension loading failed: {ex.Message}");
            }
        }

        private void InitializeCore(IServiceCollection services)
        {
            // A null ExtensionsPath falls back to an "extensions" folder under the application's
            // base directory.
            var extensionsPath = _options.ExtensionsPath
                ?? Path.Combine(AppContext.BaseDirectory, "extensions");

            if (!Directory.Exists(extensionsPath))
            {
                _diagnostics.Add($"Extension directory not found: {extensionsPath}");
                return;
            }

            var manifests = ReadManifests(extensionsPath);
            if (manifests.Count == 0)
            {
                _diagnostics.Add("No extensions found.");
                return;
            }

            // With no provider every valid manifest is loaded; with one, only what it returns, in
            // its order, which also decides which of two same-named manifests wins.
            var active = _options.Provider?.GetActiveExtensions(manifests).ToList() ?? manifests;
            foreach (var manifest in active)
            {
                LoadAndInitialize(manifest, services);
            }
        }

        private List<ExtensionManifest> ReadManifests(string directory)
        {
            var all = new List<ExtensionManifest>();
            // Only immediate subfolders are searched, one manifest per folder; files in the root
            // and deeper folders are ignored.
            foreach (var subdirectory in Directory.EnumerateDirectories(directory))
            {
                var manifest = ReadManifest(subdirectory);
                if (manifest is not null)
                {
                    all.Add(manifest);
                }
            }

            return all;
        }

        private ExtensionManifest ReadManifest(string extensionDirectory)
        {
            var manifestFile = Path.Combine(extensionDirectory, ManifestFileName);
            // A folder without a manifest is skipped silently, with no diagnostic.
            if (!File.Exists(manifestFile))
            {
                return null;
            }

            try
            {
                var manifest = JsonSerializer.Deserialize<ExtensionManifest>(
                    File.ReadAllText(manifestFile), ManifestJsonOptions);

                // Deserialize returns null for a JSON literal null, so that case is reported as
                // invalid along with blank required fields.
                if (manifest is null || string.IsNullOrWhiteSpace(manifest.SystemName)
                    || string.IsNullOrWhiteSpace(manifest.EntryAssembly))
                {
                    _diagnostics.Add($"Invalid manifest in '{extensionDirectory}' (systemName/entryAssembly missing).");
                    return null;
                }

                // Overwrites any value from the JSON with the folder actually scanned.
                manifest.DirectoryPath = extensionDirectory;
                return manifest;
            }
            catch (Exception ex)
            {
                _diagnostics.Add($"Could not read manifest in '{extensionDirectory}': {ex.Message}");
                return null;
            }
        }

        private void LoadAndInitialize(ExtensionManifest manifest, IServiceCollection services)
        {
            // Checked before anything is loaded, so the first manifest with a given name wins and
            // a later duplicate never gets a load context.
            if (_bySystemName.ContainsKey(manifest.SystemName))
            {
                _diagnostics.Add($"Duplicate extension system name '{manifest.SystemName}' skipped.");
                return;
            }

            if (!IsSignatureValid(manifest))
            {
                _diagnostics.Add($"Extension '{manifest.SystemName}' rejected by signature validation.");
                return;
            }

            if (!File.Exists(manifest.EntryAssemblyPath))
            {
                _diagnostics.Add($"Entry assembly not found for '{manifest.SystemName}': {manifest.EntryAssemblyPath}");
                return;
            }

            try
            {
                var context = new ExtensionAssemblyLoadContext(manifest.SystemName, manifest.EntryAssemblyPath);
                // The name comes from the file name, e.g. "Orders.Extension.dll" gives
                // "Orders.Extension"; loading by name goes through the context's Load override,
                // which finds the file via the resolver built from the entry path.
                var assemblyName = new AssemblyName(Path.GetFileNameWithoutExtension(manifest.EntryAssembly));
                var assembly = context.LoadFromAssemblyName(assemblyName);

                // Startups run before the optional Initializer hook, and both write into the same
                // service collection the host passed in.
                ExtensionStartupHelper.ExecuteExtensionStartups(assembly, services);
                _options.Initializer?.InitializeExtension(manifest, assembly, services);

                var extension = new Extension
                {
                    Manifest = manifest,
                    EntryAssembly = assembly
                };

                // Indexing happens only after both startup steps succeed; if either throws, the
                // extension is not listed and its context is not offered to the resolver, though
                // services a startup added before throwing remain.
                _loadContexts.Add(context);
                _bySystemName[manifest.SystemName] = extension;
                _byAssembly[assembly] = extension;

                _diagnostics.Add($"Loaded extension '{manifest.SystemName}'.");
            }
            catch (Exception ex)
            {
                _diagnostics.Add($"Could not load extension '{manifest.SystemName}': {ex.Message}");
            }
        }

        private static bool IsSignatureValid(ExtensionManifest manifest) => true;

        /// <summary>
        /// Last-chance assembly resolution: when a dependency is not found by the default context,
        /// ask each extension context whether it owns the assembly and can supply it.
        /// </summary>
        private Assembly TryResolveFromExtensions(AssemblyLoadContext context, AssemblyName assemblyName)
        {
            // The first context that owns the name supplies it, so when two extensions ship the
            // same assembly, the earlier-loaded one wins.
            foreach (var extensionContext in _loadContexts)
            {
                var resolved = extensionContext.ResolveIfOwned(assemblyName);
                if (resolved is not null)
                {
                    return resolved;
                }
            }

            // Returning null lets the runtime continue its normal failure path for an unresolved
            // assembly.
            return null;
        }
    }
}
