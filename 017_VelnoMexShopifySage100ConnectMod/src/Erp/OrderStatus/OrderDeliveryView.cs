/*
 * Init-only row type that the Table attribute maps to SC_vwData_OrderDelivery. It links an order
 * and its position in a shop to a delivery document, with a quantity and a status.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp;

using System.ComponentModel.DataAnnotations.Schema;


namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.OrderStatus;

[Table("SC_vwData_OrderDelivery")]
public class OrderDeliveryView
{
    public string OrderId { get; init; }
    public short ShopId { get; init; }
    public string OrderPositionId { get; init; }
    /// <summary>
    /// Nullable, so a row can come back without a quantity.
    /// </summary>
    public int? Quantity { get; init; }
    public string DeliveryDocId { get; init; }
    public OrderStatusType StatusType { get; init; }
}
