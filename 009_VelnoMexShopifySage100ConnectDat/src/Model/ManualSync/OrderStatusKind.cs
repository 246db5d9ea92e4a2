namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.ManualSync;

public enum OrderStatusKind
{
    Fulfillment,
    Cancellation,
    Payment,
    PartialCancellation,
    Return,
    Credit,

    // Names under which the admin UI captions the kinds.
    Delivery = Fulfillment,
    OrderCancellation = Cancellation,
    Refund = Credit,
}
