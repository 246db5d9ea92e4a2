/*
 * Reads the results of a finished Shopify bulk operation and reports them back through the change
 * request response handler. ProcessAsync downloads the responses from the operation's result URL
 * and rejects the batch unless every one deserialized. It then splits them by their Success flag,
 * sends each group to its own handler, and combines the two outcomes with a logical AND. Each
 * response is matched to its change request where the request's BulkOrder equals the response's
 * LineNumber. Subclasses supply the model name and the key mappings for successes, and may rename
 * errors through DescribeError.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Processing;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Contracts.Processing;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Transfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Modules;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Bulk;

/// <summary>
/// TResponse is the payload type that each line of the bulk result is deserialized into.
/// </summary>
internal abstract class BaseBulkProcessor<TResponse>(IDataTransferModule dataTransferModule, IChangeRequestResponseHandler changeRequestResponseHandler) :
    IBulkProcessor
    where TResponse : class, IBulkOperationModel
{
    protected abstract string ModelName { get; }

    protected IDataTransferModule DataTransferModule { get; } = dataTransferModule;

    protected IChangeRequestResponseHandler ChangeRequestResponseHandler { get; } = changeRequestResponseHandler;

    public virtual ValueTask<bool> CanProcessAsync(string modelName, CrudOperationType crudOperationType)
    {
        // The comparison is ordinal and ignores case, so "Product" matches "product"; the
        // operation type is not consulted by default.
        return ValueTask.FromResult(modelName.Equals(ModelName, StringComparison.OrdinalIgnoreCase));
    }

    public virtual async Task<bool> ProcessAsync(
        short shopId,
        string modelName,
        CrudOperationType crudOperationType,
        IBulkOperationStatus bulkOperationStatus,
        IConnectivityChangeRequest[] changeRequests)
    {
        var bulkOperationId = bulkOperationStatus.Id;
        var resultUrl = bulkOperationStatus.Url;
        // Without a result URL there is nothing to download, so the batch reports false and the
        // handler is never called.
        if (string.IsNullOrWhiteSpace(resultUrl))
        {
            return false;
        }

        var pendingOperationResponses = await DataTransferModule
            .GetAsyncPendingOperationResponseAsync<TResponse>(resultUrl, bulkOperationId, shopId);

        // One null response, or one that failed to deserialize, rejects the whole batch before
        // anything is recorded.
        if (pendingOperationResponses.IsNullOrEmpty() || !pendingOperationResponses.All(r => r?.Data?.DeserializedSuccess is true))
        {
            return false;
        }

        // Each response lands in exactly one of the two arrays, according to its Success flag.
        var errorResponses = pendingOperationResponses.Where(x => !x.Success).ToArray();
        var successResponses = pendingOperationResponses.Where(x => x.Success).ToArray();

        var result = true;
        // Both handlers always run because &= does not short-circuit; for example, success true
        // and error false give false.
        result &= await ProcessSuccessResponse(shopId, modelName, crudOperationType, changeRequests, successResponses);
        result &= await ProcessErrorResponses(modelName, changeRequests, errorResponses);

        return result;
    }

    protected virtual async Task<bool> ProcessSuccessResponse(short shopId,
        string modelName,
        CrudOperationType crudOperationType,
        IConnectivityChangeRequest[] changeRequests,
        IBulkOperationResponse<TResponse>[] responses)
    {
        // An empty group counts as success, so it cannot pull down the combined result.
        if (responses.IsNullOrEmpty())
        {
            return true;
        }

        var modelKeyMapping = new List<IModelKeyMapping>();

        foreach (var operationResponse in responses)
        {
            // First throws if no change request has a BulkOrder equal to this LineNumber; with
            // duplicates, the earliest match wins.
            var changeRequest = changeRequests.First(x => x.BulkOrder == operationResponse.LineNumber);

            modelKeyMapping.AddRange(GetModelKeyMappings(operationResponse, crudOperationType, changeRequest));
        }

        // The handler receives every change request in the batch, together with the mappings from
        // the successful lines only.
        return await ChangeRequestResponseHandler.ProcessTransferResultAsync(
            crudOperationType,
            modelName,
            changeRequests,
            TransferResult.Success([.. modelKeyMapping])
        );
    }

    protected abstract IEnumerable<IModelKeyMapping> GetModelKeyMappings(IBulkOperationResponse<TResponse> response,
        CrudOperationType crudOperationType, IConnectivityChangeRequest changeRequest);

    protected virtual async Task<bool> ProcessErrorResponses(string modelName,
        IConnectivityChangeRequest[] changeRequests, IBulkOperationResponse<TResponse>[] errorResponses)
    {
        if (errorResponses.IsNullOrEmpty())
        {
            return true;
        }

        var processingErrors = new List<IProcessingError>();

        foreach (var response in errorResponses)
        {
            // Same lookup as for successes: a missing BulkOrder throws, and duplicates resolve to
            // the first match.
            var changeRequest = changeRequests.First(x => x.BulkOrder == response.LineNumber);

            // Subclasses can refine the message and type with knowledge of their payload structure (user
            // errors that carry no field, for one) so a conflict is named after its cause rather than left
            // to the first error Shopify happened to return.
            var (errorType, message) = DescribeError(response);

            // The change request's Guid becomes the error's id, and its primary key is stored as a
            // string.
            var processingError = new ProcessingError
            {
                BulkId = changeRequest.BulkId,
                BulkOrderId = changeRequest.BulkOrder,
                ProcessingErrorUId = changeRequest.Guid,
                ModelName = changeRequest.ModelName,
                OperationType = changeRequest.OperationType,
                ShopId = changeRequest.ShopId,
                ErpPrimaryKey = changeRequest.PrimaryKey.ToString(),
                Message = message,
                ErrorType = errorType,
                CreatedAt = DateTime.Now
            };

            processingErrors.Add(processingError);
        }

        // Single throws if the batch mixes operation types; the list cannot be empty here, because
        // the lookup above already found a match.
        var crudOperationType = changeRequests
            .Select(x => x.OperationType)
            .Distinct()
            .Single();

        // The batch-level error type is always ShopifyError; each row keeps the type that
        // DescribeError chose for it.
        var transferResult = TransferResult.Error(ProcessingErrorType.ShopifyError, [.. processingErrors], "Error", null);

        return await ChangeRequestResponseHandler.ProcessTransferResultAsync(
            crudOperationType,
            modelName,
            changeRequests,
            transferResult
        );
    }

    /// <summary>Names the error for a failed bulk operation; the default is Shopify's own message.</summary>
    protected virtual (ProcessingErrorType ErrorType, string Message) DescribeError(
        IBulkOperationResponse<TResponse> response)
    {
        return (ProcessingErrorType.ShopifyError, response.GetErrorMessage());
    }
}
