using VelnoMex.Shopify.Sage100Connect.KeyImport.Sdk.Contracts.Data;
using VelnoMex.Shopify.Sage100Connect.KeyImport.Sdk.Data;
using VelnoMex.Shopify.Sage100Connect.KeyImport.Sdk.Processors;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.KeyImport.Sdk;

/// <summary>
/// Registers the key import - re-reads the ERP keys of the existing variants so that they are never
/// re-created. It runs on its own timer, independently of the product import, and is also available as
/// a manual job.
/// </summary>
public static class KeyImportServiceCollectionExtensions
{
    /// <param name="services">The services.</param>
    /// <returns>The services for chaining.</returns>
    public static IServiceCollection AddKeyImport(this IServiceCollection services)
    {

        services.TryAddSingleton<IKeyImportStageContext, KeyImportStageContext>();
        services.TryAddSingleton<IKeyImportContext, KeyImportContext>();

        services.TryAddSingleton<KeyImportProcessor>();

        return services;
    }
}
