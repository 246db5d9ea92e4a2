using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Modules;

/// <summary>
/// Defines a change detection module responsible for storing and managing connectivity change requests as well as persisting errors.
/// </summary>
public interface IChangeDetectionModule
{
    /// <summary>
    /// Setups the services necessary for the communication.
    /// </summary>
    Task<bool> SetupAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Requests the change detection module to enqueue one change request that has to be processed.
    /// If there are any changes for the connectivity change messages, the module is going to overwrite these    pending values with the most recent state.
    /// </summary>
    Task SchedulePendingChangesAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Returns the ModelName of the change requests that are ready to be processed. 
    /// </summary>
    Task<string> GetPendingModelNameAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Sets the state of all pending connectivity change messages with the provided modelname to processing.
    /// </summary>
    Task SetConnectivityProcessingStateAsync(string modelName, ConnectivityProcessingState processingState, string description = null);

    /// <summary>
    /// Provides a functionality to save the pending operations. 
    /// </summary>
    Task<bool> SavePendingOperationsAsync(string modelName);

    /// <summary>
    /// Sets the bulk mutation operations for later status update and batch response download.
    /// </summary>
    Task<bool> SetBulkOperationAsync(string bulkId, CrudOperationType operationType, SortedList<int, IConnectivityChangeRequest> changeRequests);

    /// <summary>
    /// Return the count for the bulk waiting operations for pagination with separate process calls.
    /// </summary>
    Task<int> GetWaitingBulkOperationsCountAsync(short shopId);

    /// <summary>
    /// Requests all pending async operations for Shopify.
    /// </summary>
    /// <param name="waitingState">Target state of pending async processing operations.</param>
    /// <param name="cancellationToken">Token to cancel the request.</param>
    Task<IConnectivityChangeRequest[]> GetPendingAsyncOperationsAsync(ConnectivityProcessingState waitingState, CancellationToken cancellationToken);

    /// <summary>
    /// Pending Sage processing errors for Sage processing adapter pipeline.
    /// </summary>
    Task<IConnectivityChangeRequest[]> GetPendingChangeRequestsAsync(int limit);

    /// <summary>
    /// Requests all stored connectivity change messages. This is used by the Shopify connection agents.
    /// </summary>
    Task<IConnectivityChangeRequest[]> GetAllChangeRequestsAsync();

    /// <summary>
    /// Provides a functionality to recieve the pending processing errors. 
    /// </summary>
    Task<bool> SavePendingProcessingErrorsAsync(ICollection<DataTransferError> transferErrors);

    /// <summary>
    /// Sets the ProcessPending state of the provided change requests associated with the modelname.
    /// </summary>
    Task UpdateChangeRequestsAsync(ICollection<IConnectivityChangeRequest> changeRequests);

    /// <summary>
    /// Deletes multiple change requests.
    /// </summary>
    Task DeleteChangeRequestsAsync(ICollection<IConnectivityChangeRequest> changeRequests);

    /// <summary>
    /// Parks gated child change requests: they leave the normal processing pipeline and
    /// wait until ReleaseWaitersAsync opens them.
    /// </summary>
    Task ParkWaitersAsync(IReadOnlyCollection<Guid> changeRequestGuids, string parentModelName);

    /// <summary>
    /// Returns parked child change requests to the normal processing state so the regular
    /// processing queries pick them up again.
    /// </summary>
    Task<int> ReleaseWaitersAsync(short shopId, string parentModelName);

    /// <summary>
    /// Provides functionality to create missing Mdl_node change tracking tables for the shop specific change request.
    /// </summary>
    Task<bool> CreateChildrenAsync(string modelName, CrudOperationType operationType, IModelKeyMapping[] modelKeyMappings);

    /// <summary>
    /// Sets the batch mutation operations for later status update and batch response download.
    /// </summary>
    Task<bool> SetBatchOperationAsync(Guid batchUId, CrudOperationType operationType, SortedList<int, IConnectivityChangeRequest> changeRequests, SortedList<int, string> shopifyIds);

    /// <summary>
    /// Sets the async mutation operations for bundle product updates for later status update and result parsing.
    /// </summary>
    Task<bool> SetProductOperationAsync(CrudOperationType operationType, SortedList<int, IConnectivityChangeRequest> changeRequests, SortedList<int, string> operationIds);
}
