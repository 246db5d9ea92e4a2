/*
 * Handles productCreateMedia bulk responses, turning each returned media node into a key mapping
 * whose Shopify key also carries the owning product id. Once the base success handling succeeds,
 * the distinct product ids from all responses go to the ProductMediaOrderStraightener in a single
 * call. That call runs once for the whole batch rather than once per response. If the base step
 * fails, the method returns false and skips straightening.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Media;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Transfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Modules;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Bulk;

internal class ProductMediaBulkProcessor(IDataTransferModule dataTransferModule,
    IChangeRequestResponseHandler changeRequestResponseHandler, ProductMediaOrderStraightener orderStraightener) : BaseBulkProcessor<BulkMediaAssignmentResponse>(dataTransferModule,
    changeRequestResponseHandler)
{

    private readonly ProductMediaOrderStraightener _orderStraightener = orderStraightener;
    
    protected override string ModelName => "ProductMedia";

    protected override async Task<bool> ProcessSuccessResponse(short shopId, string modelName, CrudOperationType crudOperationType, 
        IConnectivityChangeRequest[] changeRequests, 
        IBulkOperationResponse<BulkMediaAssignmentResponse>[] responses)
    {
        // The base result gates everything after it, so a false from the base step stops
        // straightening for the whole batch.
        if (!await base.ProcessSuccessResponse(shopId, modelName, crudOperationType, changeRequests, responses))
        {
            return false;
        }

        // After the mappings have been stored, straighten the product media order.
        var affectedProductGids = responses.Select(x => x.Data?.ProductCreateMedia?.Product?.Id)
            .Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x!)
            .Distinct(StringComparer.Ordinal)
            .ToArray();
        // Blank product ids were dropped and duplicates removed by ordinal comparison, so three
        // responses for two products give two ids. An empty extra dictionary and
        // CancellationToken.None are passed, so this call cannot be cancelled from here.
        await _orderStraightener.StraightenAsync(shopId, affectedProductGids, new Dictionary<string, string>(),
            CancellationToken.None);
        return true;
    }

    protected override IEnumerable<IModelKeyMapping> GetModelKeyMappings(IBulkOperationResponse<BulkMediaAssignmentResponse> response, CrudOperationType crudOperationType, IConnectivityChangeRequest changeRequest)
    {
        // Because this is an iterator, the exception for a missing product id is thrown when
        // enumeration starts, not when the method is called.
        if (string.IsNullOrWhiteSpace(response.Data?.ProductCreateMedia?.Product?.Id))
        {
            throw new InvalidOperationException("Response must have a product id set!");
        }
        
        var media = response.Data?.ProductCreateMedia?.Media;
        // A response that has a product but no media yields nothing.
        if (media.IsNullOrEmpty())
        {
            yield break;
        }

        foreach (var node in media!)
        {
            // The extra ProductId entry stores the owning product id alongside the media id inside
            // the Shopify key.
            var shopifyPrimaryKey = new ShopifyPrimaryKey(changeRequest.ShopId, node.Id, [KeyValuePair.Create<string, object>("ProductId", response.Data.ProductCreateMedia.Product.Id)]);
            // Operation type and model name are taken from the change request rather than from the
            // crudOperationType parameter or this processor's ModelName.
            yield return new ModelKeyMapping
            {
                OperationType = changeRequest.OperationType,
                ErpPrimaryKey = changeRequest.PrimaryKey,
                ShopifyPrimaryKey = shopifyPrimaryKey,
                ModelName = changeRequest.ModelName
            };
        }
    }
}
