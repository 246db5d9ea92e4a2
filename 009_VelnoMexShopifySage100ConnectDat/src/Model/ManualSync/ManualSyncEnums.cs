namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.ManualSync;

public enum ManualRunKind
{
    CheckAndTransfer,
    Unlock,
    ResetTrackingWindow,

    // Name under which the admin UI posts the window reset.
    Recover = ResetTrackingWindow,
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

    // Names under which the admin UI reads these outcomes.
    AlreadyOpen = AlreadyRunning,
    NotInScope = NotApplicable,
    RecordAlreadyQueued = AlreadyQueued,
    DetectorMissing = ViewMissing,
    NothingPending = NothingToDo,
}
