using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bundles;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Products;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Modules;

/// <summary>
/// Defines a component responsible for transfering data to Shopify and later reacting on the result.
/// </summary>
public interface IDataTransferModule
{
    /// <summary>
    /// Provides the transfer functionality with automatic async detection objects.
    /// </summary>
    Task<ITransferResult> TransferConnectivityObjectsAsync(short shopId, string modelName, CrudOperationType operationType, ConnectivityProcessingState processingState, SortedList<int, IShopifyTransferObject> connectivityObjects);

    /// <summary>
    /// Downloads the jsonl with the bulk operation results of the queued async mutations.
    /// </summary>
    Task<IBulkOperationStatus> GetAsyncPendingOperationStatusAsync(string bulkId, short shopId);

    /// <summary>
    /// Downloads the jsonl with the queued results.
    /// </summary>
    Task<IBulkOperationResponse<TModel>[]> GetAsyncPendingOperationResponseAsync<TModel>(string? downloadUrl, string bulkId, short shopId) where TModel : class, IBulkOperationModel;

    /// <summary>
    /// Requests the processing status for the provided file ids of the Shopify Files API.
    /// </summary>
    Task<IBatchOperationResponse> GetBatchProcessStatusAsync(string[] fileIds, short shopId, CancellationToken cancellationToken);

    /// <summary>
    /// Requests the operation status for the mutation with the specified id.
    /// </summary>
    Task<ProductBundleOperationDto?> GetProductOperationAsync(string operationId, short shopId);

    /// <summary>
    /// Transfers the translated bundle line update to Shopify.
    /// </summary>
    Task<ProductUpdateContainerDto> UpdateBundleProductAsync(BundleProductUpdate update, short shopId);
}
