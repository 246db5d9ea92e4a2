/*
 * Turns a batch of InventoryItem transfer objects into bulk inventory upsert options, one per item
 * carrying its id, location and quantity. It then starts Shopify's bulk inventory update for the
 * shop from an upload path. It does this by supplying the options and the bulk call as overrides
 * of BaseBulkTransferProcessor.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer.Models;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.Request;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Parser;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataTransfer;

internal class InventoryItemTransferProcessor : BaseBulkTransferProcessor<BulkInventoryItemUpsertOptions>
{
    public InventoryItemTransferProcessor(
        JsonLParser jsonLParser,
        IBulkFileClient bulkFileClient,
        IGraphQLClientFactory clientFactory,
        ILogger<InventoryItemTransferProcessor> logger)
        : base(logger, jsonLParser, bulkFileClient, clientFactory)
    {
    }

    public override Task<bool> CanHandleAsync(string modelName, CrudOperationType operationType, ConnectivityProcessingState processingState, SortedList<int, IShopifyTransferObject> transferObject)
    {
        // Model name, operation and state are ignored. The batch is accepted only if every
        // transfer object's ModelName is InventoryItem, compared case-insensitively; an empty
        // batch is accepted because Any finds nothing.
        if (transferObject.Any(x => !x.Value.ModelName.Equals(nameof(InventoryItem), StringComparison.OrdinalIgnoreCase)))
        {
            return Task.FromResult(false);
        }
        return Task.FromResult(true);
    }

    protected override Task<BulkInventoryItemUpsertOptions[]> GetUpsertOptionsAsync(CrudOperationType operationType, SortedList<int, IShopifyTransferObject> transferObjects, IFileUploadClient fileClient)
    {
        // Filters on the runtime Model type rather than ModelName, so an entry named InventoryItem
        // whose Model is another type yields no option; the operation type and file client are not
        // used.
        return Task.FromResult(transferObjects
            .Where(x => x.Value.Model is InventoryItem)
            .Select(x => (InventoryItem)x.Value.Model)
            .Select(x => new BulkInventoryItemUpsertOptions(x.Id, x.LocationId, x.Quantity))
            .ToArray());
    }

    protected override async Task<BulkOperationContainerDto> TransferAsync(short shopId, CrudOperationType operationType, string uploadPath)
    {
        // The same bulk update call is made whatever the operation type.
        return await ClientFactory.GetInventoryClient(shopId).BulkUpdateInventoryItemsAsync(uploadPath);
    }
}
