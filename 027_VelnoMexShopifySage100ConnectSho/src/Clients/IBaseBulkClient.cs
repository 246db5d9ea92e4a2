/*
 * Base client contract that adds reading a bulk operation's status by its id and also requires
 * disposal.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;

public interface IBaseBulkClient : IBaseClient, IDisposable
{
    Task<BulkStatusDto> GetBulkStatusByIdAsync(string bulkId, CancellationToken cancellationToken = default);
}
