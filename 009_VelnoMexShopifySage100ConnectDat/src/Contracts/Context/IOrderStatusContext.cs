/*
 * Reads order-status changes for five kinds of event: delivery, cancellation, partial
 * cancellation, return and credit. Each read is bounded by the same pair of change-tracking
 * versions and returns OrderStatusQueue rows.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.OrderStatus;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;

public interface IOrderStatusContext
{
   Task<OrderStatusQueue[]> GetDeliveryChangesAsync(long currentChangeTrackingVersion, long latestChangeTrackingVersion);
   Task<OrderStatusQueue[]> GetCancellationChangesAsync(long currentChangeTrackingVersion, long latestChangeTrackingVersion);
   Task<OrderStatusQueue[]> GetPartialCancellationChangesAsync(long currentChangeTrackingVersion, long latestChangeTrackingVersion);
   Task<OrderStatusQueue[]> GetReturnChangesAsync(long currentChangeTrackingVersion, long latestChangeTrackingVersion);
   Task<OrderStatusQueue[]> GetCreditChangesAsync(long currentChangeTrackingVersion, long latestChangeTrackingVersion);
}
