/*
 * Tests the catalog sync and provisioning schedulers and the manual catalog job handler for one
 * shop (mandant 2, shop id 1), with faked contexts and a faked client factory. Sync is run twice
 * to show that the first run is forced and the second checks staleness. Provisioning is given four
 * markets of which only one should be created in the shop. A manual refresh must be forced, and it
 * must fail both when the shop's client cannot be built and when the shop is unknown. Market
 * builds the market fakes.
 */
using Microsoft.Extensions.Logging.Abstractions;
using NSubstitute;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model.Jobs;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Catalog;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Market;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Jobs;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Catalog;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Scheduling;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Scheduler;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;

namespace VelnoMex.Shopify.Sage100Connect.Tests.Processing;

public class CatalogTests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so these fakes and the shop set up in the
    /// constructor are fresh every time.
    /// </summary>
    private readonly IShopContext _shops = Substitute.For<IShopContext>();
    private readonly IMarketContext _markets = Substitute.For<IMarketContext>();
    private readonly ICatalogContext _catalogs = Substitute.For<ICatalogContext>();
    private readonly IGraphQLClientFactory _clients = Substitute.For<IGraphQLClientFactory>();

    public CatalogTests()
    {
        var shop = Substitute.For<IShop>();
        shop.Mandant = 2;
        shop.ShopId = 1;
        // The single shop; later calls take mandant 2 first and shop id 1 second.
        _shops.GetShopsAsync().Returns([shop]);
    }

    [Fact]
    public async Task CatalogSyncForcesTheFirstRefreshAndLaterOnlyRefreshesAStaleMirror()
    {
        var client = Substitute.For<ICatalogClient>();
        _clients.GetCatalogClient(1).Returns(client);
        client.GetMarketsAsync(default, default, default).ReturnsForAnyArgs(new MarketExportDto
        {
            Markets = new() { Edges = [new() { Node = new() { Id = "m1", Name = "DE", Handle = "de", Status = "ACTIVE" } }] }
        });
        client.GetCatalogsAsync(default, default, default).ReturnsForAnyArgs(new CatalogExportDto
        {
            Catalogs = new() { Edges = [new() { Node = new() { Id = "c1", Title = "B2B", Status = "DRAFT", PriceList = new() { Id = "p1", Currency = "EUR" } } }] }
        });
        // Empty outcomes: discovery reports nothing added and nothing removed.
        _markets.UpsertDiscoveredMarketsAsync(default, default, default!, default).ReturnsForAnyArgs(new DiscoveryOutcome([], []));
        _catalogs.UpsertDiscoveredCatalogsAsync(default, default, default!, default).ReturnsForAnyArgs(new DiscoveryOutcome([], []));
        var processor = new CatalogSyncProcessor(_markets, _catalogs, _clients, new CatalogWriteGate(), NullLogger<CatalogSyncProcessor>.Instance);
        var scheduler = new CatalogSyncScheduler(_shops, processor, NullLogger<CatalogSyncScheduler>.Instance, new SchedulerOptions());

        // The first run refreshes unconditionally; the second asks whether a refresh is due, and
        // the bare fake answers false.
        await scheduler.RunOnceAsync();
        await scheduler.RunOnceAsync();

        // The staleness check happens once, on the second run only.
        await _catalogs.Received(1).IsCatalogSyncDueAsync(2, 1, CatalogSyncProcessor.MaxAgeHours);
        // The upsert happens once, from the first run; status "ACTIVE" is expected to map to true.
        await _markets.Received(1).UpsertDiscoveredMarketsAsync(2, 1, Arg.Is<IReadOnlyCollection<DiscoveredMarket>>(x => x.Single() == new DiscoveredMarket("m1", "DE", "de", null!, true)), Arg.Any<CancellationToken>());
        // The catalog's status "DRAFT" maps to false, and the price list id and currency are
        // carried over.
        await _catalogs.Received(1).UpsertDiscoveredCatalogsAsync(2, 1, Arg.Is<IReadOnlyCollection<DiscoveredCatalog>>(x => x.Single() == new DiscoveredCatalog("c1", "B2B", false, null, "p1", "EUR", null)), Arg.Any<CancellationToken>());
    }

    [Fact]
    public async Task ProvisioningCreatesNewLocalMarketsAndLeavesUnchangedIncompleteAndShopifyOnesAlone()
    {
        var client = Substitute.For<IMarketWriteClient>();
        _clients.GetMarketWriteClient(1).Returns(client);
        client.CreateMarketAsync(default!, default!, default!, default, default).ReturnsForAnyArgs(new MarketCreateDto { MarketCreate = new() { Market = new() { Id = "gid://m/1" } } });
        // Local, with a handle and no shop id, so it is to be created.
        var created = Market(1, "Local", "de", null);
        var unchanged = Market(2, "Local", "at", "gid://m/2");
        // The stored hash equals the one computed from the market's current fields, so it counts
        // as unchanged.
        unchanged.PushedConfigHash = ManagedFieldHash.ForMarket(unchanged, ["DE"]);
        // An empty handle makes this market incomplete.
        var incomplete = Market(3, "Local", "", null);
        // Origin "Shopify" marks a market that provisioning must not write.
        var foreign = Market(4, "Shopify", "ch", null);
        _markets.GetMarketsAsync(2, 1).Returns([created, unchanged, incomplete, foreign]);
        var processor = new CatalogProvisioningProcessor(_markets, _catalogs, _clients, new CatalogWriteGate(), NullLogger<CatalogProvisioningProcessor>.Instance);

        await new CatalogProvisioningScheduler(_shops, processor, NullLogger<CatalogProvisioningScheduler>.Instance, new SchedulerOptions()).RunOnceAsync();

        // Only the first market is created.
        await client.ReceivedWithAnyArgs(1).CreateMarketAsync(default!, default!, default!, default, default);
        // The unchanged market is not updated.
        await client.DidNotReceiveWithAnyArgs().UpdateMarketAsync(default!, default!, default!, default!, default, default);
        await _markets.Received(1).SaveShopifyMarketIdAsync(2, 1, "gid://m/1");
        // The pushed hash is saved, so a later run can treat the created market as unchanged.
        await _markets.Received(1).SaveMarketPushedHashAsync(2, 1, ManagedFieldHash.ForMarket(created, ["DE"]));
    }

    [Fact]
    public async Task AManualCatalogRefreshIsForcedForTheRequestedShopAndFailsWhenItsShopFails()
    {
        // Building the catalog client fails for shop 1.
        _clients.GetCatalogClient(1).Returns(_ => throw new InvalidOperationException("no token"));
        // Lazy over an already-built fake, to fit the processor's constructor.
        var processingErrors = new Lazy<IProcessingErrorContext>(Substitute.For<IProcessingErrorContext>());
        var handler = new CatalogJobHandler(_shops,
            new CatalogProvisioningProcessor(_markets, _catalogs, _clients, new CatalogWriteGate(), NullLogger<CatalogProvisioningProcessor>.Instance),
            new CatalogSyncProcessor(_markets, _catalogs, _clients, new CatalogWriteGate(), NullLogger<CatalogSyncProcessor>.Instance),
            new CatalogAssignmentProcessor(_catalogs, Substitute.For<IArticleCatalogContext>(), _clients, new(Substitute.For<IProductGroupContext>()), processingErrors, NullLogger<CatalogAssignmentProcessor>.Instance),
            NullLogger<CatalogJobHandler>.Instance);

        var result = await handler.ExecuteAsync(new ManualJobRow { JobKind = "CatalogRefresh", ShopId = 1 }, CancellationToken.None);
        // Shop 5 is not in the shop list.
        var unknownShop = await handler.ExecuteAsync(new ManualJobRow { JobKind = "CatalogRefresh", ShopId = 5 }, CancellationToken.None);

        Assert.False(result.IsSuccess);
        Assert.False(unknownShop.IsSuccess);
        // A manual refresh never asks whether a sync is due.
        await _catalogs.DidNotReceiveWithAnyArgs().IsCatalogSyncDueAsync(default, default, default);
        // The client is requested only once, for shop 1; the unknown shop never reaches the
        // factory.
        _clients.Received(1).GetCatalogClient(1);
    }

    /// <summary>
    /// Builds a market fake whose set properties are read back; CountryCodes "DE" matches the
    /// ["DE"] the tests pass to ManagedFieldHash.ForMarket.
    /// </summary>
    private static IMarket Market(int id, string origin, string handle, string? shopifyId)
    {
        var market = Substitute.For<IMarket>();
        market.MarketId = id;
        market.MarketKey = "M" + id;
        market.Name = "Market " + id;
        market.Handle = handle;
        market.CountryCodes = "DE";
        market.Enabled = true;
        market.Origin = origin;
        market.ShopifyMarketId = shopifyId!;
        return market;
    }
}
