using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Service.Contracts.Transfer
{
    // Provides transfer-related operations for handling change requests during data synchronization.
    internal interface IChangeRequestTransferHandler
    {
        Task<bool> SynchronizeChangeRequests_BatchAsync(IEnumerable<IConnectivityChangeRequest> changeRequests, CancellationToken cancellationToken);
    }
}
