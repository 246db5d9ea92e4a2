using System;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.OrderStatus;

/// <summary>
/// Local queue row mirroring the fields needed for an outbound order-status push.
/// </summary>
[System.ComponentModel.DataAnnotations.Schema.Table("SC_Queue_OrderStatusUpdates")]
public class OrderStatusQueue
{
    public Guid OrderStatusUId { get; init; } = Guid.NewGuid();
    public short ShopId { get; init; }
    public required string OrderId { get; init; }
    public OrderStatusType StatusType { get; init; }

    // line-item scope (nullable for order-level statuses)
    public string? OrderPositionId { get; init; }
    public int? Quantity { get; init; }

    // cancellation / credit context
    public decimal? RefundAmount { get; init; }

    // tracking / fulfillment context
    public string? DeliveryDocId { get; init; }
    public string? TrackingCompany { get; init; }
    public string? TrackingCode { get; init; }
    public string? TrackingUrl { get; init; }
    public string? Reason { get; init; }

    public ConnectivityProcessingState ProcessingState { get; init; }
    public int Attempts { get; init; } = 0;
    public DateTime? LastAttemptAt { get; init; }
    public DateTime CreatedAt { get; init; } = DateTime.Now;
}
