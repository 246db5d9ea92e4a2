/*
 * T-SQL predicate fragments over a product-group row aliased g, for splicing into WHERE clauses of
 * queries that define that alias.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Const;

public static class ProductGroupSql
{
    /// <summary>
    /// True when the group has an Artikelnummer and the release view holds a row with the same
    /// Mandant, ShopId and Artikelnummer; WITH(NOLOCK) reads without shared locks and can see
    /// uncommitted rows, and the fragment is not parenthesized, so a caller joining it with OR must
    /// wrap it.
    /// </summary>
    public const string IsManagedInErp = "g.[Artikelnummer] IS NOT NULL AND EXISTS (SELECT 1 FROM [dbo].[SC_vwArticleRelease] articleRelease WITH(NOLOCK) WHERE articleRelease.[Mandant] = g.[Mandant] AND articleRelease.[ShopId] = g.[ShopId] AND articleRelease.[Artikelnummer] = g.[Artikelnummer])";

    /// <summary>
    /// Same test as IsManagedInErp, also true when ShopifyProductId is NULL; the outer parentheses
    /// keep the OR inside when the fragment is joined by AND.
    /// </summary>
    public const string IsUntouchedByKeyImport = "(g.[Artikelnummer] IS NOT NULL AND EXISTS (SELECT 1 FROM [dbo].[SC_vwArticleRelease] articleRelease WITH(NOLOCK) WHERE articleRelease.[Mandant] = g.[Mandant] AND articleRelease.[ShopId] = g.[ShopId] AND articleRelease.[Artikelnummer] = g.[Artikelnummer]) OR g.[ShopifyProductId] IS NULL)";
}
