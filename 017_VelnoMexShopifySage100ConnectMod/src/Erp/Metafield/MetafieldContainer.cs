/*
 * Holds the metafield work for one Shopify owner, identified by article number, Mandant and shop.
 * It carries the values to set, the keys to remove, and the reasons any rows for that owner were
 * rejected.
 */
using System.Collections.Generic;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Metafield;

public class MetafieldContainer
{
    public required string ArticleNumber { get; init; }
    public required int Mandant { get; init; }
    public required short ShopId { get; init; }

    /// <summary>Shopify Product GID or Variant GID, matching MetafieldsSet ownerId.</summary>
    public required string OwnerId { get; init; }
    public required string OwnerDescription { get; init; }

    /// <summary>
    /// These three lists are required rather than nullable, so an owner with nothing to change
    /// still gets an empty list.
    /// </summary>
    public required IReadOnlyList<MetafieldValue> Values { get; init; }
    public required IReadOnlyList<MetafieldAddress> RemovedKeys { get; init; }
    public required IReadOnlyList<string> RejectionReasons { get; init; }
}
