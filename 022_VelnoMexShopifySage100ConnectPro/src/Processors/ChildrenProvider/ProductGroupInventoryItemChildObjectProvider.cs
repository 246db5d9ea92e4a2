/*
 * Identifies inventory items as the child records of a product group; all the queuing work is
 * inherited, and this class only names the model and supplies the id lookup from a product's
 * default variant.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk.Products;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.ChildrenProvider;

public class ProductGroupInventoryItemChildObjectProvider : BaseProductGroupChildObjectProvider
{
    public ProductGroupInventoryItemChildObjectProvider(
        IViewContext viewContext,
        IChangeRequestContext changeRequestContext,
        IConfigurationDataProvider configurationDataProvider,
        IGraphQLClientFactory clientFactory) : base(viewContext, changeRequestContext, configurationDataProvider, clientFactory)
    {
    }

    public override string ModelName => "InventoryItem";

    /// <summary>
    /// Yields null when the default variant carries no inventory item.
    /// </summary>
    protected override string? ResolveShopifyId(ProductDefaultVariant variant) => variant.InventoryItem?.Id;
}
