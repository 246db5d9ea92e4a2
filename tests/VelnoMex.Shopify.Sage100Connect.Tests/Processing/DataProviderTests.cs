/*
 * Tests the data providers that turn a changed ERP row, given by its primary key, into transfer
 * objects for the shop: image files, product media, catalog prices, bundles and products. Every
 * view lookup yields the same view name, so each test stubs the view-data and primary-key fakes
 * for that name and the shared key. Where a provider is run twice, the stubs return a first set of
 * rows that cannot be sent yet and then a set that can. Model, Price and Component build the
 * inputs.
 */
using NSubstitute;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Result;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer.Models;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Catalog;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Product;
using VelnoMex.Shopify.Sage100Connect.Model.ObjectCreation.Validation;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataProvider;

namespace VelnoMex.Shopify.Sage100Connect.Tests.Processing;

public class DataProviderTests
{
    /// <summary>
    /// The shared key; tests derive a base-row key (variant 0) and a head key (variant field
    /// removed) from it.
    /// </summary>
    private static readonly ErpPrimaryKey Key = new() { ["Artikelnummer"] = "A1", ["AuspraegungId"] = 3, ["Mandant"] = 1 };
    private readonly IViewContext _views = Substitute.For<IViewContext>();
    private readonly IViewDataContext _data = Substitute.For<IViewDataContext>();
    private readonly IPrimaryKeyManager _keys = Substitute.For<IPrimaryKeyManager>();

    public DataProviderTests()
    {
        var view = Substitute.For<IView>();
        // Every view name resolves to "SC_vwData_X", so the data stubs below use that name.
        view.ViewName.Returns("SC_vwData_X");
        _views.GetViewAsync(Arg.Any<string>()).Returns(view);
    }

    [Fact]
    public async Task AnUnmappedRowIsCreatedAndItsValidatorDecidesWhetherItMayBeSent()
    {
        // An empty alt text and a file name ending in "/"; the validator reports the name as
        // missing.
        var file = new ImageFile { Id = "gid://file/1", Alt = "", FileName = "img/", MimeType = "image/png" };
        _data.GetDataAsync<ImageFile>(1, "SC_vwData_X", Key).Returns(file);
        var provider = new ImageFileDataProvider(_views, new ImageFileValidator(), _data, _keys);

        // The row has no mapping yet, so the provider makes a create object.
        var result = await provider.ProvideModelsAsync(new ModifiedChangeDetectionOperation(Key), Model("ImageFile"), 1);
        var validation = await provider.IsTransferObjectValidAsync("ImageFile", CrudOperationType.Create, result.Objects.Single());

        Assert.Equal(ModelProvisionStatus.Ready, result.Status);
        // The create carries the row's own Id as its shop identifier.
        Assert.Equal((CrudOperationType.Create, "gid://file/1"), (result.Objects[0].OperationType, result.Objects[0].ShopifyIdentifier));
        // The create is built, but the validator rejects it.
        Assert.Equal("No file name present!", validation.Messages.Single().Messages.Single());
    }

    [Fact]
    public async Task AnUnassignedProductMediumIsRemovedUnderItsMappedIdOnTheBaseRow()
    {
        // A copy of the key with AuspraegungId set to 0, which addresses the base row.
        var baseKey = new ErpPrimaryKey(Key) { ["AuspraegungId"] = 0 };
        // Arg.Is with Equals is needed because the provider builds its own key instance.
        _data.GetDataAsync<ProductMedia>(1, "SC_vwData_X", Arg.Is<ErpPrimaryKey>(x => x.Equals(baseKey)))
            .Returns(new ProductMedia { Id = "gid://file/1", ProductId = "p1", AltText = "", OriginalSource = "", MediaContentType = "IMAGE", UnassignedAt = DateTime.Now });
        // The delete must use this mapped id, not the row's own Id.
        _keys.GetShopifyIdAsync(1, "ProductMedia", Arg.Any<ErpPrimaryKey>()).Returns("gid://media/9");

        var result = await new ProductMediaDataProvider(_views, _data, _keys).ProvideModelsAsync(new ModifiedChangeDetectionOperation(Key), Model("ProductMedia"), 1);

        Assert.Equal((CrudOperationType.DeleteMedia, "gid://media/9"), (result.Objects.Single().OperationType, result.Objects[0].ShopifyIdentifier));
    }

    [Fact]
    public async Task CatalogPricesWaitForTheirVariantAndAMissingPriceRemovesTheFixedPrice()
    {
        var provider = new CatalogPriceDataProvider(_views, _data, _keys);
        // Two return values: the first call gets a price with an empty variant id, and the second
        // gets an update row and a row with no price.
        _data.GetModelsAsync<CatalogPrice>(1, Key).Returns([Price("v1", 9.5m), Price("", 1m)], [Price("v1", 9.5m), Price("v1", null)]);
        _keys.GetShopifyIdAsync(1, "CatalogPrice", Key).Returns("v1");

        var waiting = await provider.ProvideModelsAsync(new ModifiedChangeDetectionOperation(Key), Model("CatalogPrice"), 1);
        var ready = await provider.ProvideModelsAsync(new ModifiedChangeDetectionOperation(Key), Model("CatalogPrice"), 1);

        // A price without its variant makes the provider wait for "ProductVariant".
        Assert.Equal("ProductVariant", waiting.ParentModelName);
        // A present price updates, and a null price deletes the fixed price.
        Assert.Equal([CrudOperationType.Update, CrudOperationType.Delete], ready.Objects.Select(x => x.OperationType));
    }

    [Fact]
    public async Task ABundleWaitsForItsComponentProductsAndIsSentAsOneContainer()
    {
        var headKey = Key.Without("AuspraegungId");
        // The first call has a component with no product id, and the second has both component
        // products.
        _data.GetModelsAsync<Bundle>(1, Arg.Is<ErpPrimaryKey>(x => x.Equals(headKey))).Returns([Component("p1"), Component(null)], [Component("p1"), Component("p2")]);
        var provider = new BundleDataProvider(_views, _data, _keys);

        var waiting = await provider.ProvideModelsAsync(new ModifiedChangeDetectionOperation(Key), Model("Bundle"), 1);
        var ready = await provider.ProvideModelsAsync(new ModifiedChangeDetectionOperation(Key), Model("Bundle"), 1);

        // A missing component product makes the bundle wait for "Product".
        Assert.Equal("Product", waiting.ParentModelName);
        var container = (BundleContainer)ready.Objects.Single().Model;
        // Both components travel in one container under the bundle's product id, as a create.
        Assert.Equal(("gid://product/7", 2, CrudOperationType.Create), (container.ShopifyProductId, container.Components.Length, ready.Objects[0].OperationType));
    }

    [Fact]
    public async Task AProductWithoutRowsInItsViewIsEmpty()
    {
        // The view returns no variant rows for the product.
        _data.GetModelsAsync<Model.Sdk.Erp.Product.ProductVariant>(1, Arg.Any<ErpPrimaryKey>()).Returns([]);
        var provider = new ProductDataProvider(_views, Substitute.For<IProductContext>(), _data, _keys);

        var result = await provider.ProvideModelsAsync(new ModifiedChangeDetectionOperation(Key), Model("Product"), 1);

        Assert.Equal(ModelProvisionStatus.Empty, result.Status);
    }

    /// <summary>
    /// A synchronized model with only a class name and high priority, which is what the providers
    /// read here.
    /// </summary>
    private static SynchronizedModel Model(string name) => new() { ClassName = name, ProcessingPriority = new(), ModelPriority = ConnectivityModelPriority.High };

    /// <summary>
    /// A price row for article "A1"; an empty variant id or a null price are the cases the catalog
    /// price test uses.
    /// </summary>
    private static CatalogPrice Price(string variantId, decimal? price) => new() { Id = variantId, Artikelnummer = "A1", ShopifyPriceListId = "pl1", Price = price, CurrencyCode = "EUR" };

    private static Bundle Component(string? productId) => new() { Id = "gid://product/7", Artikelnummer = "A1", Title = "Set", ElementArtikelnummer = "E", ElementProductId = productId! };
}
