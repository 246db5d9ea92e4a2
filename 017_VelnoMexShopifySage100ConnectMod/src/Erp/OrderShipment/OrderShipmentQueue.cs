/*
 * Maps a shipment-update queue row to table SC_Queue_OrderShipmentUpdates, adding an id, creation
 * time and processing state to the inherited shipment fields.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.OrderShipment;

[Table("SC_Queue_OrderShipmentUpdates")]
public class OrderShipmentQueue : BaseOrderShipment
{
    /// <summary>
    /// Unique identifier for the queue item.
    /// </summary>
    public Guid OrderShipmentUId { get; init; } = Guid.NewGuid();

    /// <summary>
    /// Set from local time, not UTC.
    /// </summary>
    public DateTime CreatedAt { get; init; } = DateTime.Now;

    public ConnectivityProcessingState ProcessingState { get; init; }
}
