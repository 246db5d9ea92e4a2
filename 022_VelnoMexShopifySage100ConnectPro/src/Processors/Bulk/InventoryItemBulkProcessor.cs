/*
 * Registers the InventoryItem model with the shared bulk processing base, but it derives no key
 * mappings from inventory responses.
 */
using System.Collections.Generic;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Transfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Modules;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Bulk;

internal class InventoryItemBulkProcessor(IDataTransferModule dataTransferModule,
    IChangeRequestResponseHandler changeRequestResponseHandler) : BaseBulkProcessor<BulkInventoryItemResponse>(dataTransferModule,
    changeRequestResponseHandler)
{

    protected override string ModelName => "InventoryItem";

    protected override IEnumerable<IModelKeyMapping> GetModelKeyMappings(
        IBulkOperationResponse<BulkInventoryItemResponse> response, CrudOperationType crudOperationType,
        IConnectivityChangeRequest changeRequest)
    {
        // Ends immediately, so every inventory response yields an empty sequence and no ERP key is
        // ever paired with a Shopify key here.
        yield break;
    }
}
