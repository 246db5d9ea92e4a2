using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataTransfer
{
    /// <summary>
    /// Metafield delete processor for <c>ProductVariant</c> metafields.
    /// </summary>
    internal class ProductVariantMetafieldDeleteProcessor
        : BaseMetafieldDeleteProcessor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProductVariantMetafieldDeleteProcessor"/> class.
        /// </summary>
        public ProductVariantMetafieldDeleteProcessor(
            IGraphQLClientFactory clientFactory,
            ILogger<ProductVariantMetafieldDeleteProcessor> logger)
            : base(clientFactory, logger)
        {
        }

        /// <inheritdoc/>
        protected override string ModelName => "ProductVariantMetafield";
    }
}
