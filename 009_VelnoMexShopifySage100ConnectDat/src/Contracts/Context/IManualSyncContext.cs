/*
 * Declares the data operations behind manual sync. It reads targets, shops, key definitions and
 * the order-status backlog, and it queues whole-model, single-record or order-status reruns. Each
 * rerun request returns a ManualSyncResult.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.ManualSync;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;

public interface IManualSyncContext
{
    Task<IReadOnlyList<ManualSyncTargetRow>> GetTargetsAsync(CancellationToken cancellationToken);

    Task<ManualSyncResult> RequestModelRunAsync(
        string modelName,
        ManualRunKind kind,
        string requestedBy,
        CancellationToken cancellationToken);

    Task<IReadOnlyList<ManualSyncShopRow>> GetShopsAsync(CancellationToken cancellationToken);

    Task<IReadOnlyList<ManualSyncModelKeyInfo>> GetKeyDefinitionsAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Unlike the model-level request, this one takes all of its parameters in one
    /// ManualRecordRequest object.
    /// </summary>
    Task<ManualSyncResult> RequestRecordRunAsync(ManualRecordRequest request, CancellationToken cancellationToken);

    Task<IReadOnlyList<OrderStatusBacklogRow>> GetOrderStatusBacklogAsync(CancellationToken cancellationToken);

    Task<ManualSyncResult> RequeueOrderStatusAsync(OrderStatusKind kind, CancellationToken cancellationToken);
}
