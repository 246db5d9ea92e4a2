/*
 * Bulk status extended with a nullable error code, file size and query text.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.File;

/// <summary>
/// Id and Status come from IBulkOperationStatus, where they are non-nullable.
/// </summary>
public interface IBulkOperationQueryResponse : IBulkOperationStatus
{
    string? ErrorCode { get; init; }
    string? FileSize { get; init; }
    string? Query { get; init; }
}
