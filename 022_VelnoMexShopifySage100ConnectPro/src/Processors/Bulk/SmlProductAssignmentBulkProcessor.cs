/*
 * Handles metafieldsSet bulk responses for SmlProductAssignment and emits at most one mapping,
 * which pairs the change request's ERP key with a Shopify metafield id.
 */
using System.Collections.Generic;
using System.Linq;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk.MetaFields;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Transfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Modules;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Bulk;

/// <summary>
/// Processes Shopify bulk-job responses for SmlProductAssignment meta-fields.
/// Stores the ErpPrimaryKey -> ShopifyPrimaryKey mapping.
/// </summary>
internal class SmlProductAssignmentBulkProcessor(IDataTransferModule dataTransferModule,
    IChangeRequestResponseHandler changeRequestResponseHandler)
    : BaseBulkProcessor<MetaFieldsSetBulkResponse>(dataTransferModule, changeRequestResponseHandler)
{
    protected override string ModelName => "SmlProductAssignment";

    protected override IEnumerable<IModelKeyMapping> GetModelKeyMappings(
        IBulkOperationResponse<MetaFieldsSetBulkResponse> operationResponse,
        CrudOperationType crudOperationType,
        IConnectivityChangeRequest changeRequest)
    {
        // Only the first metafield's id is used, so any further metafields in the same response
        // are not mapped. A missing or empty list leaves the id null.
        var shopifyId = operationResponse.Data?.MetaFieldsSet?.MetaFields?.FirstOrDefault()?.Id;
        // A blank or null id means no mapping is produced for this response.
        if (string.IsNullOrWhiteSpace(shopifyId))
        {
            yield break;
        }

        // The mapping keeps the response and is labelled with this processor's ModelName, not the
        // change request's model name.
        yield return new ModelKeyMapping
        {
            ShopifyPrimaryKey = new ShopifyPrimaryKey(changeRequest.ShopId, shopifyId),
            BulkOperationResponse = operationResponse,
            ErpPrimaryKey = changeRequest.PrimaryKey,
            OperationType = crudOperationType,
            ModelName = ModelName
        };
    }
}
