/*
 * Upserts products as a bulk operation and reads further variant pages afterward.
 * UpsertProductAsync passes its productSet mutation and the upload path unchanged to
 * DoBulkOperationAsync, which it inherits from BaseBulkClient. Each product in the result carries
 * at most 250 variants plus pageInfo. GetVariantPageAsync then continues one product from its
 * endCursor, 250 variants at a time.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.ProductVariations;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Validation;
using GraphQL.Client.Http;
using System.Threading;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Clients
{
    public class ProductClient : BaseBulkClient, IProductClient
    {
        // Shopify allows "first" values that range between 0 and 250, so the child object lookup
        // requests pages of exactly this size and follows the cursor for anything beyond.
        private const int VariantPageSize = 250;

        public ProductClient(GraphQLHttpClient client, GraphQLResponseValidator graphQlResponseValidator) : base(client, graphQlResponseValidator)
        {
        }

        public async Task<BulkOperationContainerDto> UpsertProductAsync(string variablesUploadPath, CancellationToken cancellationToken)
        {
            // The commas after id and sku are insignificant in GraphQL. The doubled quotes in the
            // verbatim string become single quotes inside a # comment, so they never reach the
            // query syntax.
            var query = @"mutation SyncProductFromErp($input: ProductSetInput!) {
  productSet(input: $input) {
    productSetOperation {
      id
      status
    }
    product {
      id,
      # 250 is the maximum Shopify allows on a connection (""first cannot exceed 250"").
      # A product may hold more variants, so pageInfo travels along: it is what tells the
      # child object providers to read the remainder via GetVariantPageAsync instead of
      # leaving those variants without a key mapping.
      variants(first:250) {
        nodes {
          id,
          sku,
          inventoryItem {
            id,
            sku
          }
        }
        pageInfo {
          hasNextPage
          endCursor
        }
      }
    }
    userErrors {
      field
      message
    }
  }
}";

            return await DoBulkOperationAsync(query, variablesUploadPath, cancellationToken);
        }


        /// <summary>
        /// Returns the variant id, sku and inventory item id, but not the inventory item sku that
        /// the upsert query also asks for. For a product with 520 variants, the upsert returns 250
        /// with hasNextPage true. A call with its endCursor returns 250 more, and the next call
        /// returns the final 20 with hasNextPage false.
        /// </summary>
        public async Task<ProductVariantPageDto> GetVariantPageAsync(string productId, string afterCursor, CancellationToken cancellationToken)
        {
            var query = @"query ProductVariantPage($id: ID!, $first: Int!, $after: String) {
  product(id: $id) {
    variants(first: $first, after: $after) {
      nodes {
        id
        sku
        inventoryItem {
          id
        }
      }
      pageInfo {
        hasNextPage
        endCursor
      }
    }
  }
}";

            var variables = new Dictionary<string, object?>
            {
                ["id"] = productId,
                ["first"] = VariantPageSize,
                ["after"] = afterCursor
            };

            return await SendQueryAsync<ProductVariantPageDto>(query, variables, cancellationToken);
        }
    }
}
