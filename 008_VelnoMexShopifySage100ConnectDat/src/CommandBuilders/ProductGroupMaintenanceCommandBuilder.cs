using Microsoft.Data.Sql;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.CommandBuilders;

public static class ProductGroupMaintenanceCommandBuilder
{
    public const string ArticleTable = "[dbo].[KHKArtikel]";
    public const string VariationTable = "[dbo].[KHKArtikelVarianten]";

    // Online label (AuspraegungID 0) with a fallback to the ERP description.
    private const string OnlineDescriptionTable = "[dbo].[LBSysArtikelOnlinebezeichnung]";

    public const string DescriptionJoin = $"""
        LEFT JOIN {OnlineDescriptionTable} B (NOLOCK)
            ON B.[Mandant] = A.[Mandant] AND B.[Artikelnummer] = A.[Artikelnummer]
               AND B.[Sprache] = @language AND B.[AuspraegungID] = 0
        """;

    /// <summary>Member-eligible base article: not a kit and no variants.</summary>
    public const string ArticleIsEligible = $"""
        ISNULL(A.[Stuecklistentyp], 0) <> 2
        AND NOT EXISTS (SELECT 1 FROM {VariationTable} V (NOLOCK)
                        WHERE V.[Mandant] = A.[Mandant]
                          AND V.[Artikelnummer] = A.[Artikelnummer]
                          AND V.[AuspraegungID] <> 0)
        """;

    /// <summary>True when the base article has a Shopify link in the current shop (SC_PrimaryKeys_Product).</summary>
    public const string HasOwnProduct = """
        CAST(CASE WHEN EXISTS (SELECT 1 FROM [dbo].[SC_PrimaryKeys_Product] pp (NOLOCK)
                               WHERE pp.[Mandant] = A.[Mandant] AND pp.[ShopId] = @shopId
                                 AND pp.[Artikelnummer] = A.[Artikelnummer])
                  THEN 1 ELSE 0 END AS bit)
        """;

    /// <summary>
    /// Group is in the Shopify catalog: its SC_Config_ProductGroup head has a row in
    /// SC_PrimaryKeys_ProductGroup.
    /// </summary>
    public const string IsInShop = """
        CAST(CASE WHEN EXISTS (SELECT 1 FROM [dbo].[SC_PrimaryKeys_ProductGroup] pk (NOLOCK)
                               WHERE pk.[GroupUId] = g.[GroupUId])
                  THEN 1 ELSE 0 END AS bit)
        """;

    /// <summary>Number of members that have their own Shopify product in the current shop.</summary>
    public const string OwnProductMemberCount = """
        (SELECT COUNT(*) FROM [dbo].[SC_Config_ProductGroupMember] m (NOLOCK)
         WHERE m.[GroupUId] = g.[GroupUId]
           AND EXISTS (SELECT 1 FROM [dbo].[SC_PrimaryKeys_Product] pp (NOLOCK)
                       WHERE pp.[Artikelnummer] = m.[Artikelnummer]
                         AND pp.[Mandant] = m.[Mandant]
                         AND pp.[ShopId] = m.[ShopId]))
        """;

    /// <summary>Shopify product id of a member's own product.</summary>
    public const string OwnProduct = """
        (SELECT MAX(pp.[ShopifyId]) FROM [dbo].[SC_PrimaryKeys_Product] pp (NOLOCK)
         WHERE pp.[Artikelnummer] = m.[Artikelnummer]
           AND pp.[Mandant] = m.[Mandant]
           AND pp.[ShopId] = m.[ShopId])
        """;

    /// <summary>The article is not yet a member of ANY group in the current shop (one group per article per shop).</summary>
    private const string IsNotMember = """
        NOT EXISTS (SELECT 1 FROM [dbo].[SC_Config_ProductGroupMember] m (NOLOCK)
                    WHERE m.[Mandant] = A.[Mandant] AND m.[ShopId] = @shopId
                      AND m.[Artikelnummer] = A.[Artikelnummer])
        """;

    #region Member data

    /// <summary>Member search: paged (search / offset / pageSize), current shop, language label, Total via COUNT(*) OVER().</summary>
    public static string BuildMemberCandidateQuery()
    {
        return $"""
            SELECT A.[Artikelnummer] AS Artikelnummer,
                   ISNULL(B.[Bezeichnung1], A.[Bezeichnung1]) AS Bezeichnung,
                   {HasOwnProduct} AS HasOwnProduct,
                   COUNT(*) OVER() AS Total
            FROM {ArticleTable} A (NOLOCK)
            {DescriptionJoin}
            WHERE A.[Mandant] = @mandant
              AND {ArticleIsEligible}
              AND {IsNotMember}
              AND NOT EXISTS (SELECT 1 FROM [dbo].[SC_Config_ProductGroup] g (NOLOCK)
                              WHERE g.[Mandant] = A.[Mandant] AND g.[ShopId] = @shopId
                                AND g.[Artikelnummer] = A.[Artikelnummer])
              AND (@hasSearch = 0
                   OR A.[Artikelnummer] LIKE @like
                   OR A.[Bezeichnung1] LIKE @like
                   OR A.[Matchcode] LIKE @like)
            ORDER BY A.[Artikelnummer]
            OFFSET @offset ROWS FETCH NEXT @pageSize ROWS ONLY
            """;
    }

    /// <summary>Lead autocomplete: bounded (TOP), current shop, language label; the current group's own lead article stays a candidate.</summary>
    public static string BuildLeadCandidateQuery()
    {
        return $"""
            SELECT TOP (@limit)
                   A.[Artikelnummer] AS Artikelnummer,
                   ISNULL(B.[Bezeichnung1], A.[Bezeichnung1]) AS Bezeichnung,
                   {HasOwnProduct} AS HasOwnProduct
            FROM {ArticleTable} A (NOLOCK)
            {DescriptionJoin}
            WHERE A.[Mandant] = @mandant
              AND {ArticleIsEligible}
              AND {IsNotMember}
              AND NOT EXISTS (SELECT 1 FROM [dbo].[SC_Config_ProductGroup] g (NOLOCK)
                              WHERE g.[Mandant] = A.[Mandant] AND g.[ShopId] = @shopId
                                AND g.[Artikelnummer] = A.[Artikelnummer]
                                AND g.[GroupUId] <> @groupUId)
              AND (@hasSearch = 0
                   OR A.[Artikelnummer] LIKE @like
                   OR A.[Bezeichnung1] LIKE @like
                   OR A.[Matchcode] LIKE @like)
            ORDER BY A.[Artikelnummer]
            """;
    }

    #endregion

}
