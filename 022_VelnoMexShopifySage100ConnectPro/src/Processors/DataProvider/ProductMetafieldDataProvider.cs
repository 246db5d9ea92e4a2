/*
 * Supplies product metafields through BaseMetafieldDataProvider, with Product as the owner; the
 * only thing specific to this provider is how the owner key is built.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Metafield;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataProvider;

internal class ProductMetafieldDataProvider(IViewContext viewContext,
    IViewDataContext viewDataContext,
    IPrimaryKeyManager primaryKeyManager,
    Lazy<IMetafieldMappingContext> metafieldMappingContext)
    : BaseMetafieldDataProvider<ProductMetafield>(viewContext, viewDataContext, primaryKeyManager, metafieldMappingContext)
{
    private const string VariationColumn = "AuspraegungId";

    protected override string ModelName => "ProductMetafield";

    protected override string OwnerModelName => "Product";

    public override short Priority => 740;

    /// <summary>
    /// The request key is passed through Without with the AuspraegungId column before it serves as
    /// the Product owner key.
    /// </summary>
    protected override ErpPrimaryKey BuildOwnerKey(ErpPrimaryKey requestKey)
    {
        return requestKey.Without(VariationColumn);
    }
}
