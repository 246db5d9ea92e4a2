/*
 * Registers the core services: an open generic Lazy mapping that resolves values from the
 * container on first read, one shared connector runtime state, and shop API options bound from the
 * "shopApiMapping" configuration section.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Configuration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Runtime;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Runtime;

namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk;

public static class DependencyInjectionExtensions
{
    public static IServiceCollection AddCoreServices(this IServiceCollection serviceCollection)
    {
        // Any Lazy<T> a consumer asks for is built as a LazyObject<T>, so T is resolved only when
        // Value is first read.
        serviceCollection.AddTransient(typeof(Lazy<>), typeof(LazyObject<>));
        // TryAdd keeps any IConnectorRuntimeState registered earlier.
        serviceCollection.TryAddSingleton<IConnectorRuntimeState, ConnectorRuntimeState>();
        serviceCollection.AddOptions<ShopApiClientConfiguration>().Configure<IConfiguration>(static (options, configuration) =>
        {
            configuration.GetSection("shopApiMapping").Bind(options);
        });
        return serviceCollection;
    }
}
