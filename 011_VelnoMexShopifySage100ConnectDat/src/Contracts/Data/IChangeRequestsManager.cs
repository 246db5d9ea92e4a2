/*
 * Contract for the queue of change requests: reading pending or all requests, building one from a
 * transfer error, deleting one by guid, and counting and running a transfer of all records of a
 * model for one shop under the given approvals.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;

namespace VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Contracts.Data;

public interface IChangeRequestsManager
{
    Task<IConnectivityChangeRequest[]> GetPendingChangeRequestObjectsAsync(int limit);

    Task<IConnectivityChangeRequest[]> GetChangeRequestObjectsAsync();

    ChangeRequestObject CreateChangeRequestObject(DataTransferError transferError);

    Task DeleteChangeRequestObjectAsync(Guid guid);

    Task<int> GetTransferAllCountAsync(string modelName, short shopId, IShopObjectApprovalMapping[] approvals);

    /// <summary>
    /// Unlike the other members, this one takes its own database context, so the caller chooses
    /// where it runs.
    /// </summary>
    Task<int> TransferAllAsync(IDatabaseContext databaseContext, string modelName, short shopId, IShopObjectApprovalMapping[] approvals, int processingPriority);
}
