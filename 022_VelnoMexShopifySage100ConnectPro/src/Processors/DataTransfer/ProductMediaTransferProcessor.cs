/*
 * Turns queued product media records into Shopify bulk media-assignment payloads and submits them
 * as a bulk operation. CanHandleAsync accepts a batch only when every item is ProductMedia and the
 * operation is Create. GetUpsertOptionsAsync fetches file statuses for the whole batch in one
 * call, then builds one option per media with a single assignment whose source is the matched
 * preview image URL.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer.Models;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.File;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.Request;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Parser;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataTransfer;

/// <summary>
///     Handles product media upsert operations.
///     Upserts media URLs and alt texts to Shopify products.
/// </summary>
internal class ProductMediaTransferProcessor(
    JsonLParser jsonLParser,
    IBulkFileClient bulkFileClient,
    IGraphQLClientFactory clientFactory,
    ILogger<ProductMediaTransferProcessor> logger)
    : BaseBulkTransferProcessor<BulkProductMediaCreateOptions>(logger, jsonLParser, bulkFileClient, clientFactory)
{
    #region Methods

    public override Task<bool> CanHandleAsync(string modelName
        , CrudOperationType operationType
        , ConnectivityProcessingState processingState
        , SortedList<int, IShopifyTransferObject> transferObject)
    {
        // One non-ProductMedia item rejects the whole batch; an empty batch passes this check, so
        // the result then rests on the operation type alone.
        if (transferObject.Any(x => !x.Value.ModelName.Equals("ProductMedia", StringComparison.OrdinalIgnoreCase)))
            return Task.FromResult(false);
        return Task.FromResult(operationType == CrudOperationType.Create);
    }

    protected override async Task<BulkProductMediaCreateOptions[]> GetUpsertOptionsAsync(CrudOperationType operationType
        , SortedList<int, IShopifyTransferObject> transferObjects
        , IFileUploadClient fileClient)
    {
        // Identifiers are taken from every item, before the ProductMedia filter below.
        var ids = transferObjects.Values.Select(x => x.ShopifyIdentifier).ToArray();
        // Statuses are fetched once for the batch, so each media lookup below is in memory.
        var sources = await fileClient.GetFilesStatusesAsync(ids, CancellationToken.None);
        return transferObjects
            .Where(x => x.Value.Model is ProductMedia)
            .Select(x => (ProductMedia)x.Value.Model)
            .Select(x => new BulkProductMediaCreateOptions
            {
                ProductId = x.ProductId,
                Media =
                [
                    new BulkMediaAssignment()
                    {
                        MediaContentType = x.MediaContentType,
                        OriginalSource = GetOriginalSource(sources, x) ?? "",
                        Alt = x.AltText
                    }
                ]
            })
            .ToArray();
    }

    /// <summary>
    /// Returns null for a null response or empty node list; otherwise the first node whose FileId
    /// equals the media Id by ordinal comparison supplies its preview image URL.
    /// </summary>
    private static string? GetOriginalSource(FileCreationStatuses? mediaResponses, ProductMedia media)
        => mediaResponses?.Nodes.IsNullOrEmpty() ?? true
            ? null
            : mediaResponses!.Nodes!.FirstOrDefault(x => string.Equals(x.FileId, media.Id))?.Preview?.Image?.Url;

    /// <summary>
    /// The upload path is handed to the shop's product media client without a cancellation token,
    /// so the call cannot be cancelled here.
    /// </summary>
    protected override async Task<BulkOperationContainerDto> TransferAsync(short shopId
        , CrudOperationType operationType
        , string uploadPath)
        => await ClientFactory.GetProductMediaClient(shopId).AssignMediaToProductsAsync(uploadPath, CancellationToken.None);

    #endregion
}
