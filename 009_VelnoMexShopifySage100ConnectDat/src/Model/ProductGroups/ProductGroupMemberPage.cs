using System.Collections.Generic;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.ProductGroups;

/// <summary>One page of group members plus the total count for that filter.</summary>
public sealed record ProductGroupMemberPage(IReadOnlyList<ProductGroupMemberRow> Items, int Total);

/// <summary>A single group member with its variant id and option values.</summary>
public sealed record ProductGroupMemberRow(
    string Artikelnummer,
    int AuspraegungId,
    string? Bezeichnung,
    IReadOnlyList<string?> OptionValues,
    string? OwnProductId);
