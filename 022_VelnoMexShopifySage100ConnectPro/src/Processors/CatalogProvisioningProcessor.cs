/*
 * Pushes locally originated market and catalog rows to Shopify and writes the returned Shopify
 * ids, plus a hash of the pushed fields, back through the market and catalog contexts.
 * ProvisionAsync holds a write-gate lease for the whole run. It runs a market pass, rereads the
 * markets to map each market id to its Shopify id, then runs a catalog pass that creates or
 * updates each catalog and adds any missing publication and price list. A row without a Shopify id
 * is created, a row whose recomputed hash differs from the stored one is updated, and any other
 * row is not sent. User errors and missing ids are logged and leave the row for the next run,
 * while throttling and requested cancellation end the run.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Exceptions;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Base;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Catalog;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Exceptions;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors;

/// <summary>
/// Greenfield counterpart to <see cref="CatalogDiscoveryProcessor"/>: provisions the local
/// Markets and Catalogs (with their publications and price lists) in Shopify.
///
/// Only rows with <c>Origin = 'Local'</c> are touched. Adopted Shopify markets/catalogs only
/// carry reference ids and are never renamed or overwritten from here.
///
/// A catalog whose market has not been provisioned yet is deferred and retried on the next
/// run; this keeps the processor independent of the ordering of the two rows. The edit check
/// uses the fields the confirmed-push tracking covers.
/// </summary>
internal sealed class CatalogProvisioningProcessor
{
    /// <summary>
    /// How long to wait for the catalog write gate. The timeout is a backstop against a
    /// refresh that never releases the gate.
    /// </summary>
    private static readonly TimeSpan GateTimeout = TimeSpan.FromMinutes(2);

    private readonly IMarketContext _marketContext;
    private readonly ICatalogContext _catalogContext;
    private readonly IGraphQLClientFactory _graphQlClientFactory;
    private readonly CatalogWriteGate _writeGate;
    private readonly ILogger<CatalogProvisioningProcessor> _logger;
    /// <summary>
    /// Per-instance memory of (catalog id, currency code) pairs whose price list creation failed.
    /// EnsurePriceListAsync checks it before calling Shopify, so the memory lasts only as long as
    /// this processor object.
    /// </summary>
    private readonly RejectedInputCache _rejectedPriceListCurrencies = new();

    public CatalogProvisioningProcessor(
        IMarketContext marketContext,
        ICatalogContext catalogContext,
        IGraphQLClientFactory graphQlClientFactory,
        CatalogWriteGate writeGate,
        ILogger<CatalogProvisioningProcessor> logger)
    {
        _marketContext = marketContext;
        _catalogContext = catalogContext;
        _graphQlClientFactory = graphQlClientFactory;
        _writeGate = writeGate;
        _logger = logger;
    }

    /// <summary>
    /// Provisions the local markets and catalogs of the given shop in Shopify.
    ///
    /// Throttling propagates: markets and their price lists may already have been written
    /// by then, so the run has to abort rather than be counted as a plain skip. Other
    /// per-row failures are logged and the batch continues.
    /// </summary>
    public async Task ProvisionAsync(int mandant, short shopId, CancellationToken cancellationToken)
    {
        // The using declaration keeps the lease until ProvisionAsync returns, so the gate stays
        // held across both passes and the market reread between them. A null lease is treated as
        // not getting the gate within GateTimeout.
        using var lease = await _writeGate.AcquireAsync(GateTimeout, cancellationToken);
        if (lease is null)
        {
            _logger.LogWarning(
                "Skipping the provisioning of shop {ShopId}: the catalog discovery refresh is still " +
                "running after {Timeout} and holds the catalog write gate. Both write the Shopify ids " +
                "of markets and catalogs, and overlapping runs collide on them (duplicate key). Nothing " +
                "was changed; the next run continues where this one would have started.",
                shopId,
                GateTimeout);
            return;
        }

        await ProvisionMarketsAsync(mandant, shopId, cancellationToken);

        // Read after the market pass, so a market created above resolves in the same run.
        var markets = await _marketContext.GetMarketsAsync(mandant: mandant, shopId: shopId);
        // The map includes every market of the shop, not only local ones, so a local catalog can
        // attach to an adopted market's Shopify id. ToDictionary throws on a duplicate MarketId. A
        // null or blank value marks a market that ResolveMarket treats as not provisioned.
        var marketGidById = markets.ToDictionary(
            market => market.MarketId,
            market => market.ShopifyMarketId);

        await ProvisionCatalogsAsync(mandant, shopId, marketGidById, cancellationToken);
    }

    private async Task ProvisionMarketsAsync(int mandant, short shopId, CancellationToken cancellationToken)
    {
        var client = _graphQlClientFactory.GetMarketWriteClient(shopId);
        var markets = await _marketContext.GetMarketsAsync(mandant: mandant, shopId: shopId);

        // The origin match ignores case, so "local" qualifies and a null origin never does.
        foreach (var market in markets.Where(market => IsLocal(market.Origin)))
        {
            try
            {
                await ProvisionMarketAsync(client, mandant, shopId, market, cancellationToken);
            }
            catch (Exception ex) when (ex is not ShopifyThrottleException &&
                                       !(ex is OperationCanceledException && cancellationToken.IsCancellationRequested))
            {
                // The filter lets ShopifyThrottleException, and an OperationCanceledException
                // raised while this run's token is cancelled, leave the loop and ProvisionAsync.
                // Any other exception, including a cancellation not tied to that token, is logged
                // and the next market is tried.
                _logger.LogError(ex, "Error provisioning market '{MarketKey}' (shop {ShopId}).", market.MarketKey, shopId);
            }
        }
    }

    private async Task ProvisionMarketAsync(
        IMarketWriteClient client,
        int mandant,
        short shopId,
        IMarket market,
        CancellationToken cancellationToken)
    {
        // The same parsed array feeds the completeness check, the hash and the mutation, so the
        // stored hash describes exactly the country codes that were sent.
        var countryCodes = ManagedFieldHash.ParseCountryCodes(market.CountryCodes);
        if (!IsMarketComplete(market, countryCodes, shopId))
        {
            return;
        }

        // The hash is computed before branching. A create stores it after the new id, and an
        // update compares it with PushedConfigHash. A row that has an id and an equal hash
        // produces no call at all.
        var hash = ManagedFieldHash.ForMarket(market, countryCodes);
        if (string.IsNullOrWhiteSpace(market.ShopifyMarketId))
        {
            await CreateMarketAsync(client, mandant, shopId, market, countryCodes, hash, cancellationToken);
        }
        else if (!string.Equals(hash, market.PushedConfigHash, StringComparison.Ordinal))
        {
            await UpdateMarketAsync(client, mandant, shopId, market, countryCodes, hash, cancellationToken);
        }
    }

    private bool IsMarketComplete(IMarket market, IReadOnlyCollection<string> countryCodes, short shopId)
    {
        // A whitespace-only name or handle counts as missing. An incomplete market is skipped with
        // a warning on every run, and if it has no Shopify id yet, its catalogs stay deferred.
        if (!string.IsNullOrWhiteSpace(market.Name) &&
            !string.IsNullOrWhiteSpace(market.Handle) &&
            countryCodes.Count > 0)
        {
            return true;
        }

        _logger.LogWarning(
            "Skipping market '{MarketKey}' (shop {ShopId}): name, handle and country codes are required to (re)create it in Shopify.",
            market.MarketKey,
            shopId);
        return false;
    }

    private async Task CreateMarketAsync(
        IMarketWriteClient client,
        int mandant,
        short shopId,
        IMarket market,
        string[] countryCodes,
        string hash,
        CancellationToken cancellationToken)
    {
        var result = await client.CreateMarketAsync(
            market.Name,
            market.Handle,
            countryCodes,
            market.Enabled,
            cancellationToken);

        // Null means user errors or a blank id. Nothing is saved in that case, so the next run
        // attempts the create again.
        var shopifyMarketId = ReadCreatedId(result, result.MarketCreate?.Market?.Id, "marketCreate", market.MarketKey, shopId);
        if (shopifyMarketId is null)
        {
            return;
        }

        // The id is saved before the hash. If saving the hash fails, the next run sees an id with
        // a mismatched hash and sends an update rather than a second create.
        await _marketContext.SaveShopifyMarketIdAsync(mandant, market.MarketId, shopifyMarketId);
        await _marketContext.SaveMarketPushedHashAsync(mandant, market.MarketId, hash);
        _logger.LogInformation("Created market '{MarketKey}' -> {ShopifyMarketId} (shop {ShopId}).", market.MarketKey, shopifyMarketId, shopId);
    }

    private async Task UpdateMarketAsync(
        IMarketWriteClient client,
        int mandant,
        short shopId,
        IMarket market,
        string[] countryCodes,
        string hash,
        CancellationToken cancellationToken)
    {
        // The null-forgiving operator rests on ProvisionMarketAsync, which only calls this method
        // when ShopifyMarketId is not blank.
        var result = await client.UpdateMarketAsync(
            market.ShopifyMarketId!,
            market.Name,
            market.Handle,
            countryCodes,
            market.Enabled,
            cancellationToken);

        // On user errors the old hash stays stored, so the mismatch remains and the update is
        // retried next run.
        if (HasUserErrors(result, "marketUpdate", market.MarketKey, shopId))
        {
            return;
        }

        await _marketContext.SaveMarketPushedHashAsync(mandant, market.MarketId, hash);
        _logger.LogInformation("Updated market '{MarketKey}' (shop {ShopId}).", market.MarketKey, shopId);
    }

    private async Task ProvisionCatalogsAsync(
        int mandant,
        short shopId,
        IReadOnlyDictionary<int, string?> marketGidById,
        CancellationToken cancellationToken)
    {
        // The three clients are resolved once per catalog pass and shared by every catalog in it.
        var clients = new CatalogWriteClients(
            _graphQlClientFactory.GetCatalogWriteClient(shopId),
            _graphQlClientFactory.GetPublicationClient(shopId),
            _graphQlClientFactory.GetPriceListClient(shopId));

        var catalogs = await _catalogContext.GetCatalogsAsync(mandant: mandant, shopId: shopId);

        foreach (var catalog in catalogs.Where(catalog => IsLocal(catalog.Origin)))
        {
            try
            {
                await ProvisionCatalogAsync(clients, mandant, shopId, catalog, marketGidById, cancellationToken);
            }
            catch (Exception ex) when (ex is not ShopifyThrottleException &&
                                       !(ex is OperationCanceledException && cancellationToken.IsCancellationRequested))
            {
                _logger.LogError(ex, "Error provisioning catalog '{CatalogKey}' (shop {ShopId}).", catalog.CatalogKey, shopId);
            }
        }
    }

    private async Task ProvisionCatalogAsync(
        CatalogWriteClients clients,
        int mandant,
        short shopId,
        ICatalog catalog,
        IReadOnlyDictionary<int, string?> marketGidById,
        CancellationToken cancellationToken)
    {
        // A deferred catalog gets no create, update, publication or price list in this run.
        var resolution = ResolveMarket(catalog, marketGidById, shopId);
        if (!resolution.CanProvision)
        {
            return;
        }

        // For example, a Title of "  " with key "EU" gives the title "EU". That title is sent to
        // Shopify and also names the price list "EU price list".
        var title = string.IsNullOrWhiteSpace(catalog.Title) ? catalog.CatalogKey : catalog.Title;
        var shopifyCatalogId = catalog.ShopifyCatalogId;

        if (string.IsNullOrWhiteSpace(shopifyCatalogId))
        {
            // A failed create returns null and skips the publication and price list, because both
            // need the catalog's Shopify id.
            shopifyCatalogId = await CreateCatalogAsync(clients.Catalog, mandant, shopId, catalog, title, resolution.MarketGid, cancellationToken);
            if (shopifyCatalogId is null)
            {
                return;
            }
        }
        else
        {
            // The update's outcome does not gate the steps below. The publication and price list
            // are still ensured with the stored id, even when the update reported user errors.
            await UpdateCatalogIfEditedAsync(clients.Catalog, mandant, shopId, catalog, title, resolution.MarketGid, cancellationToken);
        }

        // The publication is ensured before the price list. An exception here reaches the
        // per-catalog catch and skips the price list for this run. User errors only log and let
        // the price list step run.
        await EnsurePublicationAsync(clients.Publication, mandant, shopId, catalog, shopifyCatalogId, cancellationToken);
        await EnsurePriceListAsync(clients.PriceList, mandant, shopId, catalog, title, shopifyCatalogId, cancellationToken);
    }

    private MarketResolution ResolveMarket(ICatalog catalog, IReadOnlyDictionary<int, string?> marketGidById, short shopId)
    {
        // A catalog with no market id is provisioned with a null market gid on both create and
        // update.
        if (catalog.MarketId is not { } marketId)
        {
            return new MarketResolution(CanProvision: true, MarketGid: null);
        }

        // A missing key and a blank Shopify id both lead to deferral.
        if (marketGidById.TryGetValue(marketId, out var marketGid) && !string.IsNullOrWhiteSpace(marketGid))
        {
            return new MarketResolution(CanProvision: true, MarketGid: marketGid);
        }

        _logger.LogInformation(
            "Deferring catalog '{CatalogKey}' (shop {ShopId}): market {MarketId} is not provisioned yet.",
            catalog.CatalogKey,
            shopId,
            marketId);
        return new MarketResolution(CanProvision: false, MarketGid: null);
    }

    private async Task<string?> CreateCatalogAsync(
        ICatalogWriteClient client,
        int mandant,
        short shopId,
        ICatalog catalog,
        string title,
        string? marketGid,
        CancellationToken cancellationToken)
    {
        var result = await client.CreateCatalogAsync(title, ToCatalogStatus(catalog), marketGid, cancellationToken);

        var shopifyCatalogId = ReadCreatedId(result, result.CatalogCreate?.Catalog?.Id, "catalogCreate", catalog.CatalogKey, shopId);
        if (shopifyCatalogId is null)
        {
            return null;
        }

        await _catalogContext.SaveCatalogShopifyIdAsync(mandant, catalog.CatalogId, shopifyCatalogId);
        // As with markets, the id is stored before the hash, so a failure between the two saves
        // leads to an update next run, not a duplicate create.
        await _catalogContext.SaveCatalogPushedHashAsync(mandant, catalog.CatalogId, ManagedFieldHash.ForCatalog(catalog));
        _logger.LogInformation("Created catalog '{CatalogKey}' -> {ShopifyCatalogId} (shop {ShopId}).", catalog.CatalogKey, shopifyCatalogId, shopId);
        return shopifyCatalogId;
    }

    private async Task UpdateCatalogIfEditedAsync(
        ICatalogWriteClient client,
        int mandant,
        short shopId,
        ICatalog catalog,
        string title,
        string? marketGid,
        CancellationToken cancellationToken)
    {
        // The hash is computed from the catalog row alone. The resolved market gid is sent with
        // the update but is not an input to the hash.
        var hash = ManagedFieldHash.ForCatalog(catalog);
        if (string.Equals(hash, catalog.PushedConfigHash, StringComparison.Ordinal))
        {
            return;
        }

        var result = await client.UpdateCatalogAsync(catalog.ShopifyCatalogId!, title, ToCatalogStatus(catalog), marketGid, cancellationToken);
        if (HasUserErrors(result, "catalogUpdate", catalog.CatalogKey, shopId))
        {
            return;
        }

        await _catalogContext.SaveCatalogPushedHashAsync(mandant, catalog.CatalogId, hash);
        _logger.LogInformation("Updated catalog '{CatalogKey}' (shop {ShopId}).", catalog.CatalogKey, shopId);
    }

    private async Task EnsurePublicationAsync(
        IPublicationClient client,
        int mandant,
        short shopId,
        ICatalog catalog,
        string shopifyCatalogId,
        CancellationToken cancellationToken)
    {
        // Only the presence of a stored publication id is checked; it is not compared against
        // Shopify.
        if (!string.IsNullOrWhiteSpace(catalog.ShopifyPublicationId))
        {
            return;
        }

        // A null result leaves the publication id empty, so creation is retried on the next run.
        // Unlike the price list, no rejection is remembered.
        var result = await client.CreateAsync(shopifyCatalogId, cancellationToken);
        var publicationId = ReadCreatedId(result, result.PublicationCreate?.Publication?.Id, "publicationCreate", catalog.CatalogKey, shopId);
        if (publicationId is not null)
        {
            await _catalogContext.SaveCatalogPublicationIdAsync(mandant, catalog.CatalogId, publicationId);
        }
    }

    private async Task EnsurePriceListAsync(
        IPriceListClient client,
        int mandant,
        short shopId,
        ICatalog catalog,
        string title,
        string shopifyCatalogId,
        CancellationToken cancellationToken)
    {
        if (!string.IsNullOrWhiteSpace(catalog.ShopifyPriceListId))
        {
            return;
        }

        // A missing currency is not remembered, so this warning repeats on every run until a
        // currency is set.
        if (string.IsNullOrWhiteSpace(catalog.CurrencyCode))
        {
            _logger.LogWarning(
                "Catalog '{CatalogKey}' (shop {ShopId}) has no currency; its price list cannot be created. Set the currency to enable pricing.",
                catalog.CatalogKey,
                shopId);
            return;
        }

        // This check runs before any call, so a remembered pair causes no Shopify request.
        if (_rejectedPriceListCurrencies.IsRejected(catalog.CatalogId, catalog.CurrencyCode))
        {
            return;
        }

        // Null covers user errors, a blank id and a ShopifyApiException. All three are remembered
        // as a rejected currency for this catalog.
        var priceListId = await CreatePriceListAsync(client, shopId, catalog, title, shopifyCatalogId, cancellationToken);
        if (priceListId is null)
        {
            RememberRejectedCurrency(catalog, shopId);
            return;
        }

        await _catalogContext.SaveCatalogPriceListIdAsync(mandant, catalog.CatalogId, priceListId);
    }

    private async Task<string?> CreatePriceListAsync(
        IPriceListClient client,
        short shopId,
        ICatalog catalog,
        string title,
        string shopifyCatalogId,
        CancellationToken cancellationToken)
    {
        try
        {
            // The null-forgiving operator rests on the blank-currency check in
            // EnsurePriceListAsync.
            var result = await client.CreateAsync($"{title} price list", catalog.CurrencyCode!, shopifyCatalogId, cancellationToken);
            return ReadCreatedId(result, result.PriceListCreate?.PriceList?.Id, "priceListCreate", catalog.CatalogKey, shopId);
        }
        catch (ShopifyApiException ex)
        {
            // Only ShopifyApiException is turned into null here. Other exceptions propagate to the
            // per-catalog catch in ProvisionCatalogsAsync.
            _logger.LogWarning(
                ex,
                "Shopify rejected the price list of catalog '{CatalogKey}' (shop {ShopId}) with currency '{CurrencyCode}'.",
                catalog.CatalogKey,
                shopId,
                catalog.CurrencyCode);
            return null;
        }
    }

    /// <summary>
    /// Logged at warning, because the connector stops retrying this (catalog, currency) pair
    /// and the operator has to act: set a currency the shop supports.
    /// </summary>
    private void RememberRejectedCurrency(ICatalog catalog, short shopId)
    {
        // The pair is recorded with the currency the catalog carries now, which
        // EnsurePriceListAsync later passes to IsRejected.
        _rejectedPriceListCurrencies.Remember(catalog.CatalogId, catalog.CurrencyCode);
        _logger.LogWarning(
            "No price list for catalog '{CatalogKey}' (shop {ShopId}): currency '{CurrencyCode}' was not accepted. " +
            "Set a currency the shop supports; until it is changed the connector stops retrying.",
            catalog.CatalogKey,
            shopId,
            catalog.CurrencyCode);
    }

    /// <summary>
    /// User errors take precedence: when they are present, null is returned even if createdId is
    /// filled.
    /// </summary>
    private string? ReadCreatedId(BaseMutationContainerDto result, string? createdId, string operation, string entityKey, short shopId)
    {
        if (HasUserErrors(result, operation, entityKey, shopId))
        {
            return null;
        }

        if (!string.IsNullOrWhiteSpace(createdId))
        {
            return createdId;
        }

        _logger.LogWarning("{Operation} for '{EntityKey}' (shop {ShopId}) returned no id.", operation, entityKey, shopId);
        return null;
    }

    private bool HasUserErrors(BaseMutationContainerDto result, string operation, string entityKey, short shopId)
    {
        // A null, empty or whitespace message string counts as success.
        var errors = result.GetUserMessages();
        if (string.IsNullOrWhiteSpace(errors))
        {
            return false;
        }

        _logger.LogWarning("{Operation} failed for '{EntityKey}' (shop {ShopId}): {Errors}", operation, entityKey, shopId, errors);
        return true;
    }

    /// <summary>
    /// Enabled maps to ACTIVE and anything else to DRAFT. The same status is sent on both create
    /// and update.
    /// </summary>
    private static string ToCatalogStatus(ICatalog catalog) => catalog.Enabled ? "ACTIVE" : "DRAFT";

    private static bool IsLocal(string? origin) => string.Equals(origin, "Local", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// CanProvision false means the catalog is deferred. True with a null MarketGid means the
    /// catalog is provisioned without a market.
    /// </summary>
    private sealed record MarketResolution(bool CanProvision, string? MarketGid);

    /// <summary>
    /// Bundles the three per-shop clients so ProvisionCatalogAsync can receive them as one
    /// argument.
    /// </summary>
    private sealed record CatalogWriteClients(
        ICatalogWriteClient Catalog,
        IPublicationClient Publication,
        IPriceListClient PriceList);
}
