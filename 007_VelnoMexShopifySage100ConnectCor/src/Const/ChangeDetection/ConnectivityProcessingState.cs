namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection
{
    public enum ConnectivityProcessingState
    {
        // Default Connectivity Event state
        New = 0,

        // For future use: states that differentiate running operations for transfers and tasks
        Pending = 1,
        InProgress = 2,

        // Task operation exclusive state
        Finished = 3,

        // Connectivity Event states shared between Tasks and Transfers
        Error = 4,
        Canceled = 5,

        // State used to trigger delay after certain time in minutes
        PostPoned = 80,
        WaitingForParent = 90,
        BulkWaiting = 100,
        BulkPending = 101,

        ProductOperationWaiting = 110,
        ProductOperationPending = 111,

        CustomBatchWating = 200,
        CustomBatchPending = 201,

        //Error States (Represents error status code)
        InternalError = 1000,
        ValidationError = 2000,
        SystemError = 3000,
        ExternalError = 4000,

        // Non-Error:
        CreateChildrenError = 5000
    }
}
