using Microsoft.Extensions.Logging.Abstractions;
using NSubstitute;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer.Models;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Catalog;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.PriceList;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;

namespace VelnoMex.Shopify.Sage100Connect.Tests.Processing;

public class TransferProcessorTests
{
    private readonly IGraphQLClientFactory _clients = Substitute.For<IGraphQLClientFactory>();

    [Fact]
    public async Task MediaRemovalMapsRemovedMediaRetriesUnconfirmedOnesAndSkipsNeverSentOnes()
    {
        var media = Substitute.For<IProductMediaClient>();
        _clients.GetProductMediaClient(1).Returns(media);
        media.RemoveProductMediaAsync("p1", Arg.Any<string[]>(), Arg.Any<CancellationToken>()).Returns(["m1"]);
        var objects = new SortedList<int, IShopifyTransferObject> { [0] = Medium("m1"), [1] = Medium("m2"), [2] = Medium(null) };
        var processor = new ProductMediaDeleteProcessor(_clients, NullLogger<ProductMediaDeleteProcessor>.Instance);

        Assert.True(await processor.CanHandleAsync("ProductMedia", CrudOperationType.DeleteMedia, ConnectivityProcessingState.Waiting, objects));
        var result = (TransferResult.PartiallySucceededTransferResult)await processor.ProcessAsync(1, "ProductMedia", CrudOperationType.DeleteMedia, ConnectivityProcessingState.Waiting, CrudOperationType.DeleteMedia, objects);

        await media.Received(1).RemoveProductMediaAsync("p1", Arg.Is<string[]>(x => x.SequenceEqual(new[] { "m1", "m2" })), Arg.Any<CancellationToken>());
        Assert.Equal([0, 2], result.Transferred.Keys);
        Assert.Equal([1], result.Skipped.Keys);
        Assert.Equal("m1", result.ModelKeyMappings.Single().ShopifyPrimaryKey.ShopifyId);
    }

    [Fact]
    public async Task CatalogPricesArePushedPerPriceListWithoutForeignCurrenciesAndARefusedPriceFailsTheTransfer()
    {
        var priceLists = Substitute.For<IPriceListClient>();
        _clients.GetPriceListClient(1).Returns(priceLists);
        priceLists.AddFixedPricesAsync("pl1", Arg.Any<IReadOnlyCollection<PriceListFixedPriceInput>>(), Arg.Any<CancellationToken>()).Returns(Accepted("v1"));
        priceLists.AddFixedPricesAsync("pl2", Arg.Any<IReadOnlyCollection<PriceListFixedPriceInput>>(), Arg.Any<CancellationToken>()).Returns(Accepted());
        var objects = new SortedList<int, IShopifyTransferObject>
        {
            [0] = Price("pl1", "v1", "EUR"), [1] = Price("pl1", "v2", "USD"), [2] = Price("pl2", "v3", "EUR")
        };
        var processor = new CatalogPriceTransferProcessor(_clients, NullLogger<CatalogPriceTransferProcessor>.Instance);

        Assert.False(await processor.CanHandleAsync("CatalogPrice", CrudOperationType.Delete, ConnectivityProcessingState.Waiting, objects));
        var result = await processor.ProcessAsync(1, "CatalogPrice", CrudOperationType.Update, ConnectivityProcessingState.Waiting, CrudOperationType.Update, objects);

        await priceLists.Received(1).AddFixedPricesAsync("pl1", Arg.Is<IReadOnlyCollection<PriceListFixedPriceInput>>(x => x.Single() == new PriceListFixedPriceInput("v1", 10m, null, "EUR")), Arg.Any<CancellationToken>());
        Assert.Equal(ProcessingErrorType.ShopifyError, ((TransferResult.ErrorTransferResult)result).ErrorType);
    }

    private static IShopifyTransferObject Medium(string? mediaId) => new ShopifyTransferObject
    {
        ModelName = "ProductMedia", OperationType = CrudOperationType.DeleteMedia, ShopifyIdentifier = mediaId, ShopId = 1,
        ErpPrimaryKey = new ErpPrimaryKey { ["Bild"] = mediaId ?? "-" },
        Model = new ProductMedia { Id = "f", ProductId = "p1", AltText = "", OriginalSource = "", MediaContentType = "IMAGE" }
    };

    private static IShopifyTransferObject Price(string priceList, string variantId, string sageCurrency) => new ShopifyTransferObject
    {
        ModelName = "CatalogPrice", OperationType = CrudOperationType.Update, ShopId = 1, ErpPrimaryKey = new ErpPrimaryKey { ["V"] = variantId },
        Model = new CatalogPrice { Id = variantId, Artikelnummer = "A1", ShopifyPriceListId = priceList, Price = 10m, CurrencyCode = "EUR", SageCurrencyCode = sageCurrency }
    };

    private static PriceListFixedPricesAddDto Accepted(params string[] variantIds) => new()
    {
        PriceListFixedPricesAdd = new() { Prices = variantIds.Select(id => new PriceListAcceptedPrice { Variant = new() { Id = id } }).ToList() }
    };
}
