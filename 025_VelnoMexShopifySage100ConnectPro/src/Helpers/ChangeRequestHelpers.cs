/*
 * Adds an extension method that builds a key mapping from a change request, copying its operation
 * type, model name and primary key as ErpPrimaryKey.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Service.Helpers
{
    public static class ChangeRequestHelpers
    {
        public static IModelKeyMapping CreateModelKeyMapping(this IConnectivityChangeRequest changeRequest)
        {
            return new ModelKeyMapping
            {
                OperationType = changeRequest.OperationType,
                ShopifyPrimaryKey = new ShopifyPrimaryKey(changeRequest.ShopId, changeRequest.ShopifyId ?? ""),
                ErpPrimaryKey = changeRequest.PrimaryKey,
                ModelName = changeRequest.ModelName
            };
        }
    }
}
