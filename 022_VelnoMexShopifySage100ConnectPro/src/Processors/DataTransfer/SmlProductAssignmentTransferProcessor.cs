/*
 * Sends SML product assignments to Shopify as one metafield per product. A batch is handled only
 * when every transfer object's model name is "SmlProductAssignment". Each container becomes a
 * metafields-set option on its product in namespace "sml", typed as a list of metaobject
 * references, with its value GIDs serialized as JSON. TransferAsync then starts a bulk metafield
 * set for the given upload path on the shop's client.
 */
using System.Linq;
using System.Text.Json;
namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataTransfer;

using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Sml;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.MetaFields;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Parser;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using Microsoft.Extensions.Logging;

internal class SmlProductAssignmentTransferProcessor(
    JsonLParser jsonLParser,
    IBulkFileClient bulkFileClient,
    IGraphQLClientFactory clientFactory,
    ILogger<SmlProductAssignmentTransferProcessor> logger)
    : BaseBulkTransferProcessor<MetaFieldsSetOptions>(logger, jsonLParser, bulkFileClient, clientFactory)
{
    private const string ModelName = "SmlProductAssignment";
    private const string MetaFieldNamespace = "sml";
    private const string MetaFieldKey = "artikelzuordnung";
    private const string MetaFieldType = "list.metaobject_reference";

    /// <summary>
    /// All returns true for an empty list, so an empty batch is also accepted.
    /// </summary>
    public override Task<bool> CanHandleAsync(
        string modelName,
        CrudOperationType operationType,
        Core.Sdk.Const.ChangeDetection.ConnectivityProcessingState processingState,
        SortedList<int, IShopifyTransferObject> transferObject)
        => Task.FromResult(transferObject.All(x => x.Value.ModelName.Equals(ModelName, StringComparison.OrdinalIgnoreCase)));

    protected override Task<MetaFieldsSetOptions[]> GetUpsertOptionsAsync(
        CrudOperationType operationType,
        SortedList<int, IShopifyTransferObject> transferObjects,
        VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients.IFileUploadClient fileClient)
    {
        // Cast throws InvalidCastException if any model is not an SmlProductAssignmentContainer;
        // the operation type is not used.
        var containers = transferObjects.Values.Select(x => x.Model).Cast<SmlProductAssignmentContainer>();
        var options = containers.Select(c => new MetaFieldsSetOptions
        {
            OwnerId = c.ProductId,
            Namespace = MetaFieldNamespace,
            Key = MetaFieldKey,
            Type = MetaFieldType,
            Value = JsonSerializer.Serialize(c.ValueGids)
        }).ToArray();

        return Task.FromResult(options);
    }

    protected override async Task<VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.BulkOperationContainerDto> TransferAsync(short shopId, CrudOperationType operationType, string uploadPath)
    {
        // CancellationToken.None means the bulk request cannot be cancelled from here.
        return await ClientFactory.GetMetaFieldBulkClient(shopId).SetMetaFieldsAsync(uploadPath, CancellationToken.None);
    }
}
