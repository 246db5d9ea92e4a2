#region

using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Exceptions;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Catalog;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using Microsoft.Extensions.Logging;

#endregion

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors;

/// <summary>
///     Pushes the buyer-specific catalogs (Sage article group -> Shopify catalog) from Sage 100 to
///     Shopify by publishing the products on the catalog's publication and writing fixed prices to
///     the catalog's price list, and withdraws assignments that were removed in Sage.
///     <para>
///         Only products that belong to the shop are ever assigned to a catalog. Only products that
///         the connector itself assigned before are withdrawn.
///     </para>
/// </summary>
internal sealed class CatalogAssignmentProcessor
{
    /// <summary>Conservative batch size for the fixed-price operations.</summary>
    private const int PriceBatchSize = 250;
    private readonly ICatalogContext _catalogContext;
    private readonly IArticleCatalogContext _articleCatalogContext;
    private readonly IGraphQLClientFactory _graphQlClientFactory;
    private readonly Lazy<IProductGroupContext> _productGroupContext;
    private readonly CatalogFailureJournal _failureJournal;
    private readonly ILogger<CatalogAssignmentProcessor> _logger;

    /// <summary>Initializes a new instance of the <see cref="CatalogAssignmentProcessor" /> class.</summary>
    /// <param name="catalogContext">The catalog context used to read catalog definitions and identifiers.</param>
    /// <param name="articleCatalogContext">
    ///     The context used to read catalog article assignments and article, variant and identifier
    ///     data from Sage 100.
    /// </param>
    /// <param name="graphQlClientFactory">The factory that provides shop-scoped Shopify API clients.</param>
    /// <param name="productGroupContext">
    ///     The provider for the connector's product group context, resolved lazily.
    /// </param>
    /// <param name="processingErrorContext">
    ///     The provider for the context in which failed catalog pushes are journaled (resolved lazily).
    /// </param>
    /// <param name="logger">The logger used to record processing progress and errors.</param>
    public CatalogAssignmentProcessor(
        ICatalogContext catalogContext,
        IArticleCatalogContext articleCatalogContext,
        IGraphQLClientFactory graphQlClientFactory,
        Lazy<IProductGroupContext> productGroupContext,
        Lazy<IProcessingErrorContext> processingErrorContext,
        ILogger<CatalogAssignmentProcessor> logger)
    {
        _catalogContext = catalogContext;
        _articleCatalogContext = articleCatalogContext;
        _graphQlClientFactory = graphQlClientFactory;
        _productGroupContext = productGroupContext;
        _failureJournal = new CatalogFailureJournal(processingErrorContext, logger);
        _logger = logger;
    }

    /// <summary>Executes the asynchronous catalog push processing for the specified mandant.</summary>
    /// <param name="mandant">The mandant (Sage 100 company) identifier.</param>
    /// <param name="shopId">The shop identifier whose API client is used.</param>
    /// <param name="cancellationToken">The token used to cancel processing.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    public async Task PushAsync(int mandant, short shopId, CancellationToken cancellationToken)
    {
        var catalogs = await _catalogContext.GetCatalogsAsync(mandant, shopId);
        var catalogsById = catalogs.ToDictionary(catalog => catalog.CatalogId, catalog => catalog);
        var assignments = await _articleCatalogContext.GetAssignmentsAsync(mandant, shopId);
        var pushState = await _articleCatalogContext.GetPushStateAsync(mandant, shopId);
        var plan = CatalogAssignmentPlan.Create(assignments, catalogsById, pushState);
        if (plan.IsEmpty)
        {
            return;
        }

        var clients = new CatalogClients(_graphQlClientFactory.GetPublicationClient(shopId),
            _graphQlClientFactory.GetPriceListClient(shopId));
        var sagePriceListByCatalog = await _catalogContext.GetSagePriceListMapAsync(mandant);
        await PushAssignmentsAsync(clients, mandant, shopId, plan, catalogsById,
            sagePriceListByCatalog, cancellationToken);
        await WithdrawAssignmentsAsync(clients, mandant, shopId, plan, catalogsById,
            cancellationToken);
    }

    private async Task PushAssignmentsAsync(CatalogClients clients,
        int mandant, short shopId, CatalogAssignmentPlan plan, IReadOnlyDictionary<int, ICatalog> catalogsById,
        IReadOnlyDictionary<int, int> sagePriceListByCatalog, CancellationToken cancellationToken)
    {
        foreach (var group in plan.ToPush.GroupBy(reference => reference.CatalogId))
        {
            var catalog = catalogsById[group.Key];
            var articles = group.Select(reference => reference.Artikelnummer).ToArray();
            var sagePriceListId = sagePriceListByCatalog.TryGetValue(catalog.CatalogId, out var priceListId)
                ? priceListId
                : (int?)null;
            try
            {
                var published = await PublishArticlesAsync(clients.Publication, mandant, shopId, catalog,
                    articles, cancellationToken);
                await RecordPushedAsync(mandant, shopId, plan,
                    group.Where(reference => published.Contains(reference.Artikelnummer)), cancellationToken);
                await PushPricesAsync(clients.PriceList, mandant, shopId, catalog, sagePriceListId, articles,
                    cancellationToken);
                await _failureJournal.ClearAsync(shopId, catalog);
            }
            catch (Exception exception) when (exception is not ShopifyThrottleException &&
                                              !(exception is OperationCanceledException &&
                                                cancellationToken.IsCancellationRequested))
            {
                _logger.LogError(exception, "Error pushing catalog {CatalogId} for shop {ShopId}.",
                    catalog.CatalogId,
                    shopId);
                await _failureJournal.RecordAsync(shopId, catalog, sagePriceListId, exception);
            }
        }
    }

    private async Task WithdrawAssignmentsAsync(CatalogClients clients,
        int mandant, short shopId, CatalogAssignmentPlan plan, IReadOnlyDictionary<int, ICatalog> catalogsById,
        CancellationToken cancellationToken)
    {
        var stillAssigned = plan.ToPush.ToLookup(reference => reference.CatalogId,
            reference => reference.Artikelnummer);
        foreach (var reference in plan.ToWithdraw)
        {
            try
            {
                catalogsById.TryGetValue(reference.CatalogId, out var catalog);
                if (catalog is not null && !string.IsNullOrWhiteSpace(catalog.ShopifyCatalogId))
                {
                    await WithdrawArticleAsync(clients, mandant, shopId, catalog,
                        reference.Artikelnummer, stillAssigned[reference.CatalogId], cancellationToken);
                }

                await _articleCatalogContext.RemovePushStateAsync(mandant, shopId, reference.CatalogId,
                    reference.Artikelnummer);
            }
            catch (Exception exception) when (exception is not ShopifyThrottleException &&
                                              !(exception is OperationCanceledException &&
                                                cancellationToken.IsCancellationRequested))
            {
                _logger.LogError(exception,
                    "Error withdrawing article {Article} from catalog {CatalogId} (shop {ShopId}).",
                    reference.Artikelnummer, reference.CatalogId, shopId);
            }
        }
    }

    private async Task RecordPushedAsync(int mandant, short shopId, CatalogAssignmentPlan plan,
        IEnumerable<CatalogArticleRef> pushedReferences, CancellationToken cancellationToken)
    {
        foreach (var reference in pushedReferences.Where(plan.ToRecord.Contains))
        {
            cancellationToken.ThrowIfCancellationRequested();
            await _articleCatalogContext.AddPushStateAsync(mandant, shopId, reference.CatalogId,
                reference.Artikelnummer);
        }
    }

    /// <summary>
    ///     Publishes every article of the catalog whose product already exists in the shop, each
    ///     product once, and reports the articles whose product does not exist yet as pending.
    /// </summary>
    /// <returns>the shop's article numbers whose product is published on the catalog after the call.</returns>
    private async Task<IReadOnlySet<string>> PublishArticlesAsync(IPublicationClient client,
        int mandant, short shopId, ICatalog catalog, IReadOnlyCollection<string> articles,
        CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(catalog.ShopifyPublicationId))
        {
            return new HashSet<string>();
        }

        var published = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var publishedProducts = new HashSet<string>(StringComparer.Ordinal);
        foreach (var article in articles)
        {
            var productGid = await _articleCatalogContext.GetProductShopifyIdAsync(mandant, shopId, article);
            if (string.IsNullOrWhiteSpace(productGid))
            {
                continue;
            }

            if (publishedProducts.Add(productGid))
            {
                await client.PublishAsync(productGid, catalog.ShopifyPublicationId, cancellationToken);
            }

            published.Add(article);
        }

        ReportPendingArticles(catalog, shopId, articles.Count, published.Count);
        return published;
    }

    private void ReportPendingArticles(ICatalog catalog, short shopId, int assignedCount, int publishedCount)
    {
        var pendingCount = assignedCount - publishedCount;
        if (pendingCount <= 0)
        {
            return;
        }

        _logger.LogInformation(
            "Catalog '{CatalogKey}' (shop {ShopId}): {PendingCount} of {AssignedCount} assigned articles are not created in the shop yet and stay pending; they are published as soon as their product exists.",
            catalog.CatalogKey, shopId, pendingCount, assignedCount);
    }

    private async Task PushPricesAsync(IPriceListClient client, int mandant, short shopId, ICatalog catalog,
        int? sagePriceListId, IReadOnlyCollection<string> articles, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(catalog.ShopifyPriceListId))
        {
            _logger.LogInformation(
                "Catalog '{CatalogKey}' (shop {ShopId}) has no Shopify price list yet, so no catalog prices are written for its {ArticleCount} assigned article(s). The provisioning creates the price list.",
                catalog.CatalogKey, shopId, articles.Count);

            return;
        }

        if (sagePriceListId is null)
        {
            _logger.LogInformation(
                "Catalog '{CatalogKey}' (shop {ShopId}) has no Sage price list configured (SC_Config_CatalogPriceList), so no catalog prices are written for its {ArticleCount} assigned article(s); they keep the shop's default prices.",
                catalog.CatalogKey, shopId, articles.Count);

            return;
        }

        if (!await IsCurrencyMatchingAsync(mandant, shopId, catalog, sagePriceListId.Value))
        {
            return;
        }

        var collection = await CollectFixedPricesAsync(mandant, shopId, catalog, sagePriceListId.Value, articles);
        ReportCollectedPrices(catalog, shopId, sagePriceListId.Value, articles.Count, collection);
        if (collection.Prices.Count == 0)
        {
            return;
        }

        await CatalogPriceDelivery.SendAsync(client, catalog.ShopifyPriceListId, collection.Prices,
            PriceBatchSize, cancellationToken);
    }

    private void ReportCollectedPrices(ICatalog catalog, short shopId, int sagePriceListId,
        int articleCount, CatalogPriceCollection collection)
    {
        if (collection.Prices.Count == 0)
        {
            _logger.LogWarning(
                "Catalog '{CatalogKey}' (shop {ShopId}): not one price was collected for its {ArticleCount} assigned article(s) from Sage price list {SagePriceListId}, so nothing is written. {MissingVariants} variant(s) are not in the shop yet, {WithoutPrice} carry no price in that list.",
                catalog.CatalogKey, shopId, articleCount, sagePriceListId, collection.VariantsMissingInShop,
                collection.VariantsWithoutSagePrice);

            return;
        }

        if (collection.VariantsMissingInShop == 0 && collection.VariantsWithoutSagePrice == 0)
        {
            return;
        }

        var totalCount = collection.Prices.Count + collection.VariantsMissingInShop +
                         collection.VariantsWithoutSagePrice;

        _logger.LogWarning(
            "Catalog '{CatalogKey}' (shop {ShopId}): {PriceCount} of {TotalCount} variant(s) of its {ArticleCount} assigned article(s) get a price from Sage price list {SagePriceListId}. {MissingVariants} variant(s) are not in the shop yet and are priced once their product exists; {WithoutPrice} variant(s) exist in the shop but carry no price in that list.",
            catalog.CatalogKey, shopId, collection.Prices.Count, totalCount, articleCount, sagePriceListId,
            collection.VariantsMissingInShop, collection.VariantsWithoutSagePrice);
    }

    private async Task<bool> IsCurrencyMatchingAsync(int mandant, short shopId, ICatalog catalog, int sagePriceListId)
    {
        var sageCurrency = await _articleCatalogContext.GetSagePriceListCurrencyAsync(mandant, sagePriceListId);
        if (string.IsNullOrWhiteSpace(sageCurrency) || string.IsNullOrWhiteSpace(catalog.CurrencyCode) ||
            string.Equals(sageCurrency.Trim(), catalog.CurrencyCode.Trim(), StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        _logger.LogWarning(
            "Skipping catalog price push for catalog {CatalogId} (shop {ShopId}): Sage price list {SagePriceListId} currency '{SageCurrency}' does not match catalog currency '{CatalogCurrency}'.",
            catalog.CatalogId, shopId, sagePriceListId, sageCurrency, catalog.CurrencyCode);

        return false;
    }

    private async Task<CatalogPriceCollection> CollectFixedPricesAsync(int mandant, short shopId, ICatalog catalog,
        int sagePriceListId, IEnumerable<string> articles)
    {
        var collector = new CatalogPriceCollector(catalog.CurrencyCode ?? string.Empty);
        foreach (var article in articles)
        {
            var variantPrices = await _articleCatalogContext.GetVariantPricesAsync(mandant, shopId,
                catalog.CatalogId, article, sagePriceListId);
            collector.Add(variantPrices);
        }

        return collector.Build();
    }

    private async Task WithdrawArticleAsync(CatalogClients clients,
        int mandant, short shopId, ICatalog catalog, string article, IEnumerable<string> stillAssignedArticles,
        CancellationToken cancellationToken)
    {
        var productGid = await _articleCatalogContext.GetProductShopifyIdAsync(mandant, shopId, article);
        if (!string.IsNullOrWhiteSpace(productGid) && !string.IsNullOrWhiteSpace(catalog.ShopifyPublicationId))
        {
            if (await IsProductStillAssignedAsync(shopId, article, stillAssignedArticles))
            {
                _logger.LogInformation(
                    "Article {Article} leaves catalog {CatalogId} (shop {ShopId}), but its product stays published: it belongs to a product group whose other articles are still assigned.",
                    article, catalog.CatalogId, shopId);
            }
            else
            {
                await clients.Publication.UnpublishAsync(productGid, catalog.ShopifyPublicationId, cancellationToken);
            }
        }

        if (string.IsNullOrWhiteSpace(catalog.ShopifyPriceListId))
        {
            return;
        }

        var variantGids = await _articleCatalogContext.GetVariantShopifyIdsAsync(mandant, shopId, article);
        if (variantGids.Length == 0)
        {
            return;
        }

        var removedCount = await CatalogPriceDelivery.RemoveAsync(clients.PriceList, catalog.ShopifyPriceListId,
            variantGids, PriceBatchSize, cancellationToken);

        _logger.LogDebug("Article {Article} left catalog {CatalogId} (shop {ShopId}); {RemovedCount} fixed price(s) removed.",
            article, catalog.CatalogId, shopId, removedCount);
    }

    /// <summary>
    ///     Decides whether a product is still assigned to the catalog through another article, so that
    ///     withdrawing one article must not unpublish the product itself. The Sage model makes the product
    ///     (article group) the assignment unit: an article that no longer carries its own assignment
    ///     row may still be visible in the catalog through a sibling article of the same group.
    /// </summary>
    private async Task<bool> IsProductStillAssignedAsync(short shopId, string article,
        IEnumerable<string> stillAssignedArticles)
    {
        var groupArticles = await _productGroupContext.Value.GetGroupArticleNumbersAsync(shopId, article);
        return SharesProductWithAnotherAssignedArticle(article, groupArticles, stillAssignedArticles);
    }

    /// <summary>
    ///     True when the group of the withdrawn article still contains another article that is still
    ///     assigned - that article keeps its own assignment, so the whole product stays.
    ///     A single-article group never has another article and therefore never stays.
    /// </summary>
    internal static bool SharesProductWithAnotherAssignedArticle(string article,
        IReadOnlySet<string> groupArticles, IEnumerable<string> stillAssignedArticles)
    {
        if (groupArticles.Count == 0)
        {
            return false;
        }

        return stillAssignedArticles.Any(candidate =>
            !candidate.Equals(article, StringComparison.OrdinalIgnoreCase) && groupArticles.Contains(candidate));
    }

    private sealed record CatalogClients(IPublicationClient Publication, IPriceListClient PriceList);
}
