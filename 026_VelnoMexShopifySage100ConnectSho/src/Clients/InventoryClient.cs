/*
 * Starts a bulk mutation that sets the "available" quantity of inventory items at locations. Each
 * line of the uploaded JSONL file supplies one item's variables, and DoBulkOperationAsync from the
 * base class runs the mutation once per line.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Validation;
using GraphQL.Client.Http;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Clients;

public class InventoryClient : BaseBulkClient, IInventoryClient
{
    public InventoryClient(GraphQLHttpClient client,
        GraphQLResponseValidator graphQlResponseValidator) : base(client, graphQlResponseValidator)
    {
    }

    /// <summary>
    /// fileUploadPath points to an uploaded file in which every line must hold inventoryItemId,
    /// locationId and quantity, matching the three declared variables.
    /// </summary>
    public async Task<BulkOperationContainerDto> BulkUpdateInventoryItemsAsync(
        string fileUploadPath,
        CancellationToken cancellationToken)
    {
        // Each run sets an absolute quantity with reason "correction" and a fixed reference URI.
        // changeFromQuantity is passed as null instead of an expected prior quantity.
        const string query = """
                             mutation UpdateSingleVariantPriceSkuAndStock(
                               $inventoryItemId: ID!
                               $locationId: ID!
                               $quantity: Int!
                             ) {
                               inventorySetQuantities(
                                 input: {
                                   name: "available"
                                   reason: "correction"
                                   referenceDocumentUri: "integration://product-sync"
                                   quantities: [
                                     {
                                       inventoryItemId: $inventoryItemId
                                       locationId: $locationId
                                       quantity: $quantity
                                       changeFromQuantity:null
                                     }
                                   ]
                             	}
                             	) {
                             	inventoryAdjustmentGroup {
                                   reason
                                   referenceDocumentUri
                                   changes {
                                     name
                                     delta
                                     quantityAfterChange
                                   }
                                 }
                                 userErrors {
                                   code
                                   field
                                   message
                                 }
                               }
                             }
                             """;

        return await DoBulkOperationAsync(query, fileUploadPath, cancellationToken);
    }
}
