/*
 * Registers the SQL change-detection services with Microsoft dependency injection so the host can
 * resolve the change-detection module and what it depends on. Every registration is a singleton,
 * so each resolved service is shared for the container's lifetime, and so is any state held in
 * fields such as the module's lazily built priority lists. The child provider manager is
 * registered both behind an interface and as its concrete class, because the change-tracking
 * module asks for the concrete type.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Activation;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.CommandBuilders;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Contracts.Activation;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Contracts.Data;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Contracts.Domain;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Contracts.Provider;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Contracts.Setup;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Data;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.DataContext;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Domain;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Jobs;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Provider;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Setup;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Jobs;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Provider;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Modules;
using Microsoft.Extensions.DependencyInjection;

namespace VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection;

public static class DependencyInjectionExtensions
{
    /// <summary>
    /// Returns the same collection it was given so calls can be chained during startup.
    /// </summary>
    public static IServiceCollection AddSqlChangeDetection(
        this IServiceCollection serviceCollection)
    {
        serviceCollection.AddSingleton<IChangeTrackingSetup, ChangeTrackingSetup>();
        serviceCollection.AddSingleton<IChangeTrackingDomain, ChangeTrackingDomain>();
        serviceCollection.AddSingleton<IChangeTrackingManager, ChangeTrackingManager>();
        serviceCollection.AddSingleton<IChangeRequestsManager, ChangeRequestsManager>();
        // If other IManualJobHandler registrations exist, resolving IEnumerable of the interface
        // returns all of them, while a single resolve returns whichever was added last.
        serviceCollection.AddSingleton<IManualJobHandler, TransferAllJobHandler>();
        serviceCollection.AddSingleton<IModelViewNameProvider, DefaultModelViewNameProvider>();
        serviceCollection.AddSingleton<IChangeDetectionSetupValidator, ChangeDetectionSetupValidator>();
        serviceCollection.AddSingleton<IChangeTrackingActivationManager, ChangeTrackingActivationManager>();
        serviceCollection.AddSingleton<IChangeTrackingDefinitionManager, ChangeTrackingDefinitionManager>();
        serviceCollection.AddSingleton<IChangeTrackingDefinitionActivationManager, ChangeTrackingDefinitionActivationManager>();
        serviceCollection.AddSingleton<IPreProcessingDataManager, PreProcessingDataManager>();
        // The module's constructor needs the setup, domain, manager, pre-processing and
        // child-provider services registered here, plus the configuration service from elsewhere;
        // a missing one fails when the module is resolved.
        serviceCollection.AddSingleton<IChangeDetectionModule, ChangeTrackingModule>();
        serviceCollection.AddSingleton<IChangeRequestContext, ChangeRequestContext>();
        // This registration and the concrete one below are separate, so resolving the interface
        // and resolving ChildProviderManager give two different instances.
        serviceCollection.AddSingleton<IAdditionalModelKeyMappingProvider, ChildProviderManager>();
        serviceCollection.AddSingleton<ChildProviderManager>();
        // Registered as its concrete type only, so consumers must ask for the class itself rather
        // than an interface.
        serviceCollection.AddSingleton<ChangeDetectionCommandBuilder>();
        return serviceCollection;
    }
}
