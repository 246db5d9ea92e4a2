using VelnoMex.Shopify.Sage100Connect.Extensibility.Sdk;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Runtime.Loader;

namespace VelnoMex.Shopify.Sage100Connect.Extensibility
{
    /// <summary>
    /// Registration point for the extension system. The app's composition root calls
    /// <c>services.LoadExtensions()</c> exactly once and before the container is built; the
    /// optional <paramref name="configure"/> lambda is how a host customizes the manager at
    /// that single seam (for example supplying its own <see cref="IExtensionProvider"/> or a
    /// different extensions folder). Registering the manager as a singleton makes it the one
    /// shared instance the whole host resolves extensions from.
    /// </summary>
    public static class ExtensibilityServiceCollectionExtensions
    {
        /// <summary>
        /// Discovers, loads, and initializes extensions, then registers the resulting
        /// <see cref="IExtensionManager"/> in the container. Intended to be called once,
        /// from the composition root.
        /// </summary>
        public static IServiceCollection LoadExtensions(
            this IServiceCollection services,
            Action<ExtensionManagerOptions> configure = null)
        {
            var options = new ExtensionManagerOptions();
            configure?.Invoke(options);

            var manager = new ExtensionManager(options);
            manager.Initialize(services);

            services.AddSingleton<IExtensionManager>(manager);
            return services;
        }
    }
}
