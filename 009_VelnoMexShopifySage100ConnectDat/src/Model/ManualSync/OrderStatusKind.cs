/*
 * Kinds of order status change, from fulfillment and payment to returns and credits.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.ManualSync;

public enum OrderStatusKind
{
    Fulfillment,
    Cancellation,
    Payment,
    PartialCancellation,
    Return,
    Credit,
}
