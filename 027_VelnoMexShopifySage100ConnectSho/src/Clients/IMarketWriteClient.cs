/*
 * Creates and updates markets. Both calls take a name, a handle, a collection of country codes and
 * an enabled flag. Update also takes the Shopify id of the market to change.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Market;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;

public interface IMarketWriteClient : IBaseClient
{
    Task<MarketCreateDto> CreateMarketAsync(
        string name,
        string handle,
        IReadOnlyCollection<string> countryCodes,
        bool enabled,
        CancellationToken cancellationToken);

    Task<MarketUpdateDto> UpdateMarketAsync(
        string shopifyMarketId,
        string name,
        string handle,
        IReadOnlyCollection<string> countryCodes,
        bool enabled,
        CancellationToken cancellationToken);
}
