using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Parser;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Metafield;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataTransfer
{
    /// <summary>
    /// Bulk transfer processor for ProductVariant metafield update payloads,
    /// stamping ERP-supplied metafields onto ProductVariant owners.
    /// </summary>
    internal class ProductVariantMetafieldTransferProcessor
        : BaseMetafieldTransferProcessor
    {
        /// <summary>Initializes a new instance of the <see cref="ProductVariantMetafieldTransferProcessor"/> class.</summary>
        public ProductVariantMetafieldTransferProcessor(
            JsonLParser jsonLParser,
            IBulkFileClient bulkFileClient,
            IGraphQLClientFactory clientFactory,
            MetafieldDefinitionInitializer definitionInitializer,
            ILogger<ProductVariantMetafieldTransferProcessor> logger)
            : base(jsonLParser, bulkFileClient, clientFactory, definitionInitializer, logger)
        {
        }

        /// <inheritdoc/>
        protected override string ModelName => "ProductVariantMetafield";

        /// <inheritdoc/>
        protected override string OwnerModelName => "ProductVariant";

        /// <inheritdoc/>
        protected override string OwnerType => "PRODUCTVARIANT";
    }
}
