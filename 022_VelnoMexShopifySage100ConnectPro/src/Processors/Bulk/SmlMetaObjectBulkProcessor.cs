/*
 * Handles metaobjectUpsert bulk responses for three SML model names through one processor. It
 * accepts them through a case-insensitive name check and emits at most one key mapping per
 * response, taken from the upserted meta-object's id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk.MetaObjects;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Transfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Modules;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Bulk;

/// <summary>
/// Processes Shopify bulk-job responses for SML taxonomy meta-objects (Category, Characteristic, Value).
/// Stores ErpPrimaryKey → ShopifyPrimaryKey mappings.
/// </summary>
internal class SmlMetaObjectBulkProcessor(IDataTransferModule dataTransferModule,
    IChangeRequestResponseHandler changeRequestResponseHandler)
    : BaseBulkProcessor<MetaObjectUpsertBulkResponse>(dataTransferModule, changeRequestResponseHandler)
{
    /// <summary>
    /// OrdinalIgnoreCase makes "smlcategory" and "SMLCATEGORY" match as well, while any name
    /// outside these three is rejected by CanProcessAsync.
    /// </summary>
    private static readonly HashSet<string> HandledModelNames = new(
    [
        "SmlCategory",
        "SmlCharacteristic",
        "SmlValue"
    ], System.StringComparer.OrdinalIgnoreCase);

    protected override string ModelName => "SmlMetaObject";

    /// <summary>
    /// Accept any of the SML meta-object concrete model names.
    /// </summary>
    public override ValueTask<bool> CanProcessAsync(
        string modelName, CrudOperationType crudOperationType)
        => ValueTask.FromResult(HandledModelNames.Contains(modelName));

    protected override IEnumerable<IModelKeyMapping> GetModelKeyMappings(
        IBulkOperationResponse<MetaObjectUpsertBulkResponse> operationResponse,
        CrudOperationType crudOperationType,
        IConnectivityChangeRequest changeRequest)
    {
        // The chain yields null when Data, MetaObjectUpsert or MetaObject is missing.
        var shopifyId = operationResponse.Data?.MetaObjectUpsert?.MetaObject?.Id;
        // A missing or blank meta-object id produces no mapping for that response.
        if (string.IsNullOrWhiteSpace(shopifyId))
        {
            yield break;
        }

        // ModelName here is the change request's concrete name, such as SmlValue, rather than
        // SmlMetaObject, so each mapping keeps its specific type.
        yield return new ModelKeyMapping
        {
            ShopifyPrimaryKey = new ShopifyPrimaryKey(changeRequest.ShopId, shopifyId),
            BulkOperationResponse = operationResponse,
            ErpPrimaryKey = changeRequest.PrimaryKey,
            OperationType = crudOperationType,
            ModelName = changeRequest.ModelName
        };
    }
}
