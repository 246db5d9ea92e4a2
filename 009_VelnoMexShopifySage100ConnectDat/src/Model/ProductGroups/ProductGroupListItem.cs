using System;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.ProductGroups;

/// <summary>Lightweight row for a product-group picker: group GUID, display label, member count.</summary>
public sealed record ProductGroupListItem(Guid GroupUId, string Label, int MemberCount, bool IsManagedInErp);
