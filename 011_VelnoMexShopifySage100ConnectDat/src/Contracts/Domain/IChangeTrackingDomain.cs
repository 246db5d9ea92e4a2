/*
 * Contract for moving change requests and per-model tracking state through transfer. Requests are
 * marked as belonging to a bulk, batch or product operation, read back while in a waiting state,
 * updated, deleted, or parked behind a parent model until released. Change requests travel in
 * SortedLists keyed by int, and the batch and product calls also take a SortedList<int, string?>
 * of ids.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;

namespace VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Contracts.Domain;

public interface IChangeTrackingDomain
{
    Task SetChangeTrackingStateAsync(string modelName, ConnectivityProcessingState state, string? description = null);

    Task<bool> SavePendingOperationsByModelNameAsync(string modelName);

    Task<bool> MarkAsBulkAsync(string bulkId, CrudOperationType operationType, SortedList<int, IConnectivityChangeRequest> changeRequests);

    Task<bool> MarkAsBatchWaitingAsync(Guid batchUId, CrudOperationType operationType, SortedList<int, IConnectivityChangeRequest> changeRequests, SortedList<int, string?> shopifyIds);

    Task<bool> MarkAsProductOperationAsync(CrudOperationType operationType, SortedList<int, IConnectivityChangeRequest> changeRequests, SortedList<int, string?> operationIds);

    Task<int> GetWaitingBulkOperationsCountAsync(short shopId);

    Task<IConnectivityChangeRequest[]> GetPendingAsyncOperationsAsync(ConnectivityProcessingState waitingState);

    Task<bool> SavePendingProcessingErrorsAsync(ICollection<DataTransferError> transferErrors);

    Task UpdateChangeRequestsAsync(ICollection<IConnectivityChangeRequest> changeRequests);

    Task DeleteChangeRequestsAsync(ICollection<IConnectivityChangeRequest> changeRequests);

    /// <summary>
    /// Parking works on request guids and a parent model name, while releasing is scoped by shop
    /// and parent model rather than by guid.
    /// </summary>
    Task ParkWaitersAsync(IReadOnlyCollection<Guid> changeRequestGuids, string parentModelName);

    Task<int> ReleaseWaitersAsync(short shopId, string parentModelName);
}
