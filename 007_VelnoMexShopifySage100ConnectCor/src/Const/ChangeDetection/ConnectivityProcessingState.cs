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

        // States a change tracking or a transfer passes without a poller of its own
        Waiting = 10,
        ShopifyPolling = 11,
        Completed = 12,
        CHANGES_PREPARING = 30,

        // State used to trigger delay after certain time in minutes
        PostPoned = 80,
        WaitingForParent = 90,
        BulkWaiting = 100,
        BulkPending = 101,
        BulkListActive = 102,
        BulkErrorHandlingActive = 103,
        ASYNC_RESULT_DOWNLOAD = 104,
        ASYNC_RESULT_PREPARED = 105,

        ProductOperationWaiting = 110,
        ProductOperationPending = 111,

        CustomBatchWating = 200,
        CustomBatchPending = 201,

        // Queue clean-up bounds: only requests below SynchronizationCompleted are de-duplicated
        SynchronizationCompleteError = 998,
        SynchronizationCompleted = 999,

        //Error States (Represents error status code)
        InternalError = 1000,
        ProcessingError = 1001,
        ASYNC_ERROR_RESULT = 1002,
        ValidationError = 2000,
        SystemError = 3000,
        TransferNotPossible = 3001,
        ExternalError = 4000,
        ConnectivityError = 4001,
        ShopifyMutationError = 4002,
        OPERATION_IS_PROCESSED_WITH_ERRORS = 4003,

        // Non-Error:
        CreateChildrenError = 5000
    }
}
