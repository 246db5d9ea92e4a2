/*
 * Describes one shipment of an order position: the shop, quantity, shipment time, optional
 * tracking code and optional dispatch type label.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;

public interface IBaseOrderShipment
{
    string OrderId { get; init; }
    short ShopId { get; init; }
    string OrderPositionId { get; init; }
    int Quantity { get; init; }
    string? TrackingCode { get; init; }
    DateTime ShipmentTime { get; init; }
    string? DispatchTypeLabel { get; init; }
}
