/*
 * Contract for reading order shipment changes between two change-tracking versions, returned as
 * queue records.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.OrderShipment;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
public interface IOrderShipmentContext
{
    Task<OrderShipmentQueue[]> GetLatestChangesAsync(long currentChangeTrackingVersion, long latestChangeTrackingVersion);
}
