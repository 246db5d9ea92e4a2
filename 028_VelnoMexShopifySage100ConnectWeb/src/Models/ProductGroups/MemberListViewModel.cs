using System;
using System.Collections.Generic;
using System.Linq;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.ProductGroups;

namespace VelnoMex.Shopify.Sage100Connect.Web.Models.ProductGroups;

/// <summary>Member grid of the currently open group, with a link to the product when a shop
/// admin URL is known.</summary>
public sealed class MemberListViewModel
{
    /// <summary>The current page only.</summary>
    public required IReadOnlyList<ProductGroupMemberRow> Items { get; init; }

    public required IReadOnlyList<string> OptionNames { get; init; }

    /// <summary>Whether the open group is a member of this shop.</summary>
    public bool IsGroupInShop { get; init; }

    /// <summary>The shop's admin base URL for product links; null when not resolvable.</summary>
    public string? ShopAdminUrl { get; init; }

    /// <summary>Total members for the current filter, for the pager.</summary>
    public int Total { get; init; }

    /// <summary>Current page index (0-based).</summary>
    public int Page { get; init; }

    public int PageSize { get; init; }

    /// <summary>Total pages, at least 1.</summary>
    public int TotalPages => Total > 0 ? (int)Math.Ceiling((double)Total / PageSize) : 1;

    /// <summary>Admin base from an API URL: <c>{scheme}://{host}/admin</c>; null for an
    /// unparsable URL.</summary>
    public static string? ResolveAdminBaseUrl(string? apiUrl) =>
        Uri.TryCreate(apiUrl, UriKind.Absolute, out var uri) && uri.Scheme.StartsWith("http")
            ? uri.Scheme + "://" + uri.Host + "/admin"
            : null;

    /// <summary>Admin URL of the shop's product for a global product id
    /// (<c>gid://shopify/Product/{id}</c> → <c>/admin/products/{id}</c>); null when the shop or id
    /// is unknown.</summary>
    public string? ResolveAdminProductUrl(string? productGid)
    {
        if (string.IsNullOrWhiteSpace(ShopAdminUrl) || string.IsNullOrWhiteSpace(productGid))
            return null;
        var numericId = productGid.Split('/').LastOrDefault();
        return string.IsNullOrWhiteSpace(numericId) ? null : ShopAdminUrl + "/products/" + numericId;
    }
}
