/*
 * Reads and writes the tables that tie ERP articles to store catalogs, using the inherited
 * DataContext helpers throughout. Reads pass an anonymous parameter object to GetResultsAsync or
 * GetFirstResultAsync, while writes build a SqlQueryBuilder with named parameters and hand it to
 * ExecuteAsync. The price query joins Shopify variant keys, Sage list prices, catalog discounts
 * and the compare-at mapping into one row per variant, each carrying a State code. The class holds
 * no state between calls, and every method filters by the mandant it is given.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Const;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context;

/// <summary>
/// Data context for the Shopify catalog assignment: ArticleCatalog assignments and the catalog-specific
/// price resolution (list price, compare-at price from the mapped list when its currency matches the
/// catalog, article discount). SQL stays here; the flow delivers the parameters.
/// </summary>
public class ArticleCatalogContext(IDatabaseContext databaseContext, IPrimaryKeyManager primaryKeyManager, IQueryBuilderFactory queryBuilderFactory) : DataContext(databaseContext, primaryKeyManager, queryBuilderFactory), IArticleCatalogContext
{
    /// <inheritdoc />
    public async Task<short[]> GetReleasedShopIdsAsync(int mandant, string artikelnummer)
    {
        // An article assigned to several catalogs of the same shop yields that shop once, thanks
        // to DISTINCT. Disabled catalogs are excluded, and assignment rows of every AuspraegungId
        // count, not only the base row.
        var sql = @"SELECT DISTINCT c.[ShopId]
FROM [dbo].[SC_Config_ArticleCatalog] ac (NOLOCK)
INNER JOIN [dbo].[SC_Config_Catalog] c (NOLOCK)
    ON c.[CatalogId] = ac.[CatalogId]
WHERE ac.[Mandant] = @mandant AND ac.[Artikelnummer] = @artikelnummer AND c.[Enabled] = 1";

        // A null result from the helper becomes an empty array, so callers can iterate without a
        // null check.
        return await this.GetResultsAsync<short>(sql, new { mandant, artikelnummer }) ?? System.Array.Empty<short>();
    }

    /// <inheritdoc />
    public async Task CopyAssignmentsAsync(int mandant, short shopId, string sourceArtikelnummer, string targetArtikelnummer)
    {
        // Copying an article onto itself is a no-op, and would otherwise assign the same rows.
        if (sourceArtikelnummer.Equals(targetArtikelnummer, StringComparison.OrdinalIgnoreCase))
        {
            // The comparison is OrdinalIgnoreCase, so copying "A100" onto "a100" also returns
            // here. sourceArtikelnummer must be non-null because Equals is invoked on it.
            return;
        }

        // The same table is both source and destination, told apart in the statement by the
        // aliases source and target.
        var target = "[dbo].[SC_Config_ArticleCatalog]";

        // The builder gets no view override registry, so the destination table is used as named.
        // Only assignments of base rows are copied; a variant of the source keeps its own sets.
        var query = new VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query.SqlQueryBuilder();
        // Each copied row gets AuspraegungId 0 and a fresh CreatedAt, and only catalogs of the
        // given shop are read. The NOT EXISTS guard skips catalogs the target already has, so
        // running the copy twice adds nothing. Example: if the source is in catalogs 4 and 7 and
        // the target is already in 7, only catalog 4 is inserted.
        query.AppendLine($"INSERT INTO {target} ([Mandant],[Artikelnummer],[AuspraegungId],[CatalogId],[CreatedAt])")
             .AppendLine($"SELECT @Mandant, @TargetArtikelnummer, 0, source.[CatalogId], SYSDATETIME()")
             .AppendLine($"FROM {target} source (NOLOCK)")
             .AppendLine("INNER JOIN [dbo].[SC_Config_Catalog] c (NOLOCK) ON c.[CatalogId] = source.[CatalogId]")
             .AppendLine("WHERE source.[Mandant] = @Mandant")
             .AppendLine("  AND source.[Artikelnummer] = @SourceArtikelnummer")
             .AppendLine("  AND source.[AuspraegungId] = 0")
             .AppendLine("  AND c.[ShopId] = @ShopId")
             .AppendLine($"  AND NOT EXISTS (SELECT 1 FROM {target} target")
             .AppendLine("      WHERE target.[Mandant] = @Mandant")
             .AppendLine("        AND target.[Artikelnummer] = @TargetArtikelnummer")
             .AppendLine("        AND target.[AuspraegungId] = 0")
             .AppendLine("        AND target.[CatalogId] = source.[CatalogId])");
        query.Parameters.Add("Mandant", mandant);
        query.Parameters.Add("ShopId", shopId);
        query.Parameters.Add("SourceArtikelnummer", sourceArtikelnummer);
        query.Parameters.Add("TargetArtikelnummer", targetArtikelnummer);

        // When the source has no base-row assignments in this shop's catalogs, the insert affects
        // no rows.
        await this.ExecuteAsync(query);
    }

    /// <inheritdoc />
    public async Task<IArticleCatalogAssignment[]> GetAssignmentsAsync(int mandant, short shopId)
    {
        // Unlike GetReleasedShopIdsAsync, catalogs are not filtered by Enabled, and variant rows
        // with a non-zero AuspraegungId come back alongside base rows.
        var sql = @"SELECT ac.[Mandant], ac.[Artikelnummer], ac.[AuspraegungId], ac.[CatalogId]
FROM [dbo].[SC_Config_ArticleCatalog] ac (NOLOCK)
INNER JOIN [dbo].[SC_Config_Catalog] c (NOLOCK)
    ON c.[CatalogId] = ac.[CatalogId]
WHERE ac.[Mandant] = @mandant AND c.[ShopId] = @shopId";

        var assignments = await this.GetResultsAsync<ArticleCatalogAssignment>(sql, new { mandant, shopId });
        // Rows are materialized as ArticleCatalogAssignment and cast element by element to the
        // interface; a null result becomes an empty array.
        return assignments?.ToArray<IArticleCatalogAssignment>() ?? System.Array.Empty<IArticleCatalogAssignment>();
    }

    /// <inheritdoc />
    public async Task<string> GetProductShopifyIdAsync(int mandant, short shopId, string artikelnummer)
    {
        var keys = "[dbo].[SC_vwProductKeys]";

        // Only the row flagged IsPrimary is considered, so other key rows for the same article are
        // ignored.
        var sql = $@"SELECT TOP 1 [ShopifyId]
FROM {keys} (NOLOCK)
WHERE [Mandant] = @mandant AND [ShopId] = @shopId
  AND [Artikelnummer] = @artikelnummer AND [IsPrimary] = 1";

        var shopifyId = await this.GetFirstResultAsync<string>(sql, new { mandant, shopId, artikelnummer });
        // When no primary row matches, the caller gets whatever GetFirstResultAsync yields for an
        // empty result.
        return shopifyId;
    }

    /// <inheritdoc />
    public async Task<MarketVariantPrice[]> GetVariantPricesAsync(int mandant, short shopId, int catalogId, string artikelnummer, int sagePriceListId)
    {
        // The variant key table name is resolved through TableNames at run time, unlike the
        // literal table names used elsewhere in this query.
        var variants = TableNames.SyncTables.GetPrimaryKeysTableName("ProductVariant");
        var catalog = "[dbo].[SC_Config_Catalog]";
        // The discount comes from the article discount list linked to the catalog. When the
        // catalog has no such list, or the list has no AbMenge 0 row for the variant, a null
        // Rabattsatz is passed to SC_fnCalculatePrice.
        var discountLists = "[dbo].[SC_Config_CatalogDiscountList]";
        // The function's CompareAtPrice is used only when the compare-at list's trimmed WKz equals
        // the catalog's CurrencyCode. Otherwise CompareAtPriceListOnly is taken, including when no
        // mapping or list exists. Example: WKz 'EUR ' against catalog 'EUR' picks CompareAtPrice,
        // while against 'CHF' it picks CompareAtPriceListOnly.
        var priceMapping = "[dbo].[SC_Config_PriceCalculationMapping]";

        // Returns every Sage variant of the article together with its Shopify counterpart, so the caller
        // can tell which one to write and which ones it cannot reach. Every row carries a [State] saying
        // why its price is what it is -- computed, missing from Sage, or missing from the shop -- so an
        // unpriceable row is reported instead of being dropped.
        var sql = $@"WITH variants AS (
    SELECT pv.[AuspraegungId]  AS AuspraegungId
         , pv.[ShopifyId]      AS VariantShopifyId
    FROM {variants} pv (NOLOCK)
    WHERE pv.[Mandant] = @mandant
      AND pv.[ShopId] = @shopId
      AND pv.[Artikelnummer] = @artikelnummer
), sagePrices AS (
    SELECT ap.[AuspraegungID] AS AuspraegungId
         , ap.[Einzelpreis]   AS ListPrice
    FROM [dbo].[SC_ArticlePrices] ap (NOLOCK)
    WHERE ap.[Mandant] = @mandant
      AND ap.[Artikelnummer] = @artikelnummer
      AND ap.[ListeID] = @sagePriceListId
      AND ap.[AbMenge] = 0
), combined AS (
    SELECT COALESCE(v.[AuspraegungId], p.[AuspraegungId]) AS AuspraegungId
         , v.[VariantShopifyId]                           AS VariantShopifyId
         , p.[ListPrice]                                  AS ListPrice
    FROM variants v
    FULL OUTER JOIN sagePrices p
        ON p.[AuspraegungId] = v.[AuspraegungId]
)
SELECT r.[VariantShopifyId] AS VariantShopifyId
     , calc.[Price]         AS Price
     , CASE
           WHEN uvpList.[WKz] IS NOT NULL AND LTRIM(RTRIM(uvpList.[WKz])) = c.[CurrencyCode]
               THEN calc.[CompareAtPrice]
           ELSE calc.[CompareAtPriceListOnly]
       END                  AS CompareAtPrice
     , ad.[Rabattsatz]      AS DiscountRate
     -- The base row of a variant article is priced by Sage but has no Shopify variant of its own:
     -- expected, and separated out here so it is never counted as a variant missing in the shop.
     , CASE
           WHEN r.[VariantShopifyId] IS NOT NULL AND calc.[Price] IS NOT NULL THEN 0
           WHEN r.[VariantShopifyId] IS NULL
                AND r.[AuspraegungId] = 0
                AND EXISTS (SELECT 1 FROM variants) THEN 3
           WHEN r.[VariantShopifyId] IS NULL THEN 1
           ELSE 2
       END                  AS State
FROM combined r
INNER JOIN {catalog} c (NOLOCK)
    ON c.[Mandant] = @mandant
   AND c.[ShopId] = @shopId
   AND c.[CatalogId] = @catalogId
LEFT JOIN {discountLists} cdl (NOLOCK)
    ON cdl.[CatalogId] = c.[CatalogId]
LEFT JOIN [dbo].[SC_ArticleDiscounts] ad (NOLOCK)
    ON ad.[Mandant] = @mandant
   AND ad.[Artikelnummer] = @artikelnummer
   AND ad.[AuspraegungID] = r.[AuspraegungId]
   AND ad.[ListeID] = cdl.[ListeID]
   AND ad.[AbMenge] = 0
LEFT JOIN {priceMapping} pcfg (NOLOCK)
    ON pcfg.[Mandant] = @mandant
LEFT JOIN [dbo].[SC_ArticlePrices] uvp (NOLOCK)
    ON uvp.[Mandant] = @mandant
   AND uvp.[Artikelnummer] = @artikelnummer
   AND uvp.[AuspraegungID] = r.[AuspraegungId]
   AND uvp.[ListeID] = pcfg.[CompareAtPriceListeID]
   AND uvp.[AbMenge] = 0
LEFT JOIN [dbo].[KHKPreislisten] uvpList (NOLOCK)
    ON uvpList.[ID] = pcfg.[CompareAtPriceListeID]
   AND uvpList.[Mandant] = @mandant
-- OUTER, not CROSS: a row that cannot be priced must still come back carrying its [State]. Losing
-- it here would restore exactly the silence this query was rewritten to end.
OUTER APPLY [dbo].[SC_fnCalculatePrice](r.[ListPrice], uvp.[Einzelpreis], ad.[Rabattsatz]) calc";

        // The FULL OUTER JOIN keeps both unmatched sides: a Shopify variant with no AbMenge 0
        // price in the Sage list, and a Sage price with no Shopify variant. COALESCE takes
        // AuspraegungId from whichever side exists. State traces as follows: Shopify ID plus
        // computed Price gives 0; no Shopify ID on AuspraegungId 0 while variants exist gives 3;
        // any other row without a Shopify ID gives 1; a Shopify ID with a null Price gives 2. If
        // the catalog does not match this mandant and shop, the inner join drops every row.
        var prices = await this.GetResultsAsync<MarketVariantPrice>(sql, new { mandant, shopId, catalogId, artikelnummer, sagePriceListId });
        // A null result becomes an empty array, the same as the case where the catalog does not
        // match.
        return prices ?? System.Array.Empty<MarketVariantPrice>();
    }

    /// <inheritdoc />
    public async Task<string[]> GetVariantShopifyIdsAsync(int mandant, short shopId, string artikelnummer)
    {
        var variants = TableNames.SyncTables.GetPrimaryKeysTableName("ProductVariant");

        // DISTINCT collapses repeated ShopifyIds. Every key row of the article is read, with no
        // IsPrimary or AuspraegungId filter.
        var sql = $@"SELECT DISTINCT [ShopifyId]
FROM {variants} (NOLOCK)
WHERE [Mandant] = @mandant AND [ShopId] = @shopId AND [Artikelnummer] = @artikelnummer";

        return await this.GetResultsAsync<string>(sql, new { mandant, shopId, artikelnummer }) ?? System.Array.Empty<string>();
    }

    /// <inheritdoc />
    public async Task<string> GetSagePriceListCurrencyAsync(int mandant, int sagePriceListId)
    {
        // The code is trimmed the same way as the WKz comparison in GetVariantPricesAsync, so it
        // compares directly with a catalog CurrencyCode.
        const string sql = @"SELECT TOP 1 LTRIM(RTRIM([WKz]))
FROM [dbo].[KHKPreislisten] (NOLOCK)
WHERE [ID] = @sagePriceListId AND [Mandant] = @mandant";

        return await this.GetFirstResultAsync<string>(sql, new { mandant, sagePriceListId });
    }

    // -----------------------------------------------------------------------
    // Push state: the catalog/article pairs recorded per shop.
    // -----------------------------------------------------------------------

    /// <inheritdoc />
    public async Task<CatalogArticleRef[]> GetPushStateAsync(int mandant, short shopId)
    {
        // Push state is kept per catalog and article only, with no AuspraegungId, so one row
        // stands for all variants of an article in that catalog.
        const string sql = @"SELECT [CatalogId], [Artikelnummer]
FROM [dbo].[SC_ArticleCatalogPushState] (NOLOCK)
WHERE [Mandant] = @mandant AND [ShopId] = @shopId";

        return await this.GetResultsAsync<CatalogArticleRef>(sql, new { mandant, shopId }) ?? System.Array.Empty<CatalogArticleRef>();
    }

    /// <inheritdoc />
    public async Task AddPushStateAsync(int mandant, short shopId, int catalogId, string artikelnummer)
    {
        const string target = "[dbo].[SC_ArticleCatalogPushState]";
        var query = new VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query.SqlQueryBuilder();
        // The existence check keeps one row per mandant, shop, catalog and article, so repeated
        // calls leave a single entry.
        query.AppendLine($@"IF NOT EXISTS (SELECT 1 FROM {target} WHERE [Mandant] = @Mandant AND [ShopId] = @ShopId AND [CatalogId] = @CatalogId AND [Artikelnummer] = @Artikelnummer)").AppendLine($@"INSERT INTO {target} ([Mandant],[ShopId],[CatalogId],[Artikelnummer]) VALUES (@Mandant,@ShopId,@CatalogId,@Artikelnummer)");
        query.Parameters.Add("Mandant", mandant);
        query.Parameters.Add("ShopId", shopId);
        query.Parameters.Add("CatalogId", catalogId);
        query.Parameters.Add("Artikelnummer", artikelnummer);
        await this.ExecuteAsync(query);
    }

    /// <inheritdoc />
    public async Task RemovePushStateAsync(int mandant, short shopId, int catalogId, string artikelnummer)
    {
        const string target = "[dbo].[SC_ArticleCatalogPushState]";
        var query = new VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query.SqlQueryBuilder();
        // The delete matches all four key columns exactly, so removing a pair that was never
        // recorded deletes nothing.
        query.AppendLine($@"DELETE FROM {target} WHERE [Mandant] = @Mandant AND [ShopId] = @ShopId AND [CatalogId] = @CatalogId AND [Artikelnummer] = @Artikelnummer");
        query.Parameters.Add("Mandant", mandant);
        query.Parameters.Add("ShopId", shopId);
        query.Parameters.Add("CatalogId", catalogId);
        query.Parameters.Add("Artikelnummer", artikelnummer);
        await this.ExecuteAsync(query);
    }
}
