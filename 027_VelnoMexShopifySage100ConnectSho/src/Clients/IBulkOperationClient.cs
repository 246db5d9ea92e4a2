/*
 * Client contract for the lifecycle of a bulk operation. It can start a query, or a mutation whose
 * variables sit at a staged upload path. It can then read the operation's state by id, read the
 * current operation of a given kind, or cancel it by id.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;

public interface IBulkOperationClient : IBaseClient
{
    Task<BulkQueryContainerDto> RunQueryAsync(string query, CancellationToken cancellationToken);
    Task<BulkOperationContainerDto> RunMutationAsync(string mutation, string stagedUploadPath, CancellationToken cancellationToken);
    Task<BulkStatusDto> GetStateAsync(string bulkId, CancellationToken cancellationToken);
    Task<BulkStatusDto> GetCurrentAsync(BulkOperationKind kind, CancellationToken cancellationToken);
    Task<BulkCancelContainerDto> CancelAsync(string bulkId, CancellationToken cancellationToken);
}
