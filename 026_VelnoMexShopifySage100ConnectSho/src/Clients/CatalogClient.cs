/*
 * Reads catalogs and markets one page at a time through GraphQL cursor pagination. Each public
 * method sets "first" to the requested page size and adds "after" only for a non-blank cursor. It
 * then returns the DTO holding edges and pageInfo, whose endCursor is the value to pass back as
 * afterCursor for the next page.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Catalog;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Market;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Validation;
using GraphQL.Client.Abstractions;
using GraphQL.Client.Http;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Clients;

public class CatalogClient : BaseClient, ICatalogClient
{
    public CatalogClient(GraphQLHttpClient client, GraphQLResponseValidator graphQlResponseValidator) : base(client, graphQlResponseValidator)
    {
    }

    public async Task<CatalogExportDto> GetCatalogsAsync(int catalogsPerPage, string? afterCursor, CancellationToken cancellationToken)
    {
        var query = GetCatalogsQuery();
        var variables = new Dictionary<string, object> { ["first"] = catalogsPerPage };
        // A null, empty or whitespace cursor leaves "after" out, and because $after is nullable in
        // the query, this fetches the first page.
        if (!string.IsNullOrWhiteSpace(afterCursor))
        {
            variables["after"] = afterCursor;
        }

        return await SendQueryAsync<CatalogExportDto>(query, variables, cancellationToken);
    }

    public async Task<MarketExportDto> GetMarketsAsync(int marketsPerPage, string? afterCursor, CancellationToken cancellationToken)
    {
        var query = GetMarketsQuery();
        var variables = new Dictionary<string, object> { ["first"] = marketsPerPage };
        if (!string.IsNullOrWhiteSpace(afterCursor))
        {
            variables["after"] = afterCursor;
        }

        return await SendQueryAsync<MarketExportDto>(query, variables, cancellationToken);
    }

    private string GetCatalogsQuery()
    {
        // The type: MARKET argument limits results to market catalogs. The inline fragment on
        // MarketCatalog returns at most 5 markets per catalog, so any further markets are absent
        // from the result.
        return @"
query CatalogsForErp($first: Int!, $after: String) {
  catalogs(first: $first, after: $after, type: MARKET) {
    edges {
      node {
        id
        title
        status
        priceList {
          id
          currency
        }
        publication {
          id
        }
        ... on MarketCatalog {
          markets(first: 5) {
            nodes {
              id
              name
            }
          }
        }
      }
    }
    pageInfo {
      hasNextPage
      endCursor
    }
  }
}";
    }

    private string GetMarketsQuery()
    {
        // Returns each market's id, name, handle and status together with the paging cursor.
        return @"
query MarketsForErp($first: Int!, $after: String) {
  markets(first: $first, after: $after) {
    edges {
      node {
        id
        name
        handle
        status
      }
    }
    pageInfo {
      hasNextPage
      endCursor
    }
  }
}";
    }
}
