/*
 * Carries one product group's header values and derives its completeness from them alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.ProductGroups;

/// <summary>Group header plus a computed completeness flag.</summary>
public sealed record ProductGroupDetail(
    Guid GroupUId,
    short ShopId,
    int Mandant,
    string? ShopifyProductId,
    string? Artikelnummer,
    string? LeadDescription,
    bool IsManagedInErp,
    int MemberCount,
    IReadOnlyList<string> OptionNames,
    int IncompleteMemberCount,
    int OwnProductMemberCount,
    bool IsInShop)
{
    /// <summary>
    /// Blank or whitespace-only names are skipped, so ["Size", "", " "] counts 1.
    /// </summary>
    public int UsedOptionCount => OptionNames.Count(name => !string.IsNullOrWhiteSpace(name));

    /// <summary>
    /// Needs an article number, a used option and members, all complete; 3 members with 1
    /// incomplete fails.
    /// </summary>
    public bool IsComplete =>
        !string.IsNullOrWhiteSpace(Artikelnummer)
        && UsedOptionCount > 0
        && MemberCount > 0
        && IncompleteMemberCount == 0;
}
