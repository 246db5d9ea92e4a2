/*
 * Registers the cache and the provider as singletons, with IModelAnalyzer resolving to that same
 * ModelProvider instance, so all consumers share one provider and one relation cache for the
 * container's lifetime.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.ModelAnalysis;
using VelnoMex.Shopify.Sage100Connect.Model.Provider.Cache;
using Microsoft.Extensions.DependencyInjection;

namespace VelnoMex.Shopify.Sage100Connect.Model.Provider;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddModelProvider(this IServiceCollection serviceCollection)
    {
        serviceCollection.AddSingleton<ModelRelationCache>();
        serviceCollection.AddSingleton<ModelProvider>();
        serviceCollection.AddSingleton<IModelAnalyzer>(sp => sp.GetRequiredService<ModelProvider>());

        return serviceCollection;
    }
}
