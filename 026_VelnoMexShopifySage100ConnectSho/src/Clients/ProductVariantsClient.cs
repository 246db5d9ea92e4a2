/*
 * Runs a Shopify GraphQL mutation that sets one variant's price, SKU and inventory tracking,
 * handing it and an uploaded file path to the inherited bulk-operation routine.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Validation;
using GraphQL.Client.Http;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Clients;

public class ProductVariantsClient : BaseBulkClient, IProductVariantsClient
{
    public ProductVariantsClient(GraphQLHttpClient client, GraphQLResponseValidator graphQlResponseValidator) : base(client, graphQlResponseValidator)
    {
    }

    public async Task<BulkOperationContainerDto> ProductVariantsBulkUpdateAsync(string fileUploadPath, CancellationToken cancellationToken)
    {

        // Variables marked with ! are required, so each variable set supplied needs productId,
        // variantId, price and tracked, while sku alone may be null; userErrors returns the
        // field-level failures Shopify reports.
        const string productVariantsBulkUpdateMutation = @"mutation (
      $productId: ID!
      $variantId: ID!
      $price: Money!
      $sku: String
      $tracked: Boolean!
  ) {
    productVariantsBulkUpdate(
    productId: $productId
    variants: [
      {
        id: $variantId
        price: $price
        inventoryItem: { sku: $sku, tracked: $tracked }
      }
    ]
  ) {
    productVariants {
      id
      title
      price
      inventoryItem {
        id
        sku
      }
    }
    userErrors {
      field
      message
    }
  }
}";

        // The mutation text, upload path and cancellation token go to the base class unchanged,
        // and its result is returned as is.
        return await DoBulkOperationAsync(productVariantsBulkUpdateMutation, fileUploadPath, cancellationToken);
    }


}
