namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection
{
    public enum ChangeRequestSource
    {
        None = 0,
        ManualInsertion = 10,
        RealtimeLimitExceeded = 20,
        PendingOperation = 30,
        ProcessingError = 40,
        SystemError = 50
    }
}
