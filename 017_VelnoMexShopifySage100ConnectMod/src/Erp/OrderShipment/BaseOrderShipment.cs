using System;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.OrderShipment;

public abstract class BaseOrderShipment
{
    /// <summary>
    /// Order identifier.
    /// </summary>
    public required string OrderId { get; init; }

    public short ShopId { get; init; }

    /// <summary>
    /// Order position identifier.
    /// </summary>
    public required string OrderPositionId { get; init; }

    /// <summary>
    /// Amount of shipped items.
    /// </summary>
    public int Quantity { get; init; }

    /// <summary>
    /// Tracking code of the shipment.
    /// </summary>
    public string? TrackingCode { get; init; }

    /// <summary>
    /// Timestamp of shipment.
    /// </summary>
    public DateTime ShipmentTime { get; init; }

    public string? DispatchTypeLabel { get; init; }

}
