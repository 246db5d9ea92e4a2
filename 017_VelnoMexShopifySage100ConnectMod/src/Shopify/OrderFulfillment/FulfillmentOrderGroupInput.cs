using System.Collections.Generic;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.OrderFulfillment;

/// <summary>
/// Groups fulfillment line items under a single Shopify fulfillment order.
/// </summary>
public record FulfillmentOrderGroupInput(
    string FulfillmentOrderId,
    IReadOnlyList<FulfillmentLineItemInput> LineItems);
