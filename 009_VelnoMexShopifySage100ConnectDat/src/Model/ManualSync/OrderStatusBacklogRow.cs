namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.ManualSync;
/// <summary>The headline number for the Order Status projections: how far behind the feed is.</summary>
public sealed class OrderStatusBacklogRow
{
    public OrderStatusKind Kind { get; init; }

    /// <summary>
    /// Whether the live feed projection could be sampled.
    /// </summary>
    /// <remarks>
    /// Explicit on purpose, rather than leaving "no backlog row" ambiguous with "nothing pending".
    /// </remarks>
    public bool IsAvailable { get; init; }

    public int PendingRows { get; init; }
}
