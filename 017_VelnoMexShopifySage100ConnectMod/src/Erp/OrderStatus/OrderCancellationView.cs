/*
 * Maps one row of the SC_vwData_OrderCancellation view: an order-level status with a reason, and
 * no order position or quantity.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.OrderStatus;

[Table("SC_vwData_OrderCancellation")]
public class OrderCancellationView
{
    public string? OrderId { get; init; }
    public short ShopId { get; init; }

    public OrderStatusType StatusType { get; init; }
    public string? Reason { get; init; }
}
