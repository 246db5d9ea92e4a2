/*
 * Holds one page of article rows together with the totals the pager needs.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;

namespace VelnoMex.Shopify.Sage100Connect.Web.Models.ArticleRelease;

/// <summary>One page of the released or unreleased articles of a catalog.</summary>
public sealed class ArticleListViewModel
{
    public required string Kind { get; init; }

    public int CatalogId { get; init; }

    public required IReadOnlyList<ArticleReleaseRow> Items { get; init; }

    public int Total { get; init; }

    public int Page { get; init; }

    public int PageSize { get; init; }

    public string? Search { get; init; }

    /// <summary>
    /// Rounds up: a Total of 45 with a PageSize of 20 gives 2.25, so 3 pages. A Total of 0 still
    /// shows one empty page.
    /// </summary>
    public int TotalPages => Total > 0 ? (int)Math.Ceiling((double)Total / PageSize) : 1;
}
