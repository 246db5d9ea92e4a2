/*
 * Starts a bulk update of inventory items, using input that has already been uploaded to the given
 * file path.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;

public interface IInventoryClient : IBaseClient
{
    Task<BulkOperationContainerDto> BulkUpdateInventoryItemsAsync(string fileUploadPath, CancellationToken cancellationToken = default);
}
