/*
 * Registers the data core services as singletons, so one database context, registry and factory
 * instance is shared for the container's lifetime.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Server;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.View;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Server;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.View;

namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk;

public static class DataCoreServiceCollectionExtensions
{
    /// <summary>
    /// Registers the database context (bound to the options of DatabaseConnectionConfiguration,
    /// which the host configures), the table definitions, the query builders and the view overrides.
    /// </summary>
    public static IServiceCollection AddDataCoreSdkServices(this IServiceCollection serviceCollection)
    {
        // TryAdd leaves in place any registration already made for the interface, so a host can
        // substitute its own implementation by registering it first.
        serviceCollection.TryAddSingleton<IDatabaseContext, DatabaseContext>();
        serviceCollection.TryAddSingleton<ITableDefinitionManager, TableDefinitionManager>();
        serviceCollection.TryAddSingleton<IViewOverrideRegistry, ViewOverrideRegistry>();
        // The factory's constructor takes IViewOverrideRegistry, and SqlServerSafeMode takes
        // IDatabaseContext; both are resolved from these registrations.
        serviceCollection.TryAddSingleton<IQueryBuilderFactory, QueryBuilderFactory>();
        serviceCollection.TryAddSingleton<ISqlServerSafeMode, SqlServerSafeMode>();
        return serviceCollection;
    }
}
