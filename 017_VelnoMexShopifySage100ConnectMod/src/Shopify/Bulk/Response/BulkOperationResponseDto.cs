/*
 * Carries a bulk mutation's payload, which is the base mutation fields plus the operation it
 * started. Both URLs arrive wrapped in ValueContainer.
 */
using System.Text.Json.Serialization;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Base;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.Response;

public class BulkMutationDto : BaseMutationDto
{
    [JsonPropertyName("bulkOperation")] public BulkOperationDto? BulkOperation { get; set; }
}

public class BulkOperationDto
{
    public DateTimeOffset? CompletedAt { get; init; }

    /// <summary>
    /// Required members must be set in every object initializer, and System.Text.Json
    /// deserialization rejects JSON that lacks any of them.
    /// </summary>
    public required DateTimeOffset CreatedAt { get; init; }

    public string? ErrorCode { get; init; }

    public required string FileSize { get; init; }

    public string? Id { get; init; }

    public required string Query { get; init; }

    public required string RootObjectCount { get; init; }

    public ValueContainer<string>? PartialDataUrl { get; init; }

    public required string Status { get; init; }

    public required ValueContainer<string> Url { get; init; }
}
