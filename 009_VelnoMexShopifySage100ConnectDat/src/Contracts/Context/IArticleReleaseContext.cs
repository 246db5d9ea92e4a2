/*
 * Reads markets, shops and catalogs, pages through a tenant's articles that are assigned or not
 * assigned to a catalog, and adds or removes assignments for a set of article numbers; every call
 * takes a CancellationToken.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;

public interface IArticleReleaseContext
{
    Task<IReadOnlyList<Sdk.Model.MarketOption>> GetMarketsAsync(CancellationToken cancellationToken);
    Task<IReadOnlyList<Sdk.Model.ShopOption>> GetShopsAsync(CancellationToken cancellationToken);

    /// <summary>The tenant a catalog belongs to (null when the catalog is unknown).</summary>
    Task<int?> GetCatalogTenantAsync(int catalogId, CancellationToken cancellationToken);

    /// <summary>Config catalogs, optionally filtered to one market.</summary>
    Task<IReadOnlyList<Sdk.Model.CatalogOption>> GetCatalogsAsync(int? marketId, CancellationToken cancellationToken);

    /// <summary>
    /// The assigned and unassigned queries take the same tenant, catalog, optional search text,
    /// page number and page size, and both return an ArticleReleasePage.
    /// </summary>
    Task<Sdk.Model.ArticleReleasePage> GetAssignedArticlesAsync(int mandant, int catalogId,
        string? search, int page, int pageSize, CancellationToken cancellationToken);

    Task<Sdk.Model.ArticleReleasePage> GetUnassignedArticlesAsync(int mandant, int catalogId,
        string? search, int page, int pageSize, CancellationToken cancellationToken);

    /// <summary>
    /// Add and remove take the same tenant, catalog and collection of article numbers, and each
    /// returns an int.
    /// </summary>
    Task<int> AddAssignmentsAsync(int mandant, int catalogId,
        IReadOnlyCollection<string> artikelnummern, CancellationToken cancellationToken);

    Task<int> RemoveAssignmentsAsync(int mandant, int catalogId,
        IReadOnlyCollection<string> artikelnummern, CancellationToken cancellationToken);
}
