/*
 * Kinds of manual run, and the outcomes that a manual sync request can report back.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.ManualSync;

public enum ManualRunKind
{
    CheckAndTransfer,
    Unlock,
    ResetTrackingWindow,
}

public enum ManualSyncOutcome
{
    Scheduled,
    UnknownModel,
    AlreadyRunning,
    NotApplicable,
    Failed,
    ViewMissing,
    NothingToDo,
    RecordNotFound,
    AlreadyQueued,
}
