/*
 * Starts Shopify bulk operations that update product variants, handing one fixed mutation and an
 * uploaded file's path to the inherited bulk helper.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Models;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Validation;
using GraphQL.Client.Http;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Clients;

public class ProductVariantClient(GraphQLHttpClient client, GraphQLResponseValidator graphQlResponseValidator) : BaseBulkClient(client, graphQlResponseValidator), IProductVariantClient
{
/// <summary>
/// Each call updates exactly one variant of one product from scalar variables, so every line of the
/// bulk file must supply productId, variantId, price and taxable, the non-null ones.
/// </summary>
public const string ProductVariantsBulkUpdateMutation = @"mutation (
      $productId: ID!
      $variantId: ID!
      $price: Money!
      $compareAtPrice: Money
      $barcode: String
      $taxable: Boolean!
      $inventoryPolicy: ProductVariantInventoryPolicy
      $inventoryItem: InventoryItemInput
      $unitPriceMeasurement: UnitPriceMeasurementInput
      $showUnitPrice: Boolean
  ) {
    productVariantsBulkUpdate(
    productId: $productId
    variants: [
      {
        id: $variantId
        price: $price
        compareAtPrice: $compareAtPrice
        barcode: $barcode
        taxable: $taxable
        inventoryPolicy: $inventoryPolicy
        inventoryItem: $inventoryItem
        unitPriceMeasurement: $unitPriceMeasurement
        showUnitPrice: $showUnitPrice
      }
    ]
  ) {
    productVariants {
      id
      title
      price
      compareAtPrice
      barcode
      inventoryItem {
        id
        sku
        countryCodeOfOrigin
      }
    }
    userErrors {
      field
      message
    }
  }
}";

    public async Task<BulkOperationContainerDto?> ProductVariantsBulkUpdateAsync(string fileUploadPath, CancellationToken cancellationToken)
    {
        // Returns whatever the bulk helper yields for the started operation; no work is done here
        // beyond passing the path.
        return await DoBulkOperationAsync(ProductVariantsBulkUpdateMutation, fileUploadPath, cancellationToken);
    }
}
