/*
 * Registers the data layer with the dependency injection container: the primary key manager and
 * each data context as singletons, the configuration provider under several interfaces that share
 * one instance, two startup hooks, and the field and image helpers. As a side effect it sets
 * Dapper's process-wide type maps for row models that use [Column], so those maps exist only once
 * this has run. Call it once per service collection.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Runtime;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Analysis;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Media;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Media;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.OrderShipment;
using System.ComponentModel.DataAnnotations.Schema;
using Dapper;
using Microsoft.Extensions.DependencyInjection;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context;

public static class DependencyInjectionExtensions
{
    /// <summary>
    /// Each Add call appends a registration rather than replacing one, so calling this twice would
    /// register every service twice and return each IRunOnInit hook twice when the hooks are
    /// resolved as a collection.
    /// </summary>
    public static IServiceCollection AddDataContextServices(this IServiceCollection serviceCollection)
    {
        // Singletons live as long as the root provider and are shared by every consumer, across
        // threads included, so this manager and each context below are used concurrently by
        // whoever resolves them.
        serviceCollection.AddSingleton<IPrimaryKeyManager, PrimaryKeyManager>();

        serviceCollection.AddSingleton<IArticleCatalogContext, ArticleCatalogContext>();
        serviceCollection.AddSingleton<IArticleReleaseContext, ArticleReleaseContext>();
        serviceCollection.AddSingleton<ICatalogContext, CatalogContext>();
        serviceCollection.AddSingleton<IChangeRequestsBulkMappingContext, ChangeRequestsBulkMappingContext>();
        serviceCollection.AddSingleton<IConfigSettingsAdminContext, ConfigSettingsAdminContext>();
        serviceCollection.AddSingleton<IConfigSettingsContext, ConfigSettingsContext>();
        serviceCollection.AddSingleton<IConfigTableContext, ConfigTableContext>();
        serviceCollection.AddSingleton<ICountryOfOriginMappingContext, CountryOfOriginMappingContext>();
        serviceCollection.AddSingleton<ICustomerKeyContext, CustomerKeyContext>();
        serviceCollection.AddSingleton<IDashboardContext, DashboardContext>();
        serviceCollection.AddSingleton<IDiscountCalculationContext, DiscountCalculationContext>();
        serviceCollection.AddSingleton<IErpLookupContext, ErpLookupContext>();
        serviceCollection.AddSingleton<IImageFileContext, ImageFileContext>();
        serviceCollection.AddSingleton<IImageFileStateContext, ImageFileStateContext>();
        serviceCollection.AddSingleton<IManualJobQueueContext, ManualJobQueueContext>();
        serviceCollection.AddSingleton<IManualSyncContext, ManualSyncContext>();
        serviceCollection.AddSingleton<IMarketContext, MarketContext>();
        serviceCollection.AddSingleton<IMediumOfPaymentGatewayContext, MediumOfPaymentGatewayContext>();
        serviceCollection.AddSingleton<IMetafieldMappingContext, MetafieldMappingContext>();
        serviceCollection.AddSingleton<IObjectOperationsContext, ObjectOperationsContext>();
        serviceCollection.AddSingleton<IObjectPropertyContext, ObjectPropertyContext>();
        serviceCollection.AddSingleton<IOrderAdditionalFieldContext, OrderAdditionalFieldContext>();
        serviceCollection.AddSingleton<IOrderImportErrorContext, OrderImportErrorContext>();
        serviceCollection.AddSingleton<IOrderShipmentContext, OrderShipmentContext>();
        serviceCollection.AddSingleton<IOrderShipmentQueueContext, OrderShipmentQueueContext>();
        serviceCollection.AddSingleton<IOrderStatusContext, OrderStatusContext>();
        serviceCollection.AddSingleton<IOrderStatusQueueContext, OrderStatusQueueContext>();
        serviceCollection.AddSingleton<IOrderTranslationContext, OrderTranslationContext>();
        serviceCollection.AddSingleton<IPriceCalculationContext, PriceCalculationContext>();
        serviceCollection.AddSingleton<IProcessingErrorContext, ProcessingErrorContext>();
        serviceCollection.AddSingleton<IProductContext, ProductContext>();
        serviceCollection.AddSingleton<IProductGroupContext, ProductGroupContext>();
        serviceCollection.AddSingleton<IProductGroupMaintenanceContext, ProductGroupMaintenanceContext>();
        serviceCollection.AddSingleton<IProductMediaContext, ProductMediaContext>();
        serviceCollection.AddSingleton<IProductMediaOrderContext, ProductMediaOrderContext>();
        serviceCollection.AddSingleton<IShopContext, ShopContext>();
        serviceCollection.AddSingleton<IShopObjectApprovalMappingContext, ShopObjectApprovalMappingContext>();
        serviceCollection.AddSingleton<IShopObjectRelationContext, ShopObjectRelationContext>();
        serviceCollection.AddSingleton<ISingleSourceMappingContext, SingleSourceMappingContext>();
        serviceCollection.AddSingleton<ISmlContext, SmlContext>();
        serviceCollection.AddSingleton<IUnitPriceMeasurementMappingContext, UnitPriceMeasurementMappingContext>();
        serviceCollection.AddSingleton<IVariantOptionContext, VariantOptionContext>();
        serviceCollection.AddSingleton<IViewContext, ViewContext>();
        serviceCollection.AddSingleton<IViewDataContext, ViewDataContext>();
        serviceCollection.AddSingleton<IWebUserContext, WebUserContext>();

        // One provider instance serves the configuration and runs its own initialisation on start.
        serviceCollection.AddSingleton<ConfigurationDataProvider>();
        // Both interfaces resolve through the concrete singleton above, so the object that runs
        // the initialisation is the same one that hands out configuration; registering the class
        // again under either interface would create a second, separate instance.
        serviceCollection.AddSingleton<IConfigurationDataProvider>(s => s.GetRequiredService<ConfigurationDataProvider>());
        serviceCollection.AddSingleton<IRunOnInit>(s => s.GetRequiredService<ConfigurationDataProvider>());
        // Transient: every resolution calls ProvideConfigurationData again, so a consumer gets
        // whatever the provider returns at that moment instead of a value fixed at first use.
        serviceCollection.AddTransient<IConfigurationData>(s =>
            s.GetRequiredService<IConfigurationDataProvider>().ProvideConfigurationData());
        // A second IRunOnInit registration: resolving IEnumerable<IRunOnInit> yields the
        // configuration provider first and this one second, while resolving a single IRunOnInit
        // yields only this last one.
        serviceCollection.AddSingleton<IRunOnInit, ModelPropertyProvider>();

        // Added, not tried: it replaces the empty configuration that the shop client registers as fallback.
        serviceCollection.AddSingleton<INoUpdateFieldConfiguration, NoUpdateFieldConfiguration>();
        serviceCollection.AddSingleton<IArticleImagePreparation, StandardArticleImagePreparation>();

        // Dapper follows the [Column] names of the row models only through this type map.
        foreach (var type in new[] { typeof(Market).Assembly, typeof(OrderShipmentQueue).Assembly }
                     .SelectMany(assembly => assembly.GetTypes())
                     .Where(type => type.GetProperties().Any(property => property.IsDefined(typeof(ColumnAttribute), true))))
        {
            // Only types in the assemblies of Market and OrderShipmentQueue with at least one
            // property marked [Column], inherited attributes included, get a map; all other types
            // keep Dapper's default name matching. SetTypeMap is global and replaces any earlier
            // map for the type, so this affects every Dapper query in the process from
            // registration on.
            SqlMapper.SetTypeMap(type, new ColumnAttributeTypeMap(type));
        }

        // Returns the same collection so that calls can be chained.
        return serviceCollection;
    }
}
