/*
 * Creates and updates catalogs. Create takes a title, a status and a market id, and update takes
 * the same values plus the Shopify id of the catalog to change.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Catalog;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;

public interface ICatalogWriteClient : IBaseClient
{
    Task<CatalogCreateDto> CreateCatalogAsync(string title, string status, string marketId, CancellationToken cancellationToken);

    Task<CatalogUpdateDto> UpdateCatalogAsync(
        string shopifyCatalogId,
        string title,
        string status,
        string marketId,
        CancellationToken cancellationToken);
}
