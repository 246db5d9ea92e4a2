/*
 * Upserts SML values into Shopify as metaobjects of type "sml-sachmerkmal", one per value and
 * identified by the value's handle. A batch is handled only when every transfer object's model
 * name is "SmlValue". BuildOptions maps each value to field inputs, choosing the value field by
 * ValueType, and sets the publishable status to ACTIVE. TransferAsync starts a bulk metaobject
 * upsert for the given upload path.
 */
namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataTransfer;

using System.Globalization;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Sml;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.MetaObjects;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Parser;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using Microsoft.Extensions.Logging;

internal class SmlValueTransferProcessor(
    JsonLParser jsonLParser,
    IBulkFileClient bulkFileClient,
    IGraphQLClientFactory clientFactory,
    ILogger<SmlValueTransferProcessor> logger)
    : BaseBulkTransferProcessor<MetaObjectUpsertOptions>(logger, jsonLParser, bulkFileClient, clientFactory)
{
    private const string ModelName = "SmlValue";
    private const string MetaObjectType = "sml-sachmerkmal";

    public override Task<bool> CanHandleAsync(
        string modelName,
        CrudOperationType operationType,
        Core.Sdk.Const.ChangeDetection.ConnectivityProcessingState processingState,
        SortedList<int, IShopifyTransferObject> transferObject)
        => Task.FromResult(transferObject.All(x => x.Value.ModelName.Equals(ModelName, StringComparison.OrdinalIgnoreCase)));

    protected override Task<MetaObjectUpsertOptions[]> GetUpsertOptionsAsync(
        CrudOperationType operationType,
        SortedList<int, IShopifyTransferObject> transferObjects,
        VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients.IFileUploadClient fileClient)
    {
        // Cast throws InvalidCastException if any model is not an SmlValue.
        var values = transferObjects.Values.Select(x => x.Model).Cast<SmlValue>();
        var options = values.Select(BuildOptions).ToArray();

        return Task.FromResult(options);
    }

    private static MetaObjectUpsertOptions BuildOptions(SmlValue v)
    {
        var fields = new List<MetaObjectFieldInput>();
        // The "merkmal" field is left out entirely when the reference is null or blank, instead of
        // being sent empty.
        if (!string.IsNullOrWhiteSpace(v.CharacteristicRefId))
        {
            fields.Add(new MetaObjectFieldInput { Key = "merkmal", Value = v.CharacteristicRefId! });
        }

        // A "number" type writes value_number only when ValueNumber has a value, and a "date" type
        // writes value_string only when ValueDate is non-blank; otherwise both fall through to the
        // default.
        switch (v.ValueType)
        {
            case "number" when v.ValueNumber.HasValue:
                // Invariant culture keeps the decimal point, so 12.5 is sent as "12.5", not
                // "12,5".
                fields.Add(new MetaObjectFieldInput { Key = "value_number", Value = v.ValueNumber.Value.ToString(CultureInfo.InvariantCulture) });
                break;
            case "date" when !string.IsNullOrWhiteSpace(v.ValueDate):
                fields.Add(new MetaObjectFieldInput { Key = "value_string", Value = v.ValueDate! });
                break;
            default:
                // Only null falls back to ValueKey; an empty ValueString is sent as it is.
                fields.Add(new MetaObjectFieldInput { Key = "value_string", Value = v.ValueString ?? v.ValueKey! });
                break;
        }

        return new MetaObjectUpsertOptions
        {
            Handle = new MetaObjectHandleInput { Type = MetaObjectType, Handle = v.Handle },
            MetaObject = new MetaObjectUpsertBody
            {
                Fields = fields.ToArray(),
                Capabilities = new MetaObjectCapabilities { Publishable = new MetaObjectCapabilityStatus { Status = "ACTIVE" } }
            }
        };
    }

    protected override async Task<VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.BulkOperationContainerDto> TransferAsync(short shopId, CrudOperationType operationType, string uploadPath)
    {
        return await ClientFactory.GetMetaObjectBulkClient(shopId).UpsertMetaObjectsAsync(uploadPath, CancellationToken.None);
    }
}
