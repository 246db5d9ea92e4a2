/*
 * Registers the order import and status sync services into the container, all as singletons, so
 * one instance of each is shared by every consumer and lives as long as the container. The order
 * processor, validator, request factory and payment resolver are registered as concrete types,
 * while the option classes are registered behind their interfaces. The three schedulers are all
 * added under IChangeTrackingScheduler, and OrderImportJobHandler is added as the
 * IManualJobHandler. Because both import paths resolve services from here, any dependency they
 * share, such as OrderImportGate, is the same object for both.
 */
using VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Client;
using VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Jobs;
using VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Factory;
using VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Payment;
using VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Configuration;
using VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Processors;
using VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Provider;
using VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Scheduling;
using VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Validation;
using Microsoft.Extensions.DependencyInjection;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Jobs;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Scheduling;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Processing;

/// <summary>
/// Provides extension methods for registering order service processing services with dependency injection.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers all services required for order service processing in Shopify.
    /// </summary>
    /// <param name="services">The <see cref="IServiceCollection"/> to add the services to.</param>
    /// <returns>The <see cref="IServiceCollection"/> with the registered services.</returns>
    /// <remarks>
    /// This method registers the following services:
    /// <list type="bullet">
    /// <item><description><see cref="OrderDataProvider"/> as singleton</description></item>
    /// <item><description><see cref="OrderMetafieldDefinitionInitializer"/> as singleton</description></item>
    /// <item><description><see cref="OrderServiceClient"/> as singleton</description></item>
    /// <item><description><see cref="OrderRequestFactory"/> as singleton</description></item>
    /// <item><description><see cref="PaymentReferenceResolver"/> as singleton</description></item>
    /// <item><description><see cref="OrderTotalValidator"/> as singleton</description></item>
    /// <item><description><see cref="OrderProcessor"/> as singleton</description></item>
    /// <item><description><see cref="OrderStatusProcessor"/> as singleton</description></item>
    /// </list>
    /// </remarks>
    public static IServiceCollection AddOrderServiceProcessing(this IServiceCollection services)
    {
        services.AddSingleton<OrderDataProvider>();
        services.AddSingleton<CustomerKeyRegistration>();
        services.AddSingleton<OrderMetafieldDefinitionInitializer>();
        services.AddSingleton<OrderServiceClient>();
        services.AddSingleton<OrderRequestFactory>();
        services.AddSingleton<PaymentReferenceResolver>();
        services.AddSingleton<OrderTotalValidator>();
        services.AddSingleton<OrderProcessor>();
        services.AddSingleton<OrderStatusProcessor>();
        services.AddSingleton<OrderShipmentProcessor>();
        // Consumers ask for the interfaces, so swapping either options implementation only needs
        // these two lines changed.
        services.AddSingleton<IOrderStatusOptions, OrderStatusOptions>();
        services.AddSingleton<IOrderImportOptions, OrderImportOptions>();
        // A single gate instance is what lets the scheduled import see a lease held elsewhere;
        // registering it with a shorter lifetime would give each consumer its own gate and stop
        // the exclusion.
        services.AddSingleton<OrderImportGate>();
        services.AddSingleton<IManualJobHandler, OrderImportJobHandler>();
        // The schedulers share one service type, so resolving
        // IEnumerable<IChangeTrackingScheduler> yields all of them, in this order, while resolving a
        // single IChangeTrackingScheduler yields only the last one registered,
        // OrderShipmentScheduler.
        services.AddSingleton<IChangeTrackingScheduler, OrderScheduler>();
        services.AddSingleton<IChangeTrackingScheduler, OrderStatusScheduler>();
        services.AddSingleton<IChangeTrackingScheduler, OrderShipmentScheduler>();
        return services;
    }
}
