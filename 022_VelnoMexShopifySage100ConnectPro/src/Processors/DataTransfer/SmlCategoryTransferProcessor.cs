/*
 * Publishes SML categories from the ERP to Shopify as metaobjects of one fixed type through a bulk
 * upsert. The base bulk processor is given the parser, bulk file client and client factory. This
 * class decides which batches it takes, maps each category to an upsert row keyed by type and
 * handle, and starts the bulk metaobject upsert from an upload path. Every row carries the same
 * three fields and sets the Publishable capability to ACTIVE.
 */
#region

using System.Globalization;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Sml;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.Request;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.MetaObjects;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Parser;
using Microsoft.Extensions.Logging;

#endregion

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataTransfer;

internal class SmlCategoryTransferProcessor(
    JsonLParser jsonLParser,
    IBulkFileClient bulkFileClient,
    IGraphQLClientFactory clientFactory,
    ILogger<SmlCategoryTransferProcessor> logger)
    : BaseBulkTransferProcessor<MetaObjectUpsertOptions>(logger, jsonLParser, bulkFileClient, clientFactory)
{
    /// <summary>
    /// Compared case-insensitively with each entry's model name in CanHandleAsync.
    /// </summary>
    private const string ModelName = "SmlCategory";
    /// <summary>
    /// Metaobject type placed in every handle. Together with the category handle it identifies
    /// which metaobject the upsert creates or updates.
    /// </summary>
    private const string MetaObjectType = "sml-kategorie";

    /// <summary>
    /// True only when every entry is an SmlCategory by model name, and an empty batch also passes.
    /// The other arguments are not read.
    /// </summary>
    public override Task<bool> CanHandleAsync(
        string modelName,
        CrudOperationType operationType,
        ConnectivityProcessingState processingState,
        SortedList<int, IShopifyTransferObject> transferObject) =>
        Task.FromResult(transferObject.All(x => x.Value.ModelName.Equals(ModelName, StringComparison.OrdinalIgnoreCase)));

    /// <summary>
    /// Each model is cast straight to SmlCategory, so an entry whose model is of another type
    /// throws InvalidCastException rather than being skipped. Name falls back to the category key
    /// only when it is null, not when it is empty. The sort order is formatted with the invariant
    /// culture so the stored text does not depend on the server's culture.
    /// </summary>
    protected override Task<MetaObjectUpsertOptions[]> GetUpsertOptionsAsync(
        CrudOperationType operationType,
        SortedList<int, IShopifyTransferObject> transferObjects,
        IFileUploadClient fileClient) =>
        Task.FromResult(transferObjects.Values
                                       .Select(x => (SmlCategory)x.Model)
                                       .Select(c => new MetaObjectUpsertOptions
                                       {
                                           Handle = new MetaObjectHandleInput
                                           {
                                               Type = MetaObjectType,
                                               Handle = c.Handle
                                           },
                                           MetaObject = new MetaObjectUpsertBody
                                           {
                                               Fields =
                                               [
                                                   new MetaObjectFieldInput { Key = "key", Value = c.CategoryKey },
                                                   new MetaObjectFieldInput
                                                   {
                                                       Key = "name", Value = c.Name ?? c.CategoryKey
                                                   },
                                                   new MetaObjectFieldInput
                                                   {
                                                       Key = "sortierung",
                                                       Value = c.SortOrder.ToString(CultureInfo.InvariantCulture)
                                                   }
                                               ],
                                               Capabilities = new MetaObjectCapabilities
                                               {
                                                   Publishable = new MetaObjectCapabilityStatus { Status = "ACTIVE" }
                                               }
                                           }
                                       })
                                       .ToArray());

    /// <summary>
    /// Starts the metaobject bulk upsert for the shop from the uploaded file, with no way to cancel
    /// it from here.
    /// </summary>
    protected override async Task<BulkOperationContainerDto> TransferAsync(
        short shopId,
        CrudOperationType operationType,
        string uploadPath) =>
        await ClientFactory.GetMetaObjectBulkClient(shopId)
                           .UpsertMetaObjectsAsync(uploadPath, CancellationToken.None);
}
