namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.ManualSync;
public sealed class ManualSyncTargetRow
{
    /// <summary>The Sage model name, eg `SalesOrder`.</summary>
    public string ModelName { get; init; } = string.Empty;

    /// <summary>The table's last processed change version.</summary>
    public long LastVersion { get; init; }

    public long TargetVersion { get; init; }

    /// <summary>
    /// The minimum valid change-tracking version for the table, or null when it is not reported.
    /// </summary>
    public long? MinValidVersion { get; init; }

    /// <summary>True when <see cref="LastVersion"/> lies below the table's minimum valid version.</summary>
    public bool IsTrackingWindowLost =>
        MinValidVersion is { } min && LastVersion < min;

    public short ProcessingState { get; init; }

    /// <summary>Plain-English reading of <see cref="ProcessingState"/>.</summary>
    public string? ProcessingDescription { get; init; }

    public long Backlog { get; init; }

    public DateTime? LastChangeDetectedAt { get; init; }

    public DateTime? ModifiedAt { get; init; }
}
