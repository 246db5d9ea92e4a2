using System;
using System.Collections.Generic;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.ProductGroups;

namespace VelnoMex.Shopify.Sage100Connect.Web.Models.ProductGroups;

/// <summary>Candidate grid for the product group maintenance page.</summary>
public sealed class CandidateListViewModel
{
    /// <summary>The current page only.</summary>
    public required IReadOnlyList<ProductGroupCandidateRow> Items { get; init; }

    /// <summary>Total matching products for the current filter/shop, for the pager.</summary>
    public int Total { get; init; }

    /// <summary>Current page index (0-based).</summary>
    public int Page { get; init; }

    public int PageSize { get; init; }

    /// <summary>Total pages, at least 1.</summary>
    public int TotalPages => Total > 0 ? (int)Math.Ceiling((double)Total / PageSize) : 1;
}
