/*
 * Routes Shopify transfer requests to the first registered transfer processor that accepts the
 * model name, operation type, processing state and objects, and forwards bulk-operation,
 * batch-file, product-operation and bundle-update calls to a shared AsyncOperationHandler.
 * Processors are checked one at a time in the order the container supplies them. When none
 * accepts, the call logs an error and returns a configuration error result instead of throwing.
 * The status and response methods add no logic of their own beyond awaiting the handler.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.DataTransfer.BulkOperations;
using VelnoMex.Shopify.Sage100Connect.DataTransfer.Sdk.Contracts.TransferProcessors;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bundles;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Products;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.DataTransfer;

internal class DataTransferModule : Processing.Sdk.Modules.IDataTransferModule
{
    #region Constructor
    public DataTransferModule(ILogger<DataTransferModule> logger,
        AsyncOperationHandler asyncOperationHandler,
        IEnumerable<ITransferProcessor> transferProcessors)
    {
        // The sequence is enumerated once here into an array. A null sequence becomes an empty
        // array, and then every transfer ends in the configuration error below.
        _transferProcessors = transferProcessors?.ToArray() ?? [];
        _asyncOperationHandler = asyncOperationHandler;
        _logger = logger;
    }
    #endregion
    #region Methods

    /// <inheritdoc />
    public async Task<ITransferResult> TransferConnectivityObjectsAsync(short shopId, string modelName,
        CrudOperationType operationType, ConnectivityProcessingState processingState,
        SortedList<int, IShopifyTransferObject> connectivityObjects)
    {
        // Predicates run in array order and stop at the first true result. If two processors both
        // accept a request, the earlier one handles it and later ones are never asked.
        var processor = await _transferProcessors.ToAsyncEnumerable()
            .FirstOrDefaultAsync(async (p, _) =>
            {
                return await p.CanHandleAsync(modelName, operationType, processingState, connectivityObjects);
            });
        if (processor == null)
        {
            var message = $"Unable to find a processor for model: '{modelName}'";
            _logger.LogError(message);
            // A missing processor is reported through the returned result, not an exception, so
            // callers must check the result to notice it.
            return TransferResult.Error(ProcessingErrorType.Configuration, message, null);
        }
        // The chosen processor receives the same objects the predicate saw and produces the whole
        // transfer result.
        return await processor.ProcessAsync(shopId, modelName,
            operationType, processingState, operationType, connectivityObjects);
    }

    /// <inheritdoc />
    public async Task<IBulkOperationStatus> GetAsyncPendingOperationStatusAsync(string bulkId, short shopId)
    {
        return await _asyncOperationHandler.GetAsyncPendingOperationStatusAsync(bulkId, shopId);
    }

    /// <inheritdoc />
    public async Task<IBatchOperationResponse> GetBatchProcessStatusAsync(string[] fileIds, short shopId, CancellationToken cancellationToken)
    {
        // The handler takes the shop id before the file ids, so the argument order differs from
        // this method's signature.
        return await _asyncOperationHandler.GetFileCreateBatchStatusesAsync(shopId, fileIds, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<IBulkOperationResponse<TModel>[]> GetAsyncPendingOperationResponseAsync<TModel>(string downloadUrl,
        string bulkId, short shopId)
        where TModel : class, IBulkOperationModel
    {
        return await _asyncOperationHandler.GetAsyncPendingOperationResponseAsync<TModel>(downloadUrl);
    }

    /// <inheritdoc />
    public async Task<ProductBundleOperationDto> GetProductOperationAsync(string operationId, short shopId)
    {
        return await _asyncOperationHandler.GetProductOperationAsync(operationId, shopId);
    }

    /// <inheritdoc />
    public async Task<ProductUpdateContainerDto>
        UpdateBundleProductAsync(BundleProductUpdate update, short shopId)
    {
        return await _asyncOperationHandler.UpdateBundleProductAsync(update, shopId);
    }

    #endregion
    #region Private members


    private readonly ILogger<DataTransferModule> _logger;
    private readonly ITransferProcessor[] _transferProcessors;
    private readonly AsyncOperationHandler _asyncOperationHandler;
    #endregion
}
