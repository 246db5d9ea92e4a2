/*
 * Lists where a change request came from, with explicit values grouped by tens so related sources
 * stay next to each other.
 */
namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection
{
    public enum ChangeRequestSource
    {
        None = 0,
        ManualInsertion = 10,
        ChangeRequestTransferAll = 11,
        RealtimeLimitExceeded = 20,
        PendingOperation = 30,
        RealTimeHandler = 31,
        ProcessingError = 40,
        TrackingChangesScheduler = 41,
        SystemError = 50,
        ChildrenProcessing = 60
    }
}
