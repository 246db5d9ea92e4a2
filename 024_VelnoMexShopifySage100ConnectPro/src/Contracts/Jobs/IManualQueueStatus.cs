namespace VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Jobs;

/// <summary>
/// A plain snapshot of a queue's waiting and impeded rows.
/// </summary>
public sealed class ManualQueueStatusRow
{
    public required string Title { get; init; }

    public int WaitingRows { get; init; }

    public int ImpededRows { get; init; }

    public string? Impediment { get; init; }

    public string? Remedy { get; init; }
}

/// <summary>
/// Optional queue-status hook per manual job kind.
/// </summary>
public interface IManualQueueStatus
{
    Task<ManualQueueStatusRow> GetStatusAsync(CancellationToken cancellationToken);
}
