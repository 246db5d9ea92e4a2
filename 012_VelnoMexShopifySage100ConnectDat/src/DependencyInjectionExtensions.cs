/*
 * Registers the transfer module and its async operation handler as singletons, so the module and
 * any other consumer share one handler instance for the application's lifetime.
 */
using Microsoft.Extensions.DependencyInjection;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Modules;
using VelnoMex.Shopify.Sage100Connect.DataTransfer.BulkOperations;

namespace VelnoMex.Shopify.Sage100Connect.DataTransfer;

public static class DependencyInjectionExtensions
{
    public static IServiceCollection AddDataTransferServices(this IServiceCollection serviceCollection)
    {
        serviceCollection.AddSingleton<IDataTransferModule, DataTransferModule>();
        serviceCollection.AddSingleton<AsyncOperationHandler>();
        return serviceCollection;
    }
}
