using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.OrderStatus;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;

public interface IOrderStatusQueueContext
{
    Task WriteQueueAsync(OrderStatusQueue[] latestChanges);
    Task<OrderStatusQueue[]> GetByShopIdAsync(short shopId);

    /// <summary>
    /// Removes a row off the order-status queue once it has been delivered (the Shopify
    /// action ran, or was reconciled as already done).
    /// </summary>
    Task DeleteAsync(OrderStatusQueue orderStatusQueue, CancellationToken cancellationToken);

    /// <summary>
    /// Records a failed delivery attempt.
    /// </summary>
    Task RecordAttemptAsync(OrderStatusQueue orderStatusQueue, CancellationToken cancellationToken);
}
