/*
 * Client contract for locations. It fetches or creates a location from creation variables, and it
 * lists location details for a requested count.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Location;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;

public interface ILocationClient : IBaseClient
{
    Task<LocationAddPayload> GetOrCreateLocationAsync(LocationCreateVariables createVariables, CancellationToken cancellationToken);

    Task<ShopifyLocationDetails[]> GetLocationsAsync(
        int count,
        CancellationToken cancellationToken);
}
