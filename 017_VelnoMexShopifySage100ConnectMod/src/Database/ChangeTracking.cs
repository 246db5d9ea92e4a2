/*
 * Tracks change-detection progress for one model as long version numbers plus a processing state
 * and description. LastChangeTrackingVersion, TargetChangeTrackingVersion, ProcessingState and
 * ProcessingDescription are settable, while CurrentTargetChangeTrackingVersion, Pending and
 * LastChangeDetectedAt are fixed at creation.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Database;

public class ChangeTracking
{
    public required string ModelName { get; init; }
    public long LastChangeTrackingVersion { get; set; }
    public long TargetChangeTrackingVersion { get; set; }
    public ConnectivityProcessingState ProcessingState { get; set; }
    public required string ProcessingDescription { get; set; }
    public long CurrentTargetChangeTrackingVersion { get; init; }
    public bool Pending { get; init; }
    public DateTime? LastChangeDetectedAt { get; init; }
}
