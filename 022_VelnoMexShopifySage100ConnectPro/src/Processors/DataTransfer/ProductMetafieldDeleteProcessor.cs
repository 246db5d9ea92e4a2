/*
 * Deletes product metafields in the shop by running the shared metafield delete logic under the
 * ProductMetafield model name.
 */
using Microsoft.Extensions.Logging;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataTransfer;

/// <summary>
/// Handles deletion of product metafields in Shopify
/// </summary>
internal class ProductMetafieldDeleteProcessor(IGraphQLClientFactory clientFactory, ILogger<ProductMetafieldDeleteProcessor> logger) : BaseMetafieldDeleteProcessor(clientFactory, logger)
{
    protected override string ModelName => nameof(Model.Sdk.Erp.Metafield.ProductMetafield);
}
