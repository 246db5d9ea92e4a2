namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.OrderFulfillment;

/// <summary>
/// Input for a single line item within a fulfillment order group.
/// </summary>
public record FulfillmentLineItemInput(
    string FulfillmentOrderLineItemId,
    int    Quantity);
