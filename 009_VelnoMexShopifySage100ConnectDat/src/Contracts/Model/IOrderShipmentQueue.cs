/*
 * Queued order shipment: the base shipment fields plus an init-only unique id.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.OrderShipment;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;
public interface IOrderShipmentQueue:IBaseOrderShipment
{
    Guid OrderShipmentUId { get; init; }
}
