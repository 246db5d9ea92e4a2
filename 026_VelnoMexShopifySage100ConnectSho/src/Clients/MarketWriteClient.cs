/*
 * Creates and updates markets whose condition is a set of countries. Creation sends the full
 * country list. Update first reads the market's current regions, then sends only the regions to
 * add and the region ids to delete, next to name, handle and enabled. An update therefore makes
 * two calls, the regions query and then the mutation, and both use the same market id.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer.Models;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Market;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Validation;
using GraphQL.Client.Http;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Clients;

public class MarketWriteClient : BaseClient, IMarketWriteClient
{
    public MarketWriteClient(GraphQLHttpClient client, GraphQLResponseValidator graphQlResponseValidator)
        : base(client, graphQlResponseValidator)
    {
    }

    public async Task<MarketCreateDto> CreateMarketAsync(
        string name,
        string handle,
        IReadOnlyCollection<string> countryCodes,
        bool enabled,
        CancellationToken cancellationToken)
    {
        const string query = """
                             mutation MarketCreate($input: MarketCreateInput!) {
                               marketCreate(input: $input) {
                                 market {
                                   id
                                   handle
                                   status
                                 }
                                 userErrors {
                                   field
                                   message
                                 }
                               }
                             }
                             """;

        // The whole country list becomes the regions condition, so duplicate codes pass through as
        // given.
        var variables = new { input = BuildMarketInput(name, handle, countryCodes, enabled) };
        return await SendMutationAsync<MarketCreateDto>(query, variables, cancellationToken);
    }

    public async Task<MarketUpdateDto> UpdateMarketAsync(
        string shopifyMarketId,
        string name,
        string handle,
        IReadOnlyCollection<string> countryCodes,
        bool enabled,
        CancellationToken cancellationToken)
    {
        const string query = """
                             mutation MarketUpdate($id: ID!, $input: MarketUpdateInput!) {
                               marketUpdate(id: $id, input: $input) {
                                 market {
                                   id
                                   handle
                                   status
                                 }
                                 userErrors {
                                   field
                                   message
                                 }
                               }
                             }
                             """;

        // shopifyMarketId serves both as the mutation's id and, inside BuildUpdateInputAsync, as
        // the id for reading the current regions.
        var variables = new
        {
            id = shopifyMarketId,
            input = await BuildUpdateInputAsync(
                shopifyMarketId,
                name,
                handle,
                countryCodes,
                enabled,
                cancellationToken)
        };
        return await SendMutationAsync<MarketUpdateDto>(query, variables, cancellationToken);
    }

    /// <summary>
    /// For example, ["US","CA"] becomes regions [{countryCode:"US"},{countryCode:"CA"}].
    /// </summary>
    private static object BuildMarketInput(
        string name,
        string handle,
        IReadOnlyCollection<string> countryCodes,
        bool enabled)
    {
        return new
        {
            name,
            handle,
            enabled,
            conditions = new
            {
                regionsCondition = new
                {
                    regions = countryCodes.Select(countryCode => new { countryCode }).ToArray()
                }
            }
        };
    }

    /// <summary>
    /// Works out the region changes between the market's current countries and the wanted ones. For
    /// example, current US (r1) and CA (r2) against wanted ["us","MX"] gives toCreate ["MX"] and
    /// toDelete ["r2"], which takes the final branch.
    /// </summary>
    private async Task<object> BuildUpdateInputAsync(
        string shopifyMarketId,
        string name,
        string handle,
        IReadOnlyCollection<string> countryCodes,
        bool enabled,
        CancellationToken cancellationToken)
    {
        var current = await ReadRegionsAsync(shopifyMarketId, cancellationToken);

        // The set ignores case, so "us" keeps an existing "US" region.
        var wanted = countryCodes.ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Distinct ignoring case drops repeats such as "MX","mx" and keeps the first spelling.
        var toCreate = countryCodes
            .Where(countryCode => !current.Any(region => Matches(region, countryCode)))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
        // Regions without a code, meaning nodes that are not country regions under the query's
        // fragment, are never deleted. Regions with blank ids are dropped as well.
        var toDelete = current
            .Where(region => !string.IsNullOrWhiteSpace(region.Code) && !wanted.Contains(region.Code))
            .Select(region => region.Id)
            .Where(id => !string.IsNullOrWhiteSpace(id))
            .ToArray();

        // When nothing changes, conditions is left out entirely, so the regions stay untouched
        // while name, handle and enabled are still sent.
        if (toCreate.Length == 0 && toDelete.Length == 0)
        {
            return new
            {
                name,
                handle,
                enabled
            };
        }

        // Each branch leaves out an empty add or delete part rather than sending an empty list.
        if (toDelete.Length == 0)
        {
            return new
            {
                name,
                handle,
                enabled,
                conditions = new
                {
                    conditionsToAdd = BuildRegionsCondition(toCreate)
                }
            };
        }

        if (toCreate.Length == 0)
        {
            return new
            {
                name,
                handle,
                enabled,
                conditions = new
                {
                    conditionsToDelete = new
                    {
                        regionsCondition = new
                        {
                            regionIds = toDelete
                        }
                    }
                }
            };
        }

        return new
        {
            name,
            handle,
            enabled,
            conditions = new
            {
                conditionsToAdd = BuildRegionsCondition(toCreate),
                conditionsToDelete = new
                {
                    regionsCondition = new
                    {
                        regionIds = toDelete
                    }
                }
            }
        };
    }

    /// <summary>
    /// Only the first 250 regions are read, and there is no paging.
    /// </summary>
    private async Task<IReadOnlyCollection<MarketRegionNode>> ReadRegionsAsync(
        string shopifyMarketId,
        CancellationToken cancellationToken)
    {
        const string query = """
                             query MarketRegions($id: ID!) {
                               market(id: $id) {
                                 regions(first: 250) {
                                   nodes {
                                     id
                                     ... on MarketRegionCountry {
                                       code
                                     }
                                   }
                                 }
                               }
                             }
                             """;

        var response = await SendQueryAsync<MarketRegionsDto>(query, new { id = shopifyMarketId }, cancellationToken);
        // A null anywhere yields an empty list, which makes every wanted code a creation and
        // nothing a deletion.
        return response?.Market?.Regions?.Nodes ?? [];
    }

    /// <summary>
    /// A region with a null Code matches only a null countryCode.
    /// </summary>
    private static bool Matches(MarketRegionNode region, string countryCode)
    {
        return string.Equals(region.Code, countryCode, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Produces the same regionsCondition shape that BuildMarketInput nests under conditions.
    /// </summary>
    private static object BuildRegionsCondition(IReadOnlyCollection<string> countryCodes)
    {
        return new
        {
            regionsCondition = new
            {
                regions = countryCodes.Select(countryCode => new { countryCode }).ToArray()
            }
        };
    }
}
