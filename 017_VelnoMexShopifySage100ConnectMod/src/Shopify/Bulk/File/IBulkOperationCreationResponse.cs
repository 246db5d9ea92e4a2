/*
 * Reply to creating a bulk operation, where every member is nullable and init-only. Sizes and
 * counts arrive as strings, and Id and Status may be null, unlike in IBulkOperationStatus.
 */
namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.File;

public interface IBulkOperationCreationResponse
{
    DateTimeOffset? CompletedAt { get; init; }
    DateTimeOffset? CreatedAt { get; init; }
    string? ErrorCode { get; init; }
    string? FileSize { get; init; }
    string? Id { get; init; }
    string? Query { get; init; }
    string? RootObjectCount { get; init; }
    string? PartialDataUrl { get; init; }
    string? Status { get; init; }
    string? Url { get; init;}
    
}
