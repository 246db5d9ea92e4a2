/*
 * Data access for assigning articles to catalogs within a tenant and shop: release lookup, copying
 * and listing assignments, reading Shopify IDs and variant prices, and keeping the push-state
 * record of which catalog and article pairs were sent.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context
{
    public interface IArticleCatalogContext
    {
        Task<short[]> GetReleasedShopIdsAsync(int mandant, string artikelnummer);

        /// <summary>
        /// Copies the catalog assignments of one article to another inside the same tenant and
        /// shop.
        /// </summary>
        Task CopyAssignmentsAsync(int mandant,
            short shopId,
            string sourceArtikelnummer,
            string targetArtikelnummer);

        Task<Model.IArticleCatalogAssignment[]> GetAssignmentsAsync(int mandant,
            short shopId);

        /// <summary>The product's Shopify GID, which may differ per shop.</summary>
        Task<string> GetProductShopifyIdAsync(int mandant, short shopId, string artikelnummer);
        Task<Sdk.Model.MarketVariantPrice[]> GetVariantPricesAsync(int mandant, short shopId, int catalogId,
            string artikelnummer, int sagePriceListId);

        Task<string[]> GetVariantShopifyIdsAsync(int mandant, short shopId, string artikelnummer);

        Task<string> GetSagePriceListCurrencyAsync(int mandant, int sagePriceListId);

        Task<Sdk.Model.CatalogArticleRef[]> GetPushStateAsync(int mandant, short shopId);

        /// <summary>
        /// Records a successful push (product↔Market assignment).
        /// </summary>
        Task AddPushStateAsync(int mandant, short shopId, int catalogId, string artikelnummer);

        /// <summary>
        /// Counterpart of AddPushStateAsync, keyed by the same tenant, shop, catalog and article
        /// number.
        /// </summary>
        Task RemovePushStateAsync(int mandant, short shopId, int catalogId, string artikelnummer);
    }
}
