namespace VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Processors;

/// <summary>One fulfillment line whose returnable quantity can still be recorded on the order.</summary>
internal sealed class ReturnableFulfillmentLine
{
    public ReturnableFulfillmentLine(string fulfillmentLineItemId, string orderLineItemId, int available)
    {
        FulfillmentLineItemId = fulfillmentLineItemId;
        OrderLineItemId = orderLineItemId;
        Available = available;
    }

    /// <summary>ID of the fulfillment line as referenced by <c>ReturnLineItem.FulfillmentLineItemId</c>.</summary>
    public string FulfillmentLineItemId { get; }

    /// <summary>ID of the order line item this fulfillment belongs to.</summary>
    public string OrderLineItemId { get; }

    /// <summary>Remaining returnable quantity.</summary>
    public int Available { get; private set; }

    public void Consume(int quantity)
    {
        Available -= quantity;
    }
}
