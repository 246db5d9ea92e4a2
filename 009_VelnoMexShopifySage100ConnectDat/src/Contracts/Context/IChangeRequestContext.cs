namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;

using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;

public interface IChangeRequestContext
{
    Task<bool> CreateChildrenChangeRequestsAsync(Sdk.Model.SynchronizedModel synchronizedModel,
        ErpPrimaryKey erpPrimaryKey, string viewName);

    Task<bool> MarkAsBulkAsync(string bulkId, CrudOperationType operationType, SortedList<int, IConnectivityChangeRequest> changeRequests);

    Task<IConnectivityChangeRequest[]> GetPendingAsyncOperationsAsync(ConnectivityProcessingState waitingState);

    Task CleanupQueueAsync(string modelName);
    Task<int> GetPendingBulkRequestsAsync(short shopId);

    Task<bool> MarkAsBatchWaitingAsync(Guid batchUId, CrudOperationType operationType, SortedList<int, IConnectivityChangeRequest> changeRequests,
        SortedList<int, string> shopifyIds);

    Task<bool> MarkAsProductOperationAsync(CrudOperationType operationType, SortedList<int, IConnectivityChangeRequest> changeRequests,
        SortedList<int, string> operationIds);

    Task<bool> CreateChildChangeRequestAsync(short shopId, string modelName, ErpPrimaryKey erpPrimaryKey);

    Task<IReadOnlyDictionary<Guid, int>> GetChangeRequestDiscriminatorsAsync(string modelName,
        ConnectivityProcessingState state, string viewName, string discriminatorColumn);

    /// <summary>Re-points queued changes at a new owning model.</summary>
    Task UpdateModelNameAsync(IReadOnlyCollection<Guid> changeRequestGuids, string modelName);

    /// <summary>
    /// Resets rows in <paramref name="stuckState"/> to <paramref name="resetState"/> and returns the
    /// number of rows reset.
    /// </summary>
    Task<int> ResetStuckOperationsAsync(ConnectivityProcessingState stuckState, ConnectivityProcessingState resetState);

    /// <summary>
    /// Discards queued changes and returns the number of rows discarded.
    /// </summary>
    Task<int> DiscardAsync(IReadOnlyCollection<Guid> changeRequestGuids);

    /// <summary>
    /// Parks waiter changes under <paramref name="parentModelName"/>.
    /// </summary>
    Task ParkWaitersAsync(IReadOnlyCollection<Guid> changeRequestGuids, string parentModelName);

    /// <summary>
    /// Releases the parked children of <paramref name="parentModelName"/> and returns their count.
    /// </summary>
    Task<int> ReleaseWaitersAsync(short shopId, string parentModelName);
}
