/*
 * Registers the processing layer's services in the dependency injection container, each as a
 * singleton, so every resolution from one container shares one instance. Twelve schedulers are
 * added under the same IChangeTrackingScheduler interface. Resolving
 * IEnumerable<IChangeTrackingScheduler> yields all of them in registration order, while resolving
 * the interface alone yields only the last one added, ManualJobScheduler. The method adds to the
 * given collection and returns it, so calls can be chained.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using VelnoMex.Shopify.Sage100Connect.Processing.Service.Jobs;
using VelnoMex.Shopify.Sage100Connect.Processing.Service.Scheduling;
using VelnoMex.Shopify.Sage100Connect.Processing.Service.Startup;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Transfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Scheduling;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Runtime;
using VelnoMex.Shopify.Sage100Connect.Processing.Service.Transfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Service.Validation;
using VelnoMex.Shopify.Sage100Connect.Processing.Service.Contracts.Validation;
using VelnoMex.Shopify.Sage100Connect.Processing.Service.Contracts.Transfer;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Service;

    /// <summary>
    /// Statische Klasse für Dependency Injection Extensions der Verarbeitungsdienste
    /// </summary>
    public static class DependencyInjectionExtensions
    {
        /// <summary>
        /// Registriert die Handler, Validatoren und Scheduler der Verarbeitung als Singletons im DI-Container.
        /// </summary>
        /// <param name="serviceCollection">Der Dependency Injection-Container</param>
        /// <returns>Den übergebenen <see cref="IServiceCollection"/>-Container</returns>
        public static IServiceCollection AddProcessingServices(this IServiceCollection serviceCollection)
        {
            serviceCollection.AddSingleton<IChangeRequestResponseHandler, ChangeRequestResponseHandler>();
            // StuckOperationsResetter is qualified with its Startup namespace and exposed only
            // through IRunOnInit, so only code asking for IRunOnInit services reaches it.
            serviceCollection.AddSingleton<IRunOnInit, Startup.StuckOperationsResetter>();
            serviceCollection.AddSingleton<IChangeRequestValidator, ChangeRequestValidator>();
            serviceCollection.AddSingleton<IGroupMemberGate, GroupMemberGate>();
            serviceCollection.AddSingleton<IDataTransferErrorValidator, DataTransferErrorValidator>();
            serviceCollection.AddSingleton<IChangeRequestTransferHandler, ChangeRequestTransferHandler>();

            // Change tracking schedulers
            serviceCollection.AddSingleton<IChangeTrackingScheduler, PriceUpdateScheduler>();
            serviceCollection.AddSingleton<IChangeTrackingScheduler, DiscountUpdateScheduler>();
            serviceCollection.AddSingleton<IChangeTrackingScheduler, AsyncChangesScheduler>();
            serviceCollection.AddSingleton<IChangeTrackingScheduler, BundleOperationChangesScheduler>();
            serviceCollection.AddSingleton<IChangeTrackingScheduler, ImageChangesScheduler>();
            serviceCollection.AddSingleton<IChangeTrackingScheduler, ImageFileChangesScheduler>();
            serviceCollection.AddSingleton<IChangeTrackingScheduler, ProductMediaChangesScheduler>();

            // AddSingleton appends rather than replaces, so these registrations join the
            // schedulers above instead of overriding them. Swapping one out needs its descriptor
            // removed, not another AddSingleton call.
            serviceCollection.AddSingleton<IChangeTrackingScheduler, DatabaseChangeTrackingScheduler>();
            serviceCollection.AddSingleton<IChangeTrackingScheduler, PendingChangesChangeTrackingScheduler>();
            serviceCollection.AddSingleton<IChangeTrackingScheduler, WaitingForParentScheduler>();
            serviceCollection.AddSingleton<IChangeTrackingScheduler, UnitPriceMeasurementMappingScheduler>();
            // ManualJobRunner is registered under its concrete type, so it is resolved by class
            // rather than through an interface. The chained call adds ManualJobScheduler as the
            // last scheduler.
            serviceCollection.AddSingleton<ManualJobRunner>()
                             .AddSingleton<IChangeTrackingScheduler, ManualJobScheduler>();

            return serviceCollection;
        }
    }
