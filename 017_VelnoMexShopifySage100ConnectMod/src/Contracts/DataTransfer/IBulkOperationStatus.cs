/*
 * Status of a bulk operation; CompletedAt, Url and PartialDataUrl may be null, and the count is a
 * string.
 */
namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;

public interface IBulkOperationStatus
{
    DateTimeOffset CreatedAt { get; }
    DateTimeOffset? CompletedAt { get; }
    string Id { get; }
    string ObjectCount { get; }
    /// <summary>
    /// A plain string, so BulkOperationStatuses.IsPending can classify it.
    /// </summary>
    string Status { get; }
    string Type { get; }
    string? Url { get; }
    string? PartialDataUrl { get; }
}
