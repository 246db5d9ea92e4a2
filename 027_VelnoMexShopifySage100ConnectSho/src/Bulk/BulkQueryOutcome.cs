/*
 * Immutable result of a bulk export; only Kind must be set, so the other fields may stay null or
 * false.
 */
namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Bulk;

public record BulkQueryOutcome
{
    public required BulkQueryOutcomeKind Kind { get; init; }
    public string? BulkId { get; init; }
    public string? ObjectCount { get; init; }
    public bool WasAdopted { get; init; }
    public string? Message { get; init; }

    /// <summary>
    /// True only for the Completed kind, whatever the other fields hold.
    /// </summary>
    public bool IsCompleted => Kind == BulkQueryOutcomeKind.Completed;
}
