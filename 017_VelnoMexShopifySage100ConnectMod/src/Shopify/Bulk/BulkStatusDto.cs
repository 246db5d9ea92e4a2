/*
 * Holds the status of one bulk operation as the API reports it, with file size and object count
 * kept as strings. Two wrappers read that status from a response, one from the bulkOperation field
 * and one from the currentBulkOperation field.
 */
using System.Text.Json.Serialization;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk;

public class BulkStatusDto : IBulkOperationStatus
{
    [JsonPropertyName("createdAt")] public DateTimeOffset CreatedAt { get; init; }

    [JsonPropertyName("completedAt")] public DateTimeOffset? CompletedAt { get; init; }

    /// <summary>
    /// ErrorCode and FileSize have public setters, unlike the other init-only properties, so
    /// callers can change them after deserialization.
    /// </summary>
    [JsonPropertyName("errorCode")] public string? ErrorCode { get; set; }

    [JsonPropertyName("fileSize")] public string? FileSize { get; set; }

    [JsonPropertyName("id")] public string? Id { get; init; }

    [JsonPropertyName("objectCount")] public string? ObjectCount { get; init; }

    [JsonPropertyName("query")] public string? Query { get; init; }

    [JsonPropertyName("status")] public string? Status { get; init; }

    [JsonPropertyName("type")] public string? Type { get; init; }

    [JsonPropertyName("url")] public string? Url { get; init; }

    [JsonPropertyName("partialDataUrl")] public string? PartialDataUrl { get; init; }
}

public class BulkStatusResponseDto
{
    [JsonPropertyName("bulkOperation")] public BulkStatusDto? BulkOperation { get; set; }
}

public class CurrentBulkOperationResponseDto
{
    /// <summary>
    /// This stays null when the response has no currentBulkOperation value.
    /// </summary>
    [JsonPropertyName("currentBulkOperation")]
    public BulkStatusDto? CurrentBulkOperation { get; init; }
}
