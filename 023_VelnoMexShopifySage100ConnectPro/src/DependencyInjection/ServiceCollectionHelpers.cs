/*
 * Registers a model processor type as a singleton and, when the type also implements
 * IModelChangeQueueProcessor or IChildObjectProvider, adds a singleton registration for each such
 * interface that resolves the same concrete instance.
 */
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Contracts.Processing;
using Microsoft.Extensions.DependencyInjection;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.DependencyInjection;

public static class ServiceCollectionHelpers
{
    #region Methods

    public static IServiceCollection AddModelProcessor<TModelProcessor>(this IServiceCollection serviceCollection)
        where TModelProcessor : class, IModelProcessor
    {
        // The type is registered only under its concrete type here, not as IModelProcessor.
        serviceCollection.AddSingleton<TModelProcessor>();

        // registration exposing the same instance additionally for both roles held
        // when one object carries them
        if (typeof(IModelChangeQueueProcessor).IsAssignableFrom(typeof(TModelProcessor)))
        {
            // The factory resolves the already registered TModelProcessor instead of building a
            // new object, so every role shares one instance.
            serviceCollection.AddSingleton<IModelChangeQueueProcessor>(sp => (IModelChangeQueueProcessor)(object)sp.GetRequiredService<TModelProcessor>());
        }

        if (typeof(IChildObjectProvider).IsAssignableFrom(typeof(TModelProcessor)))
        {
            serviceCollection.AddSingleton<IChildObjectProvider>(sp => (IChildObjectProvider)(object)sp.GetRequiredService<TModelProcessor>());
        }

        // Returns the same collection so registrations can be chained.
        return serviceCollection;
    }

    #endregion
}
