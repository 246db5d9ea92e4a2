namespace VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Configuration;

/// <summary>
///     Read-only access to per-shop configuration used by the order status pipeline.
/// </summary>
public interface IOrderStatusOptions
{
    /// <summary>Whether payments should be refunded when an order is cancelled.</summary>
    Task<bool> GetCancelRefundAsync(short shopId, CancellationToken cancellationToken);

    /// <summary>Whether the customer should be notified when an order is cancelled.</summary>
    Task<bool> GetCancelNotifyCustomerAsync(short shopId, CancellationToken cancellationToken);
}
