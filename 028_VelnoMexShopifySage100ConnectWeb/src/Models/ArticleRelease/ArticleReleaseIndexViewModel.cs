/*
 * Choice lists for the release page, plus the page size, an optional error text and a flag for an
 * unreachable database that stays true unless set.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;

namespace VelnoMex.Shopify.Sage100Connect.Web.Models.ArticleRelease;

/// <summary>The release page: shops, markets and catalogs to choose from.</summary>
public sealed class ArticleReleaseIndexViewModel
{
    public required IReadOnlyList<ShopOption> Shops { get; init; }

    public required IReadOnlyList<MarketOption> Markets { get; init; }

    public required IReadOnlyList<CatalogOption> Catalogs { get; init; }

    public int PageSize { get; init; }

    public bool DatabaseReachable { get; init; } = true;

    public string? ErrorMessage { get; init; }
}
