/*
 * Contract for a hook that gets a manifest and its entry assembly and registers services.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;

namespace VelnoMex.Shopify.Sage100Connect.Extensibility.Sdk;

public interface IExtensionInitializer
{
    void InitializeExtension(ExtensionManifest manifest, Assembly entryAssembly, IServiceCollection services);
}
