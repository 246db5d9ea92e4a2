/*
 * Tests object creation: which data provider ModelDataManager uses for each approved shop, the
 * image file validator's messages, and which approval source the DI setup registers for each
 * article release mode. Approval is a stub that returns a fixed list of shop ids. Provider builds
 * substitutes with a priority, a capability flag and a result function, and records
 * "priority:shop" in a shared list on every call. ProvideAsync sets up an Article model that is
 * its own root and three providers, then asks the manager for the approved transfer objects of one
 * key.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Result;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Model;
using VelnoMex.Shopify.Sage100Connect.Model.ObjectCreation;
using VelnoMex.Shopify.Sage100Connect.Model.ObjectCreation.ApprovalManagement;
using VelnoMex.Shopify.Sage100Connect.Model.ObjectCreation.Contracts.ApprovalManagement;
using VelnoMex.Shopify.Sage100Connect.Model.ObjectCreation.Validation;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer.Models;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Contracts.Processing;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Release;
using Microsoft.Extensions.DependencyInjection;
using NSubstitute;

namespace VelnoMex.Shopify.Sage100Connect.Tests.ChangeDetection;

public class ObjectCreationTests
{
    /// <summary>
    /// Returns the same shop ids for every model and key; ApproveLikeAsync does nothing.
    /// </summary>
    private sealed class Approval(short[] shops) : IApprovalSource
    {
        public Task<short[]> GetApprovedShopIdsAsync(string rootModelName, ErpPrimaryKey erpPrimaryKey) => Task.FromResult(shops);
        public Task ApproveLikeAsync(string rootModelName, short shopId, ErpPrimaryKey target, ErpPrimaryKey template) => Task.CompletedTask;
    }

    private static IShopifyTransferObject Object(short shopId)
    {
        var transferObject = Substitute.For<IShopifyTransferObject>();
        transferObject.ShopId.Returns(shopId);
        return transferObject;
    }

    /// <summary>
    /// Entries such as "1:3" in calls tell which provider ran and for which shop, in call order.
    /// </summary>
    private static IModelDataProvider Provider(short priority, bool canProvide, Func<short, ModelProvisionResult> provide, List<string> calls)
    {
        var provider = Substitute.For<IModelDataProvider>();
        provider.Priority.Returns(priority);
        provider.CanProvideAsync(default!, default!).ReturnsForAnyArgs(canProvide);
        provider.ProvideModelsAsync(default!, default!, default).ReturnsForAnyArgs(call =>
        {
            calls.Add($"{priority}:{call.ArgAt<short>(2)}");
            return provide(call.ArgAt<short>(2));
        });
        return provider;
    }

    private static Task<ModelProvisionResult> ProvideAsync(short[] approvedShops, List<string> calls, Func<short, ModelProvisionResult> provide)
    {
        // ClassName and RootClassName are both "Article", so GetModel and GetRootModel below
        // return the same model.
        var model = new SynchronizedModel { ClassName = "Article", RootClassName = "Article", ProcessingPriority = new(), ModelPriority = default };
        var configuration = Substitute.For<IConfigurationDataProvider>();
        configuration.GetModel("Article").Returns(model);
        configuration.GetRootModel("Article").Returns(model);
        // The providers are listed out of priority order: priority 5 can provide, priority 1 can
        // provide through the given function, and priority 0 cannot.
        var manager = new ModelDataManager(new Approval(approvedShops),
            [Provider(5, true, _ => ModelProvisionResult.Ready([]), calls), Provider(1, true, provide, calls), Provider(0, false, _ => ModelProvisionResult.Empty(), calls)],
            configuration);
        return manager.GetApprovedTranferObjectsAsync(new ChangeDetectionOperation(new ErpPrimaryKey("Artikelnummer=A1")) { ModelName = "Article" });
    }

    [Fact]
    public async Task ObjectsAreProvidedByTheFirstCapableProviderForEachApprovedShop()
    {
        var calls = new List<string>();
        var ready = await ProvideAsync([1, 3], calls, shop => ModelProvisionResult.Ready([Object(shop)]));
        // Shop 3 answers NotReady with parent model "Product" while shop 1 is ready; the combined
        // result is expected to be NotReady and to carry that parent name.
        var waiting = await ProvideAsync([1, 3], calls, shop => shop == 3 ? ModelProvisionResult.NotReady("Product") : ModelProvisionResult.Ready([Object(shop)]));
        // With no approved shops the provide function would throw, so the Empty result shows that
        // no provider is called at all.
        var unapproved = await ProvideAsync([], calls, shop => throw new InvalidOperationException());

        // The four entries come from the first two runs only: priority 1 served shops 1 and 3 each
        // time, the priority 5 provider never ran though it is capable and listed first, and the
        // incapable priority 0 provider was skipped.
        Assert.Equal(["1:1", "1:3", "1:1", "1:3"], calls);
        Assert.Equal(ModelProvisionStatus.Ready, ready.Status);
        // Ready holds one object per approved shop, in the order of the approved ids.
        Assert.Equal(new short[] { 1, 3 }, ready.Objects.Select(x => x.ShopId));
        Assert.Equal((ModelProvisionStatus.NotReady, "Product"), (waiting.Status, waiting.ParentModelName));
        Assert.Equal(ModelProvisionStatus.Empty, unapproved.Status);
    }

    [Fact]
    public void ImageFilesNeedAFileNameAndAMimeType()
    {
        var validator = new ImageFileValidator();
        // Alt is left empty in every case, and the first file still validates.
        ImageFile File(string name, string mime) => new() { Alt = "", FileName = name, MimeType = mime };

        Assert.True(validator.Validate(File("img/a.png", "image/png")).IsValid);
        // "img/" has nothing after the last slash, so it fails as having no file name although the
        // string is not empty.
        Assert.Equal("No file name present!", Assert.Single(validator.Validate(File("img/", "image/png")).Errors).ErrorMessage);
        Assert.Equal("No mime type present!", Assert.Single(validator.Validate(File("a.png", "")).Errors).ErrorMessage);
    }

    [Fact]
    public void FlagModeApprovesByFlagColumnsAndCatalogAssignmentModeByCatalogsForArticles()
    {
        // Builds a real container through AddObjectCreationServices with substitutes for its
        // dependencies; only the Mode in ArticleReleaseOptions differs between calls.
        static IApprovalSource Resolve(ArticleReleaseMode mode) => new ServiceCollection().AddLogging()
            .AddSingleton(new ArticleReleaseOptions { Mode = mode })
            .AddSingleton(Substitute.For<IShopObjectApprovalMappingContext>()).AddSingleton(Substitute.For<IArticleCatalogContext>())
            .AddSingleton(Substitute.For<IConfigurationDataProvider>()).AddSingleton(Substitute.For<Data.Core.Sdk.Contracts.Context.IDatabaseContext>())
            .AddSingleton(Substitute.For<ITableDefinitionManager>()).AddSingleton(Substitute.For<Data.Core.Sdk.Contracts.Context.IQueryBuilderFactory>())
            .AddObjectCreationServices().BuildServiceProvider().GetRequiredService<IApprovalSource>();

        Assert.IsType<FlagApprovalSource>(Resolve(ArticleReleaseMode.Flag));
        // CatalogAssignment mode yields a CompositeApprovalSource instead of the flag-based
        // source.
        Assert.IsType<CompositeApprovalSource>(Resolve(ArticleReleaseMode.CatalogAssignment));
    }
}
