/*
 * Maps a productSet bulk response to at most one key mapping labelled ProductGroup, pairing the
 * change request's ERP key with the product's Shopify id. The code matches the Product processor
 * except for the model name.
 */
using System.Collections.Generic;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Transfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Modules;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Bulk;

internal class ProductGroupBulkProcessor(IDataTransferModule dataTransferModule,
    IChangeRequestResponseHandler changeRequestResponseHandler) : BaseProductBulkProcessor<BulkProductResponse>(dataTransferModule,
    changeRequestResponseHandler)
{

    protected override string ModelName => "ProductGroup";

    protected override IEnumerable<IModelKeyMapping> GetModelKeyMappings(
        IBulkOperationResponse<BulkProductResponse> operationResponse, CrudOperationType crudOperationType,
        IConnectivityChangeRequest changeRequest)
    {
        // If Data, ProductSet or Product is null, the method yields nothing rather than
        // dereferencing null.
        if (operationResponse.Data?.ProductSet?.Product == null)
        {
            yield break;
        }

        // The Shopify key is built from the change request's shop id and the product id, and the
        // response is attached to the mapping.
        yield return new ModelKeyMapping
        {
            ShopifyPrimaryKey = new(changeRequest.ShopId, operationResponse.Data.ProductSet.Product.Id),
            BulkOperationResponse = operationResponse,
            ErpPrimaryKey = changeRequest.PrimaryKey,
            OperationType = crudOperationType,
            ModelName = ModelName
        };
    }
}
