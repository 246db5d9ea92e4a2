/*
 * Transfers product metafields to the shop by filling in the product specifics of the shared
 * metafield transfer logic. The JSONL parser, bulk file client, client factory and definition
 * initializer are passed through to it unchanged.
 */
using Microsoft.Extensions.Logging;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Metafield;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Parser;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataTransfer;

/// <summary>
/// Handles product metafield transfers to Shopify
/// </summary>
internal class ProductMetafieldTransferProcessor(
    JsonLParser jsonLParser,
    IBulkFileClient bulkFileClient,
    IGraphQLClientFactory clientFactory,
    MetafieldDefinitionInitializer definitionInitializer,
    ILogger<ProductMetafieldTransferProcessor> logger)
    : BaseMetafieldTransferProcessor(jsonLParser, bulkFileClient, clientFactory, definitionInitializer, logger)
{
    /// <summary>
    /// The model name under which these metafields are transferred.
    /// </summary>
    protected override string ModelName => nameof(Model.Sdk.Erp.Metafield.ProductMetafield);
    /// <summary>
    /// The owner model and owner type make a product the resource each metafield belongs to.
    /// </summary>
    protected override string OwnerModelName => nameof(Model.Sdk.DataTransfer.Models.Product);
    protected override string OwnerType => ShopifyClient.Sdk.Const.MetaFieldOwnerTypes.Product;
}
