/*
 * Registers the object-creation services with the dependency injection container, all as
 * singletons except the validators. One ObjectCreationModule instance is shared by its concrete
 * type, IObjectCreationModule and IRunOnInit. IRunOnInit is registered twice, so resolving all
 * IRunOnInit services yields both the module and ShopObjectApprovalCache. Which IApprovalSource
 * the module receives depends on the article release mode found when that source is first
 * resolved.
 */
using FluentValidation;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Runtime;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Model.ObjectCreation.ApprovalManagement;
using VelnoMex.Shopify.Sage100Connect.Model.ObjectCreation.Cache;
using VelnoMex.Shopify.Sage100Connect.Model.ObjectCreation.Contracts.ApprovalManagement;
using VelnoMex.Shopify.Sage100Connect.Model.ObjectCreation.Contracts.DataContext;
using VelnoMex.Shopify.Sage100Connect.Model.ObjectCreation.DataContexts;
using VelnoMex.Shopify.Sage100Connect.Model.ObjectCreation.Validation;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Modules;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Release;
using Microsoft.Extensions.DependencyInjection;

namespace VelnoMex.Shopify.Sage100Connect.Model.ObjectCreation;

public static class DependencyInjectionExtensions
{
    public static IServiceCollection AddObjectCreationServices(this IServiceCollection serviceCollection)
    {
        // singleton
        serviceCollection.AddSingleton<ObjectCreationModule>();
        // The factory hands back the already registered concrete singleton, so the same module
        // instance serves every interface. Registering the interface directly against the class
        // would build a second, separate instance.
        serviceCollection.AddSingleton<IRunOnInit>(sp => sp.GetRequiredService<ObjectCreationModule>());
        serviceCollection.AddSingleton<IObjectCreationModule>(sp =>
            sp.GetRequiredService<ObjectCreationModule>());

        // singleton
        serviceCollection.AddSingleton<ShopObjectApprovalCache>();
        // Like the module, the cache is exposed as IRunOnInit through its concrete singleton, so
        // initialisation and later use act on one instance.
        serviceCollection.AddSingleton<IRunOnInit>(sp => sp.GetRequiredService<ShopObjectApprovalCache>());

        // singleton
        serviceCollection.AddSingleton<IShopObjectApprovalContext, ShopObjectApprovalContext>();

        // singleton
        serviceCollection.AddSingleton<CatalogAssignmentApprovalSource>();
        serviceCollection.AddSingleton<FlagApprovalSource>();
        serviceCollection.AddSingleton<CompositeApprovalSource>();
        // Being a singleton, this factory runs once, so the options are read at first resolution.
        // If no ArticleReleaseOptions is registered, a newly constructed instance is used in its
        // place. Flag mode selects FlagApprovalSource, and every other mode selects
        // CompositeApprovalSource (catalog assignments for articles).
        serviceCollection.AddSingleton<IApprovalSource>(serviceProvider =>
        {
            var options = serviceProvider.GetService<ArticleReleaseOptions>() ?? new ArticleReleaseOptions();

            if (options.Mode == ArticleReleaseMode.Flag)
                return serviceProvider.GetRequiredService<FlagApprovalSource>();

            return serviceProvider.GetRequiredService<CompositeApprovalSource>();
        });
        serviceCollection.AddSingleton<IModelDataManager, ModelDataManager>();

        // Scans the assembly that contains ImageFileValidator and registers every validator found
        // there. Transient lifetime gives a new validator on each resolution.
        serviceCollection.AddValidatorsFromAssemblyContaining<ImageFileValidator>(ServiceLifetime.Transient);

        return serviceCollection;
    }
}
