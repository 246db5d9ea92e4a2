/*
 * Order status kinds backed by short, with explicit values 1 to 6.
 */
namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.OrderStatus;

public enum OrderStatusType: short
{
    Fulfillment = 1,
    Payment = 2,
    Cancellation = 3,
    PartialCancellation = 4, 
    Return = 5,
    Credit = 6
}
