/*
 * Contract for a queue of order shipment records: write a batch, read by shop id, and delete
 * single entries with cancellation.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.OrderShipment;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
public interface IOrderShipmentQueueContext
{
    Task WriteQueueAsync(OrderShipmentQueue[] latestChanges);
    Task<OrderShipmentQueue[]> GetByShopIdAsync(short shopId);
    Task DeleteAsync(OrderShipmentQueue orderShipmentQueue, CancellationToken cancellationToken);
}
