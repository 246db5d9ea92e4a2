/*
 * Provides a product-oriented base for bulk processors that inherits the whole response flow
 * unchanged. It adds a helper that builds a key mapping from an operation, a model name, an ERP
 * key, a Shopify id and a shop id.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Bulk;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Transfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Modules;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Bulk;

internal abstract class BaseProductBulkProcessor<TUpsertOptions>(
    IDataTransferModule dataTransferModule,
    IChangeRequestResponseHandler changeRequestResponseHandler)
    : BaseBulkProcessor<TUpsertOptions>(dataTransferModule, changeRequestResponseHandler)
    where TUpsertOptions : class, IBulkOperationModel
{
    /// <summary>
    /// Although the return type is nullable, this always returns a new mapping, and it attaches no
    /// BulkOperationResponse.
    /// </summary>
    protected static IModelKeyMapping? CreateModelKeyMapping(CrudOperationType operationType, string modelName, ErpPrimaryKey? primaryKey, string shopifyId, short shopId)
    {
        return new ModelKeyMapping
        {
            ShopifyPrimaryKey = new ShopifyPrimaryKey(shopId, shopifyId),
            OperationType = operationType,
            ErpPrimaryKey = primaryKey,
            ModelName = modelName
        };
    }
}
