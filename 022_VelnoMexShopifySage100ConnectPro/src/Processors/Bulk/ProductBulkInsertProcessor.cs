/*
 * Handles bulk results for product creation only. The generic base drives the bulk flow. This
 * subclass narrows which requests it accepts and turns a parsed create response into the key
 * mapping that links the ERP record to the new Shopify product. A response without a product
 * yields no mapping, so nothing is linked for that change request.
 */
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

internal class ProductBulkInsertProcessor(
    IDataTransferModule dataTransferModule,
    IChangeRequestResponseHandler changeRequestResponseHandler)
    : BaseProductBulkProcessor<BulkProductCreateResponse>(dataTransferModule, changeRequestResponseHandler)
{
    protected override string ModelName => "Product";

    /// <summary>
    /// The base check runs first. Only if it passes does the operation type have to be Create, so
    /// update requests for "Product" go to the update processor instead.
    /// </summary>
    public override async ValueTask<bool> CanProcessAsync(string modelName, CrudOperationType crudOperationType) =>
        await base.CanProcessAsync(modelName, crudOperationType) && crudOperationType == CrudOperationType.Create;

    /// <summary>
    /// Produces at most one mapping, and is lazily evaluated because of yield.
    /// </summary>
    protected override IEnumerable<IModelKeyMapping> GetModelKeyMappings(IBulkOperationResponse<BulkProductCreateResponse> operationResponse,
        CrudOperationType operationType, IConnectivityChangeRequest changeRequest)
    {
        // Stops when the data, the create container or its product is missing, for example after a
        // failed or unparsed create. Without this guard the Id access below would throw.
        if (operationResponse.Data?.ProductCreate?.Product == null)
        {
            yield break;
        }

        // The Shopify key pairs the change request's shop with the product Id Shopify returned.
        // The ERP key comes from the change request, so the two records can be matched later.
        // OperationType reflects the argument passed in, not a fixed Create.
        yield return new ModelKeyMapping
        {
            ShopifyPrimaryKey = new ShopifyPrimaryKey(changeRequest.ShopId, operationResponse.Data.ProductCreate.Product.Id),
            BulkOperationResponse = operationResponse,
            ErpPrimaryKey = changeRequest.PrimaryKey,
            OperationType = operationType,
            ModelName = ModelName
        };
    }
}
