namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context
{
    public interface ICatalogContext
    {
        /// <summary>The shop's catalogs.</summary>
        Task<Model.ICatalog[]> GetCatalogsAsync(int mandant, short shopId);

        /// <summary>True if the shop had no catalog fetch within <paramref name="maxAgeHours"/>.</summary>
        Task<bool> IsCatalogSyncDueAsync(int mandant, short shopId, int maxAgeHours);

        /// <summary>Tenant's Sage price lists mapped to their currency.</summary>
        Task<IReadOnlyDictionary<int, int>> GetSagePriceListMapAsync(int mandant);

        Task SaveCatalogShopifyIdAsync(int mandant, int catalogId, string shopifyCatalogId);
        Task SaveCatalogPublicationIdAsync(int mandant, int catalogId, string publicationId);
        Task SaveCatalogPriceListIdAsync(int mandant, int catalogId, string priceListId);
        Task SaveCatalogPushedHashAsync(int mandant, int catalogId, string pushedConfigHash);

        /// <summary>Stores the catalogs discovered in Shopify for the shop.</summary>
        Task<Sdk.Model.DiscoveryOutcome> UpsertDiscoveredCatalogsAsync(int mandant, short shopId,
            IReadOnlyCollection<Sdk.Model.DiscoveredCatalog> catalogs, CancellationToken cancellationToken);
    }
}
