using System.ComponentModel.DataAnnotations.Schema;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.OrderShipment;

/// <summary>
/// Represents a shipment entry in Sage 100 Erp.
/// </summary>
[Table("LBVLogVersanddaten")]
public class OrderShipmentEntity : BaseOrderShipment
{
    public string? FulfillmentId { get; init; }
}
