/*
 * Reads catalogs and markets one page at a time. Each call takes a page size and an optional
 * after-cursor, and it returns one export page.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Catalog;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Market;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;

public interface ICatalogClient : IBaseClient
{
    Task<CatalogExportDto> GetCatalogsAsync(int catalogsPerPage, string? afterCursor, CancellationToken cancellationToken);

    Task<MarketExportDto> GetMarketsAsync(int marketsPerPage, string? afterCursor, CancellationToken cancellationToken);
}
