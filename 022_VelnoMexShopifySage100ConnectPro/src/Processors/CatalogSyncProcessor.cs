using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Catalog;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors;

/// <summary>
/// Mirrors the Shopify markets and catalogs a shop will publish/price its products on into
/// <c>SC_Config_Markets</c> / <c>SC_Config_Catalogs</c>, ONCE per push pass, outside the per-product
/// provisioning and batching.
/// </summary>
/// <remarks>
/// Why a dedicated phase rather than per product: a market or catalog is read-only reference data -
/// there is no Sage artikel behind it and exactly one queued write per entity, not one per product.
/// Discovering the catalog inside every product's transfer re-read the whole catalog per product and
/// issued redundant upserts against rows that had just been written; hoisting it makes the cost O(1)
/// per pass instead of O(products) and keeps product processing from interleaving with a long read.
///
/// Protected: markets and catalogs MUST NOT be deleted. They are shop-wide and may be referenced by
/// resources outside the managed set, so a mirror row that is no longer found upstream is only logged
/// and left untouched - see <see cref="IMarketContext.UpsertDiscoveredMarketsAsync"/>. The aim is a
/// superset of what this tool manages, never a subset.
/// </remarks>
internal sealed class CatalogSyncProcessor
{
    private const int PageSize = 50;

    /// <summary>
    /// Re-read age for the markets/catalogs mirror. A market leaves the eligible set dozens of days
    /// after its last order, so once a day is far below whatever cadence can act on it while a
    /// never-ending queue of merchants still lets it turn over. With this age BELOW the push interval
    /// the events loop re-read the markets/catalogs catalogues of every shop this tool already
    /// provisions on EVERY pass (observed: ~15 GraphQL reads/sec against the Shopify host even with
    /// zero work in the queue, during which the reads waited and failed on timeout). Must stay above
    /// every trigger cadence - the default push interval is 30 min, also the minimum accepted from
    /// <c>SC_LauncherProcessingModel.PushIntervalMinutes</c>.
    /// </summary>
    internal const int MaxAgeHours = 24;

    /// <summary>
    /// How long to wait for the catalog write gate before giving up on this pass - deliberately beyond the
    /// longest pipeline-side hold (one metaobject provisioning retry chain) and far below the dispatcher's
    /// single-retry wait of <c>GraphQlProvisioningBackoff.ApplicationLock</c>: a pass that cannot get the
    /// gate inside this window (db-side provisioning writers running, or another host sequencing) is
    /// skipped, never delayed past the dispatcher. What the skip costs - the next pass, or the event
    /// path's own refresh, picks the same markets/catalogs up - is documented on <see cref="RefreshAsync"/>.
    /// </summary>
    private static readonly TimeSpan GateTimeout = TimeSpan.FromMinutes(2);

    private readonly IMarketContext _marketContext;
    private readonly ICatalogContext _catalogContext;
    private readonly IGraphQLClientFactory _graphQlClientFactory;
    private readonly CatalogWriteGate _writeGate;
    private readonly ILogger<CatalogSyncProcessor> _logger;

    public CatalogSyncProcessor(
        IMarketContext marketContext,
        ICatalogContext catalogContext,
        IGraphQLClientFactory graphQlClientFactory,
        CatalogWriteGate writeGate,
        ILogger<CatalogSyncProcessor> logger)
    {
        _marketContext = marketContext;
        _catalogContext = catalogContext;
        _graphQlClientFactory = graphQlClientFactory;
        _writeGate = writeGate;
        _logger = logger;
    }

    /// <summary>
    /// Refreshes both discovery caches when they are missing or older than <see cref="MaxAgeHours"/>.
    /// </summary>
    /// <remarks>
    /// Shared across hosts by design and never leftover work: every <c>Sage100_Connect_Runtime</c> instance
    /// (the Windows service and each administration-console host) that talks to the same database may call
    /// this at any time, and the age check turns all but the first into a cheap no-op for up to
    /// <see cref="MaxAgeHours"/>.
    ///
    /// Concurrency: two racing calls could both observe an empty mirror and both upsert. That is safe - the
    /// uniform persisted comparison in <c>IMarketContext</c> / <c>ICatalogContext</c> would make the second
    /// set an exact no-op. Exact no-ops are nevertheless avoided by the write gate: every Shopify upsert of a
    /// market or catalog Shopify id - this discovery refresh AND the provisioning of a configured catalog
    /// during a product transfer - acquires <see cref="CatalogWriteGate"/>, so the mirror refresh runs only
    /// between two such upserts. The sequence exists for one reason: a second upsert racing the provisioning
    /// insert of the same row violates its unique constraint and poisons the batch context of the again-
    /// failing transfers - see the gate's own remarks. Within this process the gate sequences the two writers
    /// among themselves; across hosts on the same database it cannot, and the Shopify id insert stays
    /// unhandled - that residual case is the one answered with the manual repsert (administration API,
    /// POST /Shop/{shopId}/RepsertMarketsAndCatalogs). The gate's break cannot reach other hosts' writers at
    /// all: whichever host holds the gate also holds the db lock to its transaction's end, so an abandoned
    /// writer is never mid-write when the gate passes; it completes afterwards and ITS caller rolls back.
    /// If another host holds the gate for longer than <see cref="GateTimeout"/> (a provisioning run of its own)
    /// this pass is skipped outright rather than run unsequenced - both are configuration upserts, so the next
    /// pass (the watchdog re-invokes this on its regular cadence) refreshes the mirror at the latest; only the
    /// event path's own refresh is not re-run, and the caller already works from the configured markets.
    ///
    /// The gate's serialisation and its bounded hold - up to <see cref="GateTimeout"/> - are enforced per
    /// PROCESS, because the gate is an in-process <c>SemaphoreSlim</c>: all writers sharing one process are
    /// a single serialised pipeline (in-process callers can never collide with each other), while writers
    /// in different processes contend only on the rare cross-host insert collision and a skipped pass
    /// shifts to that other host's next pass. The discovery refresh is the release valve of the
    /// pipeline-side holds: the pipeline's mirror-refresh fallbacks and its metaobject provisioning wait on
    /// the gate too, and nothing but a long single upsert stands between them and acquiring it - see the
    /// gate's remarks for the deferral hierarchy that keeps those waits bounded.
    /// </remarks>
    public async Task RefreshAsync(int mandant, short shopId, bool force, CancellationToken cancellationToken)
    {
        // Checked BEFORE the gate: a fresh mirror must not cost a racing host a wait it never acts on.
        if (!force && !await _catalogContext.IsCatalogSyncDueAsync(mandant, shopId, MaxAgeHours)) return;

        using var writeLease = await _writeGate.AcquireAsync(GateTimeout, cancellationToken);
        if (writeLease is null)
        {
            // Skipped, not deferred further: RefreshAsync blocking on the gate would have the continuous service
            // loop and the admin preview wait behind the pipeline's metaobject provisioning retry chain.
            _logger.LogWarning(
                "Skipping the markets/catalogs refresh of shop {ShopId}: the catalog provisioning is still running " +
                "after {Timeout} and holds the catalog write gate. Both write the Shopify ids of markets and " +
                "catalogs, and overlapping runs collide on them (duplicate key). The mirror stays as it is and " +
                "the next pass refreshes it.",
                shopId, GateTimeout);
            return;
        }

        _logger.LogInformation("Refreshing Shopify markets/catalogs for Shop {ShopId} ({Reason}).", shopId,
            force ? "forced" : "mirror stale or empty");

        var client = _graphQlClientFactory.GetCatalogClient(shopId);

        var discoveredMarkets = await LoadMarketsAsync(client, cancellationToken);
        var marketOutcome = await _marketContext.UpsertDiscoveredMarketsAsync(mandant, shopId, discoveredMarkets, cancellationToken);
        ReportOutcome(shopId, "market", marketOutcome);

        var discoveredCatalogs = await LoadCatalogsAsync(client, cancellationToken);
        var catalogOutcome = await _catalogContext.UpsertDiscoveredCatalogsAsync(mandant, shopId, discoveredCatalogs, cancellationToken);
        ReportOutcome(shopId, "catalog", catalogOutcome);
    }

    private static async Task<List<DiscoveredMarket>> LoadMarketsAsync(ICatalogClient client, CancellationToken cancellationToken)
    {
        var markets = new List<DiscoveredMarket>();
        string? cursor = null;
        bool hasNextPage;
        do
        {
            var page = await client.GetMarketsAsync(PageSize, cursor, cancellationToken);
            var edges = page.Markets?.Edges;
            if (edges is not null)
                markets.AddRange(edges.Select(edge => new DiscoveredMarket(
                    edge.Node.Id, edge.Node.Name, edge.Node.Handle, CountryCodes: null,
                    // ACTIVE rule per status value (Shopify's MarketStatus enum), so no market edition is missed.
                    Enabled: string.Equals(edge.Node.Status, "ACTIVE", StringComparison.OrdinalIgnoreCase))));
            hasNextPage = page.Markets?.PageInfo?.HasNextPage ?? false;
            cursor = page.Markets?.PageInfo?.EndCursor;
        }
        while (hasNextPage && !string.IsNullOrWhiteSpace(cursor));

        return markets;
    }

    private static async Task<List<DiscoveredCatalog>> LoadCatalogsAsync(ICatalogClient client, CancellationToken cancellationToken)
    {
        var catalogs = new List<DiscoveredCatalog>();
        string? cursor = null;
        bool hasNextPage;
        do
        {
            var page = await client.GetCatalogsAsync(PageSize, cursor, cancellationToken);
            var edges = page.Catalogs?.Edges;
            if (edges is not null)
                catalogs.AddRange(edges.Select(edge => new DiscoveredCatalog(
                    edge.Node.Id,
                    edge.Node.Title,
                    // ACTIVE rule per status value (Shopify's CatalogStatus enum), so no catalog edition is missed.
                    Enabled: string.Equals(edge.Node.Status, "ACTIVE", StringComparison.OrdinalIgnoreCase),
                    ShopifyPublicationId: edge.Node.Publication?.Id,
                    ShopifyPriceListId: edge.Node.PriceList?.Id,
                    CurrencyCode: edge.Node.PriceList?.Currency,
                    ShopifyMarketId: edge.Node.Markets?.Nodes?.FirstOrDefault()?.Id)));
            hasNextPage = page.Catalogs?.PageInfo?.HasNextPage ?? false;
            cursor = page.Catalogs?.PageInfo?.EndCursor;
        }
        while (hasNextPage && !string.IsNullOrWhiteSpace(cursor));

        return catalogs;
    }

    private void ReportOutcome(short shopId, string entity, DiscoveryOutcome outcome)
    {
        foreach (var key in outcome.VanishedManagedKeys)
            _logger.LogWarning(
                "Managed {Entity} '{Key}' (Shop {ShopId}) no longer exists in Shopify. " +
                "Leaving the row untouched (non-destructive). Set its Shopify id to NULL to re-provision it.",
                entity, key, shopId);

        // Not an error and not a transfer failure: another writer stored the id between this refresh's update
        // (no row) and its insert (no Shopify id). Worth saying out loud though, because this message is the
        // signal for a second host on the same database - see RefreshAsync.
        foreach (var key in outcome.ConcurrentlyClaimedKeys)
            _logger.LogWarning(
                "{Entity} '{Key}' (Shop {ShopId}) already carried its Shopify id when this refresh tried to insert it, " +
                "so the existing row was updated instead. Cause: a second writer stored the id while this refresh was " +
                "running - inside this process the write gate prevents that, so it points to another host on the same " +
                "database (for example a console host used for analysis). No action needed: the row is correct and " +
                "nothing was lost - the insert was skipped, not the refresh.",
                entity, key, shopId);
    }
}
