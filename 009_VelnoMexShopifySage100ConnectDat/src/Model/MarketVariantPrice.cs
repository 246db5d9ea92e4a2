namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model
{
    /// <summary>
    /// The effective unit price for a single variant within a specific market.
    /// </summary>
    public record MarketVariantPrice(
        string VariantShopifyId,
        decimal? Price,
        decimal? CompareAtPrice,
        decimal? DiscountRate,
        CatalogPriceRowState State);
}
