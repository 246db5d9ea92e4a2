/*
 * Handles bulk results for product updates only. It relies on the generic base for the bulk flow.
 * It restricts accepted requests to updates and converts a parsed update response into one mapping
 * between the ERP key and the Shopify product Id. When the response carries no product, it yields
 * nothing.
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

internal class ProductBulkUpdateProcessor(
    IDataTransferModule dataTransferModule,
    IChangeRequestResponseHandler changeRequestResponseHandler)
    : BaseProductBulkProcessor<BulkProductUpdateResponse>(dataTransferModule, changeRequestResponseHandler)
{
    protected override string ModelName => "Product";

    /// <summary>
    /// The base check is evaluated first. The type test then limits this processor to Update,
    /// leaving Create to the insert processor.
    /// </summary>
    public override async ValueTask<bool> CanProcessAsync(string modelName, CrudOperationType crudOperationType) =>
        await base.CanProcessAsync(modelName, crudOperationType) && crudOperationType == CrudOperationType.Update;

    /// <summary>
    /// Lazily yields zero or one mapping.
    /// </summary>
    protected override IEnumerable<IModelKeyMapping> GetModelKeyMappings(IBulkOperationResponse<BulkProductUpdateResponse> operationResponse,
        CrudOperationType crudOperationType, IConnectivityChangeRequest changeRequest)
    {
        // Returns no mapping when the data, the update container or its product is absent. This
        // also keeps the later Id access from throwing on a failed update.
        if (operationResponse.Data?.ProductUpdate?.Product == null)
        {
            yield break;
        }

        // Combines the request's shop id with the product Id from the response as the Shopify key.
        // It keeps the request's ERP key alongside it. The operation type is whatever the caller
        // passed in.
        yield return new ModelKeyMapping
        {
            ShopifyPrimaryKey = new ShopifyPrimaryKey(changeRequest.ShopId, operationResponse.Data.ProductUpdate.Product.Id),
            BulkOperationResponse = operationResponse,
            ErpPrimaryKey = changeRequest.PrimaryKey,
            OperationType = crudOperationType,
            ModelName = ModelName
        };
    }
}
