/*
 * A row describing one manual job: the request fields plus an identifier, a numeric processing
 * state, request, start and finish times, affected rows, age in seconds and a message.
 */
namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model.Jobs;

public sealed class ManualJobRow
{
    public Guid JobUId { get; init; }

    public string JobKind { get; init; } = string.Empty;

    public string RequestedBy { get; init; } = string.Empty;

    public string? ModelName { get; init; }

    public short? ShopId { get; init; }

    public short ProcessingState { get; init; }

    public DateTime RequestedAt { get; init; }

    public DateTime? StartedAt { get; init; }

    public DateTime? FinishedAt { get; init; }

    public int? AffectedRows { get; init; }

    public int? AgeInSeconds { get; init; }

    public string? Message { get; init; }
}
