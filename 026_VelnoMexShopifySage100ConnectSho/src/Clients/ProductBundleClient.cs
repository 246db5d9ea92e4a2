/*
 * Drives bundle products through GraphQL. Creating or updating a bundle only returns an operation
 * ID and status, and GetProductOperationAsync is then queried with that ID to read the resulting
 * product, its first variant and inventory item. Before a bundle is built,
 * GetComponentOptionsAsync reads the options and the first 250 variants of several component
 * products in one nodes query. For any component whose pageInfo reports more,
 * GetComponentVariantPageAsync is called repeatedly with the last endCursor.
 * UpdateBundleProductAsync sends a plain product update built by
 * BundleProductUpdate.ToProductInput, separate from the bundle operation itself.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bundles;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Products;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Validation;
using GraphQL.Client.Http;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Clients
{
    public class ProductBundleClient : BaseClient, IProductBundleClient
    {
        // Shopify caps a connection at 250. A bundle component Produkt may carry more
        // Auspraegungen than that, so its remaining pages are read via Cursor - without them
        // the bundle transfer could never find the quantity-1 variant behind its SKU.
        private const int ComponentVariantPageSize = 250;

        public ProductBundleClient(GraphQLHttpClient client, GraphQLResponseValidator graphQlResponseValidator) : base(client, graphQlResponseValidator)
        {
        }

        public async Task<ProductBundleCreateContainerDto> CreateBundleAsync(ProductBundleCreateInput input, CancellationToken cancellationToken)
        {
            var query = @"mutation SyncBundleFromErp($input: ProductBundleCreateInput!) {
  productBundleCreate(input: $input) {
    productBundleOperation {
      id
      status
    }
    userErrors {
      field
      message
    }
  }
}";

            // The input object is passed unchanged as the single $input variable, so its
            // serialized shape must match the schema's ProductBundleCreateInput.
            var variables = new
            {
                input
            };

            return await SendMutationAsync<ProductBundleCreateContainerDto>(query, variables, cancellationToken);
        }

        public async Task<ProductBundleUpdateContainerDto> UpdateBundleAsync(ProductBundleUpdateInput input, CancellationToken cancellationToken)
        {
            var query = @"mutation UpdateBundleFromErp($input: ProductBundleUpdateInput!) {
  productBundleUpdate(input: $input) {
    productBundleOperation {
      id
      status
    }
    userErrors {
      field
      message
    }
  }
}";

            var variables = new
            {
                input
            };

            return await SendMutationAsync<ProductBundleUpdateContainerDto>(query, variables, cancellationToken);
        }

        /// <summary>
        /// The status field is requested on any operation type. The id, product and userErrors
        /// fields come only through the ProductBundleOperation fragment, so for any other operation
        /// type only status is filled. The product's variants are limited to the first one.
        /// </summary>
        public async Task<ProductOperationContainerDto> GetProductOperationAsync(string operationId, CancellationToken cancellationToken)
        {
            var query = @"query BundleOperationStatus($id: ID!) {
  productOperation(id: $id) {
    status
    ... on ProductBundleOperation {
      id
      product {
        id
        variants(first: 1) {
          nodes {
            id
            sku
            inventoryItem {
              id
            }
          }
        }
      }
      userErrors {
        field
        message
      }
    }
  }
}";

            var variables = new
            {
                id = operationId
            };

            return await SendQueryAsync<ProductOperationContainerDto>(query, variables, cancellationToken);
        }


        /// <summary>
        /// All product IDs go into one request. Nodes that are not products match no fragment and
        /// bring back no fields. Each product's variants stop at 250, and its pageInfo tells the
        /// caller whether GetComponentVariantPageAsync must continue.
        /// </summary>
        public async Task<ComponentProductOptionsContainerDto> GetComponentOptionsAsync(IReadOnlyCollection<string> productIds, CancellationToken cancellationToken)
        {
            var query = @"query BundleComponentOptions($ids: [ID!]!) {
  nodes(ids: $ids) {
    ... on Product {
      id
      options {
        id
        name
      }
      # 250 is Shopify's maximum on a connection. A component with more Auspraegungen needs
      # the remaining pages via GetComponentVariantPageAsync - without them the bundle
      # transfer cannot resolve its variant by SKU.
      variants(first: 250) {
        nodes {
          sku
          selectedOptions {
            name
            value
          }
        }
        pageInfo {
          hasNextPage
          endCursor
        }
      }
    }
  }
}";

            var variables = new
            {
                ids = productIds
            };

            return await SendQueryAsync<ComponentProductOptionsContainerDto>(query, variables, cancellationToken);
        }


        /// <summary>
        /// A null afterCursor makes $after null and starts from the first variant, which is why the
        /// variables allow null values. The caller feeds each endCursor back in while hasNextPage
        /// is true. For a component with 600 variants: 250 come from the options query, then one
        /// call returns 250 more and a second returns the last 100 with hasNextPage false.
        /// </summary>
        public async Task<ComponentVariantPageDto> GetComponentVariantPageAsync(string productId, string afterCursor, CancellationToken cancellationToken)
        {
            var query = @"query ComponentVariantPage($id: ID!, $first: Int!, $after: String) {
  product(id: $id) {
    variants(first: $first, after: $after) {
      nodes {
        sku
        selectedOptions {
          name
          value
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
                ["first"] = ComponentVariantPageSize,
                ["after"] = afterCursor
            };

            return await SendQueryAsync<ComponentVariantPageDto>(query, variables, cancellationToken);
        }


        /// <summary>
        /// Only the product id and status are read back. Problems in the update arrive as
        /// userErrors in the returned DTO.
        /// </summary>
        public async Task<ProductUpdateContainerDto> UpdateBundleProductAsync(BundleProductUpdate update, CancellationToken cancellationToken)
        {
            var query = @"mutation UpdateBundleProduct($product: ProductUpdateInput!) {
  productUpdate(product: $product) {
    product {
      id
      status
    }
    userErrors {
      field
      message
    }
  }
}";

            var variables = new
            {
                product = update.ToProductInput()
            };

            return await SendMutationAsync<ProductUpdateContainerDto>(query, variables, cancellationToken);
        }
    }
}
