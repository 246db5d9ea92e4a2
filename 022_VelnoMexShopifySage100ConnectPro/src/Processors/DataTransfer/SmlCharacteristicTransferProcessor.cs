/*
 * Publishes SML characteristics from the ERP to Shopify as metaobjects of a fixed type through a
 * bulk upsert, in the same shape as categories but with optional fields. The base bulk processor
 * receives the parser, bulk file client and client factory. This class accepts matching batches,
 * builds one row per characteristic with BuildOptions, and starts the bulk metaobject upsert from
 * an upload path.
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

internal class SmlCharacteristicTransferProcessor(
    JsonLParser jsonLParser,
    IBulkFileClient bulkFileClient,
    IGraphQLClientFactory clientFactory,
    ILogger<SmlCharacteristicTransferProcessor> logger)
    : BaseBulkTransferProcessor<MetaObjectUpsertOptions>(logger, jsonLParser, bulkFileClient, clientFactory)
{
    private const string ModelName = "SmlCharacteristic";
    private const string MetaObjectType = "sml-merkmal";

    /// <summary>
    /// Accepts a batch only when all entries are named SmlCharacteristic, ignoring case, and an
    /// empty batch is accepted.
    /// </summary>
    public override Task<bool> CanHandleAsync(
        string modelName,
        CrudOperationType operationType,
        ConnectivityProcessingState processingState,
        SortedList<int, IShopifyTransferObject> transferObject) =>
        Task.FromResult(transferObject.All(x => x.Value.ModelName.Equals(ModelName, StringComparison.OrdinalIgnoreCase)));

    /// <summary>
    /// A model of another type throws InvalidCastException at the cast instead of being filtered
    /// out.
    /// </summary>
    protected override Task<MetaObjectUpsertOptions[]> GetUpsertOptionsAsync(
        CrudOperationType operationType,
        SortedList<int, IShopifyTransferObject> transferObjects,
        IFileUploadClient fileClient) =>
        Task.FromResult(transferObjects.Values.Select(x => (SmlCharacteristic)x.Model).Select(BuildOptions).ToArray());

    /// <summary>
    /// Always writes five fields and fills gaps with defaults: label falls back to the key and
    /// value_type to "string" when null. The active flag is written as lowercase "true" or "false".
    /// </summary>
    private static MetaObjectUpsertOptions BuildOptions(SmlCharacteristic c)
    {
        var fields = new List<MetaObjectFieldInput>
        {
            new() { Key = "key", Value = c.CharacteristicKey },
            new() { Key = "label", Value = c.Label ?? c.CharacteristicKey },
            new() { Key = "value_type", Value = c.ValueType ?? "string" },
            new() { Key = "sortierung", Value = c.SortOrder.ToString(CultureInfo.InvariantCulture) },
            new() { Key = "aktiv", Value = c.Active ? "true" : "false" }
        };
        // Unit and category are added only when they hold visible text. A characteristic with Unit
        // "  " gets no einheit field at all, not an empty one.
        if (!string.IsNullOrWhiteSpace(c.Unit))
            fields.Add(new MetaObjectFieldInput { Key = "einheit", Value = c.Unit });
        if (!string.IsNullOrWhiteSpace(c.CategoryId))
            fields.Add(new MetaObjectFieldInput { Key = "kategorie", Value = c.CategoryId });

        return new MetaObjectUpsertOptions
        {
            Handle = new MetaObjectHandleInput { Type = MetaObjectType, Handle = c.Handle },
            MetaObject = new MetaObjectUpsertBody
            {
                Fields = fields.ToArray(),
                Capabilities = new MetaObjectCapabilities
                {
                    Publishable = new MetaObjectCapabilityStatus { Status = "ACTIVE" }
                }
            }
        };
    }

    /// <summary>
    /// Starts the metaobject bulk upsert for the shop from the uploaded file, and it cannot be
    /// cancelled from here.
    /// </summary>
    protected override async Task<BulkOperationContainerDto> TransferAsync(
        short shopId,
        CrudOperationType operationType,
        string uploadPath) =>
        await ClientFactory.GetMetaObjectBulkClient(shopId)
                           .UpsertMetaObjectsAsync(uploadPath, CancellationToken.None);
}
