/*
 * Identifies product variants as the child records of a product group. It differs from the
 * inventory item provider only in its model name and in taking the id from the default variant
 * itself.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk.Products;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.ChildrenProvider;

public class ProductGroupVariantChildObjectProvider : BaseProductGroupChildObjectProvider
{
    public ProductGroupVariantChildObjectProvider(
        IViewContext viewContext,
        IChangeRequestContext changeRequestContext,
        IConfigurationDataProvider configurationDataProvider,
        IGraphQLClientFactory clientFactory) : base(viewContext, changeRequestContext, configurationDataProvider, clientFactory)
    {
    }

    public override string ModelName => "ProductVariant";

    /// <summary>
    /// Reads the id straight off the default variant rather than from a nested record.
    /// </summary>
    protected override string? ResolveShopifyId(ProductDefaultVariant variant) => variant.Id;
}
