/*
 * Starts bulk metafield writes from input already uploaded to a file path. There are two entry
 * points, and both take the same path argument.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;

public interface IMetaFieldBulkClient : IBaseClient
{
    Task<BulkOperationContainerDto> SetMetaFieldsAsync(string fileUploadPath, CancellationToken cancellationToken);

    Task<BulkOperationContainerDto> SetMetaFieldBatchesAsync(string fileUploadPath, CancellationToken cancellationToken);
}
