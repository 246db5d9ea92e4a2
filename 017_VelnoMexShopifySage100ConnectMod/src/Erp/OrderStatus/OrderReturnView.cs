/*
 * Maps one row of the SC_vwData_OrderReturn view: an order position and a quantity, with a status
 * type and a reason.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.OrderStatus;

[Table("SC_vwData_OrderReturn")]
public class OrderReturnView
{
    public string? OrderId { get; init; }
    public short ShopId { get; init; }
    public string? OrderPositionId { get; init; }
    public int? Quantity { get; init; }

    public OrderStatusType StatusType { get; init; }
    public string? Reason { get; init; }
}
