using System.Collections.Generic;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.ProductGroups;

namespace VelnoMex.Shopify.Sage100Connect.Web.Models.ProductGroups;

/// <summary>Everything the product group maintenance page needs on first render: the shop
/// selector options and the page size for the grid.</summary>
public sealed class ProductGroupIndexViewModel
{
    /// <summary>The selectable shops.</summary>
    public required IReadOnlyList<ProductGroupShopOption> Shops { get; init; }

    /// <summary>Grid page size.</summary>
    public int PageSize { get; init; }

    /// <summary>Shown instead of the maintenance UI when set.</summary>
    public string? ErrorMessage { get; init; }

    /// <summary>False when the shop list could not be populated.</summary>
    public bool DatabaseReachable { get; init; } = true;
}
