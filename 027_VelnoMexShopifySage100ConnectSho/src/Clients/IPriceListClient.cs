/*
 * Client contract for price lists. It creates a list for a catalog in a given currency, then adds
 * fixed prices to it or removes them. Removal needs only the variant ids, not the prices.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.PriceList;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;

public interface IPriceListClient : IBaseClient
{
    Task<PriceListFixedPricesAddDto> AddFixedPricesAsync(
        string priceListId,
        IReadOnlyCollection<PriceListFixedPriceInput> prices,
        CancellationToken cancellationToken);

    Task<PriceListFixedPricesDeleteDto> RemoveFixedPricesAsync(
        string priceListId,
        IReadOnlyCollection<string> variantIds,
        CancellationToken cancellationToken);

    Task<PriceListCreateDto> CreateAsync(string name, string currency, string catalogId, CancellationToken cancellationToken);
}
