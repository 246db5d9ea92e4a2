/*
 * Supplies variant metafields through BaseMetafieldDataProvider, with ProductVariant as the owner,
 * and overrides WithoutOwnerId. When every row belongs to a variant base row, the rows are dropped
 * with a warning and Empty. Any other set of rows returns NotReady for ProductVariant.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Result;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Metafield;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataProvider;

internal class ProductVariantMetafieldDataProvider(IViewContext viewContext,
    IViewDataContext viewDataContext,
    IPrimaryKeyManager primaryKeyManager,
    Lazy<IMetafieldMappingContext> metafieldMappingContext,
    ILogger<ProductVariantMetafieldDataProvider> logger)
    : BaseMetafieldDataProvider<ProductVariantMetafield>(viewContext, viewDataContext, primaryKeyManager, metafieldMappingContext)
{
    private readonly ILogger<ProductVariantMetafieldDataProvider> _logger = logger;

    protected override string ModelName => "ProductVariantMetafield";

    protected override string OwnerModelName => "ProductVariant";

    public override short Priority => 745;

    protected override ModelProvisionResult WithoutOwnerId(IChangeDetectionOperation operation, IReadOnlyList<ProductVariantMetafield> rows, short shopId)
    {
        // All is true for an empty list as well, so no rows gives the warning and Empty. Three
        // rows of which one is not a base row give NotReady.
        if (!rows.All(row => row.IsVariantBaseRow))
        {
            return ModelProvisionResult.NotReady(OwnerModelName);
        }

        _logger.LogWarning("Metafields of {PrimaryKey} in shop {ShopId} are not transferred: this is the base row of an article that has Auspraegungen, and Shopify holds no variant behind it. The metafields of its Auspraegungen are transferred by their own requests.", operation.PrimaryKey, shopId);
        return ModelProvisionResult.Empty();
    }
}
