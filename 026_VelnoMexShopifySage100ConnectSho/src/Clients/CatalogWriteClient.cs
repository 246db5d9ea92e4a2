/*
 * Creates and updates catalogs through GraphQL mutations that send a title, a status and a market
 * context. Both methods build the same input shape, and the update also passes the catalog id. The
 * returned DTOs carry the catalog's id, title and status plus any userErrors.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Catalog;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Validation;
using GraphQL.Client.Http;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Clients;

public class CatalogWriteClient : BaseClient, ICatalogWriteClient
{
    public CatalogWriteClient(GraphQLHttpClient client, GraphQLResponseValidator graphQlResponseValidator)
        : base(client, graphQlResponseValidator)
    {
    }

    public async Task<CatalogCreateDto> CreateCatalogAsync(string title, string status, string? marketId, CancellationToken cancellationToken)
    {
        // A null marketId becomes an empty marketIds array, so the context is still sent but lists
        // no market. For example, marketId "M1" gives marketIds ["M1"].
        var marketIds = marketId is null ? Array.Empty<string>() : new[] { marketId };
        var variables = new
        {
            input = new
            {
                title,
                status,
                context = new { marketIds }
            }
        };

        const string query = @"mutation CatalogCreate($input: CatalogCreateInput!) {
  catalogCreate(input: $input) {
    catalog {
      id
      title
      status
    }
    userErrors {
      field
      message
    }
  }
}";
        return await SendMutationAsync<CatalogCreateDto>(query, variables, cancellationToken);
    }

    public async Task<CatalogUpdateDto> UpdateCatalogAsync(string shopifyCatalogId, string title, string status, string? marketId, CancellationToken cancellationToken)
    {
        // Uses the same market rule as creation, so passing null sends an empty marketIds list in
        // the update context.
        var marketIds = marketId is null ? Array.Empty<string>() : new[] { marketId };
        // id sits beside input because the mutation declares $id and $input as separate variables.
        var variables = new
        {
            id = shopifyCatalogId,
            input = new
            {
                title,
                status,
                context = new { marketIds }
            }
        };

        const string query = @"mutation CatalogUpdate($id: ID!, $input: CatalogUpdateInput!) {
  catalogUpdate(id: $id, input: $input) {
    catalog {
      id
      title
      status
    }
    userErrors {
      field
      message
    }
  }
}";
        return await SendMutationAsync<CatalogUpdateDto>(query, variables, cancellationToken);
    }
}
