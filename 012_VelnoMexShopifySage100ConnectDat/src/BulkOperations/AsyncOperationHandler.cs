/*
 * Queries a shop's bulk operations, product bundle operations and uploaded files, and downloads
 * and parses bulk result files. Each call asks the factory for a client for the given shop id and
 * keeps no state between calls beyond the injected dependencies. Only the file-status check takes
 * a caller's cancellation token; the other calls pass CancellationToken.None. File statuses are
 * sorted into a waiting, failed or succeeded batch result.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.DataTransfer.Model.Batch;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Products;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Parser;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bundles;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.File;

namespace VelnoMex.Shopify.Sage100Connect.DataTransfer.BulkOperations;

internal class AsyncOperationHandler
{
    private readonly JsonLParser _jsonLParser;
    private readonly IBulkFileClient _bulkFileClient;
    private readonly IGraphQLClientFactory _clientFactory;

    public AsyncOperationHandler(JsonLParser jsonLParser, IBulkFileClient bulkFileClient, IGraphQLClientFactory apiClientFactory)
    {
        _clientFactory = apiClientFactory;
        _bulkFileClient = bulkFileClient;
        _jsonLParser = jsonLParser;
    }

    public async Task<IBulkOperationStatus> GetAsyncPendingOperationStatusAsync(string bulkId, short shopId)
    {
        var apiClient = _clientFactory.GetFileUploadClient(shopId);
        return await apiClient.GetBulkStatusByIdAsync(bulkId, CancellationToken.None);
    }

    public async Task<ProductBundleOperationDto?> GetProductOperationAsync(string operationId, short shopId)
    {
        var apiClient = _clientFactory.GetProductBundleClient(shopId);
        // The nested ProductOperation is returned as is and may be null.
        var response = await apiClient.GetProductOperationAsync(operationId, CancellationToken.None);
        return response.ProductOperation;
    }

    public async Task<ProductUpdateContainerDto> UpdateBundleProductAsync(BundleProductUpdate update, short shopId)
    {
        var apiClient = _clientFactory.GetProductBundleClient(shopId);
        return await apiClient.UpdateBundleProductAsync(update, CancellationToken.None);
    }

    public async Task<IBulkOperationResponse<TModel>[]?> GetAsyncPendingOperationResponseAsync<TModel>(string downloadUrl) where TModel : class, IBulkOperationModel
    {
        var response = await _bulkFileClient.DownloadBulkResultAsync(downloadUrl);
        // An empty or whitespace download yields null instead of an empty array; otherwise each
        // JSON Lines entry is parsed as TModel.
        return string.IsNullOrWhiteSpace(response) ? null : _jsonLParser.ParseBulkResponse<TModel>(response).ToArray();
    }

    public async Task<IBatchOperationResponse> GetFileCreateBatchStatusesAsync(short shopId, string[] fileIds, CancellationToken cancellationToken)
    {
        var waitingStates = new[] { "PROCESSING", "UPLOADED" };
        var filesUploadClient = _clientFactory.GetFileUploadClient(shopId);
        var filesStatus = await filesUploadClient.GetFilesStatusesAsync(fileIds, cancellationToken);
        // The comparison with false throws when the response is null, Nodes is null or Nodes is
        // empty, because each of those makes the left side null or true.
        if (filesStatus?.Nodes?.IsNullOrEmpty() != false)
        {
            throw new InvalidOperationException($"No response given for '{string.Join(", ", fileIds)}'!");
        }

        var nodes = filesStatus.Nodes!;
        // Waiting is checked first, so even one PROCESSING or UPLOADED file makes the whole batch
        // Waiting, and that result holds only the waiting files.
        var waitingOperation = nodes.Where(x => waitingStates.Contains(x.FileStatus, StringComparer.OrdinalIgnoreCase))
            .Select(CreateBatchFileStatus).ToArray();

        if (waitingOperation.Any())
            return BatchOperationResponse.Waiting(waitingOperation);

        // A FAILED file counts as failed whether or not it comes with error entries.
        var failedOperation = nodes.Where(x => x.FileStatus.Equals("FAILED", StringComparison.OrdinalIgnoreCase))
            .Select(CreateBatchFileStatus).ToArray();
        // Files with any status other than FAILED or READY fall into neither list. For example,
        // statuses READY, FAILED and DELETED give Failed with one successful and one failed entry.
        var successfulOperation = nodes.Where(x => x.FileStatus.Equals("READY", StringComparison.OrdinalIgnoreCase))
            .Select(CreateBatchFileStatus).ToArray();

        return failedOperation.Any()
            ? BatchOperationResponse.Failed(successfulOperation, failedOperation)
            : BatchOperationResponse.Succeeded(successfulOperation);
    }

    /// <summary>
    /// The success flag is true only for READY, ignoring case; a null id or error message becomes
    /// an empty string, and missing errors give an empty array.
    /// </summary>
    private static BatchFileStatus CreateBatchFileStatus(FileCreationStatus status)
    {
        return new BatchFileStatus(
            status.FileId ?? "",
            status.FileStatus?.Equals("READY", StringComparison.OrdinalIgnoreCase) == true,
            status.Preview?.Image?.Url,
            status.FileErrors?.Select(f => f.Message ?? "").ToArray() ?? []);
    }
}
