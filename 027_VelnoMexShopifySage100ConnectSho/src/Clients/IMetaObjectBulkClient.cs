/*
 * Starts a bulk upsert of metaobjects, using input uploaded to the given file path.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;

public interface IMetaObjectBulkClient : IBaseClient
{
    Task<BulkOperationContainerDto> UpsertMetaObjectsAsync(string fileUploadPath, CancellationToken cancellationToken);
}
