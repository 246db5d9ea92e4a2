/*
 * Drives single transfer processors directly, with a SortedList of transfer objects keyed by
 * position and a factory substitute whose per-shop clients are stubbed. Each test then checks what
 * reached the Shopify client and which kind of result came back. Results are cast to the expected
 * TransferResult subtype, so any other outcome fails with an invalid cast. Helpers at the end
 * build the transfer objects and the accepted-price response.
 */
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using NSubstitute;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer.Models;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Catalog;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Product;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bundles;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.File;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.Response;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.PriceList;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Parser;

namespace VelnoMex.Shopify.Sage100Connect.Tests.Processing;

public class TransferProcessorTests
{
    /// <summary>
    /// Each test registers the clients it needs for shop 1 on this factory.
    /// </summary>
    private readonly IGraphQLClientFactory _clients = Substitute.For<IGraphQLClientFactory>();

    [Fact]
    public async Task MediaRemovalMapsRemovedMediaRetriesUnconfirmedOnesAndSkipsNeverSentOnes()
    {
        var media = Substitute.For<IProductMediaClient>();
        _clients.GetProductMediaClient(1).Returns(media);
        // Shopify confirms only m1 as removed.
        media.RemoveProductMediaAsync("p1", Arg.Any<string[]>(), Arg.Any<CancellationToken>()).Returns(["m1"]);
        // Slot 2 has no media id, so it was never sent to Shopify.
        var objects = new SortedList<int, IShopifyTransferObject> { [0] = Medium("m1"), [1] = Medium("m2"), [2] = Medium(null) };
        var processor = new ProductMediaDeleteProcessor(_clients, NullLogger<ProductMediaDeleteProcessor>.Instance);

        Assert.True(await processor.CanHandleAsync("ProductMedia", CrudOperationType.DeleteMedia, ConnectivityProcessingState.Waiting, objects));
        var result = (TransferResult.PartiallySucceededTransferResult)await processor.ProcessAsync(1, "ProductMedia", CrudOperationType.DeleteMedia, ConnectivityProcessingState.Waiting, CrudOperationType.DeleteMedia, objects);

        // Only objects with a media id are sent, in one call for product p1.
        await media.Received(1).RemoveProductMediaAsync("p1", Arg.Is<string[]>(x => x.SequenceEqual(new[] { "m1", "m2" })), Arg.Any<CancellationToken>());
        // Transferred holds the confirmed m1 and the never-sent slot 2. The unconfirmed m2 at slot
        // 1 is skipped for a retry, and only m1 gets a key mapping.
        Assert.Equal([0, 2], result.Transferred.Keys);
        Assert.Equal([1], result.Skipped.Keys);
        Assert.Equal("m1", result.ModelKeyMappings.Single().ShopifyPrimaryKey.ShopifyId);
    }

    [Fact]
    public async Task CatalogPricesArePushedPerPriceListWithoutForeignCurrenciesAndARefusedPriceFailsTheTransfer()
    {
        var priceLists = Substitute.For<IPriceListClient>();
        _clients.GetPriceListClient(1).Returns(priceLists);
        // pl1 accepts v1, while pl2 accepts nothing.
        priceLists.AddFixedPricesAsync("pl1", Arg.Any<IReadOnlyCollection<PriceListFixedPriceInput>>(), Arg.Any<CancellationToken>()).Returns(Accepted("v1"));
        priceLists.AddFixedPricesAsync("pl2", Arg.Any<IReadOnlyCollection<PriceListFixedPriceInput>>(), Arg.Any<CancellationToken>()).Returns(Accepted());
        // v2 has USD as its Sage currency although its list uses EUR, so it must not be sent.
        var objects = new SortedList<int, IShopifyTransferObject>
        {
            [0] = Price("pl1", "v1", "EUR"), [1] = Price("pl1", "v2", "USD"), [2] = Price("pl2", "v3", "EUR")
        };
        var processor = new CatalogPriceTransferProcessor(_clients, NullLogger<CatalogPriceTransferProcessor>.Instance);

        // This processor does not handle deletes.
        Assert.False(await processor.CanHandleAsync("CatalogPrice", CrudOperationType.Delete, ConnectivityProcessingState.Waiting, objects));
        var result = await processor.ProcessAsync(1, "CatalogPrice", CrudOperationType.Update, ConnectivityProcessingState.Waiting, CrudOperationType.Update, objects);

        // pl1 gets a single input, compared by value: v1 at 10 with null and EUR. Each price list
        // gets its own call.
        await priceLists.Received(1).AddFixedPricesAsync("pl1", Arg.Is<IReadOnlyCollection<PriceListFixedPriceInput>>(x => x.Single() == new PriceListFixedPriceInput("v1", 10m, null, "EUR")), Arg.Any<CancellationToken>());
        // The price that pl2 refused turns the result into a ShopifyError.
        Assert.Equal(ProcessingErrorType.ShopifyError, ((TransferResult.ErrorTransferResult)result).ErrorType);
    }

    [Fact]
    public async Task ProductGroupIsUpsertedAsOneProductWithItsUsedAxesAsOptionsAndEachMemberAsVariant()
    {
        var files = Substitute.For<IFileUploadClient>();
        _clients.GetFileUploadClient(1).Returns(files);
        // The value tmp/vars of the staged key parameter is what UpsertProductAsync must receive.
        var target = new StagedUploadTarget("u", "r", [new StagedUploadParameter("key", "tmp/vars")]);
        files.CreateStagedUploadAsync(default!, default).ReturnsForAnyArgs(new StagedUploadDto { StagedTargets = [target] });
        var upload = Substitute.For<IBulkFileClient>();
        string jsonL = "";
        // Arg.Do captures the uploaded JSON lines so the product input can be parsed below.
        upload.UploadBulkVariablesAsync(target, Arg.Do<string>(x => jsonL = x)).Returns(true);
        var products = Substitute.For<IProductClient>();
        _clients.GetProductClient(1).Returns(products);
        products.UpsertProductAsync("tmp/vars", default).Returns(new BulkOperationContainerDto
        {
            BulkOperation = new() { BulkOperation = new() { Id = "bulk-7", CreatedAt = default, FileSize = "", Query = "", RootObjectCount = "", Status = "", Url = null! } }
        });
        // The second axis name is null, so no member's Option2Value is used.
        var group = new ProductGroupContainer
        {
            Artikelnummer = "G1", GroupUId = Guid.NewGuid(), Mandant = 1, ShopId = 1, Title = "Shirt", OptionNames = ["Farbe", null, "Größe"], Defects = [],
            Members = [Member("A1", "Rot", 1), Member("A2", "Blau", 2)]
        };
        var objects = new SortedList<int, IShopifyTransferObject>
        {
            [0] = new ShopifyTransferObject { ModelName = "ProductGroup", OperationType = CrudOperationType.Create, ShopId = 1, ErpPrimaryKey = new ErpPrimaryKey { ["Artikelnummer"] = "G1" }, Model = group }
        };
        var processor = new ProductGroupTransferProcessor(new JsonLParser(Substitute.For<INoUpdateFieldConfiguration>()), upload, _clients,
            new(Substitute.For<ICountryOfOriginMappingContext>()), new(Substitute.For<IUnitPriceMeasurementMappingContext>()), NullLogger<ProductGroupTransferProcessor>.Instance);

        var result = await processor.ProcessAsync(1, "ProductGroup", CrudOperationType.Create, ConnectivityProcessingState.Waiting, CrudOperationType.Create, objects);

        // The upsert runs as a bulk operation, and its id is returned in the result.
        Assert.Equal("bulk-7", ((TransferResult.BulkProcessingTransferResult)result).Id);
        var input = JObject.Parse(jsonL)["input"]!;
        // Options come only from the named axes. Values follow member order and identical values
        // collapse, so Größe has the single value S.
        Assert.Equal(["Farbe:Rot,Blau", "Größe:S"], input["productOptions"]!.Select(o => $"{o["name"]}:{string.Join(",", o["values"]!.Select(v => v["name"]))}"));
        // Each member becomes a variant with its article as sku and one value per named axis.
        Assert.Equal(["A1:Farbe=Rot,Größe=S", "A2:Farbe=Blau,Größe=S"],
            input["variants"]!.Select(v => $"{v["sku"]}:{string.Join(",", v["optionValues"]!.Select(o => $"{o["optionName"]}={o["name"]}"))}"));
    }

    [Fact]
    public async Task ABundleThatCannotStartAfterAnotherStartedIsSkippedAndTheStartedOperationIsKept()
    {
        var bundles = Substitute.For<IProductBundleClient>();
        _clients.GetProductBundleClient(1).Returns(bundles);
        // Any query returns one component product p1, with the option Farbe and one variant.
        bundles.GetComponentOptionsAsync(default!, default).ReturnsForAnyArgs(new ComponentProductOptionsContainerDto
        {
            Nodes = [new ComponentProductDto
            {
                Id = "p1", Options = [new ComponentProductOptionDto { Id = "o1", Name = "Farbe" }],
                Variants = new ComponentVariantConnectionDto { Nodes = [new ComponentVariantDto { Sku = "E1;0", SelectedOptions = [new SelectedOptionDto { Name = "Farbe", Value = "Rot" }] }] }
            }]
        });
        // Every create call is stubbed to return op-1.
        bundles.CreateBundleAsync(default!, default).ReturnsForAnyArgs(new ProductBundleCreateContainerDto
        {
            ProductBundleCreate = new ProductBundleMutationPayloadDto { ProductBundleOperation = new ProductBundleOperationDto { Id = "op-1" } }
        });
        // B2 differs from B1 only in its quantity of 1.5.
        var objects = new SortedList<int, IShopifyTransferObject> { [0] = BundleOf("B1", 1m), [1] = BundleOf("B2", 1.5m) };
        var processor = new BundleTransferProcessor(_clients, new Lazy<INoUpdateFieldConfiguration>(Substitute.For<INoUpdateFieldConfiguration>()), NullLogger<BundleTransferProcessor>.Instance);

        var result = (TransferResult.ProductOperationTransferResult)await processor.ProcessAsync(1, "Bundle", CrudOperationType.Create, ConnectivityProcessingState.Waiting, CrudOperationType.Create, objects);

        // The operation started for B1 stays in the result although B2 could not start.
        Assert.Equal("op-1", result.OperationIds[0]);
        // B2 at slot 1 is reported as skipped.
        Assert.Equal([1], result.Skipped.Keys);
    }

    /// <summary>
    /// Each bundle has a single component E1 of product p1 with the given quantity.
    /// </summary>
    private static IShopifyTransferObject BundleOf(string article, decimal quantity) => new ShopifyTransferObject
    {
        ModelName = "Bundle", OperationType = CrudOperationType.Create, ShopId = 1, ErpPrimaryKey = new ErpPrimaryKey { ["Artikelnummer"] = article },
        Model = new BundleContainer
        {
            Artikelnummer = article, Mandant = 1, ShopId = 1, Title = article,
            Components = [new Bundle { Artikelnummer = article, ElementArtikelnummer = "E1", ElementProductId = "p1", Quantity = quantity }]
        }
    };

    /// <summary>
    /// Option2Value is set so the test can show that an unnamed axis is ignored.
    /// </summary>
    private static ProductGroupMember Member(string article, string color, int sortOrder) => new()
    {
        GroupRow = new ProductGroup { Artikelnummer = "G1", MemberArtikelnummer = article, MemberSortOrder = sortOrder, Option1Value = color, Option2Value = "unused", Option3Value = "S" },
        Variant = new Model.Sdk.Erp.Product.ProductVariant { ProductId = "p", Status = "ACTIVE", LocationId = "gid://shopify/Location/1", Sku = article, Price = 10m }
    };

    /// <summary>
    /// A null media id leaves ShopifyIdentifier null, which is the never-sent case.
    /// </summary>
    private static IShopifyTransferObject Medium(string? mediaId) => new ShopifyTransferObject
    {
        ModelName = "ProductMedia", OperationType = CrudOperationType.DeleteMedia, ShopifyIdentifier = mediaId, ShopId = 1,
        ErpPrimaryKey = new ErpPrimaryKey { ["Bild"] = mediaId ?? "-" },
        Model = new ProductMedia { Id = "f", ProductId = "p1", AltText = "", OriginalSource = "", MediaContentType = "IMAGE" }
    };

    /// <summary>
    /// CurrencyCode is always EUR, while sageCurrency varies per object.
    /// </summary>
    private static IShopifyTransferObject Price(string priceList, string variantId, string sageCurrency) => new ShopifyTransferObject
    {
        ModelName = "CatalogPrice", OperationType = CrudOperationType.Update, ShopId = 1, ErpPrimaryKey = new ErpPrimaryKey { ["V"] = variantId },
        Model = new CatalogPrice { Id = variantId, Artikelnummer = "A1", ShopifyPriceListId = priceList, Price = 10m, CurrencyCode = "EUR", SageCurrencyCode = sageCurrency }
    };

    /// <summary>
    /// The listed variant ids are the prices the list accepted; with none given, nothing was
    /// accepted.
    /// </summary>
    private static PriceListFixedPricesAddDto Accepted(params string[] variantIds) => new()
    {
        PriceListFixedPricesAdd = new() { Prices = variantIds.Select(id => new PriceListAcceptedPrice { Variant = new() { Id = id } }).ToList() }
    };
}
