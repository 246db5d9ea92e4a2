/*
 * Serves the catalog release page: an index view with shop, market and catalog choices, a paged
 * partial list of the articles assigned or not yet assigned to one catalog, and JSON endpoints
 * that add or remove assignments. Each list and write call first resolves the tenant from the
 * catalog id through the release context. An unknown catalog gives an empty page or a count of
 * zero rather than an error. List normalizes its kind and page inputs and clamps a page past the
 * end to the last page. When more than one shop exists, market and catalog labels get the shop
 * caption appended so entries from different shops can be told apart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Web.Configuration;
using VelnoMex.Shopify.Sage100Connect.Web.Formatting;
using VelnoMex.Shopify.Sage100Connect.Web.Models.ArticleRelease;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Web.Controllers;

/// <summary>
/// Releases articles to a catalog so that only released articles are exported.
/// </summary>
[Authorize(Policy = "MarketManagement")]
public sealed class ArticleReleaseController : Controller
{
    /// <summary>
    /// Rows per page of both lists.
    /// </summary>
    private const int PageSize = 50;

    /// <summary>Kinds accepted by <see cref="List"/>.</summary>
    public const string KindUnassigned = "unassigned";

    public const string KindAssigned = "assigned";

    private readonly Lazy<IArticleReleaseContext> _articleReleaseContext;
    private readonly ConfigAdminUiOptions _options;
    private readonly ILogger<ArticleReleaseController> _logger;

    public ArticleReleaseController(
        Lazy<IArticleReleaseContext> articleReleaseContext,
        ConfigAdminUiOptions options,
        ILogger<ArticleReleaseController> logger)
    {
        _articleReleaseContext = articleReleaseContext;
        _options = options;
        _logger = logger;
    }

    [HttpGet("/release")]
    public async Task<IActionResult> Index(CancellationToken cancellationToken)
    {
        // A failure in any of the three loads renders the page with empty choices and the
        // unreachable flag rather than an error page.
        try
        {
            IReadOnlyList<MarketOption> markets = await _articleReleaseContext.Value.GetMarketsAsync(cancellationToken);
            IReadOnlyList<CatalogOption> catalogs = await _articleReleaseContext.Value.GetCatalogsAsync(null, cancellationToken);

            IReadOnlyList<ShopOption> shops = await _articleReleaseContext.Value.GetShopsAsync(cancellationToken);

            return View(new ArticleReleaseIndexViewModel
            {
                Shops = shops,
                // Markets and catalogues carry their shop id, which only means something next
                // to the shop it belongs to.
                Markets = WithShopInLabel(markets, shops),
                Catalogs = WithShopInLabel(catalogs, shops),
                PageSize = PageSize
            });
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "The article-release page could not be loaded.");

            return View(new ArticleReleaseIndexViewModel
            {
                Shops = Array.Empty<ShopOption>(),
                Markets = Array.Empty<MarketOption>(),
                Catalogs = Array.Empty<CatalogOption>(),
                PageSize = PageSize,
                DatabaseReachable = false,
                ErrorMessage = "Die Datenbank ist derzeit nicht erreichbar."
            });
        }
    }

    [HttpGet("/release/list")]
    public async Task<IActionResult> List(int catalogId, string kind, int page, string? q, CancellationToken cancellationToken)
    {
        // Any kind other than exactly "assigned" (compared case-sensitively), including null, is
        // treated as unassigned. Pages below 1 become 1.
        string normalizedKind = kind == KindAssigned ? KindAssigned : KindUnassigned;
        int requestedPage = page < 1 ? 1 : page;

        ArticleReleasePage result = await LoadPageAsync(normalizedKind, catalogId, q, requestedPage, cancellationToken);

        // After a Remove the list on the screen still asks for a page this set no longer has;
        // serve the last page that exists instead of an empty one.
        int lastPage = result.Total <= 0 ? 1 : (int)Math.Ceiling(result.Total / (double)PageSize);
        // For example, a Total of 101 gives ceil(101/50) = 3 pages, so a request for page 4 is
        // reloaded as page 3. A Total of 0 keeps lastPage at 1.
        int effectivePage = requestedPage;
        if (requestedPage > lastPage)
        {
            effectivePage = lastPage;
            // A second query is needed because the first one returned the rows of a page that does
            // not exist. The items and total from this reload are the ones shown.
            result = await LoadPageAsync(normalizedKind, catalogId, q, effectivePage, cancellationToken);
        }

        // The view gets the effective page rather than the requested one, so the pager matches the
        // rows served.
        return PartialView("_ArticleList", new ArticleListViewModel
        {
            Kind = normalizedKind,
            CatalogId = catalogId,
            Items = result.Items,
            Total = result.Total,
            Page = effectivePage,
            PageSize = PageSize,
            Search = q
        });
    }

    private async Task<ArticleReleasePage> LoadPageAsync(
        string kind,
        int catalogId,
        string? search,
        int page,
        CancellationToken cancellationToken)
    {
        // The tenant is looked up on every call from the catalog id alone, and a missing catalog
        // short-circuits to an empty page with total 0.
        int? tenantId = await ResolveTenantAsync(catalogId, cancellationToken);
        if (tenantId is null)
        {
            return new ArticleReleasePage(Array.Empty<ArticleReleaseRow>(), 0);
        }

        return kind == KindAssigned
            ? await _articleReleaseContext.Value.GetAssignedArticlesAsync(tenantId.Value, catalogId, search, page, PageSize, cancellationToken)
            : await _articleReleaseContext.Value.GetUnassignedArticlesAsync(tenantId.Value, catalogId, search, page, PageSize, cancellationToken);
    }

    /// <summary>
    /// Derived from the catalog instead of trusted from the browser about it, so a tampered
    /// request cannot reach another owner's rows.
    /// </summary>
    private async Task<int?> ResolveTenantAsync(int catalogId, CancellationToken cancellationToken)
    {
        // A null result means the catalog was not found, and each caller treats that as an empty
        // answer.
        int? tenantId = await _articleReleaseContext.Value.GetCatalogTenantAsync(catalogId, cancellationToken);
        if (tenantId is null)
        {
            _logger.LogWarning("Catalog {CatalogId} no longer exists; the request is answered empty.", catalogId);
        }

        return tenantId;
    }

    [HttpPost("/release/assign")]
    public async Task<IActionResult> Assign(
        [FromForm] int catalogId,
        [FromForm] List<string> articleNumbers,
        CancellationToken cancellationToken)
    {
        // An unknown catalog answers with a count of 0 without calling the store. The response has
        // the same JSON shape as a success.
        int? tenantId = await ResolveTenantAsync(catalogId, cancellationToken);
        if (tenantId is null)
        {
            return Json(new { count = 0 });
        }

        // A missing articleNumbers binding becomes an empty list. The count returned to the client
        // is the number the context reports as added.
        int count = await _articleReleaseContext.Value.AddAssignmentsAsync(
            tenantId.Value, catalogId, articleNumbers ?? new List<string>(), cancellationToken);

        _logger.LogInformation("Assigned {Count} article(s) to catalog {CatalogId}.", count, catalogId);
        return Json(new { count });
    }

    [HttpPost("/release/remove")]
    public async Task<IActionResult> Remove(
        [FromForm] int catalogId,
        [FromForm] List<string> articleNumbers,
        CancellationToken cancellationToken)
    {
        int? tenantId = await ResolveTenantAsync(catalogId, cancellationToken);
        if (tenantId is null)
        {
            return Json(new { count = 0 });
        }

        // Mirrors Assign: unbound article numbers become an empty list, and the count is the
        // number the context reports as removed.
        int count = await _articleReleaseContext.Value.RemoveAssignmentsAsync(
            tenantId.Value, catalogId, articleNumbers ?? new List<string>(), cancellationToken);

        _logger.LogInformation("Removed {Count} article(s) from catalog {CatalogId}.", count, catalogId);
        return Json(new { count });
    }

    // ---- Helpers ------------------------------------------------------------------------

    /// <summary>
    /// Shop drop-downs only name the shop when more than one is configured.
    /// </summary>
    private static IReadOnlyList<MarketOption> WithShopInLabel(IReadOnlyList<MarketOption> markets, IReadOnlyList<ShopOption> shops)
    {
        // With zero or one shop the input list is returned as is. Otherwise each market is copied
        // with "with", leaving the input records unchanged.
        if (shops.Count <= 1)
        {
            return markets;
        }

        return markets
            .Select(market => market with { Label = AppendShop(market.Label, market.ShopId, shops) })
            .ToArray();
    }

    /// <summary>
    /// Catalog counterpart of the market overload, with the same one-shop shortcut and the same
    /// copy-with-new-label step.
    /// </summary>
    private static IReadOnlyList<CatalogOption> WithShopInLabel(IReadOnlyList<CatalogOption> catalogs, IReadOnlyList<ShopOption> shops)
    {
        if (shops.Count <= 1)
        {
            return catalogs;
        }

        return catalogs
            .Select(catalog => catalog with { Label = AppendShop(catalog.Label, catalog.ShopId, shops) })
            .ToArray();
    }

    private static string AppendShop(string label, short shopId, IReadOnlyList<ShopOption> shops)
    {
        // A shop id with no matching shop falls back to "Shop {id}". For example, label "EU" with
        // shop 7 missing becomes "EU — Shop 7".
        ShopOption? shop = shops.FirstOrDefault(x => x.ShopId == shopId);
        string name = shop is null
            ? $"Shop {shopId}"
            : ShopDisplayHelper.Caption(shop.ShopId, shop.Mandant, shop.ApiUrl, shop.Label);

        return label + " — " + name;
    }
}
