/*
 * Turns a productVariantsBulkUpdate response into one key mapping for each returned variant that
 * has an id. Each mapping pairs the change request's single ERP key with that variant's Shopify id
 * under the ProductVariant model name.
 */
using System.Collections.Generic;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk.Variants;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Transfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Modules;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Bulk;

internal class ProductVariantBulkProcessor(IDataTransferModule dataTransferModule,
    IChangeRequestResponseHandler changeRequestResponseHandler) : BaseBulkProcessor<BulkProductVariantResponse>(dataTransferModule,
    changeRequestResponseHandler)
{

    protected override string ModelName => "ProductVariant";
    protected override IEnumerable<IModelKeyMapping> GetModelKeyMappings(IBulkOperationResponse<BulkProductVariantResponse> response, CrudOperationType crudOperationType, 
        IConnectivityChangeRequest changeRequest)
    {
        // The conditional chain gives null when Data or ProductVariantsBulkUpdate is missing, and
        // the check below then yields nothing.
        var variants = response.Data?.ProductVariantsBulkUpdate?.ProductVariants;
        if (variants == null || variants.IsNullOrEmpty())
        {
            yield break;
        }

        foreach (var pv in variants!)
        {
            // Variants with a blank id are skipped, so three variants of which one lacks an id
            // give two mappings.
            if (string.IsNullOrWhiteSpace(pv.Id))
            {
                continue;
            }
            var shopifyPrimaryKey = new ShopifyPrimaryKey(changeRequest.ShopId, pv.Id);
            // Every mapping shares the same ERP key, so one ERP record can map to several Shopify
            // variants.
            yield return new ModelKeyMapping
            {
                ShopifyPrimaryKey = shopifyPrimaryKey,
                ErpPrimaryKey = changeRequest.PrimaryKey,
                OperationType = crudOperationType,
                ModelName = ModelName
            };
        }
    }
}
