/*
 * Adds locations to the store and lists existing ones, using SendMutationAsync and SendQueryAsync
 * from the base class.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Location;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Validation;
using GraphQL;
using GraphQL.Client.Http;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Clients;

public class LocationClient
    : BaseClient,
        ILocationClient
{
    public LocationClient(
        GraphQLHttpClient client,
        GraphQLResponseValidator graphQlResponseValidator
    ) : base(
        client,
        graphQlResponseValidator)
    {
    }

    /// <summary>
    /// Despite its name, this method sends only the locationAdd mutation and does no lookup first.
    /// Errors surface from the send or through the payload's userErrors.
    /// </summary>
    public async Task<LocationAddPayload> GetOrCreateLocationAsync(
        LocationCreateVariables createVariables,
        CancellationToken cancellationToken)
    {
        var httpClient = GetGraphQlHttpClient();

        try
        {
            // Because this is an interpolated verbatim string, every GraphQL brace is doubled. It
            // has no placeholders.
            var createLocationMutation = $@"
            mutation CreateNewLocation($input: LocationAddInput!) {{
              locationAdd(input: $input) {{
                location {{
                  id
                  name
                  isActive
                }}
                userErrors {{
                  field
                  message
                }}
              }}
            }}";

            var createResponse = await SendMutationAsync<LocationCreateDto>(createLocationMutation,
                new { input = createVariables }, cancellationToken);

            return createResponse.LocationAdd;
        }
        finally
        {
            httpClient?.Dispose();
        }
    }

    /// <summary>
    /// count becomes the first argument, so at most that many locations come back in a single page.
    /// </summary>
    public async Task<ShopifyLocationDetails[]> GetLocationsAsync(
        int count,
        CancellationToken cancellationToken)
    {
        var query = @"
            query GetShopifyLocations($first: Int!) {
              locations(first: $first) {
                edges {
                  node {
                    id
                    name
                    isActive
                    address {
                      city
                      countryCode
                    }
                  }
                }
              }
            }";

        var variables = new { first = count };

        var response = await SendQueryAsync<LocationQueryDto>(query, variables, cancellationToken);

        // Unwraps each edge to its node. If locations or edges is missing, the result is null
        // despite the `!`.
        return response.Locations?.Edges?.Select(x => x.Node)?.ToArray()!;
    }
}
