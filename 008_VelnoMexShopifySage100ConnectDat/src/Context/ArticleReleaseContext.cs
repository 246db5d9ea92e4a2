/*
 * Serves the article release screen: it reads shop, market and catalog lookup lists, pages through
 * one tenant's articles that are or are not assigned to a catalog, and inserts or deletes those
 * assignments. All SQL runs through the inherited GetResultsAsync and ExecuteAsync. Both paging
 * methods hand their SQL text to QueryPageAsync, which clamps the paging input, builds the shared
 * parameter set and turns the window-count column into the page total. The add and remove methods
 * first normalize the article numbers through Distinct, then send one parameterized statement per
 * article, always for the base variant (AuspraegungId 0).
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using CoreContracts = VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context;

/// <summary>
/// Reads sellable articles from the Sage 100 warehouse catalog and manages which of them are released into a shop catalog (Artikelfreigabe).
/// </summary>
public sealed class ArticleReleaseContext : DataProvider, IArticleReleaseContext
{
    /// <summary>
    /// Upper bound for rows per page; QueryPageAsync clamps any requested size into 1..200, so 500
    /// becomes 200 and 0 becomes 1.
    /// </summary>
    private const int MaxPageSize = 200;
    private const string ArticleTable = "[dbo].[KHKArtikel]";
    private const string OnlineDescriptionTable = "[dbo].[LBSysArtikelOnlinebezeichnung]";
    private const string OnlineDescriptionLanguage = "D";

    // Every row carries Sage's online German (D) name when one exists, with the article's warehouse name as fallback.
    private const string OnlineDescriptionJoin = "LEFT JOIN [dbo].[LBSysArtikelOnlinebezeichnung] B (NOLOCK)\r\n    ON B.[Mandant] = A.[Mandant] AND B.[Artikelnummer] = A.[Artikelnummer]\r\n       AND B.[Sprache] = @language AND B.[AuspraegungID] = 0";

    public ArticleReleaseContext(CoreContracts.IDatabaseContext databaseContext, CoreContracts.IQueryBuilderFactory queryBuilderFactory)
        : base(databaseContext, queryBuilderFactory)
    {
    }

    public async Task<IReadOnlyList<MarketOption>> GetMarketsAsync(CancellationToken cancellationToken)
    {
        // The label falls back to MarketKey when Name is NULL, and the same expression orders
        // markets within each shop.
        const string query = "SELECT [MarketId], ISNULL([Name], [MarketKey]) AS Label, [ShopId]\r\nFROM [dbo].[SC_Config_Market] (NOLOCK)\r\nORDER BY [ShopId], ISNULL([Name], [MarketKey])";
        // A null result from GetResultsAsync becomes an empty list, so callers never receive null;
        // the other lookup methods follow the same pattern.
        return await GetResultsAsync<MarketOption>(query) ?? [];
    }

    public async Task<IReadOnlyList<ShopOption>> GetShopsAsync(CancellationToken cancellationToken)
    {
        const string query = "SELECT CAST([ShopId] AS smallint) AS ShopId, [Mandant], [ApiUrl], [Label]\r\nFROM [dbo].[SC_Config_Shops] (NOLOCK)\r\nORDER BY [Mandant], [ShopId]";
        return await GetResultsAsync<ShopOption>(query) ?? [];
    }

    public async Task<int?> GetCatalogTenantAsync(int catalogId, CancellationToken cancellationToken)
    {
        const string query = "SELECT [Mandant] FROM [dbo].[SC_Config_Catalog] (NOLOCK)\r\nWHERE [CatalogId] = @catalogId";
        var rows = await GetResultsAsync<int>(query, new { catalogId = catalogId });
        // Returns null when the catalog id has no row; if several rows matched, the first one
        // returned wins.
        return (rows == null || rows.Length <= 0) ? (int?)null : rows[0];
    }

    public async Task<IReadOnlyList<CatalogOption>> GetCatalogsAsync(int? marketId, CancellationToken cancellationToken)
    {
        const string query = "SELECT [CatalogId], ISNULL([Title], [CatalogKey]) AS Label, [MarketId], [ShopId]\r\nFROM [dbo].[SC_Config_Catalog] (NOLOCK)\r\nWHERE (@hasMarket = 0 OR [MarketId] = @marketId)\r\nORDER BY [ShopId], ISNULL([Title], [CatalogKey])";
        // hasMarket turns the optional filter into a flag: with marketId null the WHERE clause is
        // true for every row and all catalogs come back, while with marketId 4 only catalogs of
        // market 4 do.
        var parameters = new
        {
            hasMarket = (marketId.HasValue ? 1 : 0),
            marketId = marketId
        };
        return await GetResultsAsync<CatalogOption>(query, parameters) ?? [];
    }

    public Task<ArticleReleasePage> GetAssignedArticlesAsync(int mandant, int catalogId, string? search, int page, int pageSize, CancellationToken cancellationToken)
    {
        // COUNT(*) OVER() is evaluated before OFFSET/FETCH, so every returned row carries the
        // number of all matching assignments, not just the page size; the search checks the
        // warehouse name and Matchcode, not the online name shown as Bezeichnung.
        const string query = "SELECT A.[Artikelnummer] AS Artikelnummer,\r\n       ISNULL(B.[Bezeichnung1], A.[Bezeichnung1]) AS Bezeichnung,\r\n       COUNT(*) OVER() AS Total\r\nFROM [dbo].[SC_Config_ArticleCatalog] ac (NOLOCK)\r\nINNER JOIN [dbo].[KHKArtikel] A (NOLOCK)\r\n    ON A.[Mandant] = ac.[Mandant] AND A.[Artikelnummer] = ac.[Artikelnummer]\r\nLEFT JOIN [dbo].[LBSysArtikelOnlinebezeichnung] B (NOLOCK)\r\n    ON B.[Mandant] = A.[Mandant] AND B.[Artikelnummer] = A.[Artikelnummer]\r\n       AND B.[Sprache] = @language AND B.[AuspraegungID] = 0\r\nWHERE ac.[Mandant] = @mandant AND ac.[CatalogId] = @catalogId AND ac.[AuspraegungId] = 0\r\n  AND (@hasSearch = 0\r\n       OR A.[Artikelnummer] LIKE @like\r\n       OR A.[Bezeichnung1] LIKE @like\r\n       OR A.[Matchcode] LIKE @like)\r\nORDER BY A.[Artikelnummer]\r\nOFFSET @offset ROWS FETCH NEXT @pageSize ROWS ONLY";
        return QueryPageAsync(query, mandant, catalogId, search, page, pageSize);
    }

    public Task<ArticleReleasePage> GetUnassignedArticlesAsync(int mandant, int catalogId, string? search, int page, int pageSize, CancellationToken cancellationToken)
    {
        // Same columns and parameters as the assigned query, but it starts from all tenant
        // articles and drops those with a base-variant row for this catalog, so for one catalog
        // and search each article appears in exactly one of the two lists.
        const string query = "SELECT A.[Artikelnummer] AS Artikelnummer,\r\n       ISNULL(B.[Bezeichnung1], A.[Bezeichnung1]) AS Bezeichnung,\r\n       COUNT(*) OVER() AS Total\r\nFROM [dbo].[KHKArtikel] A (NOLOCK)\r\nLEFT JOIN [dbo].[LBSysArtikelOnlinebezeichnung] B (NOLOCK)\r\n    ON B.[Mandant] = A.[Mandant] AND B.[Artikelnummer] = A.[Artikelnummer]\r\n       AND B.[Sprache] = @language AND B.[AuspraegungID] = 0\r\nWHERE A.[Mandant] = @mandant\r\n  AND NOT EXISTS (\r\n      SELECT 1 FROM [dbo].[SC_Config_ArticleCatalog] ac (NOLOCK)\r\n      WHERE ac.[Mandant] = A.[Mandant] AND ac.[Artikelnummer] = A.[Artikelnummer]\r\n        AND ac.[CatalogId] = @catalogId AND ac.[AuspraegungId] = 0)\r\n  AND (@hasSearch = 0\r\n       OR A.[Artikelnummer] LIKE @like\r\n       OR A.[Bezeichnung1] LIKE @like\r\n       OR A.[Matchcode] LIKE @like)\r\nORDER BY A.[Artikelnummer]\r\nOFFSET @offset ROWS FETCH NEXT @pageSize ROWS ONLY";
        return QueryPageAsync(query, mandant, catalogId, search, page, pageSize);
    }

    public async Task<int> AddAssignmentsAsync(int mandant, int catalogId, IReadOnlyCollection<string> artikelnummern, CancellationToken cancellationToken)
    {
        const string table = "[dbo].[SC_Config_ArticleCatalog]";
        int affected = 0;
        // Blank numbers are skipped and the rest are trimmed and deduplicated case-insensitively
        // before any statement runs.
        foreach (string artikelnummer in Distinct(artikelnummern))
        {
            SqlQueryBuilder builder = new();
            // The IF NOT EXISTS guard means re-adding an article already in the catalog inserts no
            // duplicate row.
            builder
                .AppendLine("IF NOT EXISTS (SELECT 1 FROM " + table + " WHERE [Mandant] = @Mandant AND [Artikelnummer] = @Artikelnummer AND [AuspraegungId] = 0 AND [CatalogId] = @CatalogId)")
                .AppendLine("INSERT INTO " + table + " ([Mandant],[Artikelnummer],[AuspraegungId],[CatalogId],[CreatedAt]) VALUES (@Mandant,@Artikelnummer,0,@CatalogId,SYSDATETIME())");
            builder.Parameters.Add("Mandant", mandant);
            builder.Parameters.Add("Artikelnummer", artikelnummer);
            builder.Parameters.Add("CatalogId", catalogId);
            int num = affected;
            // The returned total is the sum of what ExecuteAsync reports for each per-article
            // statement.
            int num2 = await ExecuteAsync(builder);
            affected = num + num2;
        }
        return affected;
    }

    public async Task<int> RemoveAssignmentsAsync(int mandant, int catalogId, IReadOnlyCollection<string> artikelnummern, CancellationToken cancellationToken)
    {
        const string table = "[dbo].[SC_Config_ArticleCatalog]";
        int affected = 0;
        foreach (string artikelnummer in Distinct(artikelnummern))
        {
            SqlQueryBuilder builder = new();
            // Only the base-variant row for this tenant and catalog is deleted; an article number
            // with no such row deletes nothing.
            builder.AppendLine("DELETE FROM " + table + " WHERE [Mandant] = @Mandant AND [Artikelnummer] = @Artikelnummer AND [AuspraegungId] = 0 AND [CatalogId] = @CatalogId");
            builder.Parameters.Add("Mandant", mandant);
            builder.Parameters.Add("Artikelnummer", artikelnummer);
            builder.Parameters.Add("CatalogId", catalogId);
            int num = affected;
            int num2 = await ExecuteAsync(builder);
            affected = num + num2;
        }
        return affected;
    }

    private async Task<ArticleReleasePage> QueryPageAsync(string query, int mandant, int catalogId, string? search, int page, int pageSize)
    {
        // Example: page 3 with pageSize 50 gives offset 100, rows 101 to 150; a page of 0 or below
        // is treated as page 1.
        int effectivePageSize = Math.Clamp(pageSize, 1, MaxPageSize);
        int effectivePage = Math.Max(page, 1);
        // Whitespace-only search counts as no search, so @hasSearch is 0 and @like is ignored; "
        // abc " becomes the pattern %abc%, matched anywhere in the field.
        bool hasSearch = !string.IsNullOrWhiteSpace(search);
        var parameters = new
        {
            mandant = mandant,
            catalogId = catalogId,
            language = OnlineDescriptionLanguage,
            hasSearch = (hasSearch ? 1 : 0),
            like = (hasSearch ? "%" + search!.Trim() + "%" : string.Empty),
            offset = (effectivePage - 1) * effectivePageSize,
            pageSize = effectivePageSize
        };
        IEnumerable<ArticleRowProjection> source = await GetResultsAsync<ArticleRowProjection>(query, parameters) ?? [];
        ArticleReleaseRow[] items = source.Select(static row => new ArticleReleaseRow(row.Artikelnummer, row.Bezeichnung)).ToArray();
        // Total is read from the first row because every row carries the same window count; a page
        // past the last row returns no rows, so the total then reads 0.
        int total = (source.Any() ? source.First().Total : 0);
        return new ArticleReleasePage(items, total);
    }

    private static IEnumerable<string> Distinct(IReadOnlyCollection<string> artikelnummern)
    {
        // Enumerable.Distinct keeps the first spelling seen, so " A1", "a1" and "B2" yield A1 and
        // B2.
        return artikelnummern.Where(value => !string.IsNullOrWhiteSpace(value)).Select(value => value.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Dapper maps the query columns to this record by name; Total is dropped when rows become
    /// ArticleReleaseRow and survives only as the page total.
    /// </summary>
    private sealed record ArticleRowProjection(string Artikelnummer, string? Bezeichnung, int Total);
}
